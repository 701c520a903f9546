/*
 * Viewport contracts for scrollable views and for the editor's host widget. The host also adds
 * option keys and exposes a minimum viewport height, and its setViewPort takes no margin argument.
 */
using System.Collections.Generic;

namespace FXCore
{
    public interface TViewPortScrollable
    {
        Rect getViewPort { get; }
        bool setViewPort(double left, double top, double right, double bottom, Margin margin);
    }

    public interface EditorHostWidget
    {
        void addOptionKeys(List<Key> keys, bool initial = false);

        Rect getViewPort { get; }
        double minViewPortHeight { get; }
        bool setViewPort(double left, double top, double right, double bottom);
    }
}
