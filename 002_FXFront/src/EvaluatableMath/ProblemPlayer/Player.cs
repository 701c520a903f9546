/*
 * Internal port that gives player code access to the focus and marker panes.
 */
using FXCore;

namespace FXCore
{
    internal interface TPlayerPort
    {
        FocusPane focusPane { get; }
        MarkerPane markerPane { get; }
    }
}
