/*
 * Lays out a root sign built from three stroke pieces (a head hook, a slanted middle stroke and a
 * top bar) next to a body placeholder, with an optional index placeholder. `RootView` creates the
 * strokes and the body up front and finds each part by tag. The strokes size themselves from the
 * body: `getStemCenterline_Bottom` derives their height from the body's centerline, and the top
 * bar takes the body's width. The root's measure step caches `h_width`, the wider of the head
 * stroke and the index, and the compose step reads it to place every part. Each stroke draws a
 * filled polygon scaled by the font size.
 */
using System;
using System.Collections.Generic;

using CSExtension;
using Xamarin.Forms;
using static FXCore.Font.TypeFace;

namespace FXCore {
public class RootView: View {
  /// <summary>
  /// Strokes are added before the body; the index placeholder exists only after addNHolder is
  /// called.
  /// </summary>
  public RootView(ViewModel vmodel): base(vmodel.viewPane, vmodel, __composer, null, null, null) {
    addStem(); addBodyHolder();
  }
  /// <summary>
  /// Returns whichever of the five parts exist, as their layoutables.
  /// </summary>
  public override List<Layoutable> getAutoPositionMeasureParts() =>
    new List<View?> { bodyHolder, nHolder, headStem, middleStem, topBarStem }
      .Filter(v => v != null).Map(v => v!.layoutable);
  private static readonly Composer __composer = new __Composer();
  private class __Composer: Composer {
    /// <summary>
    /// Example at font size 20 with no index: the head stroke is 6 wide (0.3em), so h_width is 6.
    /// The width adds the middle and top bar widths. The height above the centerline is the head
    /// stroke's centerline (or the index height if that is taller), the height below is the larger
    /// bottom part, and a 3-unit (0.15em) margin is applied on every side.
    /// </summary>
    public override void measureAutoSize(Layout.Context context, Layoutable target) {
      if (target.source is RootView root) {
        double fsize = root.getFontSize();
        var n = root.nHolder; var b = root.bodyHolder;
        if (b == null) { Assert.DebugFalse(); return; }
        var headStem = root.headStem;
        if (headStem == null) { Assert.DebugFalse(); return; } 
        var middleStem = root.middleStem;
        if (middleStem == null) { Assert.DebugFalse(); return; } 
        var topBarStem = root.topBarStem;
        if (topBarStem == null) { Assert.DebugFalse(); return; } 
        // Kept in a field because composeAutoParts needs the same value and does not recompute it.
        root.h_width =
          (n != null)? Math.Max(headStem.width, n.width): headStem.width;
        double width = root.h_width + middleStem.width + topBarStem.width;
        double height_top = Math.Max(n?.height ?? 0, headStem.centerline);
        double height_bottom = Math.Max(headStem.centerlineBottom,
                                        b.centerlineBottom);
        target.applyContentMeasure(
          context,
          new Size(width, height_top + height_bottom),
          new Margin(fsize*0.15, fsize*0.15, fsize*0.15, fsize*0.15),
          root.font, height_top);
      } else Assert.DebugFalse();
    }
    /// <summary>
    /// Depends on measureAutoSize having set h_width first.
    /// </summary>
    public override void composeAutoParts(Layout.Context context, Layoutable target) {
      if (target.source is RootView root) {
        double fsize = root.getFontSize();
        var n = root.nHolder; var b = root.bodyHolder;
        if (b == null) { Assert.DebugFalse(); return; } 
        var headStem = root.headStem;
        if (headStem == null) { Assert.DebugFalse(); return; } 
        var middleStem = root.middleStem;
        if (middleStem == null) { Assert.DebugFalse(); return; } 
        var topBarStem = root.topBarStem;
        if (topBarStem == null) { Assert.DebugFalse(); return; } 
        double h_width = root.h_width;
        // The index is right-aligned to h_width and placed so that its bottom sits on the root's
        // centerline.
        if (n != null) 
          target.setChildPosition(n.layoutable,
                                  h_width - n.width, root.centerline - n.height);
        // All strokes share the same centerline from getStemCenterline_Bottom, so one vertical
        // offset aligns all three with the root's centerline.
        var hypot_dy = root.centerline - headStem.centerline;
        target.setChildPosition(
          headStem.layoutable, h_width - headStem.width, hypot_dy);
        target.setChildPosition(middleStem.layoutable, h_width, hypot_dy);
        target.setChildPosition(
          topBarStem.layoutable, h_width + middleStem.width, hypot_dy);
        // The body starts 0.1em past the middle stroke, and is shifted so that its centerline
        // matches the top bar's.
        target.setChildPosition(
          b.layoutable, h_width + middleStem.width + fsize*0.1,
          hypot_dy + (topBarStem.centerline - b.centerline));
      } else Assert.DebugFalse();
    }
  }
  /// <summary>
  /// Found by tag rather than position, because the index placeholder may be added later.
  /// </summary>
  public PlaceholderView? bodyHolder =>
    findChildWithTag(Tag.rootViewBody) as PlaceholderView;
  //
  public void addBodyHolder() {
    Assert.Debug(bodyHolder == null);
    // The 0.4 by 1 minimum keeps an empty root body visible.
    var bView = PlaceholderView.withMinSize(viewPane, 0.4, 1);
    bView.setTag(Tag.rootViewBody);
    addChild(bView);
  }
  public View?  body => bodyHolder?.content;
  public PlaceholderView? nHolder => findChildWithTag(Tag.rootViewN) as PlaceholderView;
  public void addNHolder() {
    Assert.Debug(nHolder == null);
    var mv = PlaceholderView.nested(viewPane);
    mv.setTag(Tag.rootViewN);
    addChild(mv);
  }
  public View? n => nHolder?.content;
  public HeadStemView? headStem =>
    findChildWithTag(Tag.rootViewStemHead) as HeadStemView;
  public MiddleStemView? middleStem =>
    findChildWithTag(Tag.rootViewStemMiddle) as MiddleStemView;
  public TopBarStemView? topBarStem =>
    findChildWithTag(Tag.rootViewStemTopBar) as TopBarStemView;
  /// <summary>
  /// Creates all three strokes together only if the head stroke is missing, so a second call does
  /// nothing.
  /// </summary>
  public void addStem() {
    if (headStem == null) {
      Assert.Debug(middleStem == null && topBarStem == null);
      var head = new HeadStemView(viewPane); head.setTag(Tag.rootViewStemHead);
      head.disableTouch(); addChild(head);
      var middle = new MiddleStemView(viewPane);
      middle.setTag(Tag.rootViewStemMiddle); middle.disableTouch();
      addChild(middle);
      var topBar = new TopBarStemView(viewPane);
      topBar.setTag(Tag.rootViewStemTopBar); topBar.disableTouch();
      addChild(topBar);
    }
  }
  // The measures of vertical lines. It is in terms of the font size.
  public const double headMargin = 0.15, tailMargin = 0.15;
  public const double topMargin = 0.15, bottomMargin = 0.15;
  public const double bodyHeadMargin = 0.1, bodyTailMargin = 0.1; 
  public const double bodyTopMargin = 0.05, bodyBottomMargin = 0.0;
  public const double headHeadStemThickness = 0.05;
  public const double headStemThickness = 0.08, middleStemThickness = 0.03;
  public const double topBarThickness = 0.05;
  /// <summary>
  /// Written by measureAutoSize and read by composeAutoParts.
  /// </summary>
  private double h_width = 0.0;  
  //
  public class StemView: View {
    //
    public StemView(ViewPane vpane, Composer composer,
                    Drawable? displayer): base(vpane, null, composer, null, displayer, null) {}
    //
    public RootView? rootView => parent as RootView;
    public View?     rootContent => (rootView as RootView)?.bodyHolder;
    /// <summary>
    /// Returns the height above and below the centerline. With a body, the centerline is
    /// topBarThickness plus bodyTopMargin plus the body centerline, for example 1 + 1 + 10 = 12 at
    /// font size 20, and the bottom is the body's lower part. With no body it falls back to 0.7em
    /// and 0.4em.
    /// </summary>
    public (double, double) getStemCenterline_Bottom(Layout.Context context) {
      if (rootView != null) {
        var fsize = rootView.getFontSize();
        if (rootContent != null) {
          var eval =
            (fsize*(topBarThickness) +
             fsize*(bodyTopMargin) + rootContent.centerline,
             rootContent.centerlineBottom + fsize*bodyBottomMargin);
          return eval;
        } else return (fsize*0.7, fsize*0.4);
      } else
      { Assert.DebugFalse(); return (0, 0); }
    }
  }
  /// <summary>
  /// The hook at the left of the sign, 0.3em wide.
  /// </summary>
  public class HeadStemView: StemView {
    public HeadStemView(ViewPane vpane): base(vpane, __composer, __drawable) {}
    //
    public const double widthFontRatio = 0.3;
    public const double headWidthFRatio = 0.15, widthFRatio = 0.15;
    public const double headSlope = 1, slope = 2; 
    //
    private static readonly Composer __composer = new __Composer();
    private class __Composer: Composer {
      /// <summary>
      /// Its height is the full stroke height, and the centerline comes from the shared stroke
      /// calculation.
      /// </summary>
      public override void measureAutoSize(Layout.Context context, Layoutable target) {
        if (target.source is HeadStemView headStem) {
          var fsize = headStem.font.Value.size;
          var (centerline, bottomSize) = headStem.getStemCenterline_Bottom(context);
          target.applyContentMeasure(
            context, new Size(fsize*widthFontRatio, centerline + bottomSize),
            new Margin(), target.font, centerline);
        } else Assert.DebugFalse();
      }
    }
    private static readonly Drawable __drawable = new __Drawable();
    private class __Drawable: ShapeDrawable {
      /// <summary>
      /// Builds a six-point outline. a to g is the upper slanted edge, d is the top-right corner, c
      /// leaves d along the middle stroke's angle, and e and f return along the far side. The sums
      /// of the form sin(A)cos(B) + cos(A)sin(B) equal sin(A+B); dividing a thickness by them gives
      /// the length needed along a slanted edge for that thickness.
      /// </summary>
      public override DrawableDisplay createDrawableDisplay(
        Display.Context dcontext, Displayable target) {
        if (target is HeadStemView head) {
          var fsize = head.getFontSize();
          var thinThk = fsize*headHeadStemThickness;
          var headRatio = fsize*headStemThickness;
          var widthRatio = fsize*widthFRatio;
          var tailWidthRatio = fsize*RootView.tailMargin;
          var tailW = widthRatio + tailWidthRatio;
          var tailX = tailWidthRatio*slope + headRatio/Compute.Cos(slope);
          var a = new Position(0, tailX - widthRatio*headSlope);
          var g = new Position(widthRatio, tailX);
          var sinSlopeStemSlope = Compute.Sin(slope)*Compute.Cos(MiddleStemView.stemSlope);
          var cosSlopeStemSlope = Compute.Cos(slope)*Compute.Sin(MiddleStemView.stemSlope);
          var slopeStemSlope = sinSlopeStemSlope + cosSlopeStemSlope;
          var headX = headRatio/slopeStemSlope;
          var c = new Position(tailW + headX*Compute.Cos(MiddleStemView.stemSlope),
                               headX*Compute.Sin(MiddleStemView.stemSlope));
          var d = new Position(tailW, 0);
          var sinHeadSlopeSlope = Compute.Sin(headSlope)*Compute.Cos(slope);
          var cosHeadSlopeSlope = Compute.Cos(headSlope)*Compute.Sin(slope);
          var headSlopeSlope = sinHeadSlopeSlope + cosHeadSlopeSlope;
          var slopeX = headRatio/headSlopeSlope;
          var xSinSlope = thinThk/headSlopeSlope;
          // e is g moved back along the head slope and across by the thin thickness, giving the
          // inner corner of the hook.
          var e = new Position(-slopeX*Compute.Cos(headSlope),
                               -slopeX*Compute.Sin(headSlope)) +
                  new Position(xSinSlope*Compute.Cos(slope),
                               -xSinSlope*Compute.Sin(slope)) +
                  g;
          // f offsets a perpendicular to the head slope by the thin thickness, which closes the
          // thin end of the hook.
          var f = a +
                  new Position(thinThk*Compute.Sin(headSlope),
                               -thinThk*Compute.Cos(headSlope));
          var shape =
            new ShapeBuilder() + ShapeBuilder.B(a) - ShapeBuilder.B(g) -
            ShapeBuilder.B(c) - ShapeBuilder.B(d) -
            ShapeBuilder.B(e) - ShapeBuilder.B(f);
          return new ShapeDisplay(
            dcontext.displayPane, shape.buildShape(true), fillColor:head.fillColor,
            offset: head.contentOffset);
        } else
        { Assert.DebugFalse(); return null; }
      }
      public override void updateDisplay(
        Display.Context dcontext, Displayable target) {
        base.updateDisplay(dcontext, target);
      }
    }
  }
  public class MiddleStemView: StemView {
    /// <summary>
    /// Also used by `HeadStemView` so that the hook's right edge matches this stroke's angle.
    /// </summary>
    public const double stemSlope = 5;
    public MiddleStemView(ViewPane vpane): base(vpane, __composer, __drawable) {}
    private static readonly Composer __composer = new __Composer();
    private class __Composer: Composer {
      /// <summary>
      /// The width is one fifth of the height; for example, a height of 40 gives a width of 8.
      /// </summary>
      public override void measureAutoSize(Layout.Context context, Layoutable target) {
        if (target.source is MiddleStemView middleStem) {
          var (centerline, bottomSize) = middleStem.getStemCenterline_Bottom(context);
          var height = centerline + bottomSize;
          target.applyContentMeasure(context, new Size(height/5, height),
                                     new Margin(), middleStem.font, centerline);
        } else Assert.DebugFalse();
      }
    }
    private static readonly Drawable __drawable = new __Drawable();
    private class __Drawable: ShapeDrawable {
      public override DrawableDisplay createDrawableDisplay(
        Display.Context dcontext, Displayable target) {
        if (target is MiddleStemView middle) {
          var fsize = middle.getFontSize();
          // Dividing the thickness by the sine and cosine of the slope gives the horizontal and
          // vertical offsets for a stroke of that thickness along the slant.
          var thk = fsize*middleStemThickness; var slope = stemSlope;
          var shape = new ShapeBuilder() + ShapeBuilder.R(0, 0) -
                      ShapeBuilder.R(-thk/Compute.Sin(slope), 0) -
                      ShapeBuilder.B(0, 0) - ShapeBuilder.B(0, thk/Compute.Cos(slope));
          return new ShapeDisplay(
            dcontext.displayPane, shape.buildShape(true), fillColor:middle.fillColor,
            offset: middle.contentOffset);
        } else
        { Assert.DebugFalse(); return null; }
      }
      public override void updateDisplay(
        Display.Context dcontext, Displayable target) {
        base.updateDisplay(dcontext, target);
      }
    }
  }
  public class TopBarStemView: StemView {
    public TopBarStemView(ViewPane vpane): base(vpane, __composer, __drawable) {}
    private static readonly Composer __composer = new __Composer();
    private class __Composer: Composer {
      /// <summary>
      /// The width is the body width plus 0.1em on each side; for example, a body 50 wide at font
      /// size 20 gives 54.
      /// </summary>
      public override void measureAutoSize(Layout.Context context, Layoutable target) {
        if (target.source is TopBarStemView topbarStem) {
          var fsize = topbarStem.font.Value.size;
          var (centerline, bottomSize) = topbarStem.getStemCenterline_Bottom(context);
          var height = centerline + bottomSize;
          var rootContentWidth = topbarStem.rootContent?.width ?? 0;
          target.applyContentMeasure(
            context, new Size(fsize*0.1 + rootContentWidth + fsize*0.1, height),
            new Margin(), topbarStem.font, centerline);
        } else Assert.DebugFalse();
      }
    }
    private static readonly Drawable __drawable = new __Drawable();
    private class __Drawable: ShapeDrawable {
      /// <summary>
      /// Draws a rectangle spanning the measured width, with a thickness of 0.05em to match
      /// topBarThickness.
      /// </summary>
      public override DrawableDisplay createDrawableDisplay(
        Display.Context dcontext, Displayable target) {
        if (target is TopBarStemView head) {
          var fsize = head.layoutable.getFontSize();
          var thk = fsize*0.05;
          var shape = new ShapeBuilder() + (0, 0) - ShapeBuilder.R(0, 0) -
                      ShapeBuilder.R(0, thk) - (0, thk);
          return new ShapeDisplay(
            dcontext.displayPane, shape.buildShape(true), fillColor:head.fillColor,
            offset: head.contentOffset);
        } else
        { Assert.DebugFalse(); return null; }
      }
      public override void updateDisplay(
        Display.Context dcontext, Displayable target) {
        base.updateDisplay(dcontext, target);
      }
    }
  }
}
}
