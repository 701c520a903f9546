/*
 * ModelBox layers a content model over a background model, keeping each as a child marked with its
 * own decorator tag. ModelFrame is the usual background: a rectangle with optional fill, border
 * and rounded corners, read from its layer spec. The static factories combine the two into framed
 * content and text boxes. In layout, the box view takes its size from the content view and
 * positions both child views. A frame view measures itself from the content view of its parent box
 * and draws as a ShapeDisplay.
 */
using System.Collections.Generic;
using CSExtension;
using Position = FXCore.Position;

namespace FXCore
{
    public class ModelBox : Model
    {
        public ModelBox(int modelId) : base(modelId)
        {
        }

        /// <summary>
        /// Each setter fails a debug assert on null, so both arguments are expected to be supplied.
        /// </summary>
        public ModelBox(Model content = null, Model background = null) : this(0)
        {
            this.content = content;
            this.background = background;
        }

        // createViewFrame
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new __View(viewModel, this);
        }

        public Model decorator(Tag dtag)
        {
            return findChildWithTag(dtag);
        }

        /// <summary>
        /// Puts dcrt in the slot named by dtag. If another model already has that tag, it is
        /// removed first. Example: setting content to A and then to B removes A and adds B. Setting
        /// A a second time leaves the children as they are. In every branch dcrt ends up with the
        /// tag.
        /// </summary>
        public void attachDecorator(Model dcrt, Tag dtag)
        {
            var curdecor = decorator(dtag);
            if (curdecor != null)
            {
                if (curdecor != dcrt)
                {
                    removeChild(curdecor);
                    addChildIfNeeded(dcrt);
                }
            }
            else
            {
                addChildIfNeeded(dcrt);
            }
            dcrt.attachTag(dtag);
        }

        public Model content
        {
            get
            {
                return decorator(Tag.modelBox_Decorator_Content);
            }
            set
            {
                if (value != null) attachDecorator(value, Tag.modelBox_Decorator_Content);
                else Assert.DebugFalse();
            }
        }

        public Model background
        {
            get
            {
                return decorator(Tag.modelBox_Decorator_Background);
            }
            set
            {
                if (value != null) attachDecorator(value, Tag.modelBox_Decorator_Background);
                else Assert.DebugFalse();
            }
        }

        /// <summary>
        /// Two ModelBoxes always count as the same node; only the type is compared, never content
        /// or background.
        /// </summary>
        public override bool sameNode(Model other)
        {
            return other is ModelBox;
        }


        /// <summary>
        /// Border color defaults to black. A null background reaches ModelFrame, which turns it
        /// into Color.None, so the frame has no fill.
        /// </summary>
        public static ModelBox frame(Model content, double roundRadius = 0, StyleSpec.Color? background = null, StyleSpec.Color? borderColor = null, double borderWidth = 1)
        {
            return new ModelBox(content: content, background: new ModelFrame(background: background, borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black, roundRadius: roundRadius));
        }

        /// <summary>
        /// A null textColor becomes Color.None before it reaches StaticText's text spec.
        /// </summary>
        public static ModelBox textBox(string text, Model background, Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1, StyleSpec.Color? textColor = null)
        {
            return new ModelBox(
                content: new StaticText(text, typeFace, typeStyle, typeSize, textColor ?? StyleSpec.Color.None),
                background: background);
        }

        /// <summary>
        /// roundRadius stays 0, so the frame draws as a square-cornered rectangle.
        /// </summary>
        public static ModelBox textRect(string text, StyleSpec.Color? background = null, StyleSpec.Color? borderColor = null, double borderWidth = 1, Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1, StyleSpec.Color? textColor = null)
        {
            return textBox(text, new ModelFrame(background: background, borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black), typeFace, typeStyle, typeSize, textColor);
        }

        public static ModelBox textRoundRect(string text, double roundRadius, StyleSpec.Color? background = null, StyleSpec.Color? borderColor = null, double borderWidth = 1, Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1, StyleSpec.Color? textColor = null)
        {
            return textBox(text, new ModelFrame(background: background, borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black, roundRadius: roundRadius), typeFace, typeStyle, typeSize, textColor);
        }

        /// <summary>
        /// Corner radius is 0.5 of the view height. Example: a box 30 units high gets a radius of
        /// 15, which makes fully rounded ends.
        /// </summary>
        public static ModelBox textPillBox(string text, StyleSpec.Color? background = null, StyleSpec.Color? borderColor = null, double borderWidth = 1, Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1, StyleSpec.Color? textColor = null)
        {
            return textBox(text, new ModelFrame(background: background, borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black, roundRadius: 0.5, roundRadiusHeightProportional: true), typeFace, typeStyle, typeSize, textColor);
        }
        //
        // __View
        //
        public class __View : View
        {
            public readonly ModelBox modelBox;

            /// <summary>
            /// Resolved through the view pane on every read, so it follows the box's current
            /// content; null when no child has the content tag.
            /// </summary>
            public View contentView
            {
                get
                {
                    var m = modelBox.content;
                    if (m != null) return viewPane.viewFor(m);
                    else return null;
                }
            }

            public View backgroundView
            {
                get
                {
                    var m = modelBox.background;
                    if (m != null) return viewPane.viewFor(m);
                    else return null;
                }
            }

            /// <summary>
            /// One composer instance is shared by every ModelBox view; it has no fields and reads
            /// everything from the target's source view.
            /// </summary>
            static readonly __Composer __composer = new __Composer();

            public __View(ViewModel vmodel, ModelBox modelBox) : base(vmodel.viewPane, vmodel, __composer)
            {
                this.modelBox = modelBox;
            }

            class __Composer : Composer
            {
                /// <summary>
                /// Uses the content view's size and centerline with a zero margin, or an empty size
                /// when there is no content. The background view plays no part in this measure.
                /// </summary>
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if (target.source is __View v)
                    {
                        if (v.contentView is View cv)
                        {
                            target.applyContentMeasure(context, cv.size, new Margin(), v.font, cv.centerline);
                        }
                        else
                        {
                            target.applyContentMeasure(context, new Size(), new Margin(), v.font);
                        }
                        
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }

                }

                /// <summary>
                /// Only child views that exist are positioned, so a box with just one part still
                /// composes.
                /// </summary>
                public override void composeAutoParts(Layout.Context context, Layoutable target)
                {
                    if (target.source is __View v)
                    {
                        if (v.contentView is View cv) target.setChildPosition(cv.layoutable);
                        if (v.backgroundView is View bv) target.setChildPosition(bv.layoutable);
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }
            }

            /// <summary>
            /// Returns the layoutable's autoPositionMeasureParts list instead of building a
            /// separate list.
            /// </summary>
            public override List<Layoutable> getAutoPositionParts()
            {
                return layoutable.autoPositionMeasureParts;
            }

            /// <summary>
            /// Rebuilt on each call, content first and then background, skipping any part that has
            /// no view.
            /// </summary>
            public override List<Layoutable> getAutoPositionMeasureParts()
            {
                var l = new List<Layoutable>();
                if (contentView is View cv) l.Add(cv.layoutable);
                if (backgroundView is View bv) l.Add(bv.layoutable);
                return l;
            }

            public override List<Displayable> childDisplayables
            {
                get
                {
                    // Background comes before content in the displayable order, the reverse of the
                    // measure-part order.
                    var l = new List<Displayable>();
                    if (backgroundView is View bv) l.Add(bv);
                    if (contentView is View cv) l.Add(cv);
                    return l;
                }
            }
        }
    }


    /// <summary>
    /// Background decorator whose layer spec holds fill, border, rounding and shadow settings. Its
    /// view takes its size from the content that sits beside it in the parent ModelBox.
    /// </summary>
    public class ModelFrame : Model
    {
        public ModelFrame(int modelId) : base(modelId)
        {
            // Every frame carries the background decorator tag from construction, before any box
            // attaches it.
            attachTag(Tag.modelBox_Decorator_Background);
        }

        public ModelFrame(
            StyleSpec.Color? background = null, double borderWidth = 1, StyleSpec.Color? borderColor = null,
            double roundRadius = 0, bool roundRadiusHeightProportional = false,
            StyleSpec.Color? shadowColor = null, double shadowRadius = 0, double shadowOpacity = 0, Position? shadowOffset = null) : this(0)
        {
            // Null colors become Color.None, which the drawable treats as no fill or no stroke.
            // Here a null borderColor also gives None, so the default width of 1 draws no border;
            // the static factories pass Black instead.
            var l = layerSpec;

            l.background = background ?? StyleSpec.Color.None;
            l.borderWidth = borderWidth;
            l.borderColor = borderColor ?? StyleSpec.Color.None;
            l.roundRadius = roundRadius;
            l.roundRadiusHeightProportional = roundRadiusHeightProportional;
            l.shadowColor = shadowColor ?? StyleSpec.Color.None;
            l.shadowRadius = shadowRadius;
            l.shadowOpacity = shadowOpacity;
            l.shadowOffset = shadowOffset ?? new Position();
        }

        /// <summary>
        /// Null unless the parent model is a ModelBox.
        /// </summary>
        public ModelBox modelBox
        {
            get
            {
                return parentModel as ModelBox;
            }
        }

        /// <summary>
        /// The content of the box this frame sits in, or null when the frame has no ModelBox
        /// parent.
        /// </summary>
        public Model content
        {
            get
            {
                if (modelBox is ModelBox mb) return mb.content; else return null;
            }
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new __View(viewModel, this);
        }

        /// <summary>
        /// Outline only: a black border by default and no fill.
        /// </summary>
        public static ModelFrame rectangle(StyleSpec.Color? borderColor = null, double borderWidth = 1)
        {
            return new ModelFrame(borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black);
        }

        /// <summary>
        /// Fill only: the border color stays None, so no stroke is drawn even though the width is
        /// 1.
        /// </summary>
        public static ModelFrame filledRectangle(StyleSpec.Color background)
        {
            return new ModelFrame(background: background);
        }

        public static ModelFrame roundRectangle(double roundRadius, StyleSpec.Color? borderColor = null, double borderWidth = 1)
        {
            return new ModelFrame(borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black, roundRadius: roundRadius);
        }

        public static ModelFrame filledRoundRectangle(double roundRadius, StyleSpec.Color background)
        {
            return new ModelFrame(background: background, roundRadius: roundRadius);
        }

        /// <summary>
        /// A height-proportional radius of 0.5 gives pill-shaped ends with a black border by
        /// default.
        /// </summary>
        public static ModelFrame pillBox(StyleSpec.Color? borderColor = null, double borderWidth = 1)
        {
            return new ModelFrame(borderWidth: borderWidth, borderColor: borderColor ?? StyleSpec.Color.Black, roundRadius: 0.5, roundRadiusHeightProportional: true);
        }

        public static ModelFrame filledPillBox(StyleSpec.Color background)
        {
            return new ModelFrame(background: background, roundRadius: 0.5, roundRadiusHeightProportional: true);
        }

        class __View : View
        {
            public readonly ModelFrame modelFrame;
            static readonly __Composer __composer = new __Composer();
            static readonly __Drawable __drawable = new __Drawable();

            public __View(ViewModel vmodel, ModelFrame modelFrame) : base(vmodel.viewPane, vmodel, __composer, displayer: __drawable)
            {
                this.modelFrame = modelFrame;
            }

            class __Composer : Composer
            {
                /// <summary>
                /// Copies the content view's size and centerline. Its position spec becomes an em
                /// (0, 0) offset sourced from that view, so the frame is placed relative to the
                /// content. A content model without a view measures as empty. A missing content
                /// model, as for a frame outside a ModelBox, fails the debug assert and also
                /// measures as empty.
                /// </summary>
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if (target.source is __View v)
                    {
                        if (v.modelFrame.content is Model m)
                        {
                            if (v.viewPane.viewFor(m) is View w)
                            {
                                target.positionSpec = Position.Spec.em(0,0).source(w) as Position.Spec;
                                target.applyContentMeasure(context, w.size, new Margin(), v.font, w.centerline);
                            }
                            else
                            {
                                target.applyContentMeasure(context, new Size(), new Margin(), v.font); 
                            }
                        }
                        else
                        {
                            Assert.DebugFalse();
                            target.applyContentMeasure(context, new Size(), new Margin(), v.font); 
                        }

                    }
                    else { Assert.DebugFalse(); }
                }

                /// <summary>
                /// A frame has no auto-positioned children; the debug assert checks that the list
                /// is empty.
                /// </summary>
                public override void composeAutoParts(Layout.Context context, Layoutable target)
                {
                    Assert.Debug(target.autoPositionParts.IsEmpty());
                }
            }

            class __Drawable : Drawable
            {
                /// <summary>
                /// The corner radius is either scaled by view height or converted to device pixels.
                /// Example: roundRadius 4 without the flag becomes converToDevicePixelUnit(4); with
                /// the flag and a height of 20, a value of 0.5 gives 10. A radius of 0 or less
                /// draws a plain rectangle. A stroke needs a width above 0 and a non-None color. A
                /// fill needs a non-None background. Either may remain null.
                /// </summary>
                public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target)
                {
                    if (target is __View v)
                    {
                        if (v.modelFrame.layerSpec is LayerSpec l)
                        {
                            Shape shape = null;
                            if (l.roundRadius > 0)
                            {
                                shape = ShapeBuilder.roundRectangle(l.roundRadiusHeightProportional ? (v.height * l.roundRadius) : Measure.converToDevicePixelUnit(l.roundRadius));
                            }
                            else
                            {
                                shape = ShapeBuilder.rectangle;
                            }

                            StyleSpec.LineStyle? stroke = null;
                            if (l.borderWidth > 0 && l.borderColor != StyleSpec.Color.None)
                            {
                                stroke = new StyleSpec.LineStyle(thickness: Measure.converToDevicePixelUnit(l.borderWidth), color: l.borderColor);
                            }

                            StyleSpec.Color? fill = null;
                            if (l.background != StyleSpec.Color.None) fill = l.background;

                            return new ShapeDisplay(dcontext.displayPane, shape, stroke, fill, v.contentOffset);
                        }
                        else
                        {
                            Assert.DebugFalse();
                            return null ;
                        }
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return null;
                    }
                }
            }
        }
    }
}
