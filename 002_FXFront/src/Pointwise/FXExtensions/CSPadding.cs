/*
 * Represents four edge insets as a value type that converts to and from Xamarin.Forms Thickness
 * and compares edges through Measure.equalValue. The nested Spec stores each edge as an optional
 * measure unit. It resolves the edges against a layout context and layoutable into a concrete
 * Padding, and an absent edge counts as zero. makeSpec turns a PaddingSpec into such a Spec,
 * choosing Em units or logical pixels according to its measureFont flag.
 */
using System;

namespace FXCore
{
    public struct Padding : Sides
    {
        public Padding(Xamarin.Forms.Thickness thickness)
        {
            left = thickness.Left;
            top = thickness.Top;
            right = thickness.Right;
            bottom = thickness.Bottom;
        }

        public Xamarin.Forms.Thickness formsThickness
        {
            get
            {
                return new Xamarin.Forms.Thickness(left, top, right, bottom);
            }
        }

        public Padding(double left = 0.0, double top = 0.0, double right = 0.0, double bottom = 0.0)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public double left
        {
            get;
            private set;
        }

        public double top
        {
            get;
            private set;
        }

        public double right
        {
            get;
            private set;
        }

        public double bottom
        {
            get;
            private set;
        }

        /// <summary>
        /// Total horizontal inset. Size + Sides adds this sum to the width, so left 4 and right 6
        /// widen a size by 10.
        /// </summary>
        public double leftRight
        {
            get
            {
                return left + right;
            }
        }

        public double topBottom
        {
            get
            {
                return top + bottom;
            }
        }

        /// <summary>
        /// Shift from the outer top-left corner to the inner one: left 4 and top 2 give Position(4,
        /// 2).
        /// </summary>
        public Position offset
        {
            get
            {
                return new Position(left, top);
            }
        }

        /// <summary>
        /// Any object that is not a Padding is unequal, including another Sides implementation.
        /// Edge values are compared with Measure.equalValue rather than exact double equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null) return false;
            if(!(obj is Padding)) return false;
            Sides sides = (Sides)obj;
            return Measure.equalValue(left, sides.left)
            && Measure.equalValue(top, sides.top)
            && Measure.equalValue(right, sides.right)
            && Measure.equalValue(bottom, sides.bottom);
        }

        public override int GetHashCode()
        {
            return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode();
        }

        /// <summary>
        /// Stores the unresolved edge sizes; getMeasure resolves a null edge as 0.
        /// </summary>
        public struct Spec : TMeasureObject<Padding>
        {
            public readonly Measure.FixableUnit left;
            public readonly Measure.FixableUnit top;
            public readonly Measure.FixableUnit right;
            public readonly Measure.FixableUnit bottom;

            public Padding nullValue
            {
                get
                {
                    return default(Padding);
                }
            }

            public static Spec em(double left = 0, double top = 0, double right = 0, double bottom = 0)
            {
                return new Spec(new Measure.Unit.Em(left), new Measure.Unit.Em(top), new Measure.Unit.Em(right), new Measure.Unit.Em(bottom));
            }

            public static Spec make(double d)
            {
                return new Spec(new Measure.Unit.Em(d), new Measure.Unit.Em(d), new Measure.Unit.Em(d), new Measure.Unit.Em(d));
            }
            /// <summary>
            /// The two-value form uses l for left and right and t for top and bottom, all in Em
            /// units.
            /// </summary>
            public static Spec make(double l, double t)
            {
                return new Spec(new Measure.Unit.Em(l), new Measure.Unit.Em(t), new Measure.Unit.Em(l), new Measure.Unit.Em(t));
            }
            public static Spec make(double l, double t, double r, double b)
            {
                return new Spec(new Measure.Unit.Em(l), new Measure.Unit.Em(t), new Measure.Unit.Em(r), new Measure.Unit.Em(b));
            }

            /// <summary>
            /// The single-edge factories leave the other three edges null, which getMeasure
            /// resolves to 0.
            /// </summary>
            public static Spec makeLeft(double d)
            {
                return new Spec(new Measure.Unit.Em(d), null, null, null);
            }
            public static Spec makeTop(double d)
            {
                return new Spec(null, new Measure.Unit.Em(d), null, null);
            }
            public static Spec makeRight(double d)
            {
                return new Spec(null, null, new Measure.Unit.Em(d), null);
            }
            public static Spec makeBottom(double d)
            {
                return new Spec(null, null, null, new Measure.Unit.Em(d));
            }

            public Spec(Measure.FixableUnit left = null, Measure.FixableUnit top = null, Measure.FixableUnit right = null, Measure.FixableUnit bottom = null)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
            /// <summary>
            /// This plain-double overload wraps each value in a Pixel unit, whereas the factory
            /// methods above use Em units.
            /// </summary>
            public Spec(double left = 0, double top = 0, double right = 0, double bottom = 0)
            : this((Measure.FixableUnit)new Measure.Unit.Pixel(left), (Measure.FixableUnit)new Measure.Unit.Pixel(top), (Measure.FixableUnit)new Measure.Unit.Pixel(right), (Measure.FixableUnit)new Measure.Unit.Pixel(bottom))
            {
            }

            public Padding measure(Layout.Context context, Layoutable layoutable)
            {
                var v = getMeasure(context, layoutable);
                return v != null ? (Padding)v : nullValue;
            }

            /// <summary>
            /// Always builds a Padding and never returns null, so measure never falls back to
            /// nullValue. Each non-null edge calls its own measure with the same context and
            /// layoutable.
            /// </summary>
            public Padding? getMeasure(Layout.Context context, Layoutable layoutable)
            {
                return new Padding(left != null ? left.measure(context, layoutable) : 0.0, top != null ? top.measure(context, layoutable) : 0.0, right != null ? right.measure(context, layoutable) : 0.0, bottom != null ? bottom.measure(context, layoutable) : 0.0);
            }

            /// <summary>
            /// Half an Em horizontally and 0.3 Em vertically, built through the two-value make.
            /// </summary>
            public static readonly Spec touchPadding = Spec.make(0.5, 0.3);
        }

        /// <summary>
        /// When measureFont is set, the sides are taken as Em counts; otherwise each side goes
        /// through Pixel.fromLogicalPixel.
        /// </summary>
        public static Spec makeSpec(PaddingSpec spc)
        {
            if (spc.padding.measureFont)
                return new Spec(new Measure.Unit.Em(spc.padding.sides.left), new Measure.Unit.Em(spc.padding.sides.top), new Measure.Unit.Em(spc.padding.sides.right), new Measure.Unit.Em(spc.padding.sides.bottom));
            else
                return new Spec(Measure.Unit.Pixel.fromLogicalPixel(spc.padding.sides.left), Measure.Unit.Pixel.fromLogicalPixel(spc.padding.sides.top), Measure.Unit.Pixel.fromLogicalPixel(spc.padding.sides.right), Measure.Unit.Pixel.fromLogicalPixel(spc.padding.sides.bottom));
        }
    }
}
