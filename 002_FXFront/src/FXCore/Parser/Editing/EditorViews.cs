/*
 * Lays out the editor's main pane and places a button that deletes the cursor's line. EditorPane
 * installs its own root model, whose single root view is created once and reused. Its updateView
 * refreshes the root view model, resets one shared layout context, then measures and lays out the
 * root view. DeleteLineButtonView sits on a CursorPane and moves beside the cursor's line each
 * time update is called. Its touch control turns a click into a DeleteLineKey action sent through
 * the editor's dispatchEvent.
 */
using System.Collections.Generic;

using CSExtension;

using Context = FXCore.Display.Context;

namespace FXCore {
    // EditorPane measures and lays out the views of the editor's line container.
    public class EditorPane : ViewPane {
        public EditorPane(EditorWindow editor) : base(editor) {
            this.editor = editor;
            // The layout context is built once here and reset on every updateView instead of being
            // recreated.
            __lcontext = new Layout.Context(this);
        }
        private EditorWindow editor;
        private Layout.Context __lcontext;

        /// <summary>
        /// Swaps in __RootModel so that this pane's root view is the __RootView below.
        /// </summary>
        protected override RootModel createRootModel() {
            return new __RootModel(this);
        }

        public class __RootModel : ViewPane.RootModel
        {
            public readonly EditorPane editorPane;
            public __RootModel(EditorPane editorPane) : base(editorPane) {
                this.editorPane = editorPane;
            }

            private __RootView __view;
            public override RootView view {
                get {
                    // Creates the root view on first access; every later read and createViewFrame
                    // return this same instance.
                    if (__view == null) {
                        __view = new __RootView(editorPane);
                    }
                    return __view;
                }
            }

            public override View createViewFrame(ViewModel vmodel, List<ViewModel> args) {
                // Checks in debug builds that the frame is requested for this root model's own
                // view model, and only before it has a view.
                Assert.Debug(this.viewModel == vmodel && this.viewModel.view == null);
                return this.view;
            }
        }

        private class __RootView : RootView {
            EditorPane editorPane;
            public __RootView(EditorPane editorPane) : base(editorPane, Composer.wrapComposer) {
                this.editorPane = editorPane;
                layoutable.positionSpec = new Position.Spec(0, 0); // controlled by Composer
            }

            protected override DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane) {
                return new DisplayPane.RootContainer(dispPane, DisplayPane.Layer.Content);
            }
        }

        public override void updateView() {
            // The order is needed: models are refreshed before the context is reset, and measure
            // runs before layout so layout works from fresh sizes.
            rootViewModel.refreshView();
            __lcontext.reset(this);
            rootView.layoutable.measure(__lcontext);
            rootView.layoutable.layout(__lcontext);
        }
        public override void updateDisplay(Context context) {
            base.updateDisplay(context);
        }
    }

    public class DeleteLineButtonView : ImageView
    {
        public readonly CursorPane cursorPane;
        public readonly Cursor cursor;

        public DeleteLineButtonView(CursorPane cursorPane, Cursor cursor) : base(cursorPane, new Image(Image.clearLine), Composer.nullComposer, new __ButtonTouchControl()) {
            this.cursorPane = cursorPane;
            this.cursor = cursor;
            // Adds half-unit padding on each axis to the button's touch area.
            touchPadding = Padding.Spec.make(0.5, 0.5);
        }

        public EditorWindow editor { get { return cursorPane.editor; } }

        public void update() {
            var pos0 = cursor.position;
            if (pos0.HasValue) { 
                var line = pos0.Value.run.line;
                if (line != null) {
                    // Anchors the button's left-center half an em to the right of the line's
                    // right-center and gives it a 0.8 em square size. If the line is null nothing
                    // changes, and a missing cursor position only trips a debug assertion.
                    layoutable.positionSpec = Position.Spec.em(0.5, 0).ofLeftCenter().setSource(line, false).fromRightCenter();
                    layoutable.sizeSpec = new Size.Spec(new Measure.Unit.Em(0.8), new Measure.Unit.Em(0.8));
                    layoutable.invalidate();
                    invalidateDisplay();
                }
            }
            else {
                Assert.DebugFalse();
            }
        }

        private class __ButtonTouchControl : ButtonTouchControl
        {
            public override bool onButtonClick() {
                if(thisView is DeleteLineButtonView tview) {
                    // Sends the key through the editor's dispatchEvent, which routes DeleteLineKey
                    // to the line container. The method returns false only when the control is
                    // attached to some other view type.
                    tview.editor.dispatchEvent(new KeyAction(ControlKey.DeleteLineKey, tview.editor));
                    return true;
                }
                Assert.DebugFalse();
                return false;
            }
        }
    }
}
