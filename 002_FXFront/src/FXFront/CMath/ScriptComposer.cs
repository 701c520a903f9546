/*
 * Lays out a body with a superscript to its upper right and a subscript to its lower right, with
 * distances given as fractions of the font size. measureAutoSize computes one extent above and one
 * below the body's centerline, stores them and the script offsets on the ScriptView, and sizes the
 * view from them. composeAutoParts then places the children from those stored values, so it must
 * run after measuring. The three empty subclasses only supply shared instances, while
 * VerticalScriptComposer stacks the parts centered instead.
 */
using System;

namespace FXCore
{
    public class ScriptComposer : Composer
    {
        public const double superClineDescent = 0.34;
        public const double superClineHeadMargin = 0.02;
        public const double subClineAscent = 0.25;

        public const double subClineHeadMargin = 0;

        /// <summary>
        /// The superscript centerline sits 0.34 font sizes below the body's top, but no lower than
        /// would put its bottom more than 0.2 font sizes below the body centerline. E.g. font size
        /// 10, body centerline 6 below its top, superscript bottom 5 below its centerline: 3.4 + 5
        /// exceeds 8, so the descent becomes 3 and the offset y is 6 - 3 = 3 above the body
        /// centerline.
        /// </summary>
        Position superscriptClineOffset(ScriptView scriptView, double fsize, double body_cline, View _super)
        {
            var super_descent = (fsize * superClineDescent + _super.centerlineBottom) > (body_cline + fsize * 0.2) ?
                (body_cline + fsize * 0.2 - _super.centerlineBottom)
                :
                fsize * superClineDescent;

            return new Position(fsize * superClineHeadMargin, body_cline - super_descent);
        }

        /// <summary>
        /// Extent above the body centerline: the width reaches the superscript's right edge, and
        /// the height is the larger of the body's and the superscript's rise. With no body it
        /// assumes a centerline of 0.6 and a width of 0.2 font sizes.
        /// </summary>
        Size clineAboveSize(ScriptView scriptView, double _fsize)
        {
            var fsize = scriptView.layoutable.getFontSize();
            var body = scriptView.body;
            var _super = scriptView.superscript;

            var body_cline = body != null ? body.centerline : fsize * 0.6;
            var body_width = body != null ? body.width : fsize * 0.2;

            if (_super != null)
            {
                var ofs = superscriptClineOffset(scriptView, fsize, body_cline, _super);
                scriptView.super_cline_offset = ofs;

                /// not depends on body flow composer
                return new Size(body_width + ofs.x + _super.width, System.Math.Max(body_cline, ofs.y + _super.centerline));
            }
            else
            {
                scriptView.super_cline_offset = null;
                return new Size(body_width, body_cline);
            }
        }

        /// <summary>
        /// The subscript centerline sits 0.25 font sizes above the body's bottom, lowered so the
        /// subscript's top never rises above the body centerline. E.g. font size 10, body bottom 4
        /// below its centerline, subscript centerline 3 below its top: 3 + 2.5 exceeds 4, so the
        /// ascent becomes 1 and the offset is 3, putting the subscript's top exactly at the body
        /// centerline.
        /// </summary>
        Position subscriptClineOffset(ScriptView scriptView, double fsize, double body_cline_bottom, View _sub)
        {
            var sub_ascent = (_sub.centerline + fsize * subClineAscent) > body_cline_bottom ?
                (body_cline_bottom - _sub.centerline)
                :
                fsize * subClineAscent;

            return new Position(fsize * subClineHeadMargin, body_cline_bottom - sub_ascent);
        }

        /// <summary>
        /// Extent below the body centerline, built the same way as clineAboveSize; with no body the
        /// depth defaults to 0.4 font sizes.
        /// </summary>
        Size clineBelowSize(ScriptView scriptView, double fsize)
        {
            var body = scriptView.body;
            var _sub = scriptView._subscript;

            var body_cline = body != null ? body.centerlineBottom : fsize * 0.4;
            var body_width = body != null ? body.width : fsize * 0.2;

            if (_sub != null)
            {
                var ofs = subscriptClineOffset(scriptView, fsize, body_cline, _sub);
                scriptView.sub_cline_offset = ofs;
                return new Size(body_width + ofs.x + _sub.width, System.Math.Max(body_cline, ofs.y + _sub.centerlineBottom));
            }
            else
            {
                scriptView.sub_cline_offset = null;
                return new Size(body_width, body_cline);
            }
        }

        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            if (target.source is ScriptView)
            {
                var scriptView = target.source as ScriptView;
                var fsize = scriptView.layoutable.getFontSize();
                var body = scriptView.body;

                var _clineAbove = clineAboveSize(scriptView, fsize);
                var _clineBelow = clineBelowSize(scriptView, fsize);
                // Content size is the wider of the two extents by their stacked heights, and the
                // height above is passed on as the view's centerline.
                var _margin = new Size(System.Math.Max(_clineAbove.width, _clineBelow.width), _clineAbove.height + _clineBelow.height);


                // Only the body's left and bottom margins carry over to the whole view.
                var _vmargin = body == null ? new Margin() : new Margin(body.margin.left, 0, 0, body.margin.bottom);
                scriptView.layoutable.applyContentMeasure(context, _margin, _vmargin, scriptView.font, _clineAbove.height);

                // Stored for composeAutoParts, which asserts when they are missing.
                scriptView.clineAbove = _clineAbove;
                scriptView.clineBelow = _clineBelow;
            }
            else
            {
                Assert.DebugFalse();
            }
        }

        public override void composeAutoParts(Layout.Context context, Layoutable target)
        {
            if (target.source is ScriptView)
            {
                var scriptView = target.source as ScriptView;

                var optClineAbove = scriptView.clineAbove;
                var optClineBelow = scriptView.clineBelow;

                if (optClineAbove != null && optClineBelow != null)
                {
                    var _clineAbove = (Size)optClineAbove;
                    var _clineBelow = (Size)optClineBelow;

                    if (scriptView.body != null)
                    {
                        var a_body = scriptView.body.layoutable;
                        // The body centerline is placed at the boundary between the two extents.
                        scriptView.layoutable.setChildPosition(a_body, 0, _clineAbove.height - a_body.centerline);
                    }

                    if (scriptView.superscript != null)
                    {
                        var a_super = scriptView.superscript.layoutable;
                        if (scriptView.super_cline_offset is Position ccl)
                        {
                            scriptView.layoutable.setChildPosition(a_super, _clineAbove.width - a_super.width + ccl.x, (_clineAbove.height - ccl.y) - a_super.centerline);
                        }
                        else
                            Assert.DebugFalse();
                    }

                    if (scriptView._subscript != null)
                    {
                        var a_sub = scriptView._subscript.layoutable;
                        if (scriptView.sub_cline_offset is Position ccl)
                        {
                            // The subscript centerline lands ccl.y below that boundary; with the
                            // zero head margin it starts at the body's right edge.
                            scriptView.layoutable.setChildPosition(a_sub, _clineBelow.width - a_sub.width + ccl.x, _clineAbove.height + ccl.y - a_sub.centerline);
                        }
                        else
                            Assert.DebugFalse();
                    }
                }
                else
                {
                    Assert.DebugFalse();
                }
            }
            else
            {
                Assert.DebugFalse();
            }
        }
    }

    public class SuperScriptComposer : ScriptComposer
    {
        public static readonly Composer scriptComposer = new SuperScriptComposer();
    }

    internal class SubScriptComposer : ScriptComposer
    {
        public static readonly Composer scriptComposer = new SubScriptComposer();
    }

    internal class SubSuperScriptComposer : ScriptComposer
    {
        public static readonly Composer scriptComposer = new SubSuperScriptComposer();
    }

    public class VerticalScriptComposer : VerticalComposer
    {
        public VerticalScriptComposer() : base(AlignSpec.Align.alignCenter) { }

        public static readonly Composer scriptComposer = new VerticalScriptComposer();

        /// <summary>
        /// Uses the body as the centerline reference, so a ScriptView laid out this way needs a
        /// body.
        /// </summary>
        public override Layoutable centerlinePart(Layoutable target)
        {
            if (target.source is ScriptView)
            {
                return (target.source as ScriptView).body.layoutable;
            }
            else
                Assert.DebugFalse();

            return null;
        }
    }
}
