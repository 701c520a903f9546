/*
 * Models events that travel through a tree of controls and records how each one ended. An Event
 * carries a phase, a Result holding a return code and a handler, and a stack of the controls it
 * has passed through. A Dispatcher belongs to one control. It first runs that control's own
 * handler, then continues by phase: capture sends the event down to the child controls, bubble
 * sends it up to the parent, and target stops there. Touch events start in the capture phase, and
 * actions default to the target phase.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class Event
    {
        public enum Phase
        {
            target,
            capture,
            bubble,
            intrinsic,
        }

        public enum ReturnCode
        {
            notHandled,
            done,
            failed,
        }

        public class Result
        {
            /// <summary>
            /// Nullable so that an unset code reads as notHandled.
            /// </summary>
            private ReturnCode? __returnCode;

            public ReturnCode returnCode
            {
                get { return __returnCode ?? ReturnCode.notHandled; }
                set { __returnCode = value; }
            }

            public Control handler { get; set; }
        }

        private Phase __phase;

        /// <summary>
        /// Stack of calling controls. dispatchEvent pushes the caller before handling and normally
        /// pops it afterwards, so the last entry is the control that forwarded the event.
        /// </summary>
        private List<Control> __controls = new List<Control>();

        public Event(Phase phase = Phase.target)
        {
            __phase = phase;
            result = new Result();
        }

        public Phase phase { get { return __phase; } set { __phase = value; } }
        public bool isPhaseTarget { get { return __phase == Phase.target; } }
        public bool isPhaseCapture { get { return __phase == Phase.capture; } }
        public bool isPhaseBubble { get { return __phase == Phase.bubble; } }

        public Result result { get; protected set; }

        /// <summary>
        /// Both done and failed count as handled; only notHandled reports false.
        /// </summary>
        public bool handled
        {
            get
            {
                switch(result.returnCode)
                {
                    case ReturnCode.done: return true;
                    case ReturnCode.failed: return true;
                }
                return false;
            }
        }
        public bool notHandled { get { return !handled; } }
        public void setNotHandled()
        {
            result.returnCode = ReturnCode.notHandled;
        }
        public void setDone()
        {
            result.returnCode = ReturnCode.done;
        }
        public bool isDone
        {
            get
            {
                switch(result.returnCode)
                {
                    case ReturnCode.done: return true;
                }
                return false;
            }
        }
        public void setFailed()
        {
            result.returnCode = ReturnCode.failed;
        }
        public bool isFailed
        {
            get
            {
                switch (result.returnCode)
                {
                    case ReturnCode.failed: return true;
                }
                return false;
            }
        }
        public void setHandler(Control h)
        {
            result.handler = h;
        }

        public List<Control> controls { get { return __controls; } }
        public Control lastControl { get { return __controls.Last(); } }
        public void addControl(Control c)
        {
            __controls.Add(c);
        }
        /// <summary>
        /// Removal is last-in-first-out. Only the top entry can be removed; any other control trips
        /// a debug assertion and stays in the list.
        /// </summary>
        public void removeControl(Control c)
        {
            if (c == lastControl)
            {
                __controls.RemoveAt(__controls.Count - 1);
            }
            else
            {
                Assert.DebugFalse();
            }
        }

        public class Dispatcher
        {
            public readonly Control thisControl;


            public Dispatcher(Control thisControl)
            {
                this.thisControl = thisControl;
            }

            /// <summary>
            /// Expects an unhandled event. Handles it at this control, then, unless it is done or
            /// failed, sends it down (capture) or up (bubble). Returns handled, which is true for
            /// both done and failed.
            /// </summary>
            public bool dispatchEvent(Event evt, Control caller = null)
            {
                Assert.Debug(evt.notHandled);
                // The caller stays on the control stack while this control and any forwarding run.
                if(caller != null) { evt.addControl(caller); }
                {
                    handleEvel(evt);
                }
                // Capture sends the event to every child control in order. Bubble moves it to the
                // parent, and at the root the event is marked failed.
                if (!evt.isDone && !evt.isFailed)
                {
                    switch (evt.phase)
                    {
                        case Phase.target:
                            break;
                        case Phase.capture:
                            captureEventForward(evt);
                            break;
                        case Phase.bubble:
                            bubbleEvent(evt);
                            break;
                    }
                }
                // The caller is popped only when the event is not done, so a done event keeps its
                // control stack as it stands.
                if (!evt.isDone && caller != null)
                {
                    evt.removeControl(caller);
                }
                else
                {
                    Assert.Break();
                }
                return evt.handled;
            }

            private void handleEvel(Event evt)
            {
                // Touch events go to the control's touch handler and actions go to its action
                // controller, if there is one. Any other event type only trips a debug assertion.
                if(evt is TouchEvent)
                {
                    thisControl.handleTouchEvent(evt as TouchEvent);
                }
                else if (evt is Action)
                {
                    handleAction(evt as Action);
                }
                else
                {
                    Assert.DebugFalse();
                }
            }

            private void handleAction(Action action)
            {
                thisControl.actionController?.handleAction(action, thisControl);
            }

            public bool bubbleEventSelf(Event evt)
            {
                // Starts bubbling at this control itself rather than at its parent, with this
                // control recorded as the caller.
                evt.phase = Phase.bubble;
                return dispatchEvent(evt, thisControl);
            }

            public bool bubbleEvent(Event evt)
            {
                // With no parent the event is marked failed, which also makes it count as handled.
                if(thisControl.parentControl != null)
                {
                    evt.phase = Phase.bubble;
                    // Reset to notHandled because the parent's dispatchEvent asserts that the
                    // event is unhandled.
                    evt.setNotHandled();
                    return thisControl.parentControl.dispatchEvent(evt, thisControl);
                }
                else
                {
                    evt.setFailed();
                    return false;
                }
            }

            public bool captureEventForward(Event evt, Control fromCtrl = null)
            {
                if (fromCtrl != null)
                {
                    // With fromCtrl, capture starts at that child and runs to the end of the list.
                    // For children [a, b, c] and fromCtrl b, index is 1 and Drop(1) leaves [b, c].
                    var clist = thisControl.childControls;
                    var index = clist.IndexOf(fromCtrl);
                    if(index >= 0)
                    {
                        return captureEvent(evt, clist.Drop(index));
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return false;
                    }
                }
                else
                {
                    return captureEvent(evt, thisControl.childControls);
                }
            }

            public bool captureEventReverse(Event evt, Control fromCtrl = null)
            {
                if (fromCtrl != null)
                {
                    var clist = thisControl.childControls;
                    var index = clist.IndexOf(fromCtrl);
                    if (index >= 0)
                    {
                        // Keeps the children up to and including fromCtrl and visits them
                        // backwards. For [a, b, c] and b, 3 - 1 - 1 = 1 is dropped from the right,
                        // leaving [a, b], which is visited as b then a.
                        return captureEvent(evt, clist.DropRight(clist.Count - index - 1).Reversed());
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return false;
                    }
                }
                else
                {
                    return captureEvent(evt, thisControl.childControls.Reversed());
                }
            }

            public bool captureEvent(Event evt, Control control)
            {
                return captureEvent(evt, new List<Control>() { control });
            }

            public bool captureEvent(Event evt, List<Control> controls)
            {
                foreach (var c in controls)
                {
                    // Each child receives the event reset to notHandled in the capture phase,
                    // since an earlier child may have failed it or bubbled it. The loop stops at
                    // the first child that marks it done.
                    evt.setNotHandled();
                    evt.phase = Phase.capture;
                    c.dispatchEvent(evt, thisControl);
                    if (evt.isDone) { break; }
                }
                // If no child finished the event, a failed state is cleared back to notHandled, so
                // capture returns true only when some child is done.
                if (!evt.isDone) { evt.setNotHandled(); }
                return evt.handled;
            }
        }
    }

    public class TouchEvent: Event
    {
        public readonly Position position;

        private ViewWindow __touchFocusWindow;

        /// <summary>
        /// Touch events begin in the capture phase, so dispatch routes them from the receiving
        /// control down to its children.
        /// </summary>
        protected TouchEvent(Position position): base(Phase.capture)
        {
            this.position = position;
        }

        public ViewWindow touchFocusWindow { get { return __touchFocusWindow; } set { __touchFocusWindow = value; } }
    }

    public class TouchPressEvent: TouchEvent
    {
        public TouchPressEvent(Position position): base(position)
        {
        }
    }

    public class TouchReleaseEvent: TouchEvent
    {
        public TouchReleaseEvent(Position position): base(position)
        {
        }
    }

    public class TouchMoveEvent: TouchEvent
    {
        public TouchMoveEvent(Position position): base(position)
        {
        }
    }

    public class Action: Event
    {
        public Action(Phase phase = Phase.target): base(phase) {}
    }
}
