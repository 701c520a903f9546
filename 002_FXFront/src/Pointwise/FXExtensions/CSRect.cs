/*
 * Axis-aligned rectangle stored as a top-left Position plus a Size, with right and bottom derived
 * as x + width and y + height. It offers corner and center accessors, a strict include test and a
 * tolerant contains test, overlap tests, and a shift that fits one rectangle over another.
 * Operators cover union, intersection, insets by Sides and translation by a Position, and each
 * returns a new Rect. xfRectangle converts the value to a Xamarin.Forms Rectangle.
 */
using System;

using Xamarin.Forms;

namespace FXCore
{
    public struct Rect : IEquatable<Rect>
    {
        private Position __position;
        private Size __size;

        public Rectangle xfRectangle
        {
            get
            {
                return new Rectangle(left, top, width, height);
            }
        }

        public Rect(Position position, Size size)
        {
            __position = position;
            __size = size;
        }

        public Rect(Rect rect)
            : this(rect.position, rect.size)
        {
        }

        /// <summary>
        /// The edge-based constructor converts edges to position and size: Rect(10, 20, 30, 60)
        /// gets position (10, 20) and size (20, 40). A right edge left of the left edge gives a
        /// negative width, which is kept as is.
        /// </summary>
        public Rect(double left, double top, double right, double bottom)
            : this(new Position(left, top), new Size(right - left, bottom - top))
        {
        }

        /// <summary>
        /// Moves the center back by half the size, so center (5, 5) with size (10, 4) gives left 0
        /// and top 3.
        /// </summary>
        public static Rect ofCenter(Position center, Size size)
        {
            return new Rect(center - new Position(0.5 * size.width, 0.5 * size.height), size);
        }

        public Position position
        {
            get
            {
                return __position;
            }
        }

        public Size size
        {
            get
            {
                return __size;
            }
        }

        public double x
        {
            get
            {
                return __position.x;
            }
            private set
            {
                __position.x = value;
            }
        }

        public double y
        {
            get
            {
                return __position.y;
            }
            private set
            {
                __position.y = value;
            }
        }

        public double width
        {
            get
            {
                return __size.width;
            }
            private set
            {
                __size.width = value;
            }
        }

        public double height
        {
            get
            {
                return size.height;
            }
            private set
            {
                __size.height = value;
            }
        }

        public double left
        {
            get
            {
                return x;
            }
        }

        public double top
        {
            get
            {
                return y;
            }
        }

        public double right
        {
            get
            {
                return x + size.width;
            }
        }

        public double bottom
        {
            get
            {
                return y + size.height;
            }
        }

        public (double, double, double, double) ltrb
        {
            get
            {
                return (left, top, right, bottom);
            }
        }

        public Position center
        {
            get
            {
                return new Position(0.5 * (left + right), 0.5 * (top + bottom));
            }
        }

        public Position leftTop
        {
            get
            {
                return new Position(left, top);
            }
        }

        public Position rightTop
        {
            get
            {
                return new Position(right, top);
            }
        }

        public Position leftBottom
        {
            get
            {
                return new Position(left, bottom);
            }
        }

        public Position rightBottom
        {
            get
            {
                return new Position(right, bottom);
            }
        }

        /// <summary>
        /// Strict test: a point on an edge counts as outside, so a rect spanning 0..10 does not
        /// include x = 10.
        /// </summary>
        public bool include(Position pos)
        {
            return left < pos.x && pos.x < right && top < pos.y && pos.y < bottom;
        }

        /// <summary>
        /// Checks only the two opposite corners, which is enough for axis-aligned rectangles.
        /// </summary>
        public bool include(Rect that)
        {
            return include(that.leftTop) && include(that.rightBottom);
        }

        /// <summary>
        /// Edges that only touch count as intersecting because of &lt;=. The * operator returns
        /// null in that same case.
        /// </summary>
        public bool intersect(double l, double t, double r, double b)
        {
            return Math.Max(left, l) <= Math.Min(right, r) && Math.Max(top, t) <= Math.Min(bottom, b);
        }

        public bool intersect(Rect that)
        {
            return intersect(that.left, that.top, that.right, that.bottom);
        }

        /// <summary>
        /// Inclusive test with 0.0001 of slack on each side, so points on an edge or just past it
        /// are accepted, e.g. x = 10.00005 on a rect spanning 0..10.
        /// </summary>
        public bool contains(Position pos)
        {
            return left <= pos.x + 0.0001 && pos.x - 0.0001 <= right && top <= pos.y + 0.0001 && pos.y - 0.0001 <= bottom;
        }

        public bool contains(Rect that)
        {
            return contains(that.leftTop) && contains(that.rightBottom);
        }

        /// <summary>
        /// Keeps the center and multiplies both extents by f: f = 2 on (0, 0, 10, 10) gives center
        /// (5, 5), p = 1, and edges (-5, -5, 15, 15).
        /// </summary>
        public Rect scaleAboutCenter(double f)
        {
            var c = center;
            var p = 0.5 * f;
            return new Rect(c.x - width * p, c.y - height * p, c.x + width * p, c.y + height * p);
        }

        /// <summary>
        /// Moves this rectangle without resizing it until it covers that on each axis. Right is
        /// aligned before left and top before bottom, so when that is wider the left edges end up
        /// aligned, and when it is taller the bottom edges do. Example: this (0, 0, 10, 10) and
        /// that (5, -2, 12, 8) give (2, -2, 12, 8).
        /// </summary>
        public Rect makeFitRectLeftBottom(Rect that)
        {
            var l = left;
            var t = top;
            var r = right;
            var b = bottom;

            if (r < that.right) {
                r = that.right;
                l = r - width;
            }

            if (that.left < l) {
                l = that.left;
                r = l + width;
            }

            if (that.top < t) {
                t = that.top;
                b = t + height;
            }

            if (b < that.bottom) {
                b = that.bottom;
                t = b - height;
            }
            return new Rect(l, t, r, b);
        }

        public override bool Equals(object obj)
        {
            return obj is Rect && Equals((Rect)obj);
        }

        /// <summary>
        /// Delegates to ==, which compares position and size through their own == operators rather
        /// than comparing the four doubles directly.
        /// </summary>
        public bool Equals(Rect that)
        {
            return this == that;
        }

        public override int GetHashCode()
        {
            return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode();
        }

        public static bool operator ==(Rect rect, Rect that)
        {
            return rect.position == that.position && rect.size == that.size;
        }

        public static bool operator !=(Rect rect, Rect that)
        {
            return !(rect == that);
        }

        /// <summary>
        /// Returns the bounding box of both rectangles: (0, 0, 2, 2) + (5, 5, 6, 6) gives (0, 0, 6,
        /// 6), which also covers the gap between them.
        /// </summary>
        public static Rect operator +(Rect rect, Rect that)
        {
            return new Rect(Math.Min(rect.left, that.left), Math.Min(rect.top, that.top), Math.Max(rect.right, that.right), Math.Max(rect.bottom, that.bottom));
        }

        /// <summary>
        /// Returns the overlap of both rectangles, or null when the overlap has zero or negative
        /// width or height, including rectangles that only share an edge.
        /// </summary>
        public static Rect? operator *(Rect rect, Rect that)
        {
            var l = Math.Max(rect.left, that.left);
            var r = Math.Min(rect.right, that.right);

            if (l < r) {
                var t = Math.Max(rect.top, that.top);
                var b = Math.Min(rect.bottom, that.bottom);

                if (t < b) {
                    return new Rect(l, t, r, b);
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Grows the rectangle outward by each side; the - operator below shrinks it inward by the
        /// same amounts.
        /// </summary>
        public static Rect operator +(Rect rect, Sides sides)
        {
            return new Rect(rect.left - sides.left, rect.top - sides.top, rect.right + sides.right, rect.bottom + sides.bottom);
        }

        public static Rect operator -(Rect rect, Sides sides)
        {
            return new Rect(rect.left + sides.left, rect.top + sides.top, rect.right - sides.right, rect.bottom - sides.bottom);
        }

        /// <summary>
        /// Moves all four edges by pos, leaving the size unchanged.
        /// </summary>
        public static Rect operator +(Rect rect, Position pos)
        {
            return new Rect(rect.left + pos.x, rect.top + pos.y, rect.right + pos.x, rect.bottom + pos.y);
        }

        public static Rect operator -(Rect rect, Position pos)
        {
            return new Rect(rect.left - pos.x, rect.top - pos.y, rect.right - pos.x, rect.bottom - pos.y);
        }
    }
}
