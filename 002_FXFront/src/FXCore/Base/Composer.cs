/*
 * Drives measuring and layout of Layoutable trees and provides shared composer instances for
 * common layout styles. measure runs only while the target's measure is invalid. beginMeasure
 * picks the font and computes padding and width bound. measureSize then measures parts, sizes the
 * target, finalizes and sets the margin, and endMeasure clears the invalid flag. layout works the
 * same way: it lays out every part, then positions auto parts and spec-positioned parts.
 * Subclasses change behaviour mainly by overriding measureAutoSize, finalizeSize and
 * composeAutoParts, and context.begin/end calls bracket the work for each target.
 */
using System;
using CSExtension;
namespace FXCore {
    public class Composer {
        /// <summary>
        /// These instances are shared across all targets. Of the classes in this file, only
        /// TextComposer keeps an instance field, and textComposer fixes it to false at
        /// construction.
        /// </summary>
        public static readonly Composer defaultComposer = new Composer();
        public static readonly Composer nullComposer = new NullComposer();
        public static readonly Composer wrapComposer = new WrapComposer();
        public static readonly Composer wrapMultiComposer = new WrapMultiComposer();
        public static readonly Composer fitComposer  = new FitComposer();
        public static readonly Composer horizontalComposer = new HorizontalComposer();
        public static readonly Composer verticalComposer  = new VerticalComposer(AlignSpec.Align.alignLeft);
        public static readonly Composer verticalComposer_center  = new VerticalComposer(AlignSpec.Align.alignCenter);
        public static readonly Composer firstLineHorzComposer = new FirstLineHorzComposer();
        public static readonly Composer textComposer = new TextComposer();
        public static readonly Composer textViewComposer = new TextViewComposer();
        public struct AlignSpec{
            public readonly Align align;
            /// <summary>
            /// Offset of l inside a box of the given width: with width 100 and l.width 40, left
            /// gives 0, center 30 and right 60. A wider l gives negative offsets.
            /// </summary>
            static public double alignX(Align align,Layoutable l,double width) {
                switch (align) {
                    case Align.alignLeft: return 0;
                    case Align.alignCenter: return 0.5 * (width - l.width);
                    case Align.alignRight: return width - l.width;
                    default: Assert.False(); return 0;
                }    
            }
            public AlignSpec(Align align) {this.align = align;}
            public enum Align {alignLeft,alignCenter,alignRight}
        }
        public struct OverflowAlignSpec {
            public readonly Align align;
            public OverflowAlignSpec(Align align) {this.align = align;}
            /// <summary>
            /// Chooses which edges to pin when a child is larger than its container's content;
            /// FitComposer reads it.
            /// </summary>
            public enum Align {alignLeftTop,alignLeftBottom,alignRightTop,alignRightBottom}

        }
        public void measure(Layout.Context context,Layoutable target) {
            if(target.invalidMeasure) {
                // endMeasure runs whatever beginMeasure returns, so its context.end pairs with the
                // context.begin in the base beginMeasure. An override that returns false only
                // skips measureSize.
                if(beginMeasure(context, target)) {
                    measureSize(context,target);
                }
                endMeasure(context,target);
            }
        }
        virtual public bool beginMeasure(Layout.Context context,Layoutable target) {
            // The font is chosen before context.begin, and padding is computed before the width
            // bound, because measureWidthBound subtracts target.padding.
            target.font = selectFont(context,target);
            context.begin(target);
            measurePadding(context,target);
            measureWidthBound(context,target);
            return true;
        }
        virtual public void endMeasure(Layout.Context context,Layoutable target) {
            target.measureStyle(context);
            target.measureTouchPadding(context);
            // Clearing the invalid flag makes later measure calls on this target no-ops until it
            // is invalidated again.
            target.resetMeasureInvald();
            context.end(target);
        }
#region padding
        private double? measureAutoFontSize(Layout.Context context,Layoutable target) {
            return context.fontSize;
        }
        private Font.Style measureFontStyle(Layout.Context context,Layoutable target) {
            Font.Style fontStyle = default;
            if(target.fontStyleSpec is Font.Style fontStyleSpec1) {    // use non opted context fontStyle for spec -- otherwise style effect is cumulative
                fontStyle = context.fontStyle + fontStyleSpec1; 
            } else {
                fontStyle = context.fontStyle;
            }
            // Nested sources take the context's nesting font size when one is set. It is truncated
            // to int, so 11.7 becomes 11, while face and type style are kept.
            if(target.source.isNested) {
                if(context.nestingFontSize is double fontSize) {
                    fontStyle = new Font.Style(fontStyle.typeFace,fontStyle.typeStyle,(int) fontSize);
                }
            }
            return fontStyle;
        }
        private Font selectFont(Layout.Context context,Layoutable target) {
            var fontStyle = measureFontStyle(context,target);
            // The context's font is reused only when the resolved style equals the context's style
            // and a font is already present; otherwise Font.apply builds one for the new style.
            if(context.fontStyle == fontStyle) {
                if(context.font is Font font) {
                    return font;
                }
            }
            return Font.apply(fontStyle);
        }
        private Padding measureSpecPadding(Layout.Context context,Layoutable target) {
            if(target.paddingSpec is Padding.Spec paddingSpec1) {
                return paddingSpec1.measure(context,target);
            } else {
                return default;
            }
        }
        private void applySpecPadding(Layout.Context context,Layoutable target) {
            target.padding = measureSpecPadding(context,target);
        }
        public void measurePadding(Layout.Context context,Layoutable target) {
            applySpecPadding(context,target);
        }
        public double? preMeasureWidth(Layout.Context context,Layoutable target) {
            if(measureSpecSize(context,target) is Size size) {
                // A spec width of zero or less counts as no width, so measureWidthBound falls
                // through to its next rule.
                if(size.width > 0) {
                    return size.width;
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }
        public double? measureWidthBound(Layout.Context context,Layoutable target) {
            // Bound rules in priority order: an explicit widthBoundSpec; the spec width minus
            // horizontal padding (width 100 with leftRight 12 gives 88); the bound the container
            // reports, or null when it reports none; and the view pane's bound for a target with
            // no container. Every result except null is clamped to at least 0.
            if(target.widthBoundSpec is Measure.Unit boundUnit) {
                target.widthBound = Math.Max(boundUnit.measure(context,target),0.0);
            } else if(preMeasureWidth(context,target) is double width) {
                target.widthBound = Math.Max(width - target.padding.leftRight,0.0);
            } else if(target.container is Layoutable container) {
                if(container.measureWidthBoundOf(context,target) is double containerBound) {
                    target.widthBound = Math.Max(containerBound,0.0);
                } else {
                    target.widthBound = null;
                }
            } else {
                target.widthBound = Math.Max(context.viewPane.widthBound,0);
            }
            return target.widthBound;
        }
        public virtual double? measureWidthBoundOf(Layout.Context context,Layoutable container,Layoutable part) {
            // Only auto-position parts inherit a bound, equal to the container's bound minus the
            // part's horizontal padding. A container without a bound asserts and yields null, and
            // other parts get null.
            if(container.autoPositionMeasureParts.Contains(part)) {
                if(container.widthBound is double width1) {
                    return width1 - part.padding.leftRight;
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            } else {
                return null;
            }
        }
#endregion
        public void measureSize(Layout.Context context,Layoutable target) {
            // Auto parts are measured before the target's own size, because composers such as
            // WrapComposer size the target from them. Non-auto parts are measured afterwards.
            measureAutoParts(context,target);
            applySpecSize(context,target);
            // Line-based sizing is used only when the context is inside a line layout and the
            // target has line layout info; otherwise the composer's measureAutoSize applies.
            if(context.lineContext == null || target.lineLayoutInfo == null) {
                measureAutoSize(context,target);
            } else {
                measureLineAutoSize(context,target);
            }
            measureNonAutoParts(context,target);
            finalizeSize(context,target);
            // Margin is computed last, after finalizeSize.
            measureMargin(context,target);
        }
        private void measureAutoParts(Layout.Context context,Layoutable target) {
            foreach(var part in target.autoPositionMeasureParts) {
                part.measure(context);
            }
        }
        private void measureNonAutoParts(Layout.Context context,Layoutable target) {
            foreach(var part in target.nonAutoPositionParts) {
                part.measure(context);
            }
        }
        /// <summary>
        /// The base version does nothing, so the target keeps any size applySpecSize gave it.
        /// </summary>
        virtual public void measureAutoSize(Layout.Context context,Layoutable target) {}
        public void measureLineAutoSize(Layout.Context context,Layoutable target) {
            Assert.Debug(context.lineContext != null && target.lineLayoutInfo != null);
            var lineInfo = target.lineLayoutInfo!;
            // Size and centerline come from the line layout info computed for the target, with an
            // empty margin.
            target.applyContentMeasure(context,lineInfo.size,new Margin(),target.font,lineInfo.centerline,-1e7);
        }
        public Size? measureSpecSize(Layout.Context context,Layoutable target) {
            if(target != null) {
                // Returns null when the target is null or has no size spec; FitComposer and
                // WrapMultiComposer branch on this.
                if(target.sizeSpec is Size.Spec sizeSpec) {
                    return sizeSpec.getMeasure(context,target);
                }
            }
            return null;
        }
        public Size measureMinSpecSize(Layout.Context context,Layoutable target) {
            if(target != null) {
                if(target.measureSpec.minSizeSpec is Size.Spec sizeSpec) {
                    if(sizeSpec.getMeasure(context,target) is Size size) {   
                        return size;
                    }
                }
            }
            return default;
        }
        public void applySpecSize(Layout.Context context,Layoutable target) {
            if(measureSpecSize(context,target) is Size size) {
                target.size = size;
            }
        }
        virtual public void finalizeSize(Layout.Context context,Layoutable target) {}
        private Margin measureSpecMargin(Layout.Context context,Layoutable target) {
            if(target.marginSpec is Margin.Spec marginSpec1) {
                return marginSpec1.measure(context,target);
            } else {
                return default;
            }
        }
        private void applySpecMargin(Layout.Context context,Layoutable target) {
            // When a measure result already exists, the spec margin is merged into the current
            // margin through max; without one, the spec margin replaces it.
            if(target.measureResult != null) {
                target.margin = target.margin.max(measureSpecMargin(context,target));
            } else {
                target.margin = measureSpecMargin(context,target);
            }
        }
        private void measureMargin(Layout.Context context,Layoutable target) {
            applySpecMargin(context,target);
        }
        public void layout(Layout.Context context,Layoutable target) {
            // Layout runs only while the target's layout is invalid, and initLayout is called
            // before the context is entered.
            if(target.invalidLayout) {
                target.initLayout();
                beginLayout(context,target);
                composeParts(context,target);
                endLayout(context,target);
            }
        }
        virtual protected void beginLayout(Layout.Context context,Layoutable target) {
            context.begin(target);
        }
        virtual protected void endLayout(Layout.Context context,Layoutable target) {
            context.end(target);
        }
        private void composeParts(Layout.Context context,Layoutable target) {
            // Every part is laid out before any is positioned, and auto parts are positioned
            // before spec-positioned ones.
            foreach(var part in target.parts) {
                part.layout(context);
            }
            composeLineAutoParts(context,target);
            composeNoneAutoParts(context,target);
        }
        virtual public void composeAutoParts(Layout.Context context,Layoutable target) {
            // Base composers take no auto parts; the assertion flags a target that has some.
            Assert.Debug(target.autoPositionParts.Count == 0);
        }
        private void composeLineAutoParts(Layout.Context context,Layoutable target) {
            // Clears the line context while the auto parts are composed normally, then restores it
            // so later targets still see the surrounding line context. It also asserts that every
            // auto part ended with a valid layout.
            void continueAutoParts(LineLayout.Context _lineContext) {
                context.clearLineContext();
                composeAutoParts(context,target);
                Assert.Debug(target.autoPositionParts.Find(p => !p.validLayout) == null);
                context.lineContext = _lineContext;
            }
            if(context.lineContext is LineLayout.Context lineContext ) {
                // A target that owns the line's multi-line composer lays out its auto parts
                // normally. Any other target inside a line looks up its fit info for the line
                // container: SelfFitInfo composes normally, and BrokenFitInfo takes its positions
                // from the line layout.
                if(lineContext.multiLineComposer.layoutable != target) {
                    var lineContainer = lineContext.lineContainer;
                    var info = target.getLineLayoutInfo(lineContainer);
                    if(info is LineLayout.Info layoutInfo) {
                        if( layoutInfo is LineLayout.SelfFitInfo ) {
                            continueAutoParts(lineContext);
                        } else if( layoutInfo is LineLayout.BrokenFitInfo ) {
                            composeLineParts(context,target,lineContext,layoutInfo  as LineLayout.BrokenFitInfo);
                        } else {
                            Assert.DebugFalse();
                        }
                    } else {
                        Assert.DebugFalse();
                    }
                } else {
                    composeAutoParts(context,target);
                }
            } else {
                composeAutoParts(context,target);
            }
        }
        private void composeLineParts(Layout.Context context,Layoutable target,LineLayout.Context lineContext,LineLayout.BrokenFitInfo fitInfo) {
            // Positions become relative to the target's own line position: a part at line position
            // (50,10) with offset (40,0) lands at (10,10). Parts without their own line info take
            // their position from the first fit element that reports one.
            var offset = fitInfo.position;
            foreach(var autoPart in target.autoPositionParts) {
                if(autoPart.lineLayoutInfo is LineLayout.Info info) {
                    target.setChildPosition(autoPart,info.position - offset);
                } else {
                    var assigned = false;
                    foreach(var element in fitInfo.elements) {
                        if(element.positionFor(autoPart) is Position position) {
                            target.setChildPosition(autoPart,position - offset);
                            assigned = true;
                            break;
                        }
                    }
                    Assert.Debug(assigned);
                }
            }
        }
        virtual public void composeNoneAutoParts(Layout.Context context,Layoutable target) {
            // Each non-auto part is positioned from its own position spec; a part without a spec
            // keeps its current position.
            foreach(var part in target.nonAutoPositionParts) {
                composeSelfAsPart(context,part,target);
            }
        }
        private void composeSelfAsPart(Layout.Context context,Layoutable target,Layoutable container) {
            applySpecPosition(context,target,container);
        }
        private void applySpecPosition(Layout.Context context,Layoutable target,Layoutable container) {
            if(measureSpecPosition(context,target) is Position pos) {
                container.setChildPosition(target,pos);
            }
        }
        private Position? measureSpecPosition(Layout.Context context,Layoutable target) {
            if(target.positionSpec is Position.Spec positionSpec) {
                return positionSpec.measure(context,target);
            } else {
                return null;
            }
        }
        virtual public void setChildPosition(Layoutable target,Layoutable child,Position pos) {
            // Child positions include the content offset: with offset (2,3), pos (5,5) becomes
            // (7,8). childContentPosition subtracts the offset again.
            child.position = new Position(target.contentOffset_x + pos.x, target.contentOffset_y + pos.y);
        }
        virtual public Position childContentPosition(Layoutable target,Layoutable child) {
            // Only direct parts are accepted; any other child asserts and gets the default
            // position.
            if(target.parts.Contains(child)) {
                return child.position - target.contentOffset;
            } else {
                Assert.DebugFalse();
                return default;
            }
        }
    }
    public class NullComposer :Composer  {
        /// <summary>
        /// NullComposer measures nothing itself: the target must already have a measure result, and
        /// it must have no auto parts.
        /// </summary>
        override public void measureAutoSize(Layout.Context context,Layoutable target) {
            Assert.Debug(target.measureResult != null);
        }
        override public void composeAutoParts(Layout.Context context,Layoutable target) {
            Assert.Debug(target.autoPositionParts.Count == 0);
        }
    }
    public class WrapComposer :Composer  {
        override public void measureAutoSize(Layout.Context context,Layoutable target) {
            // Handles zero or one auto part. Size, margin and centerline come from
            // Measure.horizontal over those parts, and the single part sits at the content origin.
            if(target.autoPositionParts.Count <= 1) {
                var (size,margin,centerline) = Measure.horizontal(target.autoPositionParts);
                target.applyContentMeasure(context,size,margin,target.font,centerline,-1e7);
            } else {
                Assert.DebugFalse();
            }
        }
        public override void composeAutoParts(Layout.Context context,Layoutable target) {
            if(target.autoPositionParts.Count == 1) {
                if(target.autoPositionParts[0] is Layoutable layoutable) {
                    target.setChildPosition(layoutable,0,0);
                } else {
                    Assert.Debug(target.autoPositionParts.Count==0);
                }
            } else {
                Assert.Debug(target.autoPositionParts.Count==0);
            }
        }
    }
    class FitComposer :WrapComposer  {
        override public void measureAutoSize(Layout.Context context,Layoutable target) {
            // Without a size spec this sizes like WrapComposer. With one, it keeps the spec size
            // from applySpecSize and puts the centerline at half the height.
            if(measureSpecSize(context,target) == null) {
                base.measureAutoSize(context,target);
            } else {
                target.applyContentMeasure(context,target.size,new Margin(),target.font,target.height * 0.5,-1e7);
            }
        }
        public override void composeAutoParts(Layout.Context context,Layoutable target) {
            if(target.autoPositionParts.Count >= 1) {
                if(target.autoPositionParts[0] is Layoutable layoutable) {
                    // Only the first auto part is positioned. It starts centered on both axes, and
                    // alignSpec can then override the horizontal offset.
                    var offx = 0.5 * (target.contentWidth - layoutable.width);
                    var offy = 0.5 * (target.contentHeight - layoutable.height);
                    if(target.alignSpec is AlignSpec alignSpec) {
                        switch (alignSpec.align) {
                            case AlignSpec.Align.alignLeft: offx   = 0;break;
                            case AlignSpec.Align.alignCenter: offx = 0.5 * (target.contentWidth - layoutable.width);break;
                            case AlignSpec.Align.alignRight: offx  = target.contentWidth - layoutable.width;break;
                        }
                    }
                    // Overflow rules move an oversized child. With center alignment, a child wider
                    // than the content gets a negative offset, which the left alignments reset to
                    // 0. With alignLeft, content width 100 and child width 120 give offset 0,
                    // which the right alignments change to -20. A taller child is pinned to the
                    // top for the top alignments, and to the bottom (contentHeight - height) for
                    // the bottom ones.
                    if(target.overflowAlignSpec is OverflowAlignSpec overflowAlignSpec) {
                        if(offx < 0) {
                            switch (overflowAlignSpec.align) {
                                case OverflowAlignSpec.Align.alignLeftTop: offx   = 0;break;
                                case OverflowAlignSpec.Align.alignLeftBottom: offx   = 0;break;
                            }
                        } else if(target.contentWidth - layoutable.width < offx) {
                            switch (overflowAlignSpec.align) {
                                case OverflowAlignSpec.Align.alignRightTop: offx = target.contentWidth - layoutable.width;break;
                                case OverflowAlignSpec.Align.alignRightBottom: offx = target.contentWidth - layoutable.width;break;
                            }
                        }
                        if(offy < 0) {
                            switch (overflowAlignSpec.align) {
                                case OverflowAlignSpec.Align.alignLeftTop: offy   = 0;break;
                                case OverflowAlignSpec.Align.alignRightTop: offy   = 0;break;
                                case OverflowAlignSpec.Align.alignLeftBottom: offy = target.contentHeight - layoutable.height;break;
                                case OverflowAlignSpec.Align.alignRightBottom: offy = target.contentHeight - layoutable.height;break;
                            }
                        } else if(target.contentHeight - layoutable.height < offy) {
                            switch (overflowAlignSpec.align) {
                                case OverflowAlignSpec.Align.alignLeftBottom: offy = target.contentHeight - layoutable.height;break;
                                case OverflowAlignSpec.Align.alignRightBottom: offy = target.contentHeight - layoutable.height;break;
                            }
                        }
                    }
                    target.setChildPosition(layoutable,offx,offy);
                } else {  
                    Assert.Debug(target.autoPositionParts.Count==0);
                }
            } else {
                Assert.Debug(target.autoPositionParts.Count==0);
            }
        }
    }
    public class WrapMultiComposer :Composer  {
        override public void measureAutoSize(Layout.Context context,Layoutable target) {
            // Content size is the spec size with the centerline at half its height; without a
            // spec, it is a zero size with centerline 0.
            if(measureSpecSize(context,target) is Size size) {
                target.applyContentMeasure(context,size,new Margin(),target.font,size.height * 0.5,-1e7);
            } else {
                target.applyContentMeasure(context,default,new Margin(),target.font,0,-1e7);
            }
        }
        public override void finalizeSize(Layout.Context context,Layoutable target) {
            // Each auto part is given a (0,0) position spec before the layout below.
            foreach(var part in target.autoPositionParts) {
                part.measureSpec.position = new Position.Spec(0,0);
            }
            // With a size spec, the target is laid out during measuring. Its content size becomes
            // the rect built by adding the non-auto parts' bound rects with +, or an empty rect
            // when there are none. A rect 40 high puts the centerline at 20.
            if(measureSpecSize(context,target) != null) {
                target.layout(context);
                Rect? rect = null;
                foreach(var part in target.nonAutoPositionParts) {
                    if(rect != null) {
                        rect = rect + part.boundRect;
                    } else {
                        rect = part.boundRect;
                    }
                }
                if(rect == null) {
                    rect = new Rect();
                }
                target.applyContentMeasure(context,rect.Value.size,new Margin(),target.font,rect.Value.height * 0.5,-1e7);
            }
        }
        public override void composeAutoParts(Layout.Context context,Layoutable target) {
            Assert.Debug(target.autoPositionParts.IsEmpty());
        }
    }
    public class TextComposer :Composer  {
        /// <summary>
        /// Set once at construction; subclasses can override trimBaselineBottom to decide per
        /// target instead.
        /// </summary>
        private bool __trimBaselineBottom;
        public TextComposer(bool trimBaselineBottom = false) {
            __trimBaselineBottom = trimBaselineBottom;
        }
        virtual public bool trimBaselineBottom(Layoutable target) {
            return __trimBaselineBottom;
        }
        virtual public string composerText(Layoutable target) {
            Assert.AbstractMethod();
            return "";
        }
        override public void measureAutoSize(Layout.Context context,Layoutable target) {
            var size = context.measureString(composerText(target));
            if(trimBaselineBottom(target)) {    // subscript commad is too low 
                // At font size 20 the height shrinks by 2.4.
                size = new Size(size.width,size.height - 0.12 * target.getFontSize());
            }
            // The centerline sits at 0.6 of the font size, which is 12 at size 20, and the
            // target's current margin is passed through unchanged.
            target.applyContentMeasure(context,size,target.margin,target.font,target.getFontSize() * 0.6,-1e7);
        }
    }
    public class TextViewComposer :TextComposer  {
        override public void measureAutoSize(Layout.Context context,Layoutable target) {
            base.measureAutoSize(context,target);
            // After measuring, a TextDisplay whose font size no longer matches the view font's
            // typeSize is invalidated. A view without a display, or with another display type, is
            // left alone.
            if(target.source is View uiView) {
                if(uiView.display != null) {
                    if(uiView.display is TextDisplay textDisplay) {
                        if(textDisplay.fontSize != uiView.font!.Value.typeSize) {
                            uiView.invalidateDisplay();
                        }
                    }
                }
            }
        }
    }
}
