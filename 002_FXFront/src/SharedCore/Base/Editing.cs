/*
 * Defines editable math structures (power, fraction, root, scripts, log, limit, differentials,
 * integral and matrix), each a group whose children are term runs. Every subclass hands a MathKey,
 * and usually a shared static view builder, to EditRunGroup. Its constructor adds its runs as
 * children in a fixed order, and it names the run that first receives the cursor. EditRunGroup
 * builds its token lazily and reports its own key merged with its child runs' keys. One static key
 * controller, shared by every group, steps shift-left and shift-right actions between neighbouring
 * child runs during the capture and bubble phases. EditPower also builds a filler base view that
 * copies the height and centerline of the term before the power.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
// MARK: - EditRunGroup

public class EditRunGroup : EditTerm
{
    public readonly MathKey mathTokenKey;

    /// <summary>
    /// Cache for runGroupToken. It is filled on the first read and returned from then on, so the
    /// token reflects the group as it was at that first read.
    /// </summary>
    private RunGroupToken __runGroupToken;

	protected EditRunGroup(MathKey mathTokenKey, ViewBuilder viewBuilder = null) : base(mathTokenKey, viewBuilder)
	{
        this.mathTokenKey = mathTokenKey;
    }

    public RunGroupToken runGroupToken
    {
        get
        {
            if (__runGroupToken == null)
            {
                __runGroupToken = RunGroupToken.apply(this);
            }
            return __runGroupToken;
        }
    }

    /// <summary>
    /// Returns the same cached RunGroupToken, so token and runGroupToken always give one object.
    /// </summary>
    public override Token token { get { return runGroupToken; } }

    /// <summary>
    /// Only term runs are valid children, which childRuns and the key handlers depend on when they
    /// treat every child as an EditTermRun.
    /// </summary>
    public override bool validNode(Model c) { return c is EditTermRun;  }

    /// <summary>
    /// Keeps child order, which the key handlers use to find the run before or after the one an
    /// action returns from.
    /// </summary>
    public List<EditTermRun> childRuns
    {
        get { return childList.Map(c => c as EditTermRun); }
    }

    public override List<TokenKey> tokenKeys
    {
        get
        {
            // The group's own key comes first, followed by every key of every child run, with
            // repeats filtered out; a key that appears in two runs, or that equals the group key,
            // is listed once.
            var resultKeys = new List<TokenKey>() { tokenKey };
            var flatListOfTermKeys = childRuns.FlatMap(c => c.tokenKeys);
            return resultKeys.Merge(flatListOfTermKeys).FilterUnique();
        }
    }

    /// <summary>
    /// Every instance returns the same static controller, so the controller keeps no per-group
    /// state and works only from the target it is given.
    /// </summary>
    public override ActionController actionController { get { return __keyActionController; } }

    // shared among all EditRunGroup
    private static __KeyActionController __keyActionController = new __KeyActionController();

    private class __KeyActionController : KeyActionController
    {
        /// <summary>
        /// In the capture phase the action goes to the children in reverse order, but only when
        /// there is at least one run; an empty group lets it pass. In the bubble phase, returning
        /// from a run, the action is captured again starting at the previous run, so it moves left
        /// one run at a time. Returning from the first run (index 0) ends it here. The target phase
        /// and a non-group target are not expected.
        /// </summary>
        public override void handleShiftLeftKey(KeyAction kaction, Control target)
        {
            if (target is EditRunGroup editGroup)
            {
                if (kaction.phase == Event.Phase.capture)
                {
                    if (editGroup.childRuns.NonEmpty())
                    {
                        editGroup.dispatcher.captureEventReverse(kaction);
                    }
                }
                else if (kaction.phase == Event.Phase.bubble)
                {
                    var runs = editGroup.childRuns;
                    if (kaction.lastControl is EditTermRun run)
                    {
                        // IndexOf gives -1 when the returning control is not one of this group's
                        // runs, and that case is treated as impossible.
                        var index = runs.IndexOf(run);
                        if (index > 0)
                        {
                            editGroup.dispatcher.captureEventReverse(kaction, runs[index - 1]);
                        }
                        else if (index == 0)
                        {
                            // nothing
                        }
                        else Assert.DebugFalse();
                    }
                    else Assert.DebugFalse();
                }
                else if (kaction.phase == Event.Phase.target)
                {
                    Assert.DebugFalse();
                }
            }
            else Assert.DebugFalse();
        }

        /// <summary>
        /// Mirror of the shift-left handler, moving right. For example, with three runs, returning
        /// from run 0 captures run 1, returning from run 1 captures run 2, and returning from run 2
        /// (the last) goes no further.
        /// </summary>
        public override void handleShiftRightKey(KeyAction kaction, Control target)
        {
            if (target is EditRunGroup editGroup)
            {
                if (kaction.phase == Event.Phase.capture)
                {
                    if (editGroup.childRuns.NonEmpty())
                    {
                        editGroup.dispatcher.captureEventForward(kaction);
                    }
                }
                else if (kaction.phase == Event.Phase.bubble)
                {
                    var runs = editGroup.childRuns;
                    if (kaction.lastControl is EditTermRun run)
                    {
                        var index = runs.IndexOf(run);
                        if (index == runs.Count - 1)
                        {
                            // nothing
                        }
                        else if (index >= 0)
                        {
                            editGroup.dispatcher.captureEvent(kaction, runs[index + 1]);
                        }
                        else Assert.DebugFalse();
                    }
                    else Assert.DebugFalse();
                }
                else if (kaction.phase == Event.Phase.target)
                {
                    Assert.DebugFalse();
                }
            }
            else Assert.DebugFalse();
        }
    }
}

// MARK: - EditScript

public class EditScript : EditRunGroup
{
    public readonly bool alignVertical; // left alignment when false

    public EditScript(MathKey tokenKey, bool alignVertical, ViewBuilder viewBuilder = null) : base(tokenKey, viewBuilder)
	{
        this.alignVertical = alignVertical;
    }
}

// MARK: - EditSubScript

public class EditSubScript : EditScript
{
    public EditSubScript(MathKey tokenKey, bool alignVertical, ViewBuilder viewBuilder = null) : base(tokenKey, alignVertical, viewBuilder)
    {
    }
}

// MARK: - EditSubSuperScript (integral/summation)

public class EditSubSuperScript : EditScript
{
    public EditSubSuperScript(MathKey tokenKey, bool alignVertical, ViewBuilder viewBuilder = null) : base(tokenKey, alignVertical, viewBuilder)
    {
    }
}

// MARK: - EditPower

public class EditPower : EditRunGroup
{
    /// <summary>
    /// The exponent run; it is also where the cursor starts.
    /// </summary>
    private EditTermRun powerRun;

	/// <summary>
	/// Uses a fresh empty run when none is given. The run is added only if it is not already a
	/// child, so passing an attached run does not duplicate it. No view builder is passed, because
	/// the views come from createViewFrame and getArgContainers.
	/// </summary>
	public EditPower(EditTermRun powerRun = null) : base (MathKey.PowerKey, null)
	{
        this.powerRun = powerRun != null ? powerRun : new EditTermRun();
        if (!hasChild(this.powerRun))
        {
            addChild(this.powerRun);
        }
	}

    public override EditTermRun initialCursorHolder() { return powerRun;  }

    public override bool validNode(Model c) { return c is EditTermRun; }

    /// <summary>
    /// Power view whose base area is filled by a __BaseView sized from the term before the power.
    /// </summary>
    public class __PowerView : PowerView
    {
        private EditPower editPower;

        public __PowerView(EditPower editPower, ViewModel vmodel) : base(vmodel)
        {
            this.editPower = editPower;
            touchPadding = Padding.Spec.touchPadding; // editable
        }

        /// <summary>
        /// Finds this view's layoutable in the row of term views and picks the one before it as the
        /// size source for the base filler. There is no source when the power comes first (index 0)
        /// or follows another power view, so the filler falls back to font-based sizing. For
        /// example, [x, power] uses x, and [power, power] gives the second power none. A view
        /// missing from the row (index -1) is not expected.
        /// </summary>
        public void synchBase(List<Layoutable> termViews)
        {
            var index = termViews.IndexOf(layoutable);
            Layoutable synchBase = null;
            if (0 < index)
            {
                var prev = termViews[index-1];
                if (!(prev.source is __PowerView))
                {
                    synchBase = prev;
                }
            }
            else if (index < 0)
            {
                Assert.DebugFalse();
            }

            editPower.baseView.setSynchView(synchBase);
        }
    }

    private __PowerView __powerView;

    private __PowerView powerView { get { return __powerView; } }

    private __BaseView __baseView;

    private __BaseView baseView { get { return __baseView; } }

    /// <summary>
    /// Creates the power view and its base filler together and stores both, because synchBase
    /// reaches the filler through editPower.baseView and getArgContainers checks it is handed this
    /// same power view. Touch is disabled on the base holder, which contains only the filler.
    /// </summary>
    public override View createViewFrame(ViewModel vmodel, List<ViewModel> args)
    {
        __powerView = new __PowerView(this, vmodel);
        __baseView = new __BaseView(this);

        __powerView.baseHolder.addChild(__baseView);
        __powerView.baseHolder.disableTouch();

        return __powerView;
    }

    /// <summary>
    /// Maps the single argument, the exponent's view model, into the power holder. Any other
    /// argument count, or a view not built by createViewFrame, yields null.
    /// </summary>
    public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
    {
        if (viewModel.view is __PowerView powerView)
        {
            Assert.Debug(powerView == __powerView);
            if (args.Count == 1)
            {
                var term = args[0];
                return new List<(View, View, List<ViewModel>)>() { (powerView.powerHolder, null, new List<ViewModel>() { term }) };
            }
            Assert.DebugFalse();
            return null;
        }
        Assert.DebugFalse();
        return null;
    }

    // this merely works as a filler that fills the base area according to the powerView
    private class __BaseView : View
    {
        private EditPower editPower;
        /// <summary>
        /// The layoutable whose content height and centerline the filler copies; null means the
        /// size comes from the font.
        /// </summary>
        private Layoutable __synchSourceView;
        
        private static __Composer __composer = new __Composer();
        /// <summary>
        /// The power must already sit inside a term run with an editor when its view is built,
        /// since the pane is read through termRun.editor.
        /// </summary>
        public __BaseView(EditPower editPower) : base(editPower.termRun.editor.editorPane, composer: __composer)
        {
            this.editPower = editPower;
        }

        /// <summary>
        /// Invalidates the filler's layout when the source changes, when the same source is itself
        /// invalid, or when an existing source is replaced by null. An unchanged, valid source
        /// leaves the layout alone. The new source is stored in every case.
        /// </summary>
        public void setSynchView(Layoutable v)
        {
            var old = v;
            if (old != null)
            {
                if (__synchSourceView == null || old != __synchSourceView || old.invalid)
                {
                    layoutable.invalidate();
                }
            }
            else if (__synchSourceView != null)
            {
                layoutable.invalidate();
            }
            __synchSourceView = v;
        }

        private class __Composer : Composer
        {
            /// <summary>
            /// Gives the filler a near-zero width of 1% of the font size and copies the source's
            /// content height and centerline as its height and descent. With no source it uses
            /// height = font size and descent = 0.6 × font size. For example, font size 20 gives
            /// width 0.2, height 20 and descent 12.
            /// </summary>
            public override void measureAutoSize(Layout.Context context, Layoutable target)
            {
                if (target.source is __BaseView view)
                {
                    var fontSize = view.getFontSize();
                    var width = fontSize * 0.01;
                    var height = 0.0;
                    var descent = 0.0;
                    if (view.__synchSourceView is Layoutable synchSourceView)
                    {
                        height = synchSourceView.contentHeight;
                        descent = synchSourceView.centerline;
                    }
                    else
                    {
                        height = fontSize;
                        descent = fontSize * 0.6; // [lineHeight = 1.2 * fwSize] * 0.5 = 0.6 * fwSize
                    }
                    target.applyContentMeasure(context, new Size(width, height), default(Margin), view.font, descent, -1e7);
                }
                else Assert.DebugFalse();
            }

            /// <summary>
            /// The filler has no parts to place, so composing only checks that none exist.
            /// </summary>
            public override void composeAutoParts(Layout.Context context, Layoutable target)
            {
                if (target.source is __BaseView view)
                {
                    Assert.Debug(view.layoutable.autoPositionParts.IsEmpty());
                }
                else Assert.DebugFalse();
            }
        }
    }
}

// MARK: - EditFraction

public class EditFraction : EditRunGroup
{
    private EditTermRun numerRun;
    private EditTermRun denomRun;

    /// <summary>
    /// Adds the numerator and then the denominator, so the numerator is the first child. A run that
    /// is already attached is not added again.
    /// </summary>
    public EditFraction(EditTermRun numerRun, EditTermRun denomRun) : base(MathKey.FractionKey, Functor.TFractionalViewBuilderTrait)
	{
        this.numerRun = numerRun;
        this.denomRun = denomRun;
        if (!hasChild(numerRun))
        {
            addChild(numerRun);
        }
        if (!hasChild(denomRun))
        {
            addChild(denomRun);
        }
    }

    public override bool validNode(Model c) { return c is EditTermRun; }

    public override EditTermRun initialCursorHolder() { return numerRun; }

    /// <summary>
    /// Read by position from the children, not from numerRun, and null unless there are exactly two
    /// runs.
    /// </summary>
    public EditTermRun numerator
    {
        get
        {
            var children = childRuns;
            if (children.Count != 2)
            {
                return null;
            }
            return children[0];
        }
    }

    /// <summary>
    /// Second of exactly two child runs, otherwise null.
    /// </summary>
    public EditTermRun denominator
    {
        get
        {
            var children = childRuns;
            if (children.Count != 2)
            {
                return null;
            }
            return children[1];
        }
    }
}

// MARK: - EditRoot

public class EditRoot : EditRunGroup
{
    private EditTermRun nRun;
    private EditTermRun argRun;

    /// <summary>
    /// The index run is added before the argument, so the children are [n, arg]. The static builder
    /// is initialized before any instance constructor runs, so it is ready when passed to base.
    /// </summary>
    public EditRoot(EditTermRun n, EditTermRun arg) : base(MathKey.SqrtKey, __vupdator)
	{
        nRun = n;
        argRun = arg;

        if (!hasChild(n))
        {
            addChild(n);
        }
        if (!hasChild(arg))
        {
            addChild(arg);
        }
	}

    /// <summary>
    /// Square root form: the index run is a fresh empty run.
    /// </summary>
    public EditRoot(EditTermRun arg) : this(new EditTermRun(), arg)
    {
    }

    private static RootViewBuilder __vupdator = new RootViewBuilder();

    public EditTermRun n { get { return nRun; } }

    public EditTermRun arg { get { return argRun; } }

    /// <summary>
    /// The cursor starts in the argument, not in the index.
    /// </summary>
    public override EditTermRun initialCursorHolder() { return arg; }
}

// MARK: - EditLog

public class EditLog : EditSubScript
{
    private EditTermRun n;

	/// <summary>
	/// Passes alignVertical false, which the field comment calls left alignment. The run n is added
	/// only if it is not already a child.
	/// </summary>
	public EditLog(EditTermRun n) : base(MathKey.LogKey, false, __vupdator)
	{
        this.n = n;
        if (!hasChild(n))
        {
            addChild(n);
        }
	}

    public EditLog() : this(new EditTermRun())
    {
    }

    private static LogViewBuilder __vupdator = new LogViewBuilder();
}

// MARK: - EditLim

public class EditLim : EditSubScript
{
    private EditTermRun xn;

	/// <summary>
	/// Passes alignVertical true. The cursor starts in xn.
	/// </summary>
	public EditLim(EditTermRun xn) : base(MathKey.LimKey, true, __vupdator)
	{
        this.xn = xn;
        addChildIfNeeded(xn);
	}

    private static LimViewBuilder __vupdator = new LimViewBuilder();
    public override EditTermRun initialCursorHolder() { return xn; }
}

// MARK: - EditDx

public class EditDx : EditRunGroup
{
    private EditTermVarHolder x;

	/// <summary>
	/// The holder is added with addChild, with no hasChild check unlike the fraction, root and log
	/// groups. The second constructor wraps one key term in a new holder.
	/// </summary>
	public EditDx(EditTermVarHolder x) : base(MathKey.DxKey, __vupdator)
	{
        this.x = x;
        addChild(x);
	}

    public EditDx(EditKeyTerm x) : this(new EditTermVarHolder(x)) { }

    public override EditTermRun initialCursorHolder() { return x; }

    private static DeltaViewBuilder __vupdator = new DeltaViewBuilder();
}

// MARK: - EditDifferential

public class EditDifferential : EditRunGroup
{
    private EditTermVarHolder x;

    /// <summary>
    /// Same shape as EditDx with a different key and builder: one variable holder that also
    /// receives the cursor.
    /// </summary>
    public EditDifferential(EditTermVarHolder x) : base(MathKey.DifferentialKey, __vupdator)
    {
        this.x = x;
        addChild(x);
    }

    public EditDifferential(EditKeyTerm x) : this(new EditTermVarHolder(x)) { }

    public override EditTermRun initialCursorHolder() { return x; }

    private static DifferentialViewBuilder __vupdator = new DifferentialViewBuilder();
}

// MARK: - EditIntegral

public class EditIntegral : EditRunGroup
{
    private EditTermRun a;
    private EditTermRun b;

    /// <summary>
    /// Adds the two runs a and b in that order in one call. The parameterless constructor starts
    /// both empty.
    /// </summary>
    public EditIntegral(EditTermRun a, EditTermRun b) : base(MathKey.IntegralKey, __vupdator)
    {
        this.a = a;
        this.b = b;
        addChilds(new List<Model>() { a, b });
    }

    public EditIntegral() : this(new EditTermRun(), new EditTermRun())
    {
    }

    private static IntegralViewBuilder __vupdator = new IntegralViewBuilder();
}

// MARK: - EditMatrix

public class EditMatrix : EditRunGroup
{
    /// <summary>
    /// Row count (m) and column count (n). The cells are child runs, m × n of them once built by
    /// make.
    /// </summary>
    public readonly int m;
    public readonly int n;

    /// <summary>
    /// Adds no cells; make is the way to get a matrix already filled with empty runs.
    /// </summary>
    public EditMatrix(int m, int n, MathKey tokenKey) : base(tokenKey, __vupdator)
    {
        this.m = m;
        this.n = n;
        Assert.Debug(m >= 1 && n >= 1);
    }

    public int rowCount { get { return m; } }

    public int columnCount { get { return n; } }

    public int elementCount { get { return m * n; } }

    /// <summary>
    /// Virtual hooks read by the shared view builder. Here they return the fixed dimensions and -1
    /// side columns, and subclasses can vary them per view model.
    /// </summary>
    public virtual int rowCountFor(ViewModel vmodel)
    {
        return m;
    }

    public virtual int columnCountFor(ViewModel vmodel)
    {
        return n;
    }

    public virtual int sideColumnCountFor(ViewModel viewModel)
    {
        return -1;
    }

    public override bool validNode(Model c)
    {
        return c is EditTermRun;
    }

    public override EditTermRun initialCursorHolder()
    {
        return childRuns.Head();
    }

    /// <summary>
    /// Maps a size to its fixed key: 1×2, 1×3, 2×1 to 2×3, and 3×1 to 3×3. Any other size leaves
    /// tokenKey null, which the debug assert flags. For example, apply(2, 3) gives Matrix2x3Key.
    /// </summary>
    public static EditMatrix apply(int rowCount, int columnCount)
    {
        MathKey tokenKey = null;
        if (rowCount == 1)
        {
            if (columnCount == 2) tokenKey = MathKey.Matrix1x2Key;
            else if (columnCount == 3) tokenKey = MathKey.Matrix1x3Key;
        }
        else if (rowCount == 2)
        {
            if (columnCount == 1) tokenKey = MathKey.Matrix2x1Key;
            else if (columnCount == 2) tokenKey = MathKey.Matrix2x2Key;
            else if (columnCount == 3) tokenKey = MathKey.Matrix2x3Key;
        }
        else if (rowCount == 3)
        {
            if (columnCount == 1) tokenKey = MathKey.Matrix3x1Key;
            else if (columnCount == 2) tokenKey = MathKey.Matrix3x2Key;
            else if (columnCount == 3) tokenKey = MathKey.Matrix3x3Key;
        }
        Assert.Debug(tokenKey != null);
        return new EditMatrix(rowCount, columnCount, tokenKey);
    }

    /// <summary>
    /// Builds the keyed matrix and appends rowCount × columnCount empty runs. For example, make(3,
    /// 2) adds six.
    /// </summary>
    public static EditMatrix make(int rowCount, int columnCount)
    {
        var editMatrix = apply(rowCount, columnCount);
        var term = rowCount * columnCount;
        for (var i = 0; i < term; i++)
        {
            editMatrix.addChild(new EditTermRun());
        }
        return editMatrix;
    }

    /// <summary>
    /// Delegates the counts to the matrix model so that overrides of rowCountFor, columnCountFor
    /// and sideColumnCountFor decide the layout. A model that is not a matrix gives 0 after a debug
    /// assert.
    /// </summary>
    private class __ViewBuilder : MatrixViewBuilder
    {
        protected override int rowCount(ViewModel viewModel)
        {
            if (viewModel.model is EditMatrix matrix)
            {
                return matrix.rowCountFor(viewModel);
            }
            Assert.DebugFalse();
            return 0;
        }

        protected override int columnCount(ViewModel viewModel)
        {
            if (viewModel.model is EditMatrix matrix)
            {
                return matrix.columnCountFor(viewModel);
            }
            Assert.DebugFalse();
            return 0;
        }

        protected override int sideColumnCount(ViewModel viewModel)
        {
            if (viewModel.model is EditMatrix matrix)
            {
                return matrix.sideColumnCountFor(viewModel);
            }
            Assert.DebugFalse();
            return 0;
        }
    }

    private static __ViewBuilder __vupdator = new __ViewBuilder();
}

} // namespace FXCore
