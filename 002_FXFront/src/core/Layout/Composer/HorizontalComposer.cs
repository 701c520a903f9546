/*
 * Provides horizontal and vertical stacking composers plus a shared rule for how much width one
 * part may take inside a horizontally bounded target. HorizontalWidthBoundComposer subtracts the
 * other parts' widths from the target's width bound. The horizontal composer derives from it;
 * VerticalComposer measures its stack and lets subclasses choose which part sets the centerline.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class HorizontalWidthBoundComposer : Composer
    {
        /// <summary>
        /// Returns the target's width bound minus what the other parts use; e.g. bound 300, an
        /// earlier part of width 80, this part's padding 10 and a later part pre-measured at 50
        /// leave 160.
        /// </summary>
        public override double? measureWidthBoundOf(Layout.Context context, Layoutable target, Layoutable part)
        {
            var parts = target.autoPositionMeasureParts;
            // A part outside the target's measure parts, or a target with no width bound, gives
            // null with a debug assertion.
            if (parts.Contains(part)) {
                double? targetWidthBound = target.widthBound;
                if (targetWidthBound != null) {
                    double __measureWidthBound(List<Layoutable> pts, bool postBound) {
                        if (pts.Count >= 1) {
                            var pt = pts[0];
                            var nextPostBound = postBound;
                            double w = 0;
                            // Parts before the asked part must already be measured, so their real
                            // width is used.
                            if (! postBound) {
                                if (pt != part) {
                                    Assert.Debug(pt.measureDefined);
                                    w = pt.width;
                                } else {
                                    w = part.padding.leftRight;
                                    nextPostBound = true;
                                }
                            } else {
                                // Parts after it are not measured yet, so a pre-measured width or
                                // their width bound spec is used, else 0.
                                double? preWidth = preMeasureWidth(context, pt);
                                if (preWidth != null) { 
                                    w = preWidth.Value;
                                } else if (pt.widthBoundSpec != null) {
                                    w = pt.widthBoundSpec.measure(context, pt);
                                }
                            }
                            return w + __measureWidthBound(pts.Tail(), nextPostBound);
                        } else {
                            return 0;
                        }
                    }
                    return targetWidthBound.Value - __measureWidthBound(parts, false);
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            } else {
                Assert.DebugFalse();
                return null;
            }
        }
    }

    public class HorizontalComposer : HorizontalWidthBoundComposer
    {
        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            (Size size, Margin margin, double wl) = Measure.horizontal(target.autoPositionParts);
            target.applyContentMeasure(context, size, margin, target.font, wl);
        }

        public override void composeAutoParts(Layout.Context context, Layoutable target) => 
            Layout.horizontal(target, target.autoPositionParts, 
                              target.centerline - target.padding.top);
    }

    public class VerticalComposer : Composer
    {
        public readonly AlignSpec.Align align;

        public VerticalComposer(AlignSpec.Align align = AlignSpec.Align.alignLeft) =>
            this.align = align;

        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            var parts = target.autoPositionParts;
            // Measurement always uses left alignment; the configured align only affects placement
            // in composeAutoParts.
            var (size, margin) = Measure.vertical(parts, AlignSpec.Align.alignLeft);
            double wl = 0;
            var centerlinePt = centerlinePart(target);
            if (centerlinePt != null) {
                var ptIdx = parts.IndexOf(centerlinePt);
                Assert.Debug(ptIdx >= 0);
                // Keeps the first ptIdx + 1 parts, so the stack measured includes the centerline
                // part itself.
                var ptsBefore = parts.DropRight(parts.Count - ptIdx - 1);
                Assert.Debug(ptsBefore.Last() == centerlinePt);
                var beforeSize = Measure.vertical(ptsBefore, AlignSpec.Align.alignLeft).Item1;
                // The centerline sits centerlineBottom above the bottom of the stack ending at the
                // centerline part.
                wl = beforeSize.height - centerlinePt.centerlineBottom;
            } else {
                wl = size.height * 0.5;
            }
            // The extra argument is the centerline lowered by 0.3 of the font size.
            target.applyContentMeasure(context, size, margin, target.font, wl, wl + target.getFontSize() * 0.3);
        }

        public override void composeAutoParts(Layout.Context context, Layoutable target) =>
            Layout.vertical(target, target.autoPositionParts,
                            target.contentWidth, align);

        /// <summary>
        /// Returning null makes measureAutoSize put the centerline at half the content height;
        /// subclasses may return one of the target's auto-positioned parts.
        /// </summary>
        public virtual Layoutable centerlinePart(Layoutable target) => null;
    }
}
