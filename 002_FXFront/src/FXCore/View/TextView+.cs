/*
 * Container views for headers, decoration boxes, background decorations and plain expression
 * blocks. BackgroundDecoView measures itself from its content view. It places the content and
 * background children at the same origin and lists its display children with the background ahead
 * of the content. A DecorationBoxView tagged as background takes its size from the content of its
 * parent BackgroundDecoView. It draws a rounded or plain rectangle from its model's layer spec.
 * The remaining views differ only in the composer they give the base view, and they have no view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSExtension;

namespace FXCore
{
    //
    // HeaderHolderView
    //
    public class HeaderHolderView : View
    {
        public readonly View header;
        public readonly View content;

        public HeaderHolderView(ViewModel vmodel, View header, View content) : 
			    base (vmodel.viewPane, vmodel, Composer.firstLineHorzComposer)
        {
            this.header = header;
            this.content = content;

            // The header is added before the content, so the first-line horizontal composer puts
            // the header on the content's first line.
            addChild(header);
            addChild(content);
        }
    }

    //
    // DecorationBoxView
    //
    public class DecorationBoxView : View
    {
        public readonly DecorationBox boxModel;

        public DecorationBoxView(ViewModel vmodel, DecorationBox boxModel) : 
			base (vmodel.viewPane, vmodel, __composer, null, __drawable, null) 
        {
            this.boxModel = boxModel; 
        }

        private class __Composer : Composer
        {
            /// <summary>
            /// A background-tagged box copies its size from the sibling content, and must sit
            /// inside a BackgroundDecoView that has content. Any other box must already have a size
            /// before this runs.
            /// </summary>
            public override void measureAutoSize(Layout.Context context, Layoutable target)
            {
                if (target.source is DecorationBoxView boxView)
                {
                    if (boxView.boxModel.hasTag(Model.Tag.tagDecorationBackground))
                    {
                        if (boxView.parent is BackgroundDecoView parentDeco)
                        {
                            if (parentDeco.contentView is View contentView)
                            {
                                // The height is the content height plus twice the smaller vertical
                                // padding. For example, contentHeight 20 with top 4 and bottom 6
                                // gives 20 + 2*4 = 28, which keeps the box symmetric about the
                                // content.
                                var contentSize = new Size(contentView.width, contentView.contentHeight + 2*Math.Min(contentView.padding.top, contentView.padding.bottom));
                                target.applyContentMeasure(context, contentSize, new Margin(), boxView.font, contentView.centerline);
                            }
                            else Assert.DebugFalse();
                        }
                        else Assert.DebugFalse();
                    }
                    else // take content as back ground
                    {
                        Assert.Debug(boxView.layoutable.getSize() != null);
                    }
                }
                else 
                {
                    Assert.DebugFalse();
                }
            }

            public override void composeAutoParts(Layout.Context context, Layoutable target)
            {
                // A decoration box has no auto-positioned children to place.
                Assert.Debug(target.autoPositionParts.IsEmpty());
            }
        }

        static readonly __Composer __composer = new __Composer();

        class __Drawable : Drawable
        {
            public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target)
            {
                if (target is DecorationBoxView boxView)
                {
                    var layerSpec = boxView.boxModel.layerSpec; 
                    if (layerSpec != null)
                    {
                        Shape shape = null;
                        if (layerSpec.roundRadius > 0)
                        {
                            // A height-proportional radius scales with the box. For example,
                            // height 30 and roundRadius 0.2 give 6. Otherwise the value is treated
                            // as a fixed length and converted to device pixels.
                            double roundRadius = 
                                layerSpec.roundRadiusHeightProportional ? 
                                boxView.height*layerSpec.roundRadius : 
                                Measure.converToDevicePixelUnit(layerSpec.roundRadius);
                            shape = ShapeBuilder.roundRectangle(roundRadius); 
                        }
                        else  
                        {
                            shape = ShapeBuilder.rectangle;
                        }

                        StyleSpec.LineStyle? border = null ;
                        // A border is drawn only when it has positive width and a real color. The
                        // fill is likewise null when the background color is None, so either can
                        // be left off independently.
                        if (layerSpec.borderWidth > 0 && layerSpec.borderColor != StyleSpec.Color.None)
                        {
                            border = new StyleSpec.LineStyle(Measure.converToDevicePixelUnit(layerSpec.borderWidth),
                                                        layerSpec.borderColor, 
                                                        StyleSpec.LineStyle.Style.solid);
                        }

                        StyleSpec.Color? fillColor = null;
                        if (layerSpec.background != StyleSpec.Color.None)
                        {
                            fillColor = layerSpec.background; 
                        }

                        return new ShapeDisplay(dcontext.displayPane, shape, border, fillColor, boxView.contentOffset);
                    }
                    else 
                    {
                        // Only a box whose model has a layer spec can be drawn; without one no
                        // display is created.
                        Assert.DebugFalse();
                        return null;
                    }
                }
                else 
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }

        static readonly __Drawable __drawable = new __Drawable();
    }

    //
    // BackgroundDecoView
    //
    public class BackgroundDecoView : View
    {
        public readonly BackgroundDecoModel decoModel;
        public BackgroundDecoView(ViewModel vmodel, BackgroundDecoModel decoModel) : 
			base (vmodel.viewPane, vmodel, __composer, null, null, null) 
        {
            this.decoModel = decoModel;
        }

        #nullable enable
        /// <summary>
        /// The content and background layoutables are the only parts the composer positions and
        /// measures, with the content first.
        /// </summary>
        override public List<Layoutable> getAutoPositionParts()
        {
            return contentBackgroundView.Map(v => v.layoutable);
        }

        override public List<Layoutable> getAutoPositionMeasureParts()
        {
            return contentBackgroundView.Map(v => v.layoutable);
        }
        #nullable disable

        override public List<Displayable> childDisplayables
        {
            get
            {
                // The list comes from contentBackgroundView in the order content, background;
                // reversing it puts the background first.
                List<Displayable> childList = new List<Displayable>(contentBackgroundView.Map(v => v as Displayable));
                childList.Reverse();
                return childList;
            }
        }

        public View contentView
        {
            get
            {
                var c = decoModel.content;
                // The child view is looked up by its model. The result is null when the decoration
                // model has no content.
                if (c != null) return childFor(c);
                else return null;
            }
        }

        public View backgroundView
        {
            get
            {
                var b = decoModel.background;
                if (b != null) return childFor(b);
                else return null;
            }
        }

        /// <summary>
        /// Either entry may be absent, so the list holds zero, one or two views.
        /// </summary>
        public List<View> contentBackgroundView
        {
            get
            {
                var results = new List<View>();
                if (contentView is View cview) results.Add(cview);
                if (backgroundView is View bview) results.Add(bview);
                return results;
            }
        }

        #nullable enable
        private class __Composer : Composer
        {
            public override void measureAutoSize(Layout.Context context, Layoutable target)
            {
                if (target.source is BackgroundDecoView bview)
                {
                    if (bview.contentView is View contentView)
                    {
                        // The view takes the content's size and centerline with an empty margin,
                        // so it aligns exactly like its content would.
                        target.applyContentMeasure(context, contentView.size, new Margin(), bview.font, contentView.centerline);
                    }
                    else Assert.DebugFalse();
                }
                else Assert.DebugFalse();
            }

            public override void composeAutoParts(Layout.Context context, Layoutable target)
            {
                if (target.source is BackgroundDecoView bview)
                {
                    foreach (var part in bview.layoutable.autoPositionParts)
                    {
                        // Every part is placed at the origin, so the background occupies the same
                        // rectangle as the content.
                        bview.layoutable.setChildPosition(part, 0, 0);
                    }
                }
                else Assert.DebugFalse();
            }
        }
        #nullable disable

        static readonly __Composer __composer = new __Composer();
    }

    // 
    // BlockExpressionView
    //
    public class BlockExpressionView : View
    {
        /// <summary>
        /// Created with a null view model, so the view is tied only to the pane and a wrapping
        /// composer.
        /// </summary>
        public BlockExpressionView(ViewPane vpane) : 
            base(vpane, null, Composer.wrapComposer)
        {
        }
    }

    //
    // StaticExpressionView 
    // 

    public class StaticExpressionView : View
    {
        public StaticExpressionView(ViewPane vpane) : 
            base(vpane, null, Composer.wrapComposer)
        {
        }
    }

    //
    // ExpressionFrameView 
    // 

    public class ExpressionFrameView : View
    {
        public ExpressionFrameView(ViewPane vpane) : 
            base(vpane, null, Composer.fitComposer)
        {
        }
    }

    //
    // InlineExpressionView 
    //
    public class InlineExpressionView : View
    {
        public InlineExpressionView(ViewPane vpane) : 
            base(vpane, null, Composer.wrapComposer, LineComposer.lineFlowComposer)
        {
        }
    }
} 
