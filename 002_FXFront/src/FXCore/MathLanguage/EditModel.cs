/*
 * Models the lines and terms of a math expression editor and routes key and touch input to them.
 * An EditLineContainer holds EditLine children, each line owns one root EditTermRun, and
 * EditKeyTerm.apply turns a token key into the matching term model. Key actions reach
 * KeyActionController, which sends each control key to an overridable handler. The container's
 * controller adds, deletes and clears lines, or passes shift-left and shift-right moves on to a
 * neighbouring line. Every line change is made in the model tree and in the editor pane, then the
 * cursor is moved and the change is recorded in the editor history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CSExtension;

// Experimental Prototype of Mathematical Expression Editor

//  This is the top of control/model stack where header uses layer0 outputs.

// Toplevel stack structure:

//  EditorWindow -> EditorPane ->
//  DisplayScroll -> ScrollPosition-> DisplayLayout -> DisplayFrame -> EditDocument ->
//  EditDocumentContainer -> TitleModel, EditLineContainer, HostWidget
//  HostWidget -> MessageLine, AuxBoard

namespace FXCore {

/// <summary>
/// Turns an action into a key handler call. Actions that are not KeyAction are ignored. A
/// ControlKey goes to handleControlKey. Any other key is cast to TokenKey and passed to
/// handleTokenKey, so that handler may receive null.
/// </summary>
public class KeyActionController : ActionController {
    public void handleAction (Action action, Control target) { 
        KeyAction keyAction = action as KeyAction;
        if (keyAction != null) {
            ControlKey controlKey = keyAction.key as ControlKey;
            if (controlKey != null) {
                handleControlKey (controlKey, keyAction, target); return;
            }
            TokenKey tokenKey = keyAction.key as TokenKey;
            handleTokenKey (tokenKey, keyAction, target); return;
        }
    }

    public virtual void handleTokenKey (TokenKey tkey, KeyAction kaction, Control target) { }

    /// <summary>
    /// Compares the key against the static ControlKey instances by reference. An unlisted key trips
    /// a debug assertion and calls no handler.
    /// </summary>
    public virtual void handleControlKey (ControlKey key, KeyAction kaction, Control target) {
        if (key == ControlKey.ShiftLeftKey) {
            handleShiftLeftKey (kaction, target); return;
        } else if (key == ControlKey.ShiftRightKey) {
            handleShiftRightKey (kaction, target); return;
        } else if (key == ControlKey.NewLineKey) {
            handleNewLineKey (kaction, target); return;
        } else if (key == ControlKey.DeleteLineKey) {
            handleDeleteLineKey (kaction, target); return;
        } else if (key == ControlKey.BackspaceKey) {
            handleBackspaceKey (kaction, target); return;
        } else if (key == ControlKey.UndoKey) {
            handleUndoKey (kaction, target); return;
        } else  if (key == ControlKey.RedoKey) {
            handleRedoKey (kaction, target); return;
        } else  if (key == ControlKey.RequestSolveKey) {
            handleRequestSolveKey (kaction, target); return;
        } else  if (key == ControlKey.RequestAuxKeyboardKey) {
            handleRequestAuxKeyboardKey (kaction, target); return;
        } else {
            Assert.DebugFalse (); return;
        }
    }

    /// <summary>
    /// The default handlers do nothing and leave the action neither done nor failed, so a subclass
    /// overrides only the keys it handles.
    /// </summary>
    public virtual void handleShiftLeftKey (KeyAction kaction, Control target) { }

    public virtual void handleShiftRightKey (KeyAction kaction, Control target) { }

    public virtual void handleBackspaceKey (KeyAction kaction, Control target) { }

    public virtual void handleNewLineKey (KeyAction kaction, Control target) { }

    public virtual void handleDeleteLineKey (KeyAction kaction, Control target) { }

    public virtual void handleUndoKey (KeyAction kaction, Control target) { }

    public virtual void handleRedoKey (KeyAction kaction, Control target) { }

    public virtual void handleRequestSolveKey (KeyAction kaction, Control target) { }

    public virtual void handleRequestAuxKeyboardKey (KeyAction kaction, Control target) { }
}

//-------------------------------------------------------
// Touch Controls

public class EditTouchControl : ViewTouchControl {
    /// <summary>
    /// Passes null to ViewTouchControl. Of the touch controls below, only the term run one adds
    /// behaviour.
    /// </summary>
    public EditTouchControl () :  base (null) { }
}

public class EditLineContainerTouchCountrol : EditTouchControl {
    public EditLineContainerTouchCountrol():base() { }
}

public class EditLineTouchCountrol : EditTouchControl {
    public EditLineTouchCountrol ():base() { }
}

public class EditTermRunTouchCountrol : EditTouchControl {
    public EditTermRunTouchCountrol() :  base() { }

    protected override void handleTouchPressEvent (Position position, TouchPressEvent touchPressEvent)  {
        base.handleTouchPressEvent (position, touchPressEvent);
    }

    /// <summary>
    /// Acts only in the bubble phase. It moves the cursor to the term boundary nearest the touch x,
    /// where a term boundary is the right edge of a term, or the run start at x = 0. Example: right
    /// edges at 10, 20 and 30 with a touch at x = 22 give distances 12, 2 and 8, so minPos is 1 and
    /// the cursor goes to index 2. A touch at x = 3 beats every right edge, so minPos stays -1 and
    /// the cursor goes to index 0.
    /// </summary>
    protected override void handleTouchReleaseEvent (Position position, TouchReleaseEvent touchReleaseEvent) {
        if (touchReleaseEvent.phase == Event.Phase.bubble) {
            if (this.thisView is EditTermRun.__View) {
                EditTermRun.__View view = (EditTermRun.__View)this.thisView;
                EditTermRun termRun = view.run;
                EditorWindow editor = termRun.editor;
                if (editor != null) {
                    EditorPane editorPane = editor.editorPane;
                    // Starts from the distance to x = 0, which stands for the slot before the
                    // first term. minPos = -1 encodes that slot.
                    double minDist = Math.Abs (position.x);
                    int minPos = -1;
                    List<EditTerm> terms = termRun.childTerms;
                    for (int ix = 0; ix < terms.Count; ix++) {
                        EditTerm term = terms [ix];
                        View termView = editorPane.viewFor (term);
                        if (termView != null) {
                            // Terms whose view is missing or unlaid out are skipped, so they can
                            // never be chosen.
                            Position? termPos = termView.layoutable.getPosition ();
                            Size? termSize = termView.layoutable.getSize ();
                            if (termPos.HasValue && termSize.HasValue) {
                                double dist = Math.Abs (termPos.Value.x + termSize.Value.width - position.x);
                                if (dist < minDist) {
                                    minDist = dist;
                                    minPos = ix;
                                }
                            }
                        }
                    }
                    // minPos + 1 turns "after term ix" into the inBetween cursor index.
                    editor.cursor.setPosition (new Cursor.Position (termRun, minPos + 1, Cursor.Position.Part.inBetween, false), true);
                    touchReleaseEvent.setDone (); return;
                }
            }
            // Reached when the view is not a term run view or the run has no editor. The event is
            // then not marked done.
            Assert.DebugFalse ();
        }
    }

    protected override void handleTouchMoveEvent (Position position, TouchMoveEvent touchMoveEvent) {
        base.handleTouchMoveEvent (position, touchMoveEvent);
    }
}

//---------------------------------------------------------
// EditLineContainer
//  List of EditLine's

public class EditLineContainer : Model, Control, TouchControl, ActionControl {
    /// <summary>
    /// Created on first access and kept afterwards, so each container dispatches through one
    /// dispatcher.
    /// </summary>
    private Event.Dispatcher __dispatcher;
    public Event.Dispatcher dispatcher {
        get {
            if (this.__dispatcher == null) {
                this.__dispatcher = new Event.Dispatcher (this);
            }
            return this.__dispatcher;
        }
    }
    public bool dispatchEvent (Event evt, Control caller = null) {
        return this.dispatcher.dispatchEvent (evt, caller);
    }

    public bool bubbleEventSelf (Event evt) {
        return this.dispatcher.bubbleEventSelf (evt);
    }

    public void handleAction (Action action) {
        ActionController actionController = this.actionController;
        if (actionController != null) {
            actionController.handleAction (action, this);
        }
    }

    public Control thisControl { get {
            return this;
        }
    }
    /// <summary>
    /// The container is the top of the control chain, so bubbling ends here.
    /// </summary>
    public Control parentControl {
        get {
            return null;
        }
    }
    /// <summary>
    /// Built fresh from the current lines on each access.
    /// </summary>
    public List<Control> childControls {
        get {
            return this.lines.Map<EditLine, Control>( (EditLine l) => {
                    return l;
                });
        }
    }

    /// <summary>
    /// Every container shares the one static controller below.
    /// </summary>
    public ActionController actionController { get {
            return EditLineContainer.__keyActionController;
        }
    }

    public virtual void handleTouchEvent (TouchEvent touchEvent) {
        Assert.TBD (false);
    }

    // ---------------------------------------------
    // FrameView

    public FrameView frameView { get; private set; } = null;

    public readonly EditorWindow editor;

    public EditLineContainer (EditorWindow editor) : base () {
        this.editor = editor;
    }

    /// <summary>
    /// Returns false before createViewFrame has run. Otherwise it invalidates the frame, the layout
    /// of each direct child, and then the display tree.
    /// </summary>
    public bool invalidateFrameView () {
        FrameView frameView = this.frameView;
        if (frameView != null) {
            frameView.layoutable.invalidate ();
            foreach (View child in frameView.children) {
                child.layoutable.invalidateLayout ();
            }
            frameView.invalidateDisplayTree ();
            return true;
        }
        return false;
    }

    public override View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        // The frame may be created only once per container, and only for a view model of this
        // container that has no view yet.
        Assert.Debug (this.frameView == null && viewModel.view == null && viewModel.model == this);
        this.frameView = new FrameView (this, viewModel);
        return this.frameView;
    }

    public override List<ValueTuple<View,View,List<ViewModel>>> getArgContainers (ViewModel viewModel, List<ViewModel> args) {
        // The lines' views are placed into the single LinesView child. Any other frame shape
        // asserts and yields null.
        if (viewModel.view is FrameView && ((FrameView)(viewModel.view)).childCount == 1 && ((FrameView)(viewModel.view))[0] is LinesView) {
            return new List<(View,View,List<ViewModel>)> () { ((View)((FrameView)(viewModel.view))[0], null, args) };
        }
        Assert.DebugFalse ();
        return null;
    }

    private static __KeyActionController __keyActionController = new __KeyActionController ();
    private class __KeyActionController : KeyActionController {
        /// <summary>
        /// Inserts an empty line after the active line and puts the cursor at its start. The line
        /// is added to the model and the pane before the cursor is set on its run. Without an
        /// active line, it asserts and leaves the action unmarked.
        /// </summary>
        public override void handleNewLineKey (KeyAction kaction, Control target) { 
            if (target is EditLineContainer) {
                EditLineContainer lineContainer = target as EditLineContainer;
                EditLine curLine = lineContainer.activeLine;
                if (curLine != null) {
                    EditLine nline = new EditLine (lineContainer);
                    lineContainer.addNewLine (nline, curLine);

                    lineContainer.setCursorLine (nline);
                    lineContainer.editor.history.recordAddLine (nline);
                    kaction.setDone (); return;
                }
                Assert.DebugFalse (); return;
            }
            Assert.DebugFalse (); return;
        }

        /// <summary>
        /// Handles three cases. An empty line is removed when other lines exist. A non-empty line
        /// has its terms cleared. An empty line that is the only line makes the action fail.
        /// </summary>
        public override void handleDeleteLineKey (KeyAction kaction, Control target) { 
            if (target is EditLineContainer) {
                EditLineContainer lineContainer = target as EditLineContainer;
                EditLine curLine = lineContainer.activeLine;
                if (curLine != null) {
                    EditTermRun curLineRun = curLine.lineRun;
                    List<EditTerm> curTerms = curLineRun.childTerms;
                    List<EditLine> lines = lineContainer.lines;
                    if (lines.Count > 1 && curTerms.IsEmpty ()) {
                        // Example with lines A, B and C. An empty C is the last line, so the
                        // cursor goes to the end of B. An empty B moves the cursor to the start of
                        // C.
                        bool shiftMode = curLine == lines.Last ();
                        // The neighbour is found before deleteLine, because removal shifts the
                        // indices.
                        EditLine nline = shiftMode ? lines [lines.IndexOf (curLine) - 1] : lines [lines.IndexOf (curLine) + 1];
                        lineContainer.deleteLine (curLine);
                        lineContainer.setCursorLine (nline, shiftMode);
                        lineContainer.editor.history.recordDeleteLine (curLine, shiftMode);
                        kaction.setDone (); return;
                    }
                    if (curTerms.NonEmpty ()) {
                        curLineRun.clearTerms ();
                        // After clearing, the cursor sits at index 0 of the same run.
                        lineContainer.cursor.setPosition (new Cursor.Position (curLineRun, 0, Cursor.Position.Part.inBetween, false), false);
                        lineContainer.editor.history.recordClearTerms (curTerms);
                        kaction.setDone (); return;
                    }
                    kaction.setFailed (); return;
                }
                Assert.DebugFalse (); return;
            }
            Assert.DebugFalse (); return;
        }

        public override void handleShiftLeftKey (KeyAction kaction, Control target) {
            if (target is EditLineContainer) {
                EditLineContainer lineContainer = target as EditLineContainer;
                // Only the bubble phase acts. Intrinsic or capture delivery trips an assertion,
                // and any other phase is ignored.
                switch (kaction.phase) {
                case Event.Phase.intrinsic:
                case Event.Phase.capture:
                    Assert.DebugFalse ();
                    return;
                case Event.Phase.bubble:
                    // Experiments show that LineContainer can actually get the bubble.
                    break;
                default:
                    return;
                }

                List<EditLine> lines = lineContainer.lines;
                // lastControl is the line the action bubbled up from.
                if (kaction.lastControl is EditLine) {
                    EditLine curLine = kaction.lastControl as EditLine;
                    int i = lines.IndexOf (curLine);
                    if (i > 0) {
                        lineContainer.dispatcher.captureEventReverse (kaction, lines [i - 1]);
                        return;
                    } else if (i == 0) {
                        kaction.setFailed ();
                        return;
                    }
                    Assert.DebugFalse ();
                    return;
                }
                Assert.DebugFalse ();
                return;
            }
            Assert.DebugFalse ();
        }

        public override void handleShiftRightKey (KeyAction kaction, Control target) { 
            if (target is EditLineContainer) {
                EditLineContainer lineContainer = target as EditLineContainer;
                switch (kaction.phase) {
                case Event.Phase.intrinsic:
                case Event.Phase.capture:
                    Assert.DebugFalse ();
                    return;
                case Event.Phase.bubble:
                    // Experiments show that LineContainer can actually get the bubble.
                    break;
                default:
                    return;
                }

                List<EditLine> lines = lineContainer.lines;
                if (kaction.lastControl is EditLine) {
                    EditLine curLine = kaction.lastControl as EditLine;
                    int i = lines.IndexOf (curLine);
                    // The last line is tested first, so the move fails there before any forward
                    // capture.
                    if (i == lines.Count - 1) {
                        kaction.setFailed ();
                        return;
                    }
                    if (i >= 0) {
                        // Sends the action into the next line by a forward capture, mirroring
                        // shift-left.
                        lineContainer.dispatcher.captureEventForward (kaction, lines [i + 1]);
                        return;
                    }
                    Assert.DebugFalse ();
                    return;
                }
                Assert.DebugFalse ();
                return;
            }
            Assert.DebugFalse ();
        }
    }

    // ---------------------------------------------
    // View

    public class FrameView : View {
        /// <summary>
        /// Wraps exactly one LinesView. The LinesView is created in the constructor with a padding
        /// spec and stored so the composer can reach it.
        /// </summary>
        public readonly EditLineContainer lineContainer;
        private LinesView __linesView;
        public FrameView (EditLineContainer lineContainer, ViewModel vmodel) : base (lineContainer.editor.editorPane, vmodel, __composer, null, null, new EditLineContainerTouchCountrol ()) {
            this.lineContainer = lineContainer;
            LinesView linesView = new LinesView (lineContainer, this.viewModel);
            linesView.layoutable.setPaddingSpec (Padding.Spec.make (0, 0.5, 0, 0.5));
            this.addChild (new View [] { linesView });
            this.__linesView = linesView;
        }

        public LinesView linesView { get { return this.__linesView; } }

        private static __Composer __composer = new __Composer ();
        private class __Composer : Composer {
            /// <summary>
            /// Halves the padding on phones. Example: fontSize 16 gives 8 on a phone and 16
            /// elsewhere.
            /// </summary>
            private double sidePadding (double f) {
                return Platform.formFactor.isPhone ? f * 0.5 : f;
            }
        
            public override void measureAutoSize (Layout.Context context, Layoutable target) {
                if (target.source is FrameView) {
                    FrameView frameView = (FrameView)target.source;
                    double maxWidth = 0;
                    double? widthBound = frameView.widthBound;
                    if (widthBound.HasValue) {
                        maxWidth = widthBound.Value - frameView.padding.leftRight;
                    } else {
                        // Without a width bound, maxWidth stays 0 and the content alone sets the
                        // width.
                        Assert.DebugFalse ();
                    }
                    double fontSize = context.fontSize;
                    double paddingSize = this.sidePadding (fontSize);
                    // Adds sidePadding on every side, plus one extra fontSize on the third Padding
                    // argument.
                    Size pureContentSize = frameView.linesView.size + new Padding (paddingSize, paddingSize, paddingSize + fontSize, paddingSize);

                    double minHeight = frameView.lineContainer.editor.hostWidget.minViewPortHeight;
                    Size measuredFrameSize = new Size (Math.Max (maxWidth, pureContentSize.width),
                                                       Math.Max (pureContentSize.height, minHeight));
                    target.applyContentMeasure (context, measuredFrameSize, default (Margin), frameView.font, fontSize * 0.5, -1E7);
                    return;
                }
                Assert.DebugFalse ();
            }

            /// <summary>
            /// Centres the lines vertically, then centres them horizontally only when they fit with
            /// padding on both sides. Example: maxWidth 380, width 300 and padding 16 give 332 &lt;
            /// 380, so x = 40. A width of 360 gives 392, so x = 16.
            /// </summary>
            public override void composeAutoParts (Layout.Context context, Layoutable target) {
                if (target.source is FrameView) {
                    FrameView frameView = (FrameView)target.source;
                    double maxWidth = 0;
                    double? widthBound = frameView.widthBound;
                    if (widthBound.HasValue) {
                        maxWidth = widthBound.Value - frameView.padding.leftRight;
                    } else {
                        Assert.DebugFalse ();
                    }
                    double fontSize = context.fontSize;
                    double paddingSize = this.sidePadding (fontSize);
                    double vshift = 0.5 * (frameView.height - frameView.linesView.height);
                    if (paddingSize + frameView.linesView.width + paddingSize < maxWidth) {
                        // center align lines
                        frameView.layoutable.setChildPosition (frameView.linesView.layoutable, 0.5 * (maxWidth - frameView.linesView.width), vshift);
                    } else {
                        // left indent lines
                        frameView.layoutable.setChildPosition (frameView.linesView.layoutable, paddingSize, vshift);
                    }
                    return;
                }
                Assert.DebugFalse ();
            }
        }
    }

    // ---------------------------------------------
    // LinesView

    public class LinesView : View {
        public readonly EditLineContainer lineContainer;
        /// <summary>
        /// Stacks the line views vertically, centred, and has no touch control of its own.
        /// </summary>
        public LinesView (EditLineContainer lineContainer, ViewModel vmodel) : base (lineContainer.editor.editorPane, vmodel, Composer.verticalComposer_center, null, null, null) {
            this.lineContainer = lineContainer;
        }
    }

    //== Control Operations ==

    public Cursor cursor { get {
            return this.editor.cursor;
        }
    }

    /// <summary>
    /// An out-of-range index trips an assertion and leaves the cursor where it was.
    /// </summary>
    public void setCursorAtLine (int n, bool atLineEnd = false) {
        EditLine l = this.line (n);
        if (l != null) {
            this.setCursorLine (l, atLineEnd);
            return;
        }
        Assert.DebugFalse ();
    }

    /// <summary>
    /// atLineEnd places the cursor after the last term (index termCount) rather than at index 0.
    /// </summary>
    public void setCursorLine (EditLine l, bool atLineEnd = false){
        this.cursor.setPosition (new Cursor.Position (l.lineRun,
                                                    atLineEnd ? l.lineRun.termCount : 0,
                                                    Cursor.Position.Part.inBetween, false), false);
    }

    //== EditLine Operations ==

    public List<EditLine> lines {
        // Filters childList to EditLine in child order and returns a new list on each call.
        // Indices taken from it are valid only until lines are added or removed.
        get {
            return
                (from Model c in this.childList 
                 where c is EditLine
                 select c as EditLine).ToList ();
        }
    }
    public int lineCount { get { return this.lines.Count; } }
    
    /// <returns>null if there are no lines.</returns>
    public EditLine activeLine {
        // The active line is the one holding the cursor's run. It is null while the cursor has no
        // position.
        get {
            if (this.cursor.position.HasValue) {
                return this.cursor.position.Value.run.line;
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// Returns null for n below 0 or at or past the line count.
    /// </summary>
    public EditLine line (int n) {
        List<EditLine> lst = this.lines;
        if (0 <= n && n < lst.Count) {
            return lst [n];
        } else {
            return null;
        }
    }

    /// <summary>
    /// Changes the model tree and the editor pane in the same way, so their line order stays
    /// matched.
    /// </summary>
    public void addNewLine (EditLine nline, EditLine fromLine, bool after = true) {
        if (after) {
            this.addChildAfter (nline, fromLine);
            this.editor.editorPane.addChildModelAfter (this, nline, fromLine);
        } else {
            this.addChildBefore (nline, fromLine);
            this.editor.editorPane.addChildModelBefore (this, nline, fromLine);
        }
    }

    /// <summary>
    /// A line that is not a child trips an assertion and returns false, with nothing changed.
    /// </summary>
    public bool deleteLine (EditLine l) {
        if (this.lines.Contains (l)) {
            this.removeChild (l);
            this.editor.editorPane.removeChildModel (this, l);
            return true;
        }
        Assert.DebugFalse (); return false;
    }

    /// <summary>
    /// Returns false for an empty list or when no line is active. The first expression fills the
    /// active line if it is empty, and otherwise goes into a new line after it. Each further
    /// expression gets a new line after the last one inserted. Example: three expressions and a
    /// non-empty active line give three new lines, and history is told the first line was not
    /// reused.
    /// </summary>
    public bool insertTemplate (List<Expression> templateExprs) {
        if (templateExprs.Count >= 1 && this.activeLine != null) {
            Expression templateExpr = templateExprs.Head ();
            List<Expression> templateRests = templateExprs.Tail ();

            EditLine fromLine = this.activeLine;
            List<EditLine> lines = new List<EditLine> ();
            var historyAppliedKeys = new List<Key> ();
            if (fromLine.lineRun.childTerms.IsEmpty ()) {
                fromLine.lineRun.insertTerms (templateExpr.editTerms, 0);
                lines.Add (fromLine);
            } else {
                EditLine nline = new EditLine (this, templateExpr.editTerms);
                this.addNewLine (nline, fromLine, true);
                lines.Add (nline);
            }
            // Collects the token keys of all inserted terms. They are de-duplicated and offered to
            // the host widget as option keys.
            historyAppliedKeys.AddRange (templateExpr.editTerms.Map (t => t.tokenKey));

            foreach (Expression rest in templateRests) {
                EditLine nline = new EditLine (this, rest.editTerms);
                this.addNewLine (nline, lines.Last (), true);
                lines.Add (nline);
                historyAppliedKeys.AddRange (rest.editTerms.Map (t => t.tokenKey));
            }

            EditLine firstLine = lines.Head ();
            // The cursor goes to the start of the first inserted line, not the last.
            this.setCursorLine (firstLine, false);
            this.editor.history.recordApplyTemplate (lines, firstLine == fromLine);

            this.editor.hostWidget.addOptionKeys (historyAppliedKeys.FilterUnique ());
            return true;
        }
        return false;
    }

    /// <returns>null if no phrase is edited.</returns>
    public List<Phrase> getEditedPhrases () {
        // Asks each line in order and keeps only lines that return a phrase. It returns null
        // rather than an empty list when none do.
        List<Phrase> phrases = new List<Phrase> ();
        foreach (EditLine line in this.lines) {
            // whether edited
            Phrase phrase = line.getEditedPhrase ();
            if (phrase != null) {
                phrases.Add (phrase);
            }            
        }
        if (phrases.NonEmpty ()) {
            return phrases;
        }
        return null;
    }
}

//---------------------------------------------------------
// EditLine

// List of edited mathematical expressions or phrases showing problem or solution

public class EditLine : Model, Control, TouchControl, ActionControl {
    /// <summary>
    /// Created on first access, one per line.
    /// </summary>
    private Event.Dispatcher __dispatcher;
    public readonly EditLineContainer lineContainer;
    public readonly EditTermRun lineRun;
    protected Event.Dispatcher dispatcher {
        get {
            if (this.__dispatcher == null) {
                this.__dispatcher = new Event.Dispatcher (this);
            }
            return this.__dispatcher;
        }
    }
    public bool dispatchEvent (Event evt, Control caller = null) {
        return this.dispatcher.dispatchEvent (evt, caller);
    }

    public bool bubbleEventSelf (Event evt) {
        return this.dispatcher.bubbleEventSelf (evt);
    }

    public void handleAction (Action action) {
        ActionController actionController = this.actionController;
        if (actionController != null) {
            actionController.handleAction (action, this);
        }
    }

    public Control thisControl { get {
            return this;
        }
    }
    public Control parentControl {
        get {
            return this.lineContainer;
        }
    }

    public List<Control> childControls {
        get {
            // A line's only child control is its root run.
            return new List<Control> () { this.lineRun };
        }
    }

    public ActionController actionController { get {
            // Each access builds a new controller that overrides no handler, so control keys reach
            // only the base no-op handlers.
            return EditLine.__keyActionController;
        }
    }

    public void handleTouchEvent (TouchEvent touchEvent) {
        Assert.TBD (false);
    }

    /// <summary>
    /// The run is added as a child only if it is not one already, so the run is never added twice.
    /// </summary>
    public EditLine (EditLineContainer lineContainer, EditTermRun lineRun) : base () {
        this.lineContainer = lineContainer;
        this.lineRun = lineRun;

        if (!this.hasChild (lineRun)) {
            this.addChild (lineRun);
        }
    }

    /// <summary>
    /// Null terms give a line with an empty root run.
    /// </summary>
    public EditLine (EditLineContainer lineContainer, List<EditTerm> terms = null) : this (lineContainer, EditTermRun.make (terms == null ? new List<EditTerm> () : terms)) {}

    public EditorWindow editor { get { return  this.lineContainer.editor; } }

    public override View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        Assert.Debug (viewModel.view == null && viewModel.model == this);
        __View view = new __View (this, viewModel);
        view.layoutable.setPaddingSpec (Padding.Spec.make (0.4, 0.2, 0.4, 0.3));
        view.layoutable.setMarginSpec (Margin.Spec.em (0, 0.3, 0, 0.3));
        // Sets the minimum width from the device portrait width: 70% on a phone and 60% otherwise.
        // Example: width 400 gives 280 on a phone and 240 elsewhere.
        if (Device.isPhone) {
            view.layoutable.minSizeSpec = new Size.Spec (Device.portraitSize.width * 0.7, 0);
        } else {
            view.layoutable.minSizeSpec = new Size.Spec (Device.portraitSize.width * 0.6, 0);
        }
        view.getStyleSpec ().borderStyles.Add (Border.makeBottom (new StyleSpec.LineStyle (1.0, StyleSpec.Color.LighterGray)));
        return view;
    }

    public Phrase getEditedPhrase () {
        // An empty line yields null. Otherwise the phrase state of each descendant run, and the
        // parseable state of each run group's token, is reset before the root run's phrase is
        // read.
        if (this.lineRun.childTerms.NonEmpty ()) {
            foreach (Model descend in this.descendents) {
                if (descend is EditTermRun) {
                    ((EditTermRun)descend).resetPhrase ();
                } else if (descend is EditRunGroup) {
                    ((EditRunGroup)descend).runGroupToken.resetParseable ();
                }
            }
            
            Phrase linePhrase = this.lineRun.phrase;
            // An EmptyPhrase is returned as it is. Any other phrase is wrapped in a one-element
            // ExpressionList.
            if (linePhrase is EmptyPhrase) {
                return (EmptyPhrase)linePhrase;
            }
            return new Phrase.ExpressionList (new List<Phrase> () { linePhrase });
        }
        return null;
    }

    private static __KeyActionController __keyActionController { get {
            return new __KeyActionController ();
        }
    }

    private class __KeyActionController : KeyActionController {
        public __KeyActionController () : base () {}
    }

    private class __View : View {
        EditLine line;
        public __View (EditLine line, ViewModel vmodel) : base (line.lineContainer.editor.editorPane, vmodel, __composer, null, null, new EditLineTouchCountrol ()) { this.line = line; }

        private static __Composer __composer = new __Composer ();
        private class __Composer : VerticalComposer {
            public __Composer () : base (Composer.AlignSpec.Align.alignCenter) {}

            /// <summary>
            /// Uses the view's single auto-positioned part as the centerline and asserts that there
            /// is exactly one.
            /// </summary>
            public override Layoutable centerlinePart (Layoutable target) {
                var me = target.source as __View;
                Assert.Debug (me != null);
                List<Layoutable> hArgs = me.layoutable.autoPositionParts;
                Assert.Debug (hArgs.Count == 1);
                Layoutable arg0 = hArgs [0];
                Assert.Debug (arg0 != null);
                return arg0;
            }
        }
    }
}

//-----------------------------------------------------------
// EditModel

public class EditModel : Model, Control, TouchControl, ActionControl {
    /// <summary>
    /// Created on first access, one per model.
    /// </summary>
    private Event.Dispatcher __dispatcher;
    protected EditModel (int modelId = 0, ViewBuilder viewBuilder = null) : base (modelId, viewBuilder) { }

    protected Event.Dispatcher dispatcher {
        get {
            if (this.__dispatcher == null) {
                this.__dispatcher = new Event.Dispatcher (this);
            }
            return this.__dispatcher;
        }
    }
    public bool dispatchEvent (Event evt, Control caller = null) {
        return this.dispatcher.dispatchEvent (evt, caller);
    }

    public bool bubbleEventSelf (Event evt) {
        // Always returns false, unlike EditLine and EditLineContainer, which bubble through their
        // dispatcher.
        return false;
    }

    public Control parentControl {
        // EditLine and EditLineContainer implements Control self so that parent Control is also defined.
        get {
            // Returns null when the parent model is not a Control.
            return this.parent is Control ? (Control)this.parent : null;
        }
    }
    public List<Control> childControls {
        get {
            // Includes only child models that are Controls, in child order.
            return
                (from Model c in this.childList
                 where c is Control
                 select c as Control).ToList ();
        }
    }

    /// <summary>
    /// A term has no controller unless a subclass supplies one.
    /// </summary>
    public virtual ActionController actionController { get { return null; } }

    public virtual void handleTouchEvent (TouchEvent touchEvent) {
        Assert.AbstractMethod();
    }

    public virtual void handleAction (Action action) {
        Assert.AbstractMethod ();
    }

    /// <summary>
    /// Found through the enclosing line's container. It is null when the model is not under a line,
    /// and each access walks the ancestors again.
    /// </summary>
    public EditorWindow editor { get {
            return this.getEditor ();
        }
    }

    private EditorWindow getEditor () {
        if (this.lineContainer != null) {
            return this.lineContainer.editor;
        }
        return null;
    }
    
    public EditLineContainer lineContainer { get {
            return this.getLineContainer ();
        }
    }

    private EditLineContainer getLineContainer () {
        if (this.line != null) {
            return this.line.lineContainer;
        }
        return null;
    }

    public EditLine line { get {
            return this.getLine ();
        }
    }
    
    private EditLine getLine () {
        // Takes the first ancestor that is an EditLine, searching from the model outward.
        Model ancestorLine = this.ancestors (true).Find (x => x is EditLine);
        if (ancestorLine != null) {
            return ancestorLine as EditLine;
        }
        return null;
    }
}

//-----------------------------------------------------------
// EditTerm

public class EditTerm : EditModel {
    /// <summary>
    /// The key this term was created from. apply chooses the subclass by this key's type.
    /// </summary>
    public readonly TokenKey tokenKey;
    protected EditTerm (TokenKey tokenKey, ViewBuilder viewBuilder = null) : base (0, viewBuilder) {
        this.tokenKey = tokenKey;
    }

    public virtual Token token { get { Assert.AbstractMethod (); return null; } }

    /// <summary>
    /// By default a term stands for its single key.
    /// </summary>
    public virtual List<TokenKey> tokenKeys { get { return new List<TokenKey> () { this.tokenKey }; } }

    public EditTermRun termRun {
        get {
            return this.getTermRun ();
        }
    }

    protected EditTermRun getTermRun () {
        // The first EditTermRun found among the ancestors, or null.
        EditTermRun ancestorLine = this.ancestors (true).Find (a => a is EditTermRun) as EditTermRun;
        if (ancestorLine != null) {
            return ancestorLine;
        }
        return null;
    }

    /// <summary>
    /// Returns null unless a subclass overrides it.
    /// </summary>
    public virtual EditTermRun initialCursorHolder () {
        return null;
    }

    public static bool startWithDigitTerm (List<EditTerm> aterms) {
        // Flattens nested terms first, so a leading group is looked through to its first key term.
        // It is false when that first item is not a key term.
        EditKeyTerm keyExpr = EditTermRun.flatten (aterms).Head () as EditKeyTerm;
        if (keyExpr != null) {
            return keyExpr.tokenKey is DigitKey;
        }
        return false;
    }

    public static bool startWithMinusTerm (List<EditTerm> aterms) {
        EditKeyTerm keyExpr = EditTermRun.flatten (aterms).Head () as EditKeyTerm;
        if (keyExpr != null) {
            // Compares by reference with the shared MathKey.MinusKey instance.
            return keyExpr.tokenKey == MathKey.MinusKey;
        }
        return false;
    }

    public static bool isMinusTerm (EditTerm aterm) {
        return aterm is EditKeyTerm && ((EditKeyTerm)aterm).tokenKey == MathKey.MinusKey;
    }
}

//---------------------------
public class EditKeyTerm : EditTerm {
    public EditKeyTerm (TokenKey tokenKey) : base (tokenKey) { }

    /// <summary>
    /// Sealed, so every key term view comes from createView and has touch disabled.
    /// </summary>
    public override sealed View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        View view = this.createView (viewModel);
        view.disableTouch ();
        return view;
    }

    protected virtual View createView (ViewModel viewModel) {
        Assert.AbstractMethod ();
        return new View (viewModel.viewPane, viewModel);
    }
    
    public static EditKeyTerm apply (TokenKey tokenKey) {
        // Picks the term class by the key's runtime type, and the first matching case wins. An
        // unmatched key trips an assertion and falls back to a plain EditKeyTerm, whose createView
        // also asserts.
        switch (tokenKey) {
        case DigitKey key:
            return new EditDigitTerm (key);
        case AlphabetKey key:
            return new EditAlphabetTerm (key);
        case SymbolKey key:
            return new EditSymbolTerm (key);
        case PunctuatioKey key:
            return new EditPunctuationTerm (key);
        case PhraseKey key:
            return new EditPhraseTerm (key);
        case MathKey key:
            return new EditMathTerm (key);
        default:
            Assert.DebugFalse ();
            return new EditKeyTerm (tokenKey);
        }
    }
}

//-----------------------------
public class EditDigitTerm : EditKeyTerm {
    /// <summary>
    /// The token is created in the constructor and holds this term, so each digit term owns one
    /// DigitToken.
    /// </summary>
    public readonly DigitKey digitKey;
    public EditDigitTerm (DigitKey digitKey) : base (digitKey) {
        this.digitKey = digitKey;
        this.__token = new DigitToken (this);
    }

    private DigitToken __token;
    public override Token token { get { return this.__token; } }

    protected override View createView (ViewModel vmodel) {
        return new DigitView (vmodel, this.digitKey.digit);
    }
}

/// <summary>
/// Same pattern as the digit term, with an AlphabetToken and a character variable view.
/// </summary>
public class EditAlphabetTerm : EditKeyTerm {
    public readonly AlphabetKey alphabetKey;
    public EditAlphabetTerm (AlphabetKey alphabetKey) : base (alphabetKey) {
        this.alphabetKey = alphabetKey;
        this.__token = new AlphabetToken (this);
    }

    private AlphabetToken __token;
    public override Token token { get { return this.__token; } }

    protected override View createView (ViewModel vmodel) {
        return ExpressionView.charVar (vmodel, this.alphabetKey.character, null);
    }
}

/// <summary>
/// Same pattern, with a SymbolToken and a symbol variable view.
/// </summary>
public class EditSymbolTerm : EditKeyTerm {
    public readonly SymbolKey symbolKey;
    public EditSymbolTerm (SymbolKey symbolKey) : base (symbolKey) {
        this.symbolKey = symbolKey;
        this.__token = new SymbolToken (this);
    }

    private SymbolToken __token;
    public override Token token { get { return this.__token; } }

    protected override View createView (ViewModel vmodel) {
        return ExpressionView.symbolVar (vmodel, this.symbolKey.symbol, null);
    }
}

}
