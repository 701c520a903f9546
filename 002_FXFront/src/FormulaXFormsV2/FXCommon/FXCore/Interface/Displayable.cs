/*
 * Contract for items in a display tree. Each item knows its parent and children and carries an
 * invalidation flag that invalidateDisplay sets and clearInvalidDisplay resets. Each item builds,
 * creates, copies or updates its Display for a given Display.Context, and initialUpdateDone tracks
 * a separate first update.
 */
using System.Collections.Generic;

namespace FXCore {
    public interface Displayable {
        Displayable parentDisplayable { get; }
        List<Displayable> childDisplayables { get; }
        bool invalidDisplay { get; }
        void invalidateDisplay();
        void clearInvalidDisplay();
        Displayer displayer { get; }
        List<Display> childDisplays(Display.Context dcontext);
        Display getDisplay(Display.Context dcontext);
        void buildDisplay(Display.Context dcontext);
        Display display { get; }
        View displayableView { get; }
        bool initialUpdateDone { get; set; } 
        Display createDisplay(Display.Context dcontext);
        Display copyDisplay(Display.Context dcontext, View src);
        void updateDisplay(Display.Context dcontext);
        void updateDisplayInitial(Display.Context dcontext);
        }
}
