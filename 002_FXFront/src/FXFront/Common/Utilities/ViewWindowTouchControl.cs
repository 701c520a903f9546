/*
 * Routes touch events from a view pane to its views and keeps track of which view has focus. A
 * window control passes each event to the pane's root view. The focus variant first stamps the
 * event with its window so views can reach it, and it may clear focus when a release lands on
 * nothing. Each view's ViewTouchControl hit-tests the touch against its on-screen bounds, hands
 * press, release and move to an optional ViewTouchController, and starts the bubble phase from the
 * deepest view under the touch. In the bubble phase, a release on a focusable view gives it focus
 * through the window.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace FXCore
{
    public class ViewWindowTouchControl
    {
        /// <summary>
        /// Shared control without focus: the focus members return null and setFocus does nothing.
        /// </summary>
        public static readonly ViewWindowTouchControl defaultContol = new ViewWindowTouchControl();
        public virtual View clickedView { get { return null; } }
        public virtual View focusedView { get { return null; } }
        public virtual Model focusedModel { get { return null; } }

        public virtual void setFocus(View fv) { }
        public virtual void resetFocus() { }

        /// <summary>
        /// Reports whether the root view's dispatch marked the event done.
        /// </summary>
        public virtual bool dispatchTouchEvent(ViewPane touchPane, TouchEvent e)
        {
            touchPane.rootView.dispatchEvent(e, null);
            return e.isDone;
        }
    }

    public class ViewWindowTouchFocusControl : ViewWindowTouchControl
    {
        public readonly ViewWindow viewWindow;
        /// <summary>
        /// When set, a release that no view handled or finished clears the focus.
        /// </summary>
        public readonly bool resetOnEmptyTocuch;
        View __focusedView;
        /// <summary>
        /// True only after the focused view was focused again, meaning it was clicked while already
        /// focused.
        /// </summary>
        bool __clicked;
        public ViewWindowTouchFocusControl(ViewWindow viewWindow, bool resetOnEmptyTocuch = false)
        {
            this.viewWindow = viewWindow;
            this.resetOnEmptyTocuch = resetOnEmptyTocuch;
        }
        /// <summary>
        /// Returns the focused view only while it is in the clicked state, and null otherwise.
        /// </summary>
        public override View clickedView { get { if (__clicked) { Assert.Debug(__focusedView != null); return __focusedView; } return null; } }
        public override View focusedView { get { return __focusedView; } }
        public override Model focusedModel { get { var fv = focusedView; return fv != null ? fv.model : null; } }
        public override void setFocus(View fv)
        {
            // Focusing the view that already has focus counts as a click. The view handles it
            // first, and the window handles it only when the view's onFocusedClick returns false.
            if (__focusedView != null && __focusedView == fv)
            {
                __clicked = true;
                if (!__focusedView.onFocusedClick())
                    viewWindow.onFocusedClick(__focusedView);
            }
            else
            {
                //lose focus                
                if (__focusedView != null)
                {
                    __focusedView.onResetFocus();
                    viewWindow.onResetFocus(__focusedView);
                }
                //update focus pane
                var focusPane = viewWindow.touchFocusPane;
                if (focusPane != null)
                {
                    // Read before the focused view changes, so this is the model of the previous
                    // focus. If there was one, the focus pane's target moves to the new model; if
                    // not, a new focus is added. A null new view, or a view without a model,
                    // leaves the focus pane untouched.
                    var focusedModel = this.focusedModel;
                    var fm = fv != null ? fv.model : null;
                    if (fm != null)
                    {
                        if (focusedModel != null)
                            focusPane.setFocusTarget(new Focus(fm));
                        else
                            focusPane.addFocus(new List<Focus> { new Focus(fm) });
                    }
                }
                //set focus
                __focusedView = fv;
                // A fresh focus never starts in the clicked state.
                __clicked = false;
                if (__focusedView != null)
                {
                    __focusedView.onSetFocus();
                    viewWindow.onSetFocus(__focusedView);
                }
            }
        }

        /// <summary>
        /// Passing null removes the current focus and notifies its view and the window. If nothing
        /// is focused, it does nothing.
        /// </summary>
        public override void resetFocus()
        {
            setFocus(null);
        }

        public override bool dispatchTouchEvent(ViewPane touchPane, TouchEvent e)
        {
            // Stamped before dispatch because ViewTouchControl reads this window on release to set
            // focus.
            e.touchFocusWindow = viewWindow;
            var done = base.dispatchTouchEvent(touchPane, e);
            // Only an unhandled, unfinished release clears focus, and the event is then marked
            // done.
            if (resetOnEmptyTocuch && !done && !e.handled && e is TouchReleaseEvent)
            {
                resetFocus();
                e.setDone();
                done = true;
            }
            return done;
        }
    }

    /// <summary>
    /// Per-view touch state: hit-testing with optional extra touch padding, an on/off switch, and
    /// an optional controller that receives the events.
    /// </summary>
    public class ViewTouchControl
    {
        public View thisView { get; set; }
        bool __touchActive = true;
        public ViewTouchControl(View view = null) { thisView = view; }
        public bool touchActive { get { return __touchActive; } }
        public void enableTouch() { __touchActive = true; }
        public void disableTouch() { __touchActive = false; }
        /// <summary>
        /// Spec for extra hit area around the view. It takes effect only after measureTouchPadding
        /// turns it into a value.
        /// </summary>
        public Padding.Spec? touchPadding { get; set; }
        Padding __touchPaddingValue;
        /// <summary>
        /// Measures the padding spec for the given layout. Without a spec, the last measured value
        /// is kept.
        /// </summary>
        public void measureTouchPadding(Layout.Context context, Layoutable layoutable)
        { if (touchPadding != null) __touchPaddingValue = touchPadding.Value.measure(context, layoutable); }

        ViewTouchController __viewTouchController;
        public ViewTouchController viewTouchController
        {
            get { return __viewTouchController; }
            set
            {
                // A controller may only be attached to the view this control belongs to.
                Assert.Debug(value != null && thisView == value.view);
                __viewTouchController = value;
            }
        }
        /// <summary>
        /// The target phase is not expected here. Capture and bubble both run the type-specific
        /// handlers when the touch lies inside this view; a miss fails the event in capture and is
        /// only logged in bubble.
        /// </summary>
        public void handleTouchEvent(TouchEvent touchEvent)
        {
            switch (touchEvent.phase)
            {
                case Event.Phase.target:
                    Assert.DebugFalse();
                    break;
                case Event.Phase.capture:
                    var tp1 = intersectEventPosition(touchEvent.position);
                    if (tp1 != null)
                    {
                        var p1 = (Position)tp1;
                        if (touchEvent is TouchPressEvent)
                            handleTouchPressEvent(p1, (TouchPressEvent)touchEvent);
                        else if (touchEvent is TouchReleaseEvent)
                            handleTouchReleaseEvent(p1, (TouchReleaseEvent)touchEvent);
                        else if (touchEvent is TouchMoveEvent)
                            handleTouchMoveEvent(p1, (TouchMoveEvent)touchEvent);
                        else
                            Assert.DebugFalse();
                        // If no child control contains the point, this view starts the bubble
                        // phase itself, so bubbling begins at the deepest view under the touch.
                        if (!touchEvent.handled)
                        {
                            if (!thisView.childViewControls.Exists(c => c.intersectEventPosition(touchEvent.position) != null))
                                thisView.bubbleEventSelf(touchEvent);
                        }
                    }
                    else
                        touchEvent.setFailed();
                    break;
                case Event.Phase.bubble:
                    var tp2 = intersectEventPosition(touchEvent.position);
                    if (tp2 != null)
                    {
                        var p2 = (Position)tp2;
                        if (touchEvent is TouchPressEvent)
                            handleTouchPressEvent(p2, (TouchPressEvent)touchEvent);
                        else if (touchEvent is TouchReleaseEvent)
                            handleTouchReleaseEvent(p2, (TouchReleaseEvent)touchEvent);
                        else if (touchEvent is TouchMoveEvent)
                            handleTouchMoveEvent(p2, (TouchMoveEvent)touchEvent);
                        else
                            Assert.DebugFalse();
                    }
                    else
                        System.Console.WriteLine("handTouchEvent: bubble not working");
                    break;
            }
        }
        protected virtual void handleTouchPressEvent(Position position, TouchPressEvent touchPressEvent)
        { if (__viewTouchController != null) __viewTouchController.handleTouchPressEvent(position, touchPressEvent); }
        /// <summary>
        /// The controller sees the release in every phase. Only in the bubble phase does a
        /// focusable view take focus, through the window stamped on the event, and mark the event
        /// done. A missing window raises a debug assertion.
        /// </summary>
        protected virtual void handleTouchReleaseEvent(Position position, TouchReleaseEvent touchReleaseEvent)
        {
            if (__viewTouchController != null) __viewTouchController.handleTouchReleaseEvent(position, touchReleaseEvent);
            switch (touchReleaseEvent.phase)
            {
                case Event.Phase.target:
                case Event.Phase.capture:
                    break;
                case Event.Phase.bubble:
                    if (thisView.focusable)
                    {
                        var viewWindow = touchReleaseEvent.touchFocusWindow;
                        if (viewWindow != null)
                        {
                            viewWindow.setFocus(thisView);
                            touchReleaseEvent.setDone();
                        }
                        else
                            Assert.DebugFalse();
                    }
                    break;
                default: break;
            }
        }
        protected virtual void handleTouchMoveEvent(Position position, TouchMoveEvent touchMoveEvent)
        { if (__viewTouchController != null) __viewTouchController.handleTouchMoveEvent(position, touchMoveEvent); }

        /// <summary>
        /// Returns the touch position relative to the view's top-left corner when it lies inside
        /// the view's absolute bounds widened by the measured touch padding, else null. It is also
        /// null when the view has no display or bounds. Example: bounds starting at (100, 50) and a
        /// touch at (110, 60) give (10, 10).
        /// </summary>
        public Position? intersectEventPosition(Position tpos)
        {
            Position? rpos = null;
            var db = thisView.display;
            if (db != null)
            {
                var opos = db.absoluteBound;
                if (opos != null)
                {
                    var rr = opos.Value + __touchPaddingValue;
                    if (rr.include(tpos))
                        rpos = tpos - opos.Value.position;
                }
            }
            return rpos;
        }
    }

    /// <summary>
    /// Acts on a release during the capture phase without calling the base handler, so no
    /// controller is told and no focus is set. When onButtonClick returns true, the event is marked
    /// done.
    /// </summary>
    class ButtonTouchControl : ViewTouchControl
    {
        protected override void handleTouchReleaseEvent(Position position, TouchReleaseEvent touchReleaseEvent)
        {
            switch (touchReleaseEvent.phase)
            {
                case Event.Phase.target: Assert.DebugFalse(); break;
                case Event.Phase.capture:
                    if (onButtonClick())
                        touchReleaseEvent.setDone();
                    break;
                case Event.Phase.bubble: Assert.DebugFalse(); break;
                default: break;
            }
        }
        /// <summary>
        /// Subclasses override this to act on the click. The return value decides whether the
        /// release is marked done.
        /// </summary>
        public virtual bool onButtonClick() { return true; }
    }

    /// <summary>
    /// Empty hooks that subclasses override to react to touches on one view. Positions are relative
    /// to that view.
    /// </summary>
    public class ViewTouchController
    {
        public readonly View view;
        public ViewTouchController(View view)
        { this.view = view; }
        public virtual void handleTouchPressEvent(Position position, TouchPressEvent touchPressEvent) { }
        public virtual void handleTouchReleaseEvent(Position position, TouchReleaseEvent touchReleaseEvent) { }
        public virtual void handleTouchMoveEvent(Position position, TouchMoveEvent touchMoveEvent) { }
    }
}
