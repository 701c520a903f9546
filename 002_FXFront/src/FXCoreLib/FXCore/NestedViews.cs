/*
 * Builds the nested pieces of a formula layout: bracket glyphs drawn as vector shapes, placeholder
 * slots that hold one child, and pair views that hold a first child, a separator and a second
 * child. A BracketView gets its size and its outline from its BType. The composer asks
 * bracketType.measure for size, margin and centerline and passes them to the layoutable. The
 * drawable asks bracketType.drawingPath for a Shape and wraps it in a ShapeDisplay. Bracket
 * measures read the content of the enclosing BracketWrapperView through wrappedContent, so a
 * bracket grows with what it encloses. Pair views find their children by tag rather than by
 * position, and try to add a separator as the second side of a pair arrives.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using static FXCore.ShapeBuilder;

namespace FXCore
{
    /// <summary>
    /// A view which synthesizes a bracket. The bracket is defined by the bracketType, which is an immutable
    /// member of this class.
    /// </summary>
    public class BracketView : View
    {
        //
        // Private definitions
        //
        class __Composer : Composer
        {
            /// <summary>
            /// Measures a bracket from its own bracket type and hands size, margin, centerline and
            /// the view's font to the view's layoutable. A target whose source is not a BracketView
            /// only trips a debug assertion and is left unmeasured.
            /// </summary>
            public override void measureAutoSize(Layout.Context context, Layoutable target)
            {
                if (target.source is BracketView bracketView)
                {
                    var (size, margin, centerline) = bracketView.bracketType.measure(context, bracketView);
                    bracketView.layoutable.applyContentMeasure(context, size, margin, bracketView.font, centerline);
                }
                else
                    Assert.DebugFalse();
            }
        }

        /// <summary>
        /// The drawable for bracket views, implements a create drawable display for bracket views.
        /// </summary>
        class __Drawable : ShapeDrawable
        {
            /// <summary>
            /// The bracket type supplies the outline for this display context. It is shown filled
            /// with the view's fillColor and shifted by contentOffset. The third ShapeDisplay
            /// argument is passed as null.
            /// </summary>
            public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target)
            {
                if (target is BracketView bracketView)
                {
                    var path = bracketView.bracketType.drawingPath(dcontext, bracketView);
                    return new ShapeDisplay(dcontext.displayPane, path, null,
                        bracketView.fillColor, bracketView.contentOffset);
                }

                // Only reached for a target that is not a BracketView; the caller then gets no
                // display.
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Neither helper keeps per-view state, so one static composer and one static drawable
        /// serve every BracketView.
        /// </summary>
        static readonly __Composer __composer = new __Composer();
        static readonly __Drawable __drawable = new __Drawable();

        /// <summary>
        /// Fixed at construction. Measuring and drawing both delegate to it, so a view cannot
        /// change its bracket shape later.
        /// </summary>
        public readonly BType bracketType;
        /// <summary>
        /// Hands the shared composer and drawable to the base View; the other two base arguments
        /// are passed as null.
        /// </summary>
        public BracketView(ViewPane vpane, BType bracketType)
            : base(vpane, null, __composer, null, __drawable)
        {
            this.bracketType = bracketType;
        }

        /// <summary>
        /// Defines the height part of the height and width measure defining size and centerline.
        /// 
        /// </summary>
        public class TSideHeightMeasure
        {
            /// <summary>
            /// Shared stateless instances. lineFitMeasure is typed as the base class, so the
            /// line-fitting subclass can stay private.
            /// </summary>
            public static readonly TSideHeightMeasure defaultMeasure = new TSideHeightMeasure();
            public static readonly TSideHeightMeasure lineFitMeasure = new TSideHeightLineFitMeasure();

            /// <summary>
            /// The default height measurement on a T side is the font size of the bracket view and
            /// a size at 60% from the top.
            /// </summary>
            /// <param name="context"></param>
            /// <param name="bracketView"></param>
            /// <returns></returns>
            public virtual (double height, double centerline) measureHeight(Layout.Context context, BracketView bracketView)
            {
                // Font size comes from the layoutable, not from the font field, so no font value
                // is needed here.
                double fontSize = bracketView.layoutable.getFontSize();
                // Uses the content height only when it is at least one font size. For example,
                // with font 20 and content height 30 and centerline 18, the result is (30, 18).
                // With content height 14, the result is (20, 12). Without content, the result is
                // also (20, 12).
                if (bracketView.wrappedContent is View wrappedContent)
                {
                    if (wrappedContent.height >= fontSize)
                        return (wrappedContent.height, wrappedContent.centerline);
                    return (fontSize, 0.6 * fontSize);
                }

                return (fontSize, 0.6 * fontSize);
            }
        }

        /// <summary>
        /// Fits the bracket to the top and bottom lines the wrapped content reports. It falls back
        /// to the default measure when there is no content or no line pair.
        /// </summary>
        class TSideHeightLineFitMeasure : TSideHeightMeasure
        {
            public override (double height, double centerline) measureHeight(Layout.Context context, BracketView bracketView)
            {
                if (bracketView.wrappedContent is View wrappedContent)
                {
                    // topBottomCenterline is a nullable tuple; when it is null, the base rule
                    // applies.
                    if(wrappedContent.topBottomCenterline is ValueTuple<double, double> topBottom)
                    {
                        var (top, bottom) = topBottom;
                        double fontSize = bracketView.layoutable.getFontSize();
                        // topOffset spans from the content's top line up to its centerline, plus
                        // half a font size of headroom. For example, with centerline 12, top 4 and
                        // font 20, it is 12 − 4 + 10 = 18.
                        double topOffset = wrappedContent.centerline - top + fontSize * 0.5;
                        // The same span below the centerline, with about 0.3 font sizes of room.
                        // With centerlineBottom 8, bottom 3 and font 20, it is about 11. The
                        // result is then a height of about 29 with a centerline of 18.
                        double bottomOffset = wrappedContent.centerlineBottom - bottom + fontSize * 0.30000000000000004;
                        return (topOffset + bottomOffset, topOffset);
                    }

                    return base.measureHeight(context, bracketView);
                }
                
                return base.measureHeight(context, bracketView);
            }
        }

        /// <summary>
        /// Defines the width measure, which defines the width of the bracket.
        /// </summary>
        public class TSideWidthMeasure
        {
            /// <summary>
            /// The shared width measure that BType falls back to when it is given none.
            /// </summary>
            public static readonly TSideWidthMeasure defaultMeasure = new TSideWidthMeasure();

            /// <summary>
            /// The default width measurement on a T-side is defaulted to 50% of the font size
            /// of the bracket.
            /// </summary>
            public double measureWidth(Layout.Context context, BracketView bracketView)
            {
                // For example, font 20 gives a width of 10.
                return 0.5 * bracketView.layoutable.getFontSize();
            }
        }

        /// <summary>
        /// Base bracket description. It combines a height measure, a width measure and a zero
        /// margin into one layout result. Subclasses supply the outline and may replace measure
        /// entirely, as Parenthesis, Curly, Block and Bar all do.
        /// </summary>
        public class BType
        {
            //
            // Class definitions
            public readonly bool leftSide;
            public readonly TSideHeightMeasure sideHeightMeasure;
            public readonly TSideWidthMeasure sideWidthMeasure;


            /// <summary>
            /// Null measures are replaced with the shared defaults, so both measure fields are
            /// never null after construction.
            /// </summary>
            public BType(bool leftSide, TSideHeightMeasure sideHeightMeasure = null, TSideWidthMeasure sideWidthMeasure = null)
            {
                this.leftSide = leftSide;
                this.sideHeightMeasure = sideHeightMeasure ?? TSideHeightMeasure.defaultMeasure;
                this.sideWidthMeasure = sideWidthMeasure ?? TSideWidthMeasure.defaultMeasure;
            }

            public virtual (double height, double centerline) measureHeight(Layout.Context context, BracketView bracketView)
            {
                return sideHeightMeasure.measureHeight(context, bracketView);
            }

            public virtual double measureWidth(Layout.Context context, BracketView bracketView)
            {
                return sideWidthMeasure.measureWidth(context, bracketView);
            }

            /// <summary>
            /// Order has no dependency here: height and centerline, then width, then margin. They
            /// are packed as (Size(width, height), margin, centerline).
            /// </summary>
            public virtual (Size size, Margin margin, double centerline) measure(Layout.Context context, BracketView bracketView)
            {
                var (height, centerline) = measureHeight(context, bracketView);
                double width = measureWidth(context, bracketView);
                var margin = measureMargin(context, bracketView);
                return (new Size(width, height), margin, centerline);
            }

            public virtual Margin measureMargin(Layout.Context context, BracketView bracketView)
            {
                // A default Margin, meaning no extra space around the bracket.
                return new Margin();
            }

            public virtual Shape drawingPath(Display.Context dcontext, BracketView bracketView)
            {
                // Subclasses must override this. Reaching the base asserts, and callers get a null
                // shape.
                Assert.AbstractMethod();
                return null;
            }
        }

        // Parenthesis
        public class Parenthesis : BType
        {
            /// <summary>
            /// The width is a quarter of the bracket height, capped by maxWidthFontRatio times the
            /// font size. The remaining constants are outline offsets given as fractions of the
            /// font size.
            /// </summary>
            public const double widthRatio = 0.25;

            public const double maxWidthFontRatio = 0.40;
            public const double marginInnerFontRatio = 0.08;
            public const double marginOuterFontRatio = 0.15;
            public const double topPathMargin = 0.0;
            public const double bottomPathMargin = 0.0;
            public const double thinStemThickness = 0.02;
            public const double thickStemThickness = 0.08;
            public const double innerControlOffset = 0.18;
            public const double outerControlOffset = 0.16;

            public static double width(double h, double fontSize)
            {
                // For example, with font 20: h = 40 gives min(10, 8) = 8, and h = 20 gives min(5,
                // 8) = 5.
                return Math.Min(h * widthRatio, maxWidthFontRatio * fontSize);
            }

            public static double marginLeft(double h, double fontSize, bool leftSide)
            {
                // The outer side, away from the content, gets 0.15 of the font size; the inner
                // side gets 0.08. With font 20, a left parenthesis gets 3 on the left and 1.6 on
                // the right.
                if (leftSide) return fontSize * marginOuterFontRatio;
                return fontSize * marginInnerFontRatio;
            }

            public static double marginRight(double h, double fontSize, bool leftSide)
            {
                if (leftSide) return fontSize * marginInnerFontRatio;
                return fontSize * marginOuterFontRatio;
            }

            /// <summary>
            /// Horizontal margins only; top and bottom stay zero.
            /// </summary>
            public static Margin margin(double h, double fontSize, bool leftSide)
            {
                return new Margin(marginLeft(h, fontSize, leftSide), 0.0,
                    marginRight(h, fontSize, leftSide), 0.0);
            }

            /// <summary>
            /// Every coordinate scales with fsize alone, so the outline does not depend on the
            /// bracket's measured height except through the ShapeBuilder operators. With fsize 20:
            /// ftop and fbottom are 0, the thin stem is 0.4, the thick stem is 1.6, the inner
            /// control is 3.6 and the outer control is 3.2.
            /// </summary>
            public static Shape leftDrawingPath(double fsize)
            {
                double ftop = topPathMargin * fsize;
                double fbottom = bottomPathMargin * fsize;
                double fstemThin = thinStemThickness * fsize;
                double fstemThick = thickStemThickness * fsize;
                double finnerControl = innerControlOffset * fsize;
                double fouterControl = outerControlOffset * fsize;

                // R, B, RB and rto come from ShapeBuilder through the static using. The thick stem
                // offsets form one side of the outline, and the points at x = 0 with the outer
                // control offsets form the other.
                var path =
                            (new ShapeBuilder()
                            + R(fstemThin, ftop)
                            - R(0, ftop + fstemThin)
                            * (fstemThick, ftop + finnerControl) * (fstemThick, rto(0.5))
                            * B(fstemThick, fbottom + finnerControl)
                            * RB(0, fbottom + fstemThin) - RB(fstemThin, fbottom)
                            * B(0, fbottom + fouterControl) * (0.0, rto(0.5)) * (0, ftop + fouterControl)
                        );
                return path.buildShape();
            }

            /// <summary>
            /// Uses the same constants as the left outline, with the stems placed on the opposite
            /// side.
            /// </summary>
            public static Shape rightDrawingPath(double fsize)
            {
                double ftop = topPathMargin * fsize;
                double fbottom = bottomPathMargin * fsize;
                double fstemThin = thinStemThickness * fsize;
                double fstemThick = thickStemThickness * fsize;
                double finnerControl = innerControlOffset * fsize;
                double fouterControl = outerControlOffset * fsize;

                var path =
                    (new ShapeBuilder() + (0, ftop + fstemThin)
                                        - L(fstemThin, ftop)
                                        * R(0, ftop + fouterControl)
                                        * R(0, rto(0.5))
                                        * RB(0, fbottom + fouterControl)
                                        * B(fstemThin, fbottom) - B(0, fbottom + fstemThin)
                                        * RB(fstemThick, fbottom + finnerControl)
                                        * R(fstemThick, rto(0.5))
                                        * R(fstemThick, ftop + finnerControl));
                return path.buildShape();
            }

            public Parenthesis(bool leftSide)
                : base(leftSide)
            {
            }

            /// <summary>
            /// With content, the centerline is clamped twice. The first clamp keeps the content
            /// centerline between 0.66 and 1.0 font sizes. The second keeps the content's lower
            /// part between 0.44 and 1.0 font sizes. The smaller of the two wins, and the height is
            /// at least one font size, so h always lies between fs and 2·fs.
            /// </summary>
            public override (Size size, Margin margin, double centerline) measure(Layout.Context context, BracketView bracketView)
            {
                double fontSize = bracketView.layoutable.getFontSize();

                if (bracketView.wrappedContent is View wrappedContent)
                {
                    double cl = Math.Max(Math.Min(wrappedContent.centerline, fontSize), 0.6 * fontSize * 1.1);
                    double cl2 = Math.Max(Math.Min(wrappedContent.centerlineBottom, fontSize), maxWidthFontRatio * fontSize * 1.1); // Work around for a bug in mathml text.
                    double centerline = Math.Min(cl, cl2);
                    // For example, with font 20, content centerline 15 and centerlineBottom 6: cl
                    // = 15 and cl2 = 8.8, so centerline = 8.8, h = max(17.6, 20) = 20 and width =
                    // 5. With both values at 30: centerline = 20, h = 40 and width = 8.
                    double h = Math.Max(2 * centerline, 1.0 * fontSize);
                    return (new Size(width(h, fontSize), h), margin(h, fontSize, leftSide), centerline);
                }

                // Without content, the height is that of a measured "(" plus 0.01 fs above and
                // 0.06 fs below. The centerline is the font's own centerline moved down by the top
                // margin. This path needs the view's font, which is only debug-asserted.
                double topMargin = fontSize * 0.01;
                double bottomMargin = fontSize * 0.06;
                double h2 = context.measureString("(").height + topMargin
                                                    + bottomMargin;
                Assert.Debug(bracketView.font.HasValue);
                return (new Size(width(h2, fontSize), h2), margin(h2, fontSize, leftSide),
                    bracketView.font.Value.centerline + topMargin);
            }

            public override Shape drawingPath(Display.Context dcontext, BracketView bracketView)
            {
                // The outline depends only on the side and the layoutable's font size; the
                // measured height is not passed in.
                if (leftSide) return leftDrawingPath(bracketView.layoutable.getFontSize());
                return rightDrawingPath(bracketView.layoutable.getFontSize());
            }
        }

        // Curly
        public class Curly : BType
        {
            /// <summary>
            /// Outline and width constants as fractions of the font size. The double constants
            /// leftSide and rightSide hide the inherited bool field, which is why this class reads
            /// the side through base.leftSide.
            /// </summary>
            public const double thinStemThickness = 0.02;
            public const double thickStemThickness = 0.10;
            public const double leftSide = 0.16;
            public const double rightSide = 0.20;
            public const double width = 0.46;

            /// <summary>
            /// Here the bool parameter leftSide hides the constant. A left brace gets 0.4 fs of
            /// space on its right, toward the content. A right brace gets rightSide (0.2) fs on its
            /// left. With font 20, that is 8 and 4.
            /// </summary>
            public static Margin margin(double fontSize, bool leftSide)
            {
                if (leftSide)
                    return new Margin(0, 0, fontSize * 0.4, 0);

                return new Margin(fontSize * rightSide, 0, 0, 0);
            }

            /// <summary>
            /// With fsize 20: outsideMargin = 3.2, thickStem = 2, thinMargin = 4, xOrigin = 5.2,
            /// yMargin = 0.4 and yOrigin = 4.4. Curly.leftSide names the constant, not the side
            /// flag.
            /// </summary>
            public static Shape leftDrawingPath(double fsize)
            {
                double outsideMargin = Curly.leftSide * fsize;
                double thickStem = thickStemThickness * fsize;
                double thinMargin = rightSide * fsize;
                double xLeft = outsideMargin;
                double xOrigin = outsideMargin + thickStem;
                double yMargin = thinStemThickness * fsize;
                double yOrigin = yMargin + thinMargin;
                double thinRight = outsideMargin;

                // The C(...) groups, whose signed offsets of ±thinRight mirror each other, are the
                // middle of the brace. The stretches between them reuse the same x positions,
                // xOrigin and xLeft.
                var path =
                    ((new ShapeBuilder())
                        + R(0, 0)
                        - R(0, yMargin) * (xOrigin, yMargin) * (xOrigin, yOrigin)
                        - C(xOrigin, -thinRight) * C(xOrigin, 0) * C(thickStem, 0) * C(xOrigin, 0)
                        * C(xOrigin, thinRight)
                        - B(xOrigin, yOrigin) * B(xOrigin, yMargin) * RB(0, yMargin)
                        - RB(0, 0) * B(xLeft, 0) - B(xLeft, yOrigin) - C(xLeft, thinRight)
                        * C(xLeft, 0) * C(0, 0) * C(xLeft, 0) * C(xLeft, -thinRight) - L(xLeft, yOrigin)
                        * (xLeft, 0)
                    );

                return path.buildShape();
            }

            /// <summary>
            /// Uses the same numbers as the left outline, with xTop in place of xLeft. With fsize
            /// 20, xTop = 3.2 and xOrigin = 5.2; the R- and RC-prefixed points place the shape on
            /// the other side.
            /// </summary>
            public static Shape rightDrawingPath(double fsize)
            {

                double thinLeft = Curly.leftSide * fsize;
                double thickStem = thickStemThickness * fsize;
                double thinMargin = rightSide * fsize;
                double xTop = thinLeft;
                double xOrigin = thinLeft + thickStem;
                double yMargin = thinStemThickness * fsize;
                double yOrigin = yMargin + thinMargin;
                double thinRight = thinLeft;

                var path =
                    ((new ShapeBuilder())
                        + L(0, 0) * R(xTop, 0) * R(xTop, yOrigin)
                        - RC(xTop, -thinRight) * RC(xTop, 0) * RC(0, 0) * RC(xTop, 0) * RC(xTop, thinRight)
                        - RB(xTop, yOrigin) * RB(xTop, 0) * B(0, 0)
                        - B(0, yMargin) * RB(xOrigin, yMargin) * RB(xOrigin, yOrigin)
                        - RC(xOrigin, thinRight)
                        * RC(xOrigin, 0)
                        * RC(thickStem, 0)
                        * RC(xOrigin, 0)
                        * RC(xOrigin, -thinRight)
                        - R(xOrigin, yOrigin) * R(xOrigin, yMargin) * (0, yMargin)
                    );
                return path.buildShape();
            }

            public Curly(bool leftSide)
              : base(leftSide)
            {
            }

            /// <summary>
            /// Reads the size from the font field, so the view's font must be set; this is only
            /// debug-asserted.
            /// </summary>
            public override (Size size, Margin margin, double centerline) measure(Layout.Context context, BracketView bracketView)
            {
                Assert.Debug(bracketView.font.HasValue);
                double fsize = bracketView.font.Value.size;

                if (bracketView.wrappedContent is View wrappedContent)
                {
                    // The brace is 0.4 fs shorter than its content but never under 1.1 fs, and its
                    // centerline sits 0.05 fs above the middle. With font 20 and content height
                    // 50: height = max(22, 42) = 42 and centerline = 20. With content height 20:
                    // height = 22 and centerline = 10. The width is always 0.46 fs, which is 9.2
                    // at font 20.
                    double height = Math.Max(fsize * 1.1, wrappedContent.height - 0.4 * fsize);
                    double centerline = 0.5 * height - 0.05 * fsize;
                    return (new Size(Curly.width * fsize, height), Curly.margin(fsize, base.leftSide), centerline);
                }

                double height2 = fsize; // Workaround for a bug in mathml.
                // At font 20, the height is 20 and the centerline is 9.
                return (new Size(Curly.width * fsize, height2), Curly.margin(fsize, base.leftSide), 0.5 * height2 - 0.05 * fsize);
            }

            public override Shape drawingPath(Display.Context dcontext, BracketView bracketView)
            {
                if (base.leftSide) return leftDrawingPath(bracketView.layoutable.getFontSize());
                return rightDrawingPath(bracketView.layoutable.getFontSize());
            }
        }

        // Block
        public class Block : BType
        {
            /// <summary>
            /// Measurement and drawing strategy for square brackets. measure itself is not virtual:
            /// subclasses change its parts by overriding height, width or margin. Defaults are the
            /// side-measure rules with zero margin.
            /// </summary>
            public class Style
            {
                public (Size size, Margin margin, double centerline) measure(Layout.Context context, BracketView bracketView)
                {
                    var (height, centerline) = measureHeight(context, bracketView);
                    var width = measureWidth(context, bracketView);
                    var margin = measureMargin(context, bracketView);
                    return (new Size(width, height), margin, centerline);
                }

                public virtual Margin measureMargin(Layout.Context context, BracketView bracketView)
                {
                    return new Margin();
                }

                protected virtual (double height, double centerline) measureHeight(Layout.Context context, BracketView bracketView)
                {
                    return TSideHeightMeasure.defaultMeasure.measureHeight(context, bracketView);
                }

                protected virtual double measureWidth(Layout.Context context, BracketView bracketView)
                {
                    return TSideWidthMeasure.defaultMeasure.measureWidth(context, bracketView);
                }
                
                public virtual Shape drawingPath(Display.Context dcontext, BracketView bracketView, bool leftSide)
                {
                    Assert.AbstractMethod();
                    return null;
                }
            }

            /// <summary>
            /// A narrow bracket. Its width is 0.2 fs, and it adds 0.2 fs of margin on the side that
            /// faces the content. With font 20, that is a width of 4 and a margin of 4.
            /// </summary>
            public class __Thin : Style
            {
                protected override double measureWidth(Layout.Context context, BracketView bracketView)
                {
                    return bracketView.layoutable.getFontSize() * 0.2;
                }

                /// <summary>
                /// Same rule as the default side height: use the content height when it is at least
                /// one font size, otherwise (fs, 0.6·fs).
                /// </summary>
                protected override (double height, double centerline) measureHeight(Layout.Context context, BracketView bracketView)
                {
                    double fontSize = bracketView.layoutable.getFontSize();
                    if (bracketView.wrappedContent is View wrappedContent)
                    {
                        if (wrappedContent.height >= bracketView.layoutable.getFontSize())
                            return (wrappedContent.height, wrappedContent.centerline);
                        return (fontSize, 0.6 * fontSize);
                    }

                    return (fontSize, 0.6 * fontSize);
                }

                public override Margin measureMargin(Layout.Context context, BracketView bracketView)
                {
                    // The side is read from the view's bracket type, while drawingPath receives it
                    // as a parameter.
                    if (bracketView.bracketType.leftSide)
                        return new Margin(0.0, 0.0, bracketView.layoutable.getFontSize() * 0.2, 0.0);
                    return new Margin(bracketView.layoutable.getFontSize() * 0.2, 0.0, 0.0, 0.0);
                }

                public override Shape drawingPath(Display.Context dcontext, BracketView bracketView, bool leftSide)
                {
                    // Reads font.Value, so the view must have a font by draw time. Top and bottom
                    // offsets are zero, and the stem is 0.05 fs, which is 1 at font 20.
                    double fsize = bracketView.font.Value.size;
                    double top = fsize * 0.0;
                    double bottom = fsize * 0.0;
                    double stem = fsize * 0.05;

                    var path = new ShapeBuilder();
                    if (leftSide)
                    {
                        // The expression's value is discarded; the shape is then built from path
                        // itself. The left branch places the stem at x = stem, and the right
                        // branch puts the R-prefixed points first.
                        _ = path + (0, top) - R(0, top) - R(0, top + stem) - (stem, top + stem)
                            - B(stem, bottom + stem) - RB(0, bottom + stem) - RB(0, bottom) - B(0, bottom);
                    }
                    else
                    {
                        _ = path + (0, top) - R(0, top) - RB(0, bottom) - B(0, bottom + 0.0)
                            - B(0, bottom + stem) - RB(stem, bottom + stem) - R(stem, top + stem) - (0, top + stem);
                    }

                    return path.buildShape();
                }
            }

            /// <summary>
            /// Keeps Style's default measure: height from the default side height rule, width 0.5
            /// fs and zero margin. It only changes the outline.
            /// </summary>
            public class __Thick : Style
            {
                public override Shape drawingPath(Display.Context dcontext, BracketView bracketView, bool leftSide)
                {
                    // The short and long stems are 0.03 fs and 0.08 fs, which at font 20 are 0.6
                    // and 1.6.
                    double fsize = bracketView.font.Value.size;
                    double top = fsize * 0.0;
                    double bottom = fsize * 0.0;
                    double stemSmall = fsize * 0.03;
                    double stemLong = fsize * 0.08;

                    var path = new ShapeBuilder();
                    if (leftSide)
                    {
                        _ = path + (0, top) - R(0, top) - R(0, top + stemSmall) - (stemLong, top + stemSmall)
                                - B(stemLong, bottom + stemSmall) - RB(0, bottom + stemSmall) - RB(0, bottom) - B(0, bottom);
                    }
                    else
                    {
                        _ = path + (0, top) - R(0, top) - RB(0, bottom) - B(0, bottom + 0.0)
                            - B(0, bottom + stemSmall) - RB(stemLong, bottom + stemSmall) - R(stemLong, top + stemSmall) - (0, top + stemSmall);
                    }

                    return path.buildShape();
                }
            }

            /// <summary>
            /// Shared style instances; a style holds no per-view state.
            /// </summary>
            public static readonly Style Thin = new __Thin();
            public static readonly Style Thick = new __Thick();

            public readonly Style style;

            /// <summary>
            /// Only leftSide reaches the base, so the inherited side measures are the defaults.
            /// Block's own measure ignores them and asks the style.
            /// </summary>
            public Block(Style style, bool leftSide)
                : base(leftSide)
            {
                this.style = style;
            }

            public override (Size size, Margin margin, double centerline) measure(Layout.Context context, BracketView bracketView)
            {
                return style.measure(context, bracketView);
            }

            public override Shape drawingPath(Display.Context dcontext, BracketView bracketView)
            {
                return style.drawingPath(dcontext, bracketView, leftSide);
            }
        }

        // Bar
        public class Bar : BType
        {
            /// <summary>
            /// The width is a tenth of the height, capped at 0.15 fs. Both margins use the same
            /// ratio.
            /// </summary>
            public const double widthRatio = 0.10;

            public const double maxWidthFontRatio = 0.15;

            public const double marginInnerFontRatio = 0.15;

            public const double marginOuterFontRatio = 0.15;

            public static double width(double h, double fontSize)
            {
                // For example, with font 20: h = 20 gives min(2, 3) = 2, and h = 40 gives min(4,
                // 3) = 3.
                return Math.Min(h * widthRatio, maxWidthFontRatio * fontSize);
            }

            public static double marginLeft(double h, double fontSize, bool leftSide)
            {
                // Both sides get 0.15 fs whatever the side is; at font 20 that is 3 on each side.
                return fontSize * marginInnerFontRatio;
            }

            public static double marginRight(double h, double fontSize, bool leftSide)
            {
                return fontSize * marginInnerFontRatio;
            }

            public static Margin margin(double h, double fontSize, bool leftSide)
            {
                return new Margin(marginLeft(h, fontSize, leftSide), 0.0,
                    marginRight(h, fontSize, leftSide), 0.0);
            }

            public Bar(bool leftSide)
                : base(leftSide)
            {
            }

            /// <summary>
            /// Same clamping as Parenthesis, but the font size comes from the font field, which
            /// must be set. With font 20, content centerline 15 and centerlineBottom 6: centerline
            /// = 8.8, h = 20 and width = 2.
            /// </summary>
            public override (Size size, Margin margin, double centerline) measure(Layout.Context context, BracketView bracketView)
            {
                Assert.Debug(bracketView.font.HasValue);
                double fontSize = bracketView.font.Value.size;

                if (bracketView.wrappedContent is View wrappedContent)
                {
                    double cl = Math.Max(Math.Min(wrappedContent.centerline, fontSize), 0.6 * fontSize * 1.1);
                    double cl2 = Math.Max(Math.Min(wrappedContent.centerlineBottom, fontSize), 0.4 * fontSize * 1.1);
                    double centerline = Math.Min(cl, cl2);
                    double h = Math.Max(2 * centerline, 1.0 * fontSize);
                    return (new Size(width(h, fontSize), h), margin(h, fontSize, leftSide), centerline);
                }

                // Without content, the height is a measured "(" plus 0.08 fs below, and the
                // centerline is the font's centerline.
                double topMargin = fontSize * 0.00;
                double bottomMargin = fontSize * 0.08;
                double h2 = context.measureString("(").height + topMargin + bottomMargin;
                return (new Size(width(h2, fontSize), h2), margin(h2, fontSize, leftSide),
                    bracketView.font.Value.centerline + topMargin);
            }

            public override Shape drawingPath(Display.Context dcontext, BracketView bracketView)
            {
                // With fsize 20: barThickness = 2 and side = 1. Both use the font size only, not
                // the measured height.
                double fsize = bracketView.font.Value.size;
                double top = fsize * 0.0;
                double barThickness = (Bar.widthRatio) * fsize;
                double side = fsize * 0.05;

                var path = new ShapeBuilder();
                if (leftSide)
                {
                    _ = path + (0, top)
                        - (side, top) - B(side, barThickness) - B(0, barThickness);
                }
                else
                {
                    _ = path + R(side, top) - R(0, top) - RB(0, barThickness)
                        - RB(side, barThickness);
                }

                return path.buildShape();
            }
        }

        //
        // Members
        //
        public BracketWrapperView wrapperView
        {
            // Null when the parent view is not a BracketWrapperView.
            get { return parentView as BracketWrapperView; }
        }

        /// <summary>
        /// The bracket measures rely on this. When it returns null, each bracket type falls back to
        /// a size taken from the font alone.
        /// </summary>
        public View wrappedContent
        {
            get
            {
                if (wrapperView is BracketWrapperView wrapper)
                    return wrapper.content;
                return null;
            }
        }


        //
        // Caching shared bracket objects
        //
        public static readonly Parenthesis ParenthesisLeft = new Parenthesis(true);
        /// <summary>
        /// Each shared instance holds only readonly settings, so one instance can serve many views.
        /// Block has none cached because it also needs a style.
        /// </summary>
        public static readonly Parenthesis ParenthesisRight = new Parenthesis(false);
        public static readonly Curly CurlyLeft = new Curly(true);
        public static readonly Curly CurlyRight = new Curly(false);
        public static readonly Bar BarLeft = new Bar(true);
        public static readonly Bar BarRight = new Bar(false);
    }



    /// <summary>
    /// Represents a nested view placeholder. This view is dynamic and favors not having a
    /// minimum size. It also has a large touch padding, so that users will interact with the
    /// content easier.
    /// </summary>
    public class PlaceholderView : View
    {
        //
        // Members
        //
        public void addContent(View v)
        {
            // A placeholder holds at most one child; a second add is only caught by the debug
            // assertion.
            Assert.Debug(content == null);
            addChild(v);
        }

        /// <summary>
        /// The content is simply the first child, if there is one.
        /// </summary>
        public View content { get { return headChild; } }

        public PlaceholderView(ViewPane vpane)
         : base(vpane, null, Composer.wrapComposer, null)
        {
            // A larger touch area makes an empty or small slot easier to hit.
            this.touchPadding = Padding.Spec.touchPadding;
        }

        public PlaceholderView(ViewPane vpane, View content)
         : this(vpane)
        {
            // A null content leaves the placeholder empty.
            if (content != null)
                addChild(content);
        }

        public static PlaceholderView nested(ViewPane vpane, View content = null)
        {
            var result = new PlaceholderView(vpane, content);
            // Tags the placeholder as a nested view so that it can be found by tag.
            result.attachTag(View.Tag.tNestedView);
            return result;
        }

        /// <summary>
        /// Create a placeholder view with the specified minimum size.
        /// </summary>
        public static PlaceholderView withMinSize(
            ViewPane vpane,
            double width = 0.4,
            double height = 1.0
            )
        {
            // The object initializer sets minSizeSpec on the existing layoutable instead of
            // replacing it. Sizes are in em, 0.4 wide by 1.0 high by default.
            return new PlaceholderView(vpane)
            {
                layoutable =
                {
                    minSizeSpec = Size.Spec.em(width, height)
                }
            };
        }
    }


    /// <summary>
    /// Combines two expressions into a horizontal/vertical/etc style arrangement.
    /// </summary>
    public class PairView : View
    {
        //
        // Private definitions
        //
        public readonly Func<ViewModel, View> makeSeparator;

        /// <summary>
        /// A null composer falls back to Composer.defaultComposer. makeSeparator turns a view model
        /// into the separator view.
        /// </summary>
        protected PairView(ViewPane vpane, ViewModel vmodel, Func<ViewModel, View> makeSeparator, Composer composer = null)
            : base(vpane, vmodel, composer ?? Composer.defaultComposer)
        {
            this.makeSeparator = makeSeparator;
        }

        /// <summary>
        /// Parts are returned in the fixed order first, separator, second, whatever order the
        /// children were added in. Missing parts are skipped, so the list holds zero to three
        /// entries.
        /// </summary>
        public override System.Collections.Generic.List<Layoutable> getParts()
        {
            var result = new System.Collections.Generic.List<Layoutable>();
            if (first is View vfirst)
                result.Add(vfirst.layoutable);
            if (separator is View vsep)
                result.Add(vsep.layoutable);
            if (second is View vsecond)
                result.Add(vsecond.layoutable);
            return result;
        }

        //
        // Preset Members
        //

        // first
        public View first { get { return findChildWithTag(View.Tag.pairView_First); } }
        /// <summary>
        /// If the second side already exists, a separator is tried before the first child is tagged
        /// and added.
        /// </summary>
        public virtual void addFirst(View v)
        {
            Assert.Debug(first == null);
            if (second != null)
                addSeparator(null);

            addChild(v + View.Tag.pairView_First);
        }

        // second
        public View second { get { return findChildWithTag(View.Tag.pairView_Second); } }
        /// <summary>
        /// Mirrors addFirst: when the first side is present, a separator is tried before the second
        /// child is added.
        /// </summary>
        public virtual void addSecond(View v)
        {
            Assert.Debug(second == null);
            if (first != null)
                addSeparator(null);
            addChild(v + View.Tag.pairView_Second);
        }

        // separator
        public View separator { get { return findChildWithTag(View.Tag.pairView_Separator); } }
        /// <summary>
        /// Does nothing once a separator exists. The source is the given view model, otherwise the
        /// own view model's argument 1 when it has at least two arguments; for arguments [a, op,
        /// b], op is used. Nothing is added when no source is found or makeSeparator returns no
        /// View.
        /// </summary>
        public virtual void addSeparator(ViewModel vmodel = null)
        {
            if (separator == null)
            {
                ViewModel sep = null;
                if (vmodel != null)
                    sep = vmodel;
                else if (viewModel != null && viewModel.arguments.Count >= 2)
                    sep = viewModel.arguments[1];
                if (sep != null)
                {
                    if (makeSeparator(sep) is View resultView)
                        addChild(resultView + View.Tag.pairView_Separator);
                }
            }
        }

        /// <summary>
        /// Removes only the tagged separator; the first and second children stay.
        /// </summary>
        public void removeSeparator()
        {
            if (separator != null)
                removeChild(separator);
        }

        //
        // View* Members
        //

        // firstHolder
        public PlaceholderView firstHolder { get { return first as PlaceholderView; } }
        /// <summary>
        /// getFirstHolder() which either returns an existing PlaceholderView or
        /// creates a new one if one doesn't already exist.
        /// </summary>
        public PlaceholderView getFirstHolder()
        {
            // Returns the existing placeholder, or creates one and adds it as first. addFirst
            // asserts that first is empty, so this suits a pair whose first side is empty or
            // already a placeholder.
            var result = firstHolder;
            if (result != null)
                return result;
            result = new PlaceholderView(viewPane);
            addFirst(result);
            return result;
        }

        // secondHolder
        public PlaceholderView secondHolder { get { return second as PlaceholderView; } }
        public PlaceholderView getSecondHolder(ViewModel scontent /* the content for the separator if needed to make one.*/)
        {
            // Reuses an existing placeholder in the second slot.
            var result = secondHolder;
            if (result != null)
                return result;

            // add a default separator
            getFirstHolder();
            addSeparator(scontent);

            result = new PlaceholderView(viewPane);
            addSecond(result);
            return result;
        }
    }


    /// <summary>
    /// Combines two expressions into a horizontal style arrangement.
    /// </summary>
    public class HorzPairView : PairView
    {
        /// <summary>
        /// The horizontal composer arranges the parts in a row.
        /// </summary>
        public HorzPairView(ViewPane vpane, ViewModel vmodel, Func<ViewModel, View> makeSeparator)
            : base(vpane, vmodel, makeSeparator, Composer.horizontalComposer)
        { }
        public HorzPairView(ViewModel vmodel, Func<ViewModel, View> makeSeparator)
            : this(vmodel.viewPane, vmodel, makeSeparator)
        { }

        /// <summary>
        /// The separator is a SymbolView of the given symbol.
        /// </summary>
        public HorzPairView(ViewModel vmodel, Font.Symbol symbol)
            : this(vmodel.viewPane, vmodel,
                  (ViewModel vm) => new SymbolView(vmodel, symbol, null, null))
        { }

        // left (first)
        public View left { get { return first; } }
        public void addLeft(View v) { addFirst(v); }

        // right (second)
        public View right { get { return second; } }
        public void addRight(View v) { addSecond(v); }

        /// <summary>
        /// Factories return the holder variant, whose sides must be placeholders.
        /// </summary>
        public static HorzPairHolderView holder(ViewModel vmodel, Func<ViewModel, View> makeSeparator)
        {
            return new HorzPairHolderView(vmodel.viewPane, vmodel, makeSeparator);
        }

        public static HorzPairHolderView holder(ViewModel vmodel, Font.Symbol symbol)
        {
            return holder(vmodel, (ViewModel vm) => new SymbolView(vm, symbol, null, null));
        }
    }

    /// <summary>
    /// Combines two expressions into a horizontal style arrangement.
    /// Both children are holders.
    /// </summary>
    public class HorzPairHolderView : HorzPairView
    {
        public HorzPairHolderView(ViewPane vpane, ViewModel vmodel, Func<ViewModel, View> makeSeparator)
            : base(vpane, vmodel, makeSeparator)
        { }

        /// <summary>
        /// Only placeholders are accepted; other views are caught only by the debug assertion.
        /// </summary>
        public override void addFirst(View v)
        {
            Assert.Debug(v is PlaceholderView);
            base.addFirst(v);
        }

        public override void addSecond(View v)
        {
            Assert.Debug(v is PlaceholderView);
            base.addSecond(v);
        }

        // left (first)
        public PlaceholderView leftHolder { get { return firstHolder; } }
        /// <summary>
        /// The same holder logic as the base class, named for the horizontal layout.
        /// </summary>
        public PlaceholderView getLeftHolder() { return getFirstHolder(); }

        // right (second)
        public PlaceholderView rightHolder { get { return secondHolder; } }
        /// <summary>
        /// scontent is the view model for the separator if one has to be made.
        /// </summary>
        public PlaceholderView getRightHolder(ViewModel scontent) { return getSecondHolder(scontent); }
    }
    /// <summary>
    /// Combines two content arrangement. The top and bottom can be of different size.
    /// </summary>
    public class VertPairView : PairView
    {
        /// <summary>
        /// The vertical composer stacks first, separator and second.
        /// </summary>
        public VertPairView(ViewPane vpane, ViewModel vmodel, Func<ViewModel, View> makeSeparator)
            : base(vpane, vmodel, makeSeparator, Composer.verticalComposer)
        { }
        public VertPairView(ViewModel vmodel, Func<ViewModel, View> makeSeparator)
            : this(vmodel.viewPane, vmodel, makeSeparator)
        { }

        /// <summary>
        /// The separator is a SymbolView of the given symbol.
        /// </summary>
        public VertPairView(ViewModel vmodel, Font.Symbol symbol)
            : this(vmodel.viewPane, vmodel,
                  (ViewModel vm) => new SymbolView(vmodel, symbol, null, null))
        { }

        // top (first)
        public View top { get { return first; } }
        public void addTop(View v) { addFirst(v); }

        // bottom (second)
        public View bottom { get { return second; } }
        public void addBottom(View v) { addSecond(v); }

        /// <summary>
        /// Factories return the holder variant, whose sides must be placeholders.
        /// </summary>
        public static VertPairHolderView holder(ViewModel vmodel, Func<ViewModel, View> makeSeparator)
        {
            return new VertPairHolderView(vmodel.viewPane, vmodel, makeSeparator);
        }

        public static VertPairHolderView holder(ViewModel vmodel, Font.Symbol symbol)
        {
            return holder(vmodel, (ViewModel vm) => new SymbolView(vm, symbol, null, null));
        }
    }

    /// <summary>
    /// Combines two content arrangements. The top and bottom can be of different size.
    /// Both children are holders.
    /// </summary>
    public class VertPairHolderView : VertPairView
    {
        public VertPairHolderView(ViewPane vpane, ViewModel vmodel, Func<ViewModel, View> makeSeparator)
            : base(vpane, vmodel, makeSeparator)
        { }

        /// <summary>
        /// Only placeholders are accepted, enforced by a debug assertion.
        /// </summary>
        public override void addFirst(View v)
        {
            Assert.Debug(v is PlaceholderView);
            base.addFirst(v);
        }

        public override void addSecond(View v)
        {
            Assert.Debug(v is PlaceholderView);
            base.addSecond(v);
        }

        // top (first)
        public PlaceholderView topHolder { get { return firstHolder; } }
        /// <summary>
        /// The same holder logic as the base class, named for the vertical layout.
        /// </summary>
        public PlaceholderView getTopHolder() { return getFirstHolder(); }

        // bottom (second)
        public PlaceholderView bottomHolder { get { return secondHolder; } }
        /// <summary>
        /// scontent supplies the separator's view model when the separator does not exist yet.
        /// </summary>
        public PlaceholderView getBottomHolder(ViewModel scontent) { return getSecondHolder(scontent); }
    }
}
