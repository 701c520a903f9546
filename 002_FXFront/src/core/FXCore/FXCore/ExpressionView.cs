/*
 * Builds the views for the parts of an expression (square root, binary operators and relations,
 * log, lim, derivatives, integrals) and the general horizontal and vertical boxes. Most views
 * create their fixed parts (symbols and the placeholders that hold user content) either in the
 * constructor or lazily through `get*` methods. A `get*` method returns the part if it already
 * exists and otherwise appends it. The matching read-only properties find parts by position (head
 * child, index) or by type and return null when they are absent. Because lookups depend on child
 * order, the `get*` methods create earlier parts before later ones.
 */
using System;
using System.Collections.Generic;

using CSExtension;
using Xamarin.Forms;
using static FXCore.Font.TypeFace;

namespace FXCore {
public class SqrtView: RootView {
  public SqrtView(ViewModel vmodel): base(vmodel) {}
}
public class BinaryOperatorView: HorzPairHolderView {
  public BinaryOperatorView(ViewModel vmodel, Func<ViewModel, View> operatorMapper):
    base(vmodel.viewPane, vmodel, operatorMapper) {}
  /// <summary>
  /// When the relator is `symbolNone`, the mapper returns null, so no `SymbolView` is built for the
  /// operator.
  /// </summary>
  static public new BinaryOperatorView make(ViewModel vmodel, Font.Symbol relator) {
    if (relator != FXCore.Font.Symbol.symbolNone)
      return new BinaryOperatorView(
        vmodel, vm => new SymbolView(
          vm, relator, null, null));
    else
      return new BinaryOperatorView(
        vmodel, vm => (View?)null);
  }
}
/// <summary>
/// Children are laid out in the order left placeholder, relator symbol, right placeholder, and each
/// is created on first request; it uses the line-break composer, so the relation can wrap.
/// </summary>
public class BinaryRelationView: View {
  public readonly Font.Symbol relator;
  public BinaryRelationView(ViewModel vmodel, Font.Symbol relator): 
    base(vmodel.viewPane, vmodel, Composer.horizontalComposer,
         LineComposer.lineBreakComposer, null, null) {
    this.relator = relator;
  }
  /// <summary>
  /// Null when there are no children or when the first child is not a placeholder.
  /// </summary>
  public PlaceholderView? leftHolder => childList.Head() as PlaceholderView;
  /// <summary>
  /// A new left placeholder is added only to an empty view, so it always sits at index 0.
  /// </summary>
  public PlaceholderView getLeftHolder() {
    if (leftHolder is var l && l != null) return l;
    Assert.Debug(childList.IsEmpty());
    var placeHolder = new PlaceholderView(viewPane);
    addChild(placeHolder); return placeHolder;
  }
  public PlaceholderView? rightHolder {
    get {
      // The right side exists only once all three children exist; a non-placeholder at index 2 is
      // treated as a broken state.
      if (childList.Count == 3) // This is the interleave of [left, opView, realRight].
        if (childList[2] is var rhs && rhs is PlaceholderView rholder) return rholder;
        else { Assert.DebugFalse(); return null; }
      else return null;
    }
  }
  /// <summary>
  /// Works from any earlier state: for an empty view, getLeftHolder adds the left placeholder
  /// (count 1), the symbol is added (count 2), and the right placeholder becomes child 3.
  /// </summary>
  public PlaceholderView getRightHolder(ViewModel rcontent) {
    if (rightHolder is var rholder && rholder != null) return rholder;
    getLeftHolder();
    // When the view already has two children, the symbol is assumed present and is not added
    // again.
    if (childCount == 1) { // We prefer to put relator symbol with right hand side.
      var sView = new SymbolView(viewModel, relator);
      sView.layoutable.setLineBreakableBefore();
      addChild(sView);
    }
    Assert.Debug(childCount == 2);
    var placeholder = new PlaceholderView(viewPane);
    addChild(placeholder); return placeholder;
  }
}
/// <summary>
/// `log` is the function-name view; with `withBase`, it becomes the body of a subscript view whose
/// subscript is a nested placeholder for the base.
/// </summary>
public class LogView: View {
  public readonly View log;
  public readonly bool withBase;
  public LogView(ViewModel vmodel, View log, bool withBase):
    base(vmodel.viewPane, vmodel, Composer.horizontalComposer, null, null, null) {
    this.log = log; this.withBase = withBase; addLog();
  }
  private void addLog() {
    // Runs only from the constructor, so the view starts with exactly one child.
    Assert.Debug(childList.IsEmpty());
    if (withBase) {
      // Putting margin 0.07em for each left/right side, fsize*0.1/1.42857284=0.07.
      var subScrView = new SubScriptView(viewPane, null, null);
      subScrView.measureSpec.margin =
        ExpressionView.EMargin.leftRight(0.07, 0.07);
      log.disableTouch();
      subScrView.addBody(log);
      subScrView.addSubScript(PlaceholderView.nested(viewPane));
      addChild(subScrView);
    } else {
      addChild(log);
    }
  }
  public View? logHead => childList.Head();
  /// <summary>
  /// Null when there is no base; otherwise this is the subscript placeholder of the wrapping
  /// `SubScriptView`.
  /// </summary>
  public PlaceholderView? nHolder {
    get {
      if (withBase)
        if (logHead is SubScriptView subScrView)
          return subScrView._subscript as PlaceholderView;
        else { Assert.DebugFalse(); return null; }
      else return null;
    }
  }
  /// <summary>
  /// The user content inside the base placeholder, or null if there is no base or it is empty.
  /// </summary>
  public View? n => nHolder?.content;
}
public class LimView: View {
  public LimView(ViewModel vmodel):
    base(vmodel.viewPane, vmodel, Composer.horizontalComposer, null, null, null) {
    addLim(); }
  /// <summary>
  /// Builds a single child: a vertical subscript view whose body is a non-touchable "lim" name and
  /// whose subscript is a nested placeholder.
  /// </summary>
  void addLim() {
    Assert.Debug(childEmpty);
    var rlView = SubScriptView.vertical(viewPane);
    var lim = ExpressionView.functionName(viewModel, "lim", null, null, true);
    lim.disableTouch(); rlView.addBody(lim);
    rlView.addSubScript(PlaceholderView.nested(viewPane));
    addChild(rlView);
  }
  public SubScriptView? limBox => headChild as SubScriptView;
  /// <summary>
  /// The placeholder under "lim", reached through the head child.
  /// </summary>
  public PlaceholderView? limBase => limBox?._subscript as PlaceholderView;
}
/// <summary>
/// Holds the letter 'd' as its head child; other children such as the variable are added by
/// callers.
/// </summary>
public class DxView: View {
  public DxView(ViewPane vpane, ViewModel vmodel):
    base(vpane, vmodel, Composer.horizontalComposer, null, null, null) {}
  /// <summary>
  /// Only this constructor sets the 0.15em left and right margin; the `ViewPane` overload leaves
  /// the margin unchanged.
  /// </summary>
  public DxView(ViewModel vmodel): this(vmodel.viewPane, vmodel) {
    measureSpec.margin = ExpressionView.EMargin.leftRight(0.15);
  }
  public CharView? d => headChild as CharView;
  /// <summary>
  /// Lazily adds a non-touchable serif 'd' as the first child.
  /// </summary>
  public CharView getD() 
  { if (d != null) return d; 
    var dummy = new CharView(
      viewModel, 'd', null, null, true, expressionSerif);
    dummy.disableTouch(); addChild(dummy); return dummy; }
}
/// <summary>
/// A single fraction child that shows d over a `DxView`.
/// </summary>
public class DifferentialView: View {
  public DifferentialView(ViewModel vmodel):
    base(vmodel.viewPane, vmodel, Composer.horizontalComposer, null, null, null) {
    measureSpec.margin = Margin.Spec.em(0.15, 0, 0.1, 0);
  }
  public FractionalView? d_dx => headChild as FractionalView;
  public FractionalView getD_Dx() 
  { if (d_dx != null) return d_dx; return addD_Dx(); }
  /// <summary>
  /// Builds the fraction in this order: 'd' as the numerator, the bar, then a `DxView` as the
  /// denominator. The `DxView` gets its own 'd' only when something calls its getD.
  /// </summary>
  private FractionalView addD_Dx() {
    Assert.Debug(childEmpty);
    var frView = new FractionalView(viewPane, null);
    frView.measureSpec.margin = ExpressionView.EMargin.leftRight(0.15);
    var d = new CharView(viewModel, 'd', null, null, true, expressionSerif);
    d.disableTouch(); frView.addChild(d);
    frView.addBar(null); frView.addChild(new DxView(viewModel)); addChild(frView);
    return frView;
  }
  public DxView? dx => (d_dx?.denominator as DxView);
  /// <summary>
  /// Creates the whole fraction if needed, so this never returns null while the fraction keeps this
  /// shape.
  /// </summary>
  public DxView getDx() => getD_Dx().denominator as DxView;
}
/// <summary>
/// Children are kept by index as [integral head, body placeholder, dx]; subclasses provide the
/// head, and this base class only defines how the other two are found.
/// </summary>
public class IntegralView: View {
  public IntegralView(ViewModel vmodel): 
    base(vmodel.viewPane, vmodel, Composer.horizontalComposer, null,
         null, null) {}
  /// <summary>
  /// Must be overridden; the base versions report an abstract-method assertion and return null.
  /// </summary>
  public virtual View? integralHead { get { Assert.AbstractMethod(); return null;}}
  public virtual View? getIntegralHead() { Assert.AbstractMethod(); return null;}
  public PlaceholderView? bodyHolder =>
    (childCount < 2)? null: childList[1] as PlaceholderView;
  /// <summary>
  /// Calls getIntegralHead first so that the body placeholder lands at index 1.
  /// </summary>
  public PlaceholderView getBodyHolder() {
    if (bodyHolder is var bHolder && bHolder != null) return bHolder;
    getIntegralHead();
    var placeholder = new PlaceholderView(viewPane);
    addChild(placeholder); return placeholder;
  }
  /// <summary>
  /// No method here creates the dx part; it is recognised only when a third child exists, and that
  /// child must be a `DxView`.
  /// </summary>
  public DxView? dx {
    get {
      if (childCount == 3)
        if (childList[2] is DxView dxView) return dxView;
        else { Assert.DebugFalse(); return null; }
      else return null;
    }
  }
  /// <summary>
  /// Only the parts that exist are returned, in the order body, head, dx.
  /// </summary>
  public override List<Layoutable> getAutoPositionMeasureParts() {
    var parts = new List<Layoutable>();
    if (bodyHolder is var bHolder && bHolder != null) parts.Add(bHolder.layoutable);
    if (integralHead is var head && head != null) parts.Add(head.layoutable);
    if (dx is var dxView && dxView != null) parts.Add(dxView.layoutable);
    return parts;
  }
  /// <summary>
  /// The integral sign image has a black and a white variant; the tag lets `IIntegralView`
  /// recognise it as its head. It is 0.76em by 2em.
  /// </summary>
  public class SymbolView: TintedImageView {
    public SymbolView(ViewModel vmodel):
      base(vmodel.viewPane, __composer, null,
           new List<(StyleSpec.Color, Image.Id)> {
             (StyleSpec.Color.Black, Image.Id.integralSymbol),
             (StyleSpec.Color.White, Image.Id.integralSymbolWhite)
           }) {
      setTag(Tag.integralSymbol);
      measureSpec.padding = Padding.Spec.em(0, 0, 0.1, 0);
      measureSpec.size = Size.Spec.em(0.76, 2);
    }
    static readonly Composer __composer = new __Composer();
    private class __Composer: Composer {
      /// <summary>
      /// After the base measure, the content size is applied again with the centerline at half the
      /// height, so the sign is centred on the line. For example, a 40-unit-tall sign gets its
      /// centerline at 20.
      /// </summary>
      public override void measureAutoSize(Layout.Context context, Layoutable target) {
        if (target.source is SymbolView iView) {
          base.measureAutoSize(context, target);
          var csize = iView.contentSize;
          target.applyContentMeasure(context, csize, new Margin(), iView.font.Value,
                                     csize.height*0.5);
        } else Assert.DebugFalse();
      }
    }
  }
}
/// <summary>
/// The head is a bare tagged integral sign with no bounds.
/// </summary>
public class IIntegralView: IntegralView {
  public IIntegralView(ViewModel vmodel): base(vmodel) {}
  public override View? integralHead => integral;
  public override View? getIntegralHead() => getIntegral();
  //
  public View? integral {
    // The head child counts as the integral only if it carries the `integralSymbol` tag.
    get {
      if (headChild != null) { 
        var sView = headChild;
        if (sView.hasTag(Tag.integralSymbol)) return sView;
        else { Assert.DebugFalse(); return null; }
      } else return null;
    }
  }
  /// <summary>
  /// Only adds the symbol to an empty view, which keeps it at index 0.
  /// </summary>
  public View getIntegral() {
    if (integral is var i && i != null) return i;
    Assert.Debug(childEmpty);
    var iView = new SymbolView(viewModel); 
    addChild(iView);
    return iView;
  }
}
/// <summary>
/// The head is a sub/superscript view with the integral sign as its body and placeholders for the
/// lower and upper bounds.
/// </summary>
public class DIntegralView: IntegralView {
  public DIntegralView(ViewModel vmodel): base(vmodel) {}
  public override View? integralHead => integral;
  public override View? getIntegralHead() => getIntegral();
  //
  public SubSuperScriptView? integral {
    get {
      if (headChild != null) {
        if (headChild is SubSuperScriptView ss) return ss;
        else { Assert.DebugFalse(); return null; }
      } else return null;
    }
  }
  /// <summary>
  /// Builds the head and both bound placeholders at once, so later bound getters only read them.
  /// </summary>
  public SubSuperScriptView getIntegral() {
    if (integral is var i && i != null) return i;
    Assert.Debug(childEmpty);
    var iView = new SubSuperScriptView(viewPane, null, null);
    iView.measureSpec.margin = ExpressionView.EMargin.leftRightOperator;
    var symView = new IntegralView.SymbolView(viewModel);
    symView.disableTouch();
    iView.addBody(symView);
    var subScript = PlaceholderView.nested(viewPane);
    // The negative padding and the 0.1em padding below move the two bounds relative to the tall
    // sign.
    subScript.measureSpec.padding = Padding.Spec.em(-0.3, 0, 0, 0);
    iView.addSubScript(subScript);
    var superScript = PlaceholderView.nested(viewPane);
    superScript.measureSpec.padding = Padding.Spec.em(0.1, 0, 0, 0);
    iView.addSuperScript(superScript);
    addChild(iView);
    return iView;
  }
  public PlaceholderView? lowerBoundHolder => integral?._subscript as PlaceholderView;
  /// <summary>
  /// Builds the head if needed, so it is non-null while the head keeps this shape.
  /// </summary>
  public PlaceholderView getLowerBoundHolder() =>
    getIntegral()._subscript as PlaceholderView;
  public PlaceholderView? upperBoundHolder =>
    integral?.superscript as PlaceholderView;
  public PlaceholderView getUpperBoundHolder() =>
    getIntegral().superscript as PlaceholderView;
}
/// <summary>
/// The bracketed body placeholder is created in the constructor, so bodyHolder is never null. The
/// bound placeholders are added only when first requested.
/// </summary>
public class DIntegralIntervalView: SubSuperScriptView {
  readonly PlaceholderView __bodyHolder;
  public DIntegralIntervalView(ViewModel vmodel): base(vmodel.viewPane, vmodel, null) {
    __bodyHolder = new PlaceholderView(vmodel.viewPane);
    var bracket = new BracketWrapperView(
      __bodyHolder, new BracketView.Block(BracketView.Block.Thin, true),
      new BracketView.Block(BracketView.Block.Thin, false)) {
      // Old iOS code uses 0.1em on left/right and 0.2 on top/bottom for bracket.
      measureSpec = { padding = Padding.Spec.em(0.1, 0, 0.2, 0)}};
    addBody(bracket);
    // Old iOS code uses 0.2em dummy body for nice sub/super positioning.
    measureSpec.margin = Margin.Spec.em(0.2, 0, 0.25, 0);
  }
  public PlaceholderView? bodyHolder => __bodyHolder;
  public PlaceholderView getBodyHolder() => __bodyHolder;
  public PlaceholderView? lowerBoundHolder => _subscript as PlaceholderView;
  /// <summary>
  /// Adds the subscript placeholder with 0.1em and 0.2em padding only the first time.
  /// </summary>
  public PlaceholderView getLowerBoundHolder() {
    if (lowerBoundHolder is var subScr && subScr != null) return subScr;
    var subScript = PlaceholderView.nested(viewPane);
    // Old iOS code uses 0.1em top, 0.2em left padding for subscript.
    subScript.measureSpec.padding = Padding.Spec.em(0.1, 0.2, 0, 0);
    addSubScript(subScript);
    return subScript;
  }
  public PlaceholderView? upperBoundHolder => superscript as PlaceholderView;
  /// <summary>
  /// Adds the superscript placeholder only the first time, without extra padding.
  /// </summary>
  public PlaceholderView getUpperBoundHolder() {
    if (upperBoundHolder is var subScr && subScr != null) return subScr;
    var superScript = PlaceholderView.nested(viewPane);
    addSuperScript(superScript); return superScript;
  }
}
/// <summary>
/// A layoutable that keeps its source as a typed `View` reference.
/// </summary>
public class ViewLayoutable: Layoutable {
  public readonly View view;
  public ViewLayoutable(View view, Composer composer, LineComposer lineComposer):
    base(view, composer, lineComposer) { this.view = view; }
}
// A general purpose container for horizontal lines.
public class HorzBoxView: View {
  /// <summary>
  /// The line composer is null unless one is given; only the `ViewModel` constructor uses line
  /// breaking.
  /// </summary>
  public HorzBoxView(ViewPane vpane, ViewModel? vmodel = null, 
                     LineComposer? lineComposer = null):
    base(vpane, vmodel, Composer.horizontalComposer, lineComposer, null, null) {}
  public HorzBoxView(ViewModel vmodel): 
    this(vmodel.viewPane, vmodel, LineComposer.lineBreakComposer) {}
  /// <summary>
  /// Follows first children down to the deepest leading view; an empty box is its own head.
  /// </summary>
  public override View horzHead => childEmpty? this: headChild.horzHead;
  /// <summary>
  /// Joins the runs of every child in child order, so nested boxes flatten into one list.
  /// </summary>
  public override List<View> horzRuns =>
    Util.Flatten(childList.Map(child => child.horzRuns));
  static public HorzBoxView unitBox(ViewModel vmodel) => 
    new HorzBoxView(vmodel.viewPane, vmodel, null);
  static public View unitBox(ViewPane vpane, params View[] childs) {
    var unit = new HorzBoxView(vpane); unit.addChild(childs); return unit;
  }
  static public HorzBoxView nested(ViewModel vmodel) {
    var nested = new HorzBoxView(vmodel.viewPane, vmodel, null);
    nested.attachTag(Tag.tNestedView); return nested;
  }
  static public View nested(ViewPane vpane, params View[] childs) {
    var nested = new HorzBoxView(vpane, null, null);
    nested.attachTag(Tag.tNestedView); nested.addChild(childs); return nested;
  }
  /// <summary>
  /// Returns the box's children, or null when the view is not a `HorzBoxView`.
  /// </summary>
  static public List<View>? unapply(View hview) {
    return (hview is HorzBoxView)? hview.childList: null;
  }
}
// A container for vertical lines.
public class VertBoxView: View {
  /// <summary>
  /// Uses the vertical composer with the multi-line container line composer.
  /// </summary>
  public VertBoxView(ViewPane vpane, ViewModel? viewModel = null): 
    base(vpane, viewModel, Composer.verticalComposer, LineComposer.multiLineContainer,
         null, null) {}
  public VertBoxView(ViewPane vpane, params View[] childs):
    this(vpane, (ViewModel)null) {
    addChild(childs); }
  public VertBoxView(ViewModel vmodel): this(vmodel.viewPane, vmodel) {}
}	
}
