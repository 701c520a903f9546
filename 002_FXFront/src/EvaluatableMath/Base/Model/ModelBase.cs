/*
 * Contracts for models that render into a DrawContext or measure their style.
 */
using FXCore;

namespace FXCore
{
    internal interface TRenderable
    {
        bool render(DrawContext context);
    }

    public interface TStyleable
    {
        void measureStyle(Layout.Context context);
    }
}
