/*
 * Models a node in a tree of views and connects it to its display object, its layout object, its
 * style and its touch handling. A display is built bottom-up by buildDisplay: children first, then
 * this node, either by taking over or copying the display of an inactive source view for the same
 * model, or by asking the displayer to create a new one. A display-invalid flag travels up through
 * invalidateDisplay and down through invalidateDisplayTree. Most layout values are read from the
 * ViewLayoutable built in the constructor. Tag objects record prefix, postfix and bracket wrappers
 * that the static wrap helpers reuse when the decoration matches.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using CSExtension;

using CSRandom = System.Random;

namespace FXCore
{
	public class View : Tree<View, View.Tag>, Displayable, TLayoutableSource, Control, TouchControl, ActionControl, TStyleable
	{
		private readonly Displayer __displayer;
		private Display __display;
		/// <summary>
		/// Set once this view's display has been handed to another view by checkoutDisplay, so the
		/// same display object is not handed out twice.
		/// </summary>
		private bool __checekedOut;

		public View displayableView { get => this; }
		public Display display => __display;
		public bool invalidDisplay => __invalidDisplay;
		public Displayer displayer => __displayer;

		public Displayable parentDisplayable => parentView;
		/// <summary>
		/// Casts each child through Map, so the list is in child order and has one entry per child.
		/// </summary>
		public virtual List<Displayable> childDisplayables => childList.Map(c => c as Displayable);

		public virtual List<Display> childDisplays(Display.Context dcontext)
		{
			return childDisplaysGeneric(dcontext);
		}

		/// <summary>
		/// Drops only a DrawableDisplay, so the next getDisplay or buildDisplay call builds a new
		/// display; other display kinds are kept.
		/// </summary>
		public void resetDrawableDisplay()
		{
			if (__display is DrawableDisplay)
			{
				__display = null;
				invalidateDisplay();
			}
		}

		// flag indicating attributes used for display has been changed
		private bool __invalidDisplay = true;
		/// <summary>
		/// Propagates upward only on the false-to-true change, so the walk stops at the first
		/// ancestor that is already invalid. Example: root, A and B all valid; B.invalidateDisplay
		/// marks B, then A, then root; a second call on B returns at once. This assumes that an
		/// invalid node always has invalid ancestors.
		/// </summary>
		public void invalidateDisplay()
		{
			if (!__invalidDisplay)
			{ // set to true only when the flag was false (not set)
				__invalidDisplay = true;

				// mark invalid on absolute position
				if (display != null)
				{
					display.invalidateAbsolutePosition();
				}

				// notify to the parent because it may have information (foreground) from the sibling node
				if (parent != null)
				{
					parent.invalidateDisplay();
				}
			}
		}

		public void clearInvalidDisplay()
		{
			__invalidDisplay = false;
		}

		/// <summary>
		/// The parent is marked through invalidateDisplay, which also reaches its ancestors. The
		/// subtree is then flagged directly, without any upward notification per node.
		/// </summary>
		public void invalidateDisplayTree()
		{
			// invalidate parent because some parent's display need the content size (e.g. framed)
			if (parentView != null)
			{
				parentView.invalidateDisplay();
			}
			__invalidateDisplayTree();
		}

		// Note that you may not call any virtual or public function except invalidateDisplayTree within this function,
		// since it will cause an infinite recursion.
		private void __invalidateDisplayTree()
		{
			// Sets the flag without going through invalidateDisplay, so no display position is
			// invalidated and no parent is notified for each descendant.
			__invalidDisplay = true;
			foreach (var c in childDisplayables)
			{
				c.displayableView.__invalidateDisplayTree();
			}
		}

		/// <summary>
		/// Replaces the display only when it changes: null to object, object to null, or one object
		/// to another. The same object, or null to null, leaves everything untouched.
		/// </summary>
		private void resetDisplay(Display disp)
		{
			// NOTE: Because the Display is the view of the underlying native object, we have to release the old Display object and
			// create a new one to rebuild it. Thus we cannot use the existing Display object by clearing/removing their contents.
			if ((__display != null && disp != null && __display != disp) || (__display != null && disp == null) || (__display == null && disp != null))
			{
				__display = disp;
				invalidateDisplay();
			}
		}

		private bool checkedOut => __checekedOut;

		/// <summary>
		/// Hands this view's display to the first caller only. Later callers get null, and
		/// copyDisplay then falls back to copying the node.
		/// </summary>
		private Display checkoutDisplay()
		{
			if (__display != null && !__checekedOut)
			{
				__checekedOut = true;
				return __display;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Calls getDisplay on each child, which creates a child's display when it has none yet.
		/// </summary>
		private List<Display> childDisplaysGeneric(Display.Context dcontext)
		{
			var dl = new List<Display>();
			childDisplayables.ForEach(d => dl.Add(d.getDisplay(dcontext)));
			return dl;
		}

		//
		// for TStyleable
		//
		private StyleSpec.Color? __textColor = null;

		public StyleSpec.Color? textColorValue => __textColor;

		/// <summary>
		/// Uses the nearest color set on this view or an ancestor, and falls back to the pane's
		/// foreground color. Example: a color set only on the grandparent is returned for this
		/// view; with none set anywhere, viewPane.forgroundColor is used.
		/// </summary>
		public StyleSpec.Color textColor {
			get {
				StyleSpec.Color? c = null;
				for (View v = displayableView; v != null && c == null; v = v.parentView)
				{
					c = v.textColorValue;
				}
				return c != null ? (StyleSpec.Color)c : displayableView.viewPane.forgroundColor;
			}
			set => __textColor = value;
		}

		/// <summary>
		/// Children are built first, so when makeDisplay gathers child displays, each child already
		/// holds its own display.
		/// </summary>
		public void buildDisplay(Display.Context dcontext)
		{
			// update children first
			foreach (var c in childDisplayables)
			{
				c.buildDisplay(dcontext);
			}

			if (__display == null)
			{
				makeDisplay(dcontext);
				invalidateDisplay();
			}

			// Needed because invalidateDisplay only notifies the parent when the flag goes from
			// false to true. A new view starts invalid, so without this step its parent would stay
			// marked valid.
			if (invalidDisplay)
			{
				var pd = parentDisplayable;
				if (pd != null && !pd.invalidDisplay)
				{
					pd.invalidateDisplay();
				}
			}
		}

		/// <summary>
		/// Reuses a source view's display only if the source is not active, already has a display,
		/// and has the same number of children, because copyDisplay pairs children by index.
		/// </summary>
		private void makeDisplay(Display.Context dcontext)
		{
			Assert.Debug(__display == null);

			var dv = displayableView;
			var copied = false;

			if (dv.copySource != null)
			{
				var src = dv.copySource;
				if (!src.isActive && src.display != null && childDisplayables.Count == src.childDisplayables.Count)
				{
					copyDisplay(dcontext, src);
					Assert.Debug(__display != null);
					copied = true;
				}
			}

			if (!copied)
			{
				__display = createDisplay(dcontext);
				var cdl = childDisplays(dcontext);
				__display.setChildren(cdl);
			}

			Assert.Debug(__display != null);
			// The display keeps a back-reference to the view it shows, whether it was copied or
			// created.
			__display.view = dv;
		}

		/// <summary>
		/// Same choice as makeDisplay, but without the invalidation, so it can be called while a
		/// parent gathers its child displays. An existing display must not already have been
		/// checked out to another view.
		/// </summary>
		public Display getDisplay(Display.Context dcontext)
		{
			if (__display == null)
			{
				var dv = displayableView;
				var src = dv.copySource;
				if (src != null && !src.isActive && src.display != null && childDisplayables.Count == src.childDisplayables.Count)
				{
					copyDisplay(dcontext, src);
					Assert.Debug(__display != null);
				}
				else
				{
					__display = createDisplay(dcontext);
					var cdl = childDisplays(dcontext);
					__display.setChildren(cdl);
				}
				__display.view = dv;
			}
			else
			{
				Assert.Debug(!__checekedOut);
			}
			return __display;
		}

		/// <summary>
		/// Takes over the source's own display if it has not been handed out, otherwise uses a copy
		/// of the source display node. The child displays are then rebuilt pairwise by index: a
		/// child keeps its display if it has one, otherwise it recursively copies from the matching
		/// source child.
		/// </summary>
		public Display copyDisplay(Display.Context dcontext, View src)
		{
			Assert.Debug(__display == null);
			Assert.Debug(src.display != null);
			Assert.Debug(!src.isActive);
			Assert.Debug(childDisplayables.Count == src.childDisplayables.Count);

			__display = src.checkoutDisplay();
			if (__display == null)
			{
				__display = src.display.copyNode;
			}
			Assert.Debug(__display != null);

			var srcChildDisplays = new List<Display>();
			// Zip pairs the children by position, which relies on the equal child counts asserted
			// above.
			childDisplayables.Zip(src.childDisplayables).ForEach(cs => {
				var c = cs.Item1;
				var s = cs.Item2;
				if (c.display != null)
				{
					srcChildDisplays.Add(c.display);
				}
				else
				{
					srcChildDisplays.Add(c.copyDisplay(dcontext, s.displayableView));
				}
			});
			__display.setChildren(srcChildDisplays);
			return __display;
		}

		public Display createDisplay(Display.Context dcontext)
		{
			return displayer.createDisplay(dcontext, this);
		}

		public void updateDisplay(Display.Context dcontext)
		{
			displayer.updateDisplay(dcontext, this);
		}

		public void updateDisplayInitial(Display.Context dcontext)
		{
			displayer.updateDisplayInitial(dcontext, this);
		}

		public override bool validNode(View c) { return c != null; }

		public virtual bool focusable { get; set; }

		public bool initialUpdateDone { get; set; }

		public View(ViewPane viewPane, ViewModel vmodel=null, Composer composer=null, LineComposer lineComposer=null, Displayer displayer=null, ViewTouchControl viewControl=null)
		{
			// A missing composer, line composer or displayer falls back to the shared defaults.
			viewLayoutable = new ViewLayoutable(this, composer!=null ? composer : Composer.defaultComposer, lineComposer!=null ? lineComposer : LineComposer.defaultComposer);

			this.viewPane = viewPane;
			__viewModel = vmodel;
			__displayer = displayer != null ? displayer : Displayer.defaultDisplayer;
			focusable = false;
			initialUpdateDone = false;

			if (viewControl != null)
			{
				// A supplied control gets a back-reference to this view; otherwise a new control
				// is created for it.
				this.viewControl = viewControl;
				viewControl.thisView = this;
			}
			else
			{
				this.viewControl = new ViewTouchControl(this);
			}

			if (vmodel != null && vmodel.model.modelId == 4120)
			{ // NOTE: change to desired model_id while debugging
				Assert.Break();
			}
		}

		~View()
		{
			clear();		// just in case
		}

		public readonly ViewPane viewPane;
		private bool __cleared;
		public readonly ViewLayoutable viewLayoutable;
		public readonly ViewTouchControl viewControl;

		private bool cleared => __cleared;
		private void clear()
		{
		}

		//
		// ViewModel
		//
		private ViewModel __viewModel;
		public ViewModel viewModel {
			get => __viewModel;
			set {
				// The view model can be set once, or set again to the same object. It can never be
				// null or replaced by a different one.
				Assert.Debug(value != null && (__viewModel == null || __viewModel == value));
				__viewModel = value;
			}
		}

		/// <summary>
		/// Returns the nearest view model found on this view or its ancestors, or null at the root.
		/// </summary>
		public ViewModel hostViewModel
		{
			get
			{
				if (__viewModel != null)
				{
					return __viewModel;
				}
				else if (parent != null)
				{
					return parent.hostViewModel;
				}
				else
				{
					return null;
				}
			}
		}

		public ViewWindow viewWindow => viewPane.viewWindow;
		public ContentViewPane contentPane => viewWindow.contentPane;
		public Context viewContext => viewPane.viewContext;
		
		//
		// Tree
		//
		public View parentView => parent;

		/// <summary>
		/// A newly attached view invalidates its layout subtree unless it is already invalid, and
		/// leaves the pane's list of deleted views. detachParent adds it back to that list.
		/// </summary>
		protected override void attachParent(View _parent)
		{
			base.attachParent(_parent);

			if (!layoutable.invalid)
			{
				layoutable.invalidateTree();
			}

			viewPane.removeDeletedView(this);
		}

		protected override void detachParent()
		{
			base.detachParent();
			viewPane.addDeletedView(this);
		}

		public override void insertChild(View c, int index) {
			base.insertChild(c, index);
			onChildrenChange();
		}

		public override void moveChild(View c, int index) {
			base.moveChild(c, index);
			onChildrenChange();
		}

		public override void removeChild(View c) {
			base.removeChild(c);
			onChildrenChange();
		}

		/// <summary>
		/// Any insert, move or remove of a child invalidates the cached auto parts, the layout and
		/// the display.
		/// </summary>
		protected virtual void onChildrenChange()
		{
			layoutable.resetAutoParts();
			layoutable.invalidate();
			invalidateDisplay();
		}

		//
		// Display
		//

		public bool isActive {
			get => viewPane.isActiveView(this);
		}

		/// <summary>
		/// Adds this view's position to the position of each ancestor up to the root. Example: own
		/// (5,3), parent (10,0), root (0,20) gives (15,23). Returns null if this view or any
		/// ancestor lacks a valid layout.
		/// </summary>
		public Position? absolutePosition
		{
			get
			{
				if (layoutable.validLayout)
				{
					var pos = position;
					var v = parentView;
					for (; v != null; v = v.parentView)
					{
						if (v.layoutable.validLayout)
						{
							pos += v.position;
						}
						else
						{
							return null;
						}
					}
					return pos;
				}
				return null;
			}
		}

		public bool isMainView { get => __viewModel != null && __viewModel.isMainView(this); }
		public Model model
		{
			get {
				return __viewModel != null ? __viewModel.model : null;
			}
		}

		public View childFor(Model cmodel)
		{
			return childList.Find(c => cmodel == c.model);
		}

		public virtual void updateView(ViewModel vmodel)
		{
			Assert.Debug(vmodel == viewModel);
		}

		/// <summary>
		/// Only the main view of a model reports source models.
		/// </summary>
		public (Model, List<Model>)? sourceModels
		{
			get
			{
				if (isMainView && model != null)
				{
					return model.sourceModels;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the view for the main source model in the content pane, but only when that view
		/// has the same model as this one according to sameViewModel; otherwise null.
		/// </summary>
		public View copySource
		{
			get
			{
				View src = null;
				var ssrc = sourceModels;
				if (ssrc != null)
				{
					var (mainSrc, _) = ssrc.Value;
					var cp = contentPane;
					if (mainSrc != null && cp != null)
					{
						var srcView = cp.viewFor(mainSrc);
						if (srcView != null && sameViewModel(srcView))
						{
							src = srcView;
						}
					}
				}
				return src;
			}
		}

		/// <summary>
		/// Has three outcomes: with a main source, (copySource, empty list); with no main source,
		/// (null, the views found for the source models); with nothing found, null. A main source
		/// model whose view fails copySource also gives null.
		/// </summary>
		public (View, List<View>)? sourceViews
		{
			get
			{
				View mv = null;
				List<View> srcs = null;
				var ssrc = sourceModels;
				if (ssrc != null)
				{
					var (ms, srcModels) = ssrc.Value;
					if (ms != null)
					{
						// single source view
						var src = copySource;
						if (src != null)
						{
							mv = src;
							srcs = new List<View>();
						}
					}
					else
					{
						var cp = contentPane;
						if (cp != null)
						{
							var csrcs = new List<View>();
							srcModels.ForEach(m => {
								var v = cp.viewFor(m);
								if (v != null)
								{
									csrcs.Add(v);
								}
							});
							if (csrcs.NonEmpty())
							{ // set to multiple source views
								mv = null;
								srcs = csrcs;
							}
						}
					}
				}
				// The explicit nullable cast is needed so both branches of the conditional have
				// the same type.
				return mv != null || srcs != null ? (mv, srcs) : ((View, List<View>)?)null;
			}
		}

		public View findChild(Predicate<View> matcher)
		{
			return childList.Find(matcher);
		}

		public View findChildWithTag(View.Tag tag)
		{
			return findChild(c => c.hasTag(tag));
		}

		public List<View> getChildsWithTag(View.Tag tag)
		{
			return childList.Filter(c => c.hasTag(tag));
		}

		/// <summary>
		/// False when either view has no view model.
		/// </summary>
		public bool sameViewModel(View other)
		{
			return viewModel != null && other.viewModel != null && viewModel.sameModel(other.viewModel);
		}

		/// <summary>
		/// Subclasses can return several runs; by default a view is a single run made up of itself.
		/// </summary>
		public virtual List<View> horzRuns
		{
			get => new List<View> { this };
		}

		public virtual View horzHead
		{
			get => this;
		}

		public bool horzStartWith(System.Func<View, bool> matcher)
		{
			var head = horzRuns.Head();
			return head != null && matcher(head);
		}

		public bool horzStartWithSymbol(Font.Symbol symbol)
		{
			return horzStartWith(v => v is SymbolView && (v as SymbolView).symbol == symbol);
		}

		/// <summary>
		/// Checks horzHead rather than horzRuns, and treats both a minus symbol and a negative
		/// number as a leading minus.
		/// </summary>
		public bool horzStartWithMinus
		{
			get {
				var h = horzHead;
				if (h is SymbolView)
				{
					return (h as SymbolView).symbol == Font.Symbol.symbolMinus;
				}
				else if (h is NumberView && (h as NumberView).number < 0)
				{
					return true;
				}
				return false;
			}
		}

		public bool horzStartWithBracket(BracketView.BType bracket)
		{
			return horzStartWith(v => v is BracketView && (v as BracketView).bracketType == bracket);
		}

		public bool horzStartWithDigit()
		{
			return horzStartWith(v => v is DigitView);
		}

		public bool horzStartWithDigit(System.Func<int, bool> matcher)
		{
			return horzStartWith(v => v is DigitView && matcher((v as DigitView).digit));
		}

		public bool horzEndWith(System.Func<View, bool> matcher)
		{
			var last = horzRuns.Last();
			return last != null && matcher(last);
		}

		public bool horzEndWithSymbol(Font.Symbol symbol)
		{
			return horzEndWith(v => v is SymbolView && (v as SymbolView).symbol == symbol);
		}

		public bool horzEndWithBracket(BracketView.BType bracket)
		{
			return horzEndWith(v => v is BracketView && (v as BracketView).bracketType == bracket);
		}

		public bool horzEndWithDigit()
		{
			return horzEndWith(v => v is DigitView);
		}

		public bool horzEndWithDigit(System.Func<int, bool> matcher)
		{
			return horzEndWith(v => v is DigitView && matcher((v as DigitView).digit));
		}

		// style spec

		private ViewStyleSpec __styleSpec;

		/// <summary>
		/// A color equal to None counts as unset. The lookup then recurses to the parent and ends
		/// at the pane's foreground color.
		/// </summary>
		public StyleSpec.Color fillColor {
			get {
				var c = __styleSpec != null && __styleSpec.fillColor != StyleSpec.Color.None ? __styleSpec.fillColor : (StyleSpec.Color?)null;
				if (c != null)
				{
					return (StyleSpec.Color)c;
				}
				else if (parentView != null)
				{
					return parentView.fillColor;
				}
				return viewPane.forgroundColor;
			}
			set {
				getStyleSpec().fillColor = value;
			}
		}

		/// <summary>
		/// Creates the style spec lazily, so setters that go through here always have a spec to
		/// write to.
		/// </summary>
		public ViewStyleSpec getStyleSpec() {
			if (__styleSpec == null) {
				__styleSpec = new ViewStyleSpec();
			}
			return __styleSpec;
		}

		public void setStyleSpec(ViewStyleSpec spec) {
			__styleSpec = spec;
		}

		double __cornerRadius;
		private double cornerRadius => __cornerRadius;

		/// <summary>
		/// The setter rejects null, so once a background color has been set it can only change to
		/// another color. It cannot be cleared through this property.
		/// </summary>
		public StyleSpec.Color? backgroundColor {
			get => __styleSpec != null ? __styleSpec.backgroundColor : (StyleSpec.Color?)null;
			set {
				Assert.Debug(value != null);
				getStyleSpec().backgroundColor = (StyleSpec.Color)value;
			}
		}

		public StyleSpec.Color? foregroundColor {
			get => __styleSpec != null ? __styleSpec.foregroundColor : (StyleSpec.Color?)null;
			set {
				Assert.Debug(value != null);
				getStyleSpec().foregroundColor = (StyleSpec.Color)value;
			}
		}

		/// <summary>
		/// Without a style spec this returns a fresh empty list, so adding borders to it changes
		/// nothing. Use the showBorder methods instead.
		/// </summary>
		public List<Border> borders {
			get => __styleSpec != null ? __styleSpec.borderStyles : new List<Border>();
		}

		/// <summary>
		/// Must run before applyStyle, which reads the cached corner radius; without a radius spec
		/// the radius is 0.
		/// </summary>
		public void measureStyle(Layout.Context context)
		{
			if (__styleSpec != null && __styleSpec.cornerRadius != null) {
				__cornerRadius = __styleSpec.cornerRadius.measure(context, layoutable);
			} else {
				__cornerRadius = 0;
			}
		}

		/// <summary>
		/// Each layer is rebuilt only when the current style is missing or not compatible with the
		/// display size, corner radius and color. It is reset when the spec no longer asks for it.
		/// The display must already exist.
		/// </summary>
		public void applyStyle(Display.Context dcontext) {
			if (display != null) {
				var size = display.size;

				//
				// Background
				//
				var bgCurStyle = display.backgroundStyle;
				// The type pattern matches only a non-null color; null goes to default and clears
				// any existing background.
				switch (backgroundColor) {
					case StyleSpec.Color bgColor: {
						// check if the same style (useless?)
						if (bgCurStyle == null || !bgCurStyle.compatible(size, cornerRadius, bgColor)) {
							var bgStyle = new BackgroundStyle(size, cornerRadius, bgColor, ShapeBuilder.roundRectangle(cornerRadius).renderPaths(size));
							dcontext.displayPane.setBackground(display, bgStyle);
						}
						break;
					}
					default: {
						if (bgCurStyle != null) {
							dcontext.displayPane.resetBackground(display);
						}
						break;
					}
				}

				//
				// Foreground
				//
				var foCurStyle = display.foregroundStyle;
				switch (foregroundColor) {
					case StyleSpec.Color foColor: {
						if (foCurStyle == null || !foCurStyle.compatible(size, cornerRadius, foColor)) {
							var foStyle = new ForegroundStyle(size, cornerRadius, foColor, ShapeBuilder.roundRectangle(cornerRadius).renderPaths(size));
							dcontext.displayPane.setForeground(display, foStyle);
						}
						break;
					}
					default: {
						if (foCurStyle != null) {
							dcontext.displayPane.resetForeground(display);
						}
						break;
					}
				}

				//
				// Border
				//
				var brds = borders;
				var brdCurStyle = display.borderStyle;
				// Any non-empty border list builds a border style; an empty one removes an
				// existing border.
				if (brds.NonEmpty()) {
					if (brdCurStyle == null || !brdCurStyle.compatible(size, cornerRadius, brds)) {
						var br = new BorderStyle(new Size(size), cornerRadius, brds);
						dcontext.displayPane.setBorder(display, br);
					}
				} else {
					if (brdCurStyle != null) {
						dcontext.displayPane.resetBorder(display);
					}
				}
			} else {
				Assert.DebugFalse();
			}
		}

		/// <summary>
		/// Replaces every existing border with one border on all sides. The default is solid black,
		/// 1 thick. The display is invalidated only while the view is active.
		/// </summary>
		public void showBorder(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeAll(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void showBorderLeft(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeLeft(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void showBorderRight(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeRight(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void showBorderTop(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeTop(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void showBorderBottom(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeBottom(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void showBorderLeftRight(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeLeftRight(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void showBorderTopBottom(StyleSpec.Color? color=null, double thickness=1) {
			var spec = getStyleSpec();
			spec.borderStyles = new List<Border> { Border.makeTopBottom(new StyleSpec.LineStyle(thickness,
				color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black, StyleSpec.LineStyle.Style.solid)) };
			if (viewPane.isActiveView(this)) { invalidateDisplay(); }
		}

		public void hideBorder() {
			if (__styleSpec != null) {
				__styleSpec.cleareBorders();
				if (viewPane.isActiveView(this)) { invalidateDisplay(); }
			}
		}

		/// <summary>
		/// Replaces the whole style spec, so any colors or corner radius set before are lost.
		/// </summary>
		public void setDebugBound(StyleSpec.Color? color=null) {
			__styleSpec = ViewStyleSpec.border(color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black);
		}


		public virtual void onSetFocus() {}
		public virtual void onResetFocus() {}
		public virtual bool onFocusedClick() { return false; }

		//
		// Layout
		//
		public Layoutable layoutable => viewLayoutable;
		public Layoutable getContainer()
		{
			return parent != null ? parent.layoutable : null;
		}
		public virtual List<Layoutable> getParts()
		{
			return childList.Map(c => c.layoutable);
		}
		public virtual List<Layoutable> getAutoPositionParts()
		{
			var ps = getParts();
			// When any part has a non-auto position, only the auto-positioned parts are returned;
			// otherwise all parts are returned.
			return Layoutable.hasNonAutoPosition(ps) ? Layoutable.filterAutoPositionParts(ps) : ps;
		}
		public virtual List<Layoutable> getAutoPositionMeasureParts()
		{
			return layoutable.autoPositionParts;
		}
		public virtual void onInvalidate(Layout.InvalidReason reason)
		{
		}

		public bool isNested => hasTag(View.Tag.tNestedView);

		public Composer composer => layoutable.composer;

		public Measure.Spec measureSpec => layoutable.measureSpec;

		public Position.Spec positionSpec => layoutable.positionSpec;

		public Size.Spec sizeSpec => layoutable.sizeSpec;

		public Size.Spec minSizeSpec => layoutable.minSizeSpec;

		public Measure.Unit widthBoundSpec => layoutable.widthBoundSpec;

		public Padding.Spec? paddingSpec => layoutable.paddingSpec;

		public Margin.Spec? marginSpec => layoutable.marginSpec;

		public Font.Style? fontStyleSpec => layoutable.fontStyleSpec;

		public Composer.AlignSpec? alignSpec => layoutable.alignSpec;

		public Composer.OverflowAlignSpec? overflowAlignSpec => layoutable.overflowAlignSpec;

		public LineSpec? lineSpec => layoutable.lineSpec;

		public StyleSpec.LineStyle? lineStyle => layoutable.lineStyle;

		public Measure measureResult => layoutable.measureResult;

		public Size size => layoutable.size;

		public double width => layoutable.width;

		public double height => layoutable.height;

		public Size contentSize => layoutable.contentSize;

		public double contentWidth => layoutable.contentWidth;

		public double contentHeight => layoutable.contentHeight;

		public Position contentOffset => layoutable.contentOffset;

		public double contentOffset_x => layoutable.contentOffset_x;

		public double contentOffset_y => layoutable.contentOffset_y;

		public Margin margin => layoutable.margin;

		public Padding padding => layoutable.padding;

		public Font? font => layoutable.font;

		public Font fontValue {
			get {
				Assert.Debug(font != null);
				return (Font)font;
			}
		}

		public double getFontSize() => layoutable.getFontSize();

		public double centerline => layoutable.centerline;

		public double centerlineBottom => layoutable.centerlineBottom;

		public double marginalCenterline => layoutable.marginalCenterline;

		public double marginalCenterlineBottom => layoutable.marginalCenterlineBottom;

		public double baseline => layoutable.baseline;

		public double? widthBound => layoutable.widthBound;

		public double contentWidthBound => layoutable.contentWidthBound;

		public LineLayout.Info lineLayoutInfo => layoutable.lineLayoutInfo;

		public (double, double)? topBottomCenterline => layoutable.topBottomCenterline;

		public Position position => layoutable.position;

		public double x => layoutable.x;

		public double y => layoutable.y;

		public Rect boundRect => layoutable.boundRect;

		// operator for view tag

		public static View operator + (View view, View.Tag tag)
		{
			view.attachTag(tag);
			return view;
		}

		//
		// AlignSpec
		//
		public void setAlignSpecLeft()
		{
			attachTag(View.Tag.left);
		}

		public void setAlignSpecCenter()
		{
			attachTag(View.Tag.center);
		}

		public void setAlignSpecRight()
		{
			attachTag(View.Tag.right);
		}

		/// <summary>
		/// If several alignment tags are attached, left wins over center and center wins over
		/// right.
		/// </summary>
		public Composer.AlignSpec.Align? getAlignSpec()
		{
			if (findTag(View.Tag.left) != null)
			{
				return Composer.AlignSpec.Align.alignLeft;
			}
			else if (findTag(View.Tag.center) != null)
			{
				return Composer.AlignSpec.Align.alignCenter;
			}
			else if (findTag(View.Tag.right) != null)
			{
				return Composer.AlignSpec.Align.alignRight;
			}
			return null;
		}

		public class TagData : TagObject<View.Tag>
		{
			protected TagData(View.Tag tag) : base(tag) { }
		}

		/// <summary>
		/// A tag object that stores the wrapped content view along with its decoration views. Only
		/// the three holder tags count as wrappers.
		/// </summary>
		public class Wrapper : TagData
		{
			public static readonly List<Tag> tags = new List<Tag> {
				View.Tag.prefixHolder, View.Tag.postfixHolder, View.Tag.bracketHolder };

			public static bool isInstance(View.Tag tag)
			{
				return tags.Exists(t => t == tag);
			}

			public readonly View content;

			protected Wrapper(View.Tag tag, View content) : base(tag){
				this.content = content;
			}
		}

		public class PrefixHolder : Wrapper
		{
			public readonly View prefix;

			public PrefixHolder(View content, View prefix) : base(View.Tag.prefixHolder, content)
			{
				this.prefix = prefix;
			}
		}

		public class PostfixHolder : Wrapper
		{
			public readonly View postfix;

			public PostfixHolder(View content, View postfix) : base(View.Tag.postfixHolder, content)
			{
				this.postfix = postfix;
			}
		}

		public class BracketHolder : Wrapper
		{
			public readonly View leftBracket;
			public readonly View rightBracket;

			public BracketHolder(View content, View leftBracket, View rightBracket) : base(View.Tag.bracketHolder, content)
			{
				this.leftBracket = leftBracket;
				this.rightBracket = rightBracket;
			}
		}

		public bool isWrapper {
			get => new List<View.Tag>(tags).Exists(t => Wrapper.isInstance(t));
		}

		private void clearWrap()
		{
			foreach (var t in tags)
			{
				if (Wrapper.isInstance(t))
				{
					detachTag(t);
				}
			}
		}

		/// <summary>
		/// Detaches any wrapper tag first, so after this call only the prefix holder is attached.
		/// </summary>
		public void setPrefix(View content, View prefix) {
			clearWrap();
			attachTagObject(new PrefixHolder(content, prefix));
		}

		public void setPostfix(View content, View postfix) {
			clearWrap();
			attachTagObject(new PostfixHolder(content, postfix));
		}

		public void setBracket(View content, View leftBracket, View rightBracket) {
			clearWrap();
			attachTagObject(new BracketHolder(content, leftBracket, rightBracket));
		}

		public (View, View)? prefixWrapper {
			get {
				var t = findTag(View.Tag.prefixHolder);
				if (t != null) {
					var ph = t.Value.Item2;
					if (ph is PrefixHolder) {
						var h = ph as PrefixHolder;
						return (h.content, h.prefix);
					}
				}
				return null;
			}
		}

		public (View, View)? postfixWrapper {
			get {
				var t = findTag(View.Tag.postfixHolder);
				if (t != null) {
					var ph = t.Value.Item2;
					if (ph is PostfixHolder) {
						var h = ph as PostfixHolder;
						return (h.content, h.postfix);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// A prefix or postfix wrapper is followed to its content, and the bracket wrapper is
		/// looked up there. The result is (wrapper view, (content, (left bracket, right bracket))).
		/// </summary>
		public (View, (View, (View, View)))? bracketWrapper {
			get {
				var pw = prefixWrapper;
				if (pw != null) {
					return pw?.Item1.bracketWrapper;
				}
				var pw2 = postfixWrapper;
				if (pw2 != null) {
					return pw2?.Item1.bracketWrapper;
				}

				var t = findTag(View.Tag.bracketHolder);
				if (t != null) {
					var ph = t.Value.Item2;
					if (ph is BracketHolder) {
						var h = ph as BracketHolder;
						return (this, (h.content, (h.leftBracket, h.rightBracket)));
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Reuses the prefix symbol view of r_wrapper when it shows the same symbol. If the content
		/// also matches, r_wrapper is returned as is; otherwise the symbol is wrapped around the
		/// new content. If neither applies, a new symbol prefix is made.
		/// </summary>
		public static View wrapPrefixSymbol(View content, View r_wrapper, Font.Symbol symbol) {
			View v = null;
			if (r_wrapper != null) {
				var pw = r_wrapper.prefixWrapper;
				if (pw != null) {
					var (p_content, p_sym) = pw?.ToTuple();
					if (p_sym != null && p_sym is SymbolView && (p_sym as SymbolView).symbol == symbol) {
						if (content != p_content) {
							v = SymbolView.makePrefix(content, p_sym);
							v.setPrefix(content, p_sym);
						} else {
							v = r_wrapper;
						}
					}
				}
			}
			if (v == null) {
				var (sym, pfv) = SymbolView.makePrefix(content, symbol).ToTuple();
				sym.setPrefix(content, pfv);
				v = sym;
			}
			return v;
		}

		/// <summary>
		/// Same reuse rules as wrapPrefixSymbol, applied to the postfix wrapper.
		/// </summary>
		public static View wrapPostfixSymbol(View content, View r_wrapper, Font.Symbol symbol) {
			View v = null;
			if (r_wrapper != null) {
				var pw = r_wrapper.postfixWrapper;
				if (pw != null) {
					var (p_content, p_sym) = pw?.ToTuple();
					if (p_sym != null && p_sym is SymbolView && (p_sym as SymbolView).symbol == symbol) {
						if (content != p_content) {
							v = SymbolView.makePostfix(content, p_sym);
							v.setPostfix(content, p_sym);
						} else {
							v = r_wrapper;
						}
					}
				}
			}
			if (v == null) {
				var (sym, pfv) = SymbolView.makePostfix(content, symbol).ToTuple();
				sym.setPostfix(content, pfv);
				v = sym;
			}
			return v;
		}

		/// <summary>
		/// Missing bracket types default to parentheses. The old wrapper is reused only if both of
		/// its bracket types match. It is returned whole when the content matches, and otherwise
		/// its bracket views are reused around the new content.
		/// </summary>
		public static View wrapBracket(View content, View r_wrapper, BracketView.BType lbracket=null, BracketView.BType rbracket=null) {
			var lb = lbracket != null ? lbracket : BracketView.ParenthesisLeft;
			var rb = rbracket != null ? rbracket : BracketView.ParenthesisRight;
			View v = null;
			if (r_wrapper != null) {
				var bw = r_wrapper.bracketWrapper;
				if (bw != null) {
					var (p_div, (p_content, (p_lb, p_rb))) = bw?.ToTuple();
					if (p_lb is BracketView && (p_lb as BracketView).bracketType == lb && p_rb is BracketView && (p_rb as BracketView).bracketType == rb) {
						if (content != p_content) {
							v = BracketWrapperView.make(content, p_lb as BracketView, p_rb as BracketView);
						} else {
							v = p_div;
						}
					}
				}
			}
			if (v == null) {
				v = BracketWrapperView.make(content, lb, rb);
			}
			return v;
		}

		public enum Tag
		{
			prefixHolder,
			postfixHolder,
			bracketHolder,

			fHolder,
			argHolder,

			background,

			left, center, right,

			body,

			subScript,
			superScript,

			listViewItem,
			listViewSeparator,

			rootViewBody,
			rootViewN,
			rootViewStemHead,
			rootViewStemMiddle,
			rootViewStemTopBar,
			integralSymbol,
			integralSymbolTop,
			integralSymbolBottom,

			symbolTag,

			bracketWrapperView_LeftBracket,
			bracketWrapperView_RightBracket,
			bracketWrapperView_Content,

			pairView_First,
			pairView_Second,
			pairView_Separator,

			tNestedView,

			titleBox_HLine,

			focusable,

			lockPlayerDisplay
		};

		//
		// Touch events
		//
		public void handleTouchEvent(TouchEvent touchEvent)
		{
			viewControl.handleTouchEvent(touchEvent);
		}

		public bool touchActive => viewControl.touchActive;

		public void enableTouch()
		{
			viewControl.enableTouch();
		}

		public void disableTouch()
		{
			viewControl.disableTouch();
		}

		public Padding.Spec? touchPadding
		{
			get => viewControl.touchPadding;
			set => viewControl.touchPadding = value;
		}

		public void measureTouchPadding(Layout.Context context)
		{
			viewControl.measureTouchPadding(context, layoutable);
		}

		//
		// Evene handling
		//
		Event.Dispatcher __dispatcher = null;
		/// <summary>
		/// Created on first use, so views that never handle events do not allocate a dispatcher.
		/// </summary>
		protected Event.Dispatcher dispatcher {
			get {
				if (__dispatcher == null) {
					__dispatcher = new Event.Dispatcher(this);
				}
				return __dispatcher;
			}
		}

		/// <summary>
		/// A parent that is not touch-active is not treated as the control parent.
		/// </summary>
		public Control parentControl => parent != null && parent.touchActive ? parent : null;
		public List<Control> childControls
		{
			get => childList.Filter(c => c.touchActive).Map(c => c as Control);
		}
		public List<ViewTouchControl> childViewControls
		{
			get => childList.Filter(c => c.touchActive).Map(c => c.viewControl);
		}
		public ActionController actionController {
			get; private set;
		}

		public bool dispatchEvent(Event evt, Control caller=null) => dispatcher.dispatchEvent(evt, caller);
		public bool bubbleEventSelf(Event evt) => dispatcher.bubbleEventSelf(evt);

		//
		// Action handling
		//
		public void handleAction(Action action) {
			// With no action controller the action is ignored.
			actionController?.handleAction(action, this);
		}

		//
		// Context
		//
		public class Context {
			public readonly ViewWindow viewWindow;

			public Context(ViewWindow viewWindow) {
				this.viewWindow = viewWindow;
			}

			/// <summary>
			/// Measures with the font's type face, style and size, and returns the platform's width
			/// and height as a Size.
			/// </summary>
			public Size measureString(Font font, string str) {
				var (w, h) = measureString(str, font.style.typeFace, font.style.typeStyle, font.style.typeSize);
				return new Size(w, h);
			}

			public (double, double) measureString(string str, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize) {
				return Platform.device.measureString(str, typeFace, typeStyle, fsize);
			}
		}
	}
}
