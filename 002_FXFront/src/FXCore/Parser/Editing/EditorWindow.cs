/*
 * Hosts the expression editor and its two panes: the editor pane shows the line container, and the
 * cursor pane is drawn after it. User events are routed to the cursor pane, the run under the
 * cursor, or the line container. Edited phrases can be sent to a solver. The line container is
 * built lazily from the input problem and attached to the editor pane's root on each updateView.
 * dispatchEvent, insertWord and insertTemplate record the cursor position before editing so it can
 * be read through oldCursorPosition, and clear it afterwards. Only one solver agent exists at a
 * time, and the failed, canceled and success callbacks each release it.
 */
using System;
using System.Collections.Generic;

using CSExtension;

namespace FXCore {

    public class EditorWindow : ViewWindow, AgentMonitor {

        public readonly EditorHostWidget hostWidget;
        public readonly ProblemText inputProblem;
        public EditorWindow(EditorHostWidget hostWidget, ProblemText inputProblem) : base(ViewWindow.Intent.editor) {
            this.hostWidget = hostWidget;
            this.inputProblem = inputProblem;
            // The render context and edit history are created on first use, so displayPane is read
            // only when rendering first needs it.
            dcontext = new Lazy<Display.RenderContext>(() => new Display.RenderContext(displayPane));
            __history = new Lazy<EditHistory>(() => new EditHistory(this));
        }

        public virtual void cancelSolver() {
            // Drops the agent after cancelling so a new solve request is accepted; with no agent
            // it does nothing.
            Solver.Agent solver = __solver;
            if (solver != null) {
                solver.cancel();
                __solver = null;
            }
        }

        public sealed override ContentViewPane contentPane {
            get {
                // This window does not serve a content pane; each access trips a debug assertion
                // and returns a new pane.
                Assert.DebugFalse();
                return new ContentViewPane(this); 
            }
        }

        public override ViewPane modelPane { get { return editorPane; } }
        public override ViewPane mainPane { get { return editorPane; } } // for includes in frame
        public EditorPane editorPane {
            get {
                if (__editorPane == null) {
                    __editorPane = new EditorPane(this);
                }
                return __editorPane;
            }
        }
        private EditorPane __editorPane;
        public CursorPane cursorPane {
            get {
                if (__cursorPane == null) {
                    __cursorPane = new CursorPane(this);
                }
                return __cursorPane;
            }
        }
        private CursorPane __cursorPane;

        /// <summary>
        /// Both lists are rebuilt on each call, with the editor pane ahead of the cursor pane.
        /// </summary>
        public override List<ViewPane> viewPanes { get { return new List<ViewPane>() { editorPane, cursorPane }; } }
        public override List<ViewPane> viewPaneUpdateList { get { return new List<ViewPane>() { editorPane, cursorPane }; } }

        public override void updateView() {
            var rootModel = editorPane.rootViewModel;
            // Reading lineContainer may build it here. The container is added to the root view
            // model only once; later calls just check in debug that it is the root's only child.
            var lc0 = editorPane.viewModel(lineContainer);
            if(lc0 != null) { // no longer necessary after changing viewFor to check whether the rootViewModel has model as an immediate descendent
                Assert.Debug(rootModel.childList.Contains(lc0) && rootModel.childCount == 1);
            }
            else {
                editorPane.addChildModel(editorPane.rootViewModel, lineContainer);
            }
            base.updateView();
        }

        private Lazy<FXCore.Display.RenderContext> dcontext; 
        private Display.RenderContext displayContext { get { return dcontext.Value; } }

        public override bool render(DrawContext context) {
            // Each render first updates the views. It then fills one render context with the
            // editor pane and then the cursor pane before drawing, and always returns true.
            updateView();
            displayContext.reset(displayPane);
            displayContext.beginRender();
            editorPane.updateDisplay(displayContext);
            cursorPane.updateDisplay(displayContext);
            displayContext.endRender();
            displayPane.draw(context as DrawContext);
            return true;
        }

        public virtual void refreshDisplay() {
            Assert.AbstractMethod(); // for MathEditor, but not apart of core
        }

        public EditHistory history { get { return __history.Value; } }
        Lazy< EditHistory> __history;  

        public EditLineContainer lineContainer {
            get {
                // Built once. Each input expression becomes one EditLine, and edit terms are reset
                // before and after being read for it. With no problem or no expressions, one empty
                // line is added so setCursorAtLine(0) has a target. Token keys from all terms are
                // deduplicated and phrase keys removed; the host widget is offered them as initial
                // option keys only if some remain.
                if (__lineContainer == null) {
                    var container = new EditLineContainer(this);
                    var expressions = inputProblem != null ? inputProblem.editExpressions : new List<Expression>();
                    var _tokenKeys = new List<TokenKey>();
                    foreach (var expr in expressions) {
                        expr.resetEditTerms();
                        var terms = expr.editTerms;
                        _tokenKeys.AddRange(terms.FlatMap((t) => t.tokenKeys));
                        var line = new EditLine(container, terms);
                        container.addChild(line);
                        expr.resetEditTerms();
                    }
                    if (container.childEmpty) {
                        container.addChild(new EditLine(container));
                    }
                    container.setCursorAtLine(0);
                    _tokenKeys = _tokenKeys.FilterUnique();
                    _tokenKeys = _tokenKeys.Filter((TokenKey k) => !(k is PhraseKey));
                    if (_tokenKeys.NonEmpty()) {
                        hostWidget.addOptionKeys(_tokenKeys.CastType<TokenKey, Key>(), initial:true);
                    }
                    __lineContainer = container;
                }
                return __lineContainer;
            }
        }

        // Invalidate the the framve view because the line container has changed its view due to an increase or a decrease in the number of its lines due to the user adding a line or deleting the last remaining line.
        public bool invalidateViewFrame() {
            // Reads the backing fields so this call never creates the container or the cursor
            // pane. It returns true only when the container reports a frame change, and in that
            // case it also invalidates the cursor view and the delete-line button for layout and
            // display.
            var lc = __lineContainer;
            if (lc != null) {
                if (lc.invalidateFrameView()) {
                    var cp = __cursorPane;
                    if (cp != null) {
                        cp.cursorView.layoutable.invalidate();
                        cp.cursorView.invalidateDisplay();
                        cp.deleteLineButton.layoutable.invalidate();
                        cp.deleteLineButton.invalidateDisplay();
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        EditLineContainer __lineContainer;

        public Cursor cursor { get { return cursorPane.cursor; } }
        public Cursor.Position? cursorPosition { get { return cursor?.position; } }
        public EditTermRun activeRun {
            get {
                var pos = cursor.position;
                if (pos.HasValue) {
                    return pos.Value.run;
                }
                return null;
            }
        }

        public Cursor.Position? oldCursorPosition { get { return __oldCursorPosition;  } }
        public Cursor.Position? caputurePosition() {
            // Precondition, asserted in debug: no capture is active. Each call must be paired with
            // resetOldCursorPosition.
            Assert.Debug(!__oldCursorPosition.HasValue);
            __oldCursorPosition = cursorPosition;
            return __oldCursorPosition;
        }
        public void resetOldCursorPosition() {
            Assert.Debug(__oldCursorPosition.HasValue);
            __oldCursorPosition = null;
        }
        Cursor.Position? __oldCursorPosition;

        // here is the main routine that dispatches user events
        public bool dispatchEvent(Event e) {
            // If a position is already captured, as in a nested dispatch, that capture is kept.
            // Only the call that made the capture releases it and clears highlights.
            var capturedOldPosition = __oldCursorPosition.HasValue;
            if (!capturedOldPosition) {
                caputurePosition();
            }
            var handled = false;
            switch (e) {
                case TouchEvent te:
                    // have the cursorView handle the event first
                    cursorPane.rootView.dispatchEvent(e);
                    if (!e.isDone) {
                        e.setNotHandled();
                        e.phase = Event.Phase.capture;
                        handled = editorPane.rootView.dispatchEvent(e);
                    }
                    else {
                        handled = true;
                    }
                    break;
                case KeyAction kaction:
                    Assert.Debug(kaction.editor == this);
                    switch (kaction.key) {
                        case ControlKey param:
                            switch (param) {
                                case var _ when param == ControlKey.UndoKey:
                                    handled = handleUndoKey(kaction); break;
                                case var _ when param == ControlKey.RedoKey:
                                    handled = handleRedoKey(kaction); break;
                                case var _ when param == ControlKey.RequestSolveKey:
                                    handled = handleRequestSolveKey(kaction); break;
                                case var _ when param == ControlKey.RequestAuxKeyboardKey:
                                    handled = handleRequestAuxKeyboardKey(kaction); break;
                                // Line insertion and deletion are handled by the line container,
                                // not by a run.
                                case var _ when param == ControlKey.NewLineKey || param == ControlKey.DeleteLineKey:
                                    handled = lineContainer.dispatchEvent(e, null);
                                    break;
                                case var _ when param == ControlKey.ShiftLeftKey || param == ControlKey.ShiftRightKey || param == ControlKey.BackspaceKey:
                                    // Editing keys and token keys go to the run holding the
                                    // cursor; without a position the event stays unhandled and
                                    // trips a debug assertion.
                                    var term = activeRun;
                                    if (term != null) {
                                        handled = term.dispatchEvent(e, null);
                                    }
                                    else Assert.DebugFalse();
                                    break;
                                default:
                                    Assert.DebugFalse();
                                    break;
                            }
                            break;
                        case TokenKey param:
                            var run = activeRun;
                            if (run != null) {
                                handled = run.dispatchEvent(e, null);
                            }
                            else Assert.DebugFalse();
                            break;
                        default:
                            Assert.DebugFalse();
                            break;
                    }
                    break;

                default:
                    Assert.DebugFalse();
                    break;
            }
            if (!capturedOldPosition) {
                resetOldCursorPosition();
                if (handled) { 
                    // Any handled event removes the gray marking left by a rejected solve request.
                    unhighlighIncompleteTokens();
                }
            }
            return handled;
        }

        public bool handleUndoKey(KeyAction kaction) {
            // Undo and redo always report the key as handled and mark it done.
            history.undo();
            kaction.setDone();
            return true;
        }

        public bool handleRedoKey(KeyAction kaction) {
            history.redo();
            kaction.setDone();
            return true;
        }

        public bool insertWord(Word word) {
            var term = activeRun;
            if (term != null) {
                // Captures unconditionally, so it trips the debug assertion if called while
                // dispatchEvent already holds a capture.
                caputurePosition();
                var ok = term.handleInsertWord(word.key);
                resetOldCursorPosition();
                return ok;
            }
            Assert.DebugFalse();
            return false;
        }

        public bool insertTemplate(List<Expression> templateExprs) {
            foreach(var expr in templateExprs) { // insert the template's terms as is, without synthesizing new term copies
                // Resets the templates' edit terms both before and after insertion.
                expr.resetEditTerms();
            }
            caputurePosition();
            var ok = lineContainer.insertTemplate(templateExprs);
            resetOldCursorPosition();
            foreach (var expr in templateExprs) { // insert the template's terms as is, without synthesizing new term copies
                expr.resetEditTerms();
            }
            return ok;
        }

        public bool handleRequestSolveKey(KeyAction kaction) {
            Logger.solver("EditorWindow::handleRequestSolveKey");
            // Refuses while an agent exists. A new agent is deleted at once if solve returns
            // false, so __solver is set only while a solve is running. The kaction argument may be
            // null, and the result is true only when the solver started.
            if (__solver != null) return false;
            var handled = false;
            var request = createSolveRequest();
            if(request.HasValue) {
                var req = request.Value;
                __solver = Solver.Agent.create(this);
                Logger.solver("createSolveRequest: " + req.requestString);
                if (__solver.solve(req)) {
                    solverStarted(__solver);
                    handled = true;
                }
                else { 
                    Solver.Agent.delete(__solver);
                    __solver = null;
                }
            }
            else {
                Logger.solver("EditorWindow::handleRequestSolveKey:: ");
            }
            kaction?.setDone();
            return handled;
        }

        Solver.Agent __solver;

        private Solver.Request? createSolveRequest() {
            Console.WriteLine("TBD: isNetworkConnected!!!");

            // Returns null when there are no phrases. If any phrase reports errors, it shows a
            // dialog, marks the offending tokens and returns null. Otherwise several phrases
            // encoding as A and B give "(list A B)". A single ExpressionList is also wrapped, as
            // "(list A)". Any other single phrase is sent as its own encoding.
            var phrases = lineContainer.getEditedPhrases();
            if (phrases != null) {
                if (phrases.IsEmpty()) {
                    return null;
                }
                var errors = phrases.FlatMap((p) => p.errorPhrases);
                if (errors.IsEmpty()) {
                    var phraseRequestString = "";
                    if (phrases.Count >= 2 || phrases.Head() is Phrase.ExpressionList) {
                        phraseRequestString = "(list";
                        foreach (var phrase in phrases) {
                            phraseRequestString += " " + phrase.encodeString();
                        }
                        phraseRequestString += ")";
                    }
                    else {
                        phraseRequestString = phrases.Head().encodeString();
                    }
                    return new Solver.Request(phraseRequestString);
                }
                else {
                    Platform.showDialog("Incomplete expression", "Complete the missing terms, then retry to solve the problem.");
                    highlightIncompleteTokens(errors);
                    return null;
                }
            }
            return null;
        }

        private void highlightIncompleteTokens(List<PhraseError> phrases) {
            // Clears earlier marks first. It gathers each distinct source model from all errors,
            // tints the views that exist light gray, and keeps them so they can be cleared later.
            unhighlighIncompleteTokens();
            Assert.Debug(__incompleteViews.IsEmpty());
            var sources = new List<Model>();
            foreach (var p in phrases) {
                foreach (var s in p.sourceModels) {
                    if (!sources.Contains(s)) {
                        sources.Add(s);
                    }
                }
            }
            __incompleteViews = new List<View>();
            foreach (var source in sources) {
                var view = editorPane.viewFor(source);
                if (view != null) {
                    view.backgroundColor = StyleSpec.Color.LightGray;
                    view.invalidateDisplay();
                    __incompleteViews.Add(view);
                }
            }
        }

        public void unhighlighIncompleteTokens() {
            // Restores the backgrounds of the marked views and invalidates them for relayout and
            // redraw, then forgets them.
            if (__incompleteViews.NonEmpty()) {
                foreach (var view in __incompleteViews) {
                    view.backgroundColor = StyleSpec.Color.None;
                    view.layoutable.invalidate();
                    view.invalidateDisplay();
                }
                __incompleteViews.Clear();
            }
        }

        List<View> __incompleteViews = new List<View>();

        public virtual void solverStarted(Solver.Agent agent) {
            // Cursor updates stay paused during the solve; the failed and canceled callbacks
            // resume them, and the success callback does not.
            cursorPane.pauseCursorUpdate();
            Logger.solver("Solver started ....");
        }

        public virtual void solverSuccess(Solver.Agent agent) {
            Logger.solver("Solver success");
            if (__solver != null) {
                Solver.Agent.delete(__solver);
                __solver = null;
            }
        }

        public virtual void solverFailed(Solver.Agent agent) {
            cursorPane.resumeCursorUpdate();
            Logger.solver("Solver failed");
            if (__solver != null) {
                Solver.Agent.delete(__solver);
                __solver = null;
            }
        }

        public virtual void solverCanceled(Solver.Agent agent) {
            cursorPane.resumeCursorUpdate();
            Logger.solver("Solver canceled");
            if (__solver != null) {
                Solver.Agent.delete(__solver);
                __solver = null;
            }
        }

        public bool handleRequestAuxKeyboardKey(KeyAction kaction) {
            // Not supported here: it trips a debug assertion and reports the key as unhandled.
            Assert.DebugFalse(); return false;
        }

    }
}
