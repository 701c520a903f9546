/*
 * Declares the control-tree contract. A Control can be touched and can handle actions, dispatches
 * and bubbles events, and exposes its parent, children and an ActionController. Unlike
 * ActionControl.handleAction, ActionController.handleAction also receives the target Control.
 */
using System;
using System.Collections.Generic;

namespace FXCore {

    public interface Control : TouchControl, ActionControl {

        bool dispatchEvent(FXCore.Event evt, Control caller = null);
        bool bubbleEventSelf(FXCore.Event evt);

        Control parentControl { get; }
        List<Control> childControls { get; }

        ActionController actionController { get; }
    }

    public interface ActionController {
        void handleAction(Action action, Control target);
    }

    public interface ActionControl {
        void handleAction(Action action);
    }
}
