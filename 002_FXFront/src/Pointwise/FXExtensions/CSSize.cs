/*
 * Two-dimensional extent with settable width and height, convertible to and from Xamarin.Forms
 * Size. Equality goes through Measure.equalValue, while the ordering operators compare each axis
 * separately. Arithmetic combines sizes with each other, with Sides insets and with scalars. The
 * nested Spec class holds width and height as measure units, optionally tied to a source view or
 * model, and resolves them in a layout context to a concrete Size. makeSpec builds such a Spec
 * from a SizeSpec.
 */
using System;

using Xamarin.Forms;

namespace FXCore
{
    public struct Size
    {
        /// <summary>
        /// The parameterless constructor leaves both dimensions at 0.
        /// </summary>
        public static readonly Size zero = new Size();

        public Size(Xamarin.Forms.Size size)
        {
            this.width = size.Width;
            this.height = size.Height;
        }

        public Xamarin.Forms.Size formsSize
        {
            get
            {
                return new Xamarin.Forms.Size(this.width, this.height);
            }
        }

        public double width
        {
            get;
            set;
        }

        public double height
        {
            get;
            set;
        }

        public Size(double width = 0.0, double height = 0.0)
        {
            this.width = width;
            this.height = height;
        }

        public Size(Size sz)
        {
            this.width = sz.width;
            this.height = sz.height;
        }

        public Position center
        {
            get
            {
                return new Position(0.5 * width, 0.5 * height);
            }
        }

        /// <summary>
        /// Takes the larger value on each axis, so (3, 8).max((5, 2)) is (5, 8), which may equal
        /// neither input.
        /// </summary>
        public Size max(Size other)
        {
            return new Size(Math.Max(width, other.width), Math.Max(height, other.height));
        }

        public override bool Equals(object obj)
        {
            if(obj == null) return false;
            if(!(obj is Size)) return false;
            Size sz = (Size)obj;
            return Measure.equalValue(width, sz.width)
            && Measure.equalValue(height, sz.height);
        }

        public override int GetHashCode()
        {
            return width.GetHashCode() ^ height.GetHashCode();
        }

        public static bool operator ==(Size left, Size right)
        {
            return Measure.equalValue(left.width, right.width)
            && Measure.equalValue(left.height, right.height);
        }

        public static bool operator !=(Size left, Size right)
        {
            return !(left == right);
        }

        /// <summary>
        /// An ordering holds only when it holds on both axes, so it is partial: for (1, 3) and (2,
        /// 2), neither &lt; nor &gt;= is true.
        /// </summary>
        public static bool operator <=(Size left, Size right)
        {
            return left.width <= right.width && left.height <= right.height;
        }

        public static bool operator <(Size left, Size right)
        {
            return left.width < right.width && left.height < right.height;
        }

        public static bool operator >=(Size left, Size right)
        {
            return left.width >= right.width && left.height >= right.height;
        }

        public static bool operator >(Size left, Size right)
        {
            return left.width > right.width && left.height > right.height;
        }

        /// <summary>
        /// Adds the summed insets, so width 100 with left 4 and right 6 becomes 110; the - operator
        /// removes them the same way.
        /// </summary>
        public static Size operator +(Size size, Sides sides)
        {
            return new Size(size.width + sides.leftRight, size.height + sides.topBottom);
        }

        public static Size operator -(Size size, Sides sides)
        {
            return new Size(size.width - sides.leftRight, size.height - sides.topBottom);
        }


        public static Size operator +(Size size, Size other)
        {
            return new Size(size.width + other.width, size.height + other.height);
        }

        public static Size operator -(Size size, Size other)
        {
            return new Size(size.width - other.width, size.height - other.height);
        }


        public static Size operator *(Size size, double f)
        {
            return new Size(size.width * f, size.height * f);
        }

        /// <summary>
        /// A FixedSizeSpec fixes both axes. A FixedWidthSpec fixes only the width and passes null
        /// for the height, which the Spec constructor turns into Pixel(0). Anything that is neither
        /// of these is handled as a fixed-height spec.
        /// </summary>
        public static Spec makeSpec(SizeSpec spc)
        {
            if (spc is SizeSpec.FixedSizeSpec) {
                Size sz = (spc as SizeSpec.FixedSizeSpec).size;
                return new Spec(Measure.Unit.Pixel.fromLogicalPixel(sz.width), Measure.Unit.Pixel.fromLogicalPixel(sz.height));
            }
            if (spc is SizeSpec.FixedWidthSpec)
                return new Spec(Measure.Unit.Pixel.fromLogicalPixel((spc as SizeSpec.FixedWidthSpec).width), null);
            Assert.Debug(spc is SizeSpec.FixedHeightSpec);
            var h = (spc as SizeSpec.FixedHeightSpec).height;
            return new Spec(null, Measure.Unit.Pixel.fromLogicalPixel(h));
        }

        /// <summary>
        /// Width and height are never null after construction. When a source is set, they act as
        /// offsets added to the source's measured size rather than as absolute values.
        /// </summary>
        public class Spec : TSpecSource, TMeasureObject<Size>
        {
            public readonly Measure.Unit width;
            public readonly Measure.Unit height;
            /// <summary>
            /// When true, getMeasure adds the offsets to the source's content size instead of its
            /// full size. Only the Model overload of setSource sets this flag.
            /// </summary>
            private bool __sourceConentSize;

            public static Spec em(double width, double height)
            {
                return new Spec(new Measure.Unit.Em(width), new Measure.Unit.Em(height));
            }

            public static Spec makeWidth(double w)
            {
                return new Spec(new Measure.Unit.Pixel(w), null);
            }

            public static Spec makeWidthEm(double w)
            {
                return new Spec(new Measure.Unit.Em(w), null);
            }

            public static Spec makeHeight(double h)
            {
                return new Spec(null, new Measure.Unit.Pixel(h));
            }

            public static Spec makeHeightEm(double h)
            {
                return new Spec(null, new Measure.Unit.Em(h));
            }

            public Size nullValue
            {
                get
                {
                    return default(Size);
                }
            }

            /// <summary>
            /// A null unit becomes Pixel(0), so makeWidth(50) yields height 0 or, with a source
            /// set, exactly the source's height.
            /// </summary>
            public Spec(Measure.Unit width, Measure.Unit height)
            {
                this.width = width != null ? width : (Measure.Unit)new Measure.Unit.Pixel(0);
                this.height = height != null ? height : (Measure.Unit)new Measure.Unit.Pixel(0);
            }

            public Spec(double width, double height)
            : this((Measure.Unit)new Measure.Unit.Pixel(width), (Measure.Unit)new Measure.Unit.Pixel(height))
            {
            }

            /// <summary>
            /// Returns this so the call can be chained after a factory method.
            /// </summary>
            public Spec setSource(View sview)
            {
                source(sview);
                return this;
            }

            public Spec setSource(Model smodel, bool contentSize = false)
            {
                source(smodel);
                __sourceConentSize = contentSize;
                return this;
            }

            /// <summary>
            /// Falls back to nullValue, a zero size, whenever getMeasure cannot resolve a size.
            /// </summary>
            public Size measure(Layout.Context context, Layoutable layoutable)
            {
                var v = getMeasure(context, layoutable);
                return v != null ? (Size)v : nullValue;
            }

            /// <summary>
            /// Resolves width first and height second, and stops at the first null. Without a
            /// source, the two values are the size. With a source, the result stays null until the
            /// source exists and its layoutable has a defined measure; the offsets are then added,
            /// so a source width of 200 with a width offset of 10 gives 210.
            /// </summary>
            public Size? getMeasure(Layout.Context context, Layoutable layoutable)
            {
                var newWidth = this.width.getMeasure(context, layoutable);
                if (newWidth == null)
                    return null;
                var newHeight = this.height.getMeasure(context, layoutable);
                if (newHeight == null)
                    return null;
                if (sourceSpecified) {
                    var source = getSource(context, layoutable);
                    if (source != null && source.layoutable.measureDefined) {
                        if (__sourceConentSize)
                            return new Size(source.contentWidth + (double)newWidth, source.contentHeight + (double)newHeight);
                        else
                            return new Size(source.width + (double)newWidth, source.height + (double)newHeight);
                    } else {
                        return null;
                    }
                } else {
                    return new Size((double)newWidth, (double)newHeight);
                }
            }
        }
    }
}
