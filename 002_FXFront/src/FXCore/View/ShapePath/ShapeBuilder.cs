/*
 * Collects points into one or more subpaths and turns them into a Shape through a small operator
 * language. + closes the current subpath and starts a new one with an on-path point, - appends an
 * on-path point, and * appends a point whose type alternates between quadratic control and
 * on-path. Each point is a FlexPoint.FPosition made of an offset, a reference corner or edge of
 * the shape's box, and a measure that says whether each coordinate is in pixels or is a Ratio of
 * width or height. The current subpath stays in __points until a + or buildShape moves it into
 * __paths, and buildShape then wraps all stored subpaths in one Path. Static properties build
 * common outlines once and cache them.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore {
    public class ShapeBuilder {
        /// <summary>
        /// Wraps a double so that overload resolution can tell a fraction of the box size from a
        /// pixel count; the (Ratio, double), (double, Ratio) and (Ratio, Ratio) overloads pick the
        /// matching Measure constant from it.
        /// </summary>
        public struct Ratio {
            public readonly double value;
            public Ratio(double value) {
                this.value = value;
            }
        }

        /// <summary>
        /// Completed subpaths, in the order they were closed. Nothing removes them, so they stay
        /// for every later buildShape on the same builder.
        /// </summary>
        List<List<FlexPoint>> __paths = new List<List<FlexPoint>>();
        /// <summary>
        /// The subpath still being built; the operators append here and closePath hands the list
        /// over to __paths.
        /// </summary>
        List<FlexPoint> __points = new List<FlexPoint>();

        /// <summary>
        /// True when every point's position is absolute, which lets path produce a RenderPath
        /// instead of a FlexPath.
        /// </summary>
        bool absolutePoints(List<FlexPoint> pts) {
            return (pts .ForAll( ( (FlexPoint pt) => pt.fposition.isAbsolute )));
        }
        List<Path.Point> mapPoints(List<FlexPoint> pts) {
            return (pts .Map( ( (FlexPoint pt) => pt.toPoint )));
        }

        /// <summary>
        /// Chooses the concrete Path. If every point of every stored subpath is absolute, the
        /// points are converted to Path.Point and passed to a RenderPath; otherwise the FlexPoint
        /// lists themselves go to a FlexPath. Only __paths is read, so points still in __points are
        /// left out until closePath runs.
        /// </summary>
        public Path path {
            get {
                return (__paths .ForAll( ( (List<FlexPoint> pth) => absolutePoints(pth) )) ? new RenderPath(__paths .Map( ( (List<FlexPoint> pth) => mapPoints(pth) ))) : (Path)new FlexPath(__paths));
            }
        }

        /// <summary>
        /// Empty subpaths are dropped. A fresh list replaces the one that was stored, so later
        /// appends cannot change a subpath already in __paths.
        /// </summary>
        void closePath() {
            if (__points .NonEmpty()) {
                __paths.Add(__points);
                __points = new List<FlexPoint>();
            }
        }
        /// <summary>
        /// Returns the live list of the current subpath, not a copy, so changes made through it
        /// affect what the builder emits.
        /// </summary>
        public List<FlexPoint> points {
            get {
                return __points;
            }
        }
        void addPoint(FlexPoint.FPosition fpos, Path.PointType ptype) {
            __points.Add(new FlexPoint(fpos, ptype));
        }
        /// <summary>
        /// The four tuple overloads differ only in the measure: (double, double) uses MeasurePixel,
        /// (Ratio, double) uses MeasureWidthPixel, (double, Ratio) uses MeasurePixelHeight and
        /// (Ratio, Ratio) uses MeasureWidthHeight. All of them are anchored at RefLeftTop, the same
        /// as L.
        /// </summary>
        void addPosition((double, double) point, Path.PointType ptype = Path.PointType.onPath) {
            var (xx, yy) = point;
            addPoint(new FlexPoint.FPosition(new Position(xx, yy), FlexPoint.RefLeftTop, FlexPoint.MeasurePixel), ptype);
        }
        void addPosition((Ratio, double) point, Path.PointType ptype = Path.PointType.onPath) {
            var (xx, yy) = point;
            addPoint(new FlexPoint.FPosition(new Position(xx.value, yy), FlexPoint.RefLeftTop, FlexPoint.MeasureWidthPixel), ptype);
        }
        void addPosition((double, Ratio) point, Path.PointType ptype = Path.PointType.onPath) {
            var (xx, yy) = point;
            addPoint(new FlexPoint.FPosition(new Position(xx, yy.value), FlexPoint.RefLeftTop, FlexPoint.MeasurePixelHeight), ptype);
        }
        void addPosition((Ratio, Ratio) point, Path.PointType ptype = Path.PointType.onPath) {
            var (xx, yy) = point;
            addPoint(new FlexPoint.FPosition(new Position(xx.value, yy.value), FlexPoint.RefLeftTop, FlexPoint.MeasureWidthHeight), ptype);
        }
        void addPosition(FlexPoint.FPosition point, Path.PointType ptype = Path.PointType.onPath) {
            addPoint(point, ptype);
        }
        /// <summary>
        /// Starts a new subpath: any non-empty current one is stored first, then the point is added
        /// as on-path. Every + operator uses this.
        /// </summary>
        public ShapeBuilder closeAddPosition((double, double) point) {
            closePath();
            addPosition(point);
            return this;
        }
        public ShapeBuilder closeAddPosition((Ratio, double) point) {
            closePath();
            addPosition(point);
            return this;
        }
        public ShapeBuilder closeAddPosition((double, Ratio) point) {
            closePath();
            addPosition(point);
            return this;
        }
        public ShapeBuilder closeAddPosition((Ratio, Ratio) point) {
            closePath();
            addPosition(point);
            return this;
        }
        public ShapeBuilder closeAddPosition(FlexPoint.FPosition point) {
            closePath();
            addPosition(point);
            return this;
        }
        /// <summary>
        /// Alternates point types based on the last point of the current subpath. After an on-path
        /// point the next auto point is quadControl; after any other type it is onPath; with no
        /// last point it is quadControl. Example: - p, then * a, then * b yields onPath,
        /// quadControl, onPath, a quadratic segment from p through control a to b.
        /// </summary>
        public Path.PointType nextControlPointType {
            get {
                var p0 = __points.Last();
                return (p0 != null) ? ((p0.pointType == Path.PointType.onPath) ? Path.PointType.quadControl : Path.PointType.onPath) : Path.PointType.quadControl;
            }
        }
        /// <summary>
        /// Backs the * operators. The type comes from nextControlPointType at the moment of the
        /// call, so the same position becomes a control or an on-path point depending on what comes
        /// before it.
        /// </summary>
        public ShapeBuilder addAutoPosition((double, double) point) {
            addPosition(point, nextControlPointType);
            return this;
        }
        public ShapeBuilder addAutoPosition((Ratio, double) point) {
            addPosition(point, nextControlPointType);
            return this;
        }
        public ShapeBuilder addAutoPosition((double, Ratio) point) {
            addPosition(point, nextControlPointType);
            return this;
        }
        public ShapeBuilder addAutoPosition((Ratio, Ratio) point) {
            addPosition(point, nextControlPointType);
            return this;
        }
        public ShapeBuilder addAutoPosition(FlexPoint.FPosition point) {
            addPosition(point, nextControlPointType);
            return this;
        }
        /// <summary>
        /// Backs the - operators; the point is always on-path and the current subpath is never
        /// closed.
        /// </summary>
        public ShapeBuilder addOnPathPosition((double, double) point) {
            addPosition(point);
            return this;
        }
        public ShapeBuilder addOnPathPosition((Ratio, double) point) {
            addPosition(point);
            return this;
        }
        public ShapeBuilder addOnPathPosition((double, Ratio) point) {
            addPosition(point);
            return this;
        }
        public ShapeBuilder addOnPathPosition((Ratio, Ratio) point) {
            addPosition(point);
            return this;
        }
        public ShapeBuilder addOnPathPosition(FlexPoint.FPosition point) {
            addPosition(point);
            return this;
        }
        /// <summary>
        /// Appends a copy of the first point so the subpath ends where it began, then stores the
        /// subpath. With no current points nothing happens, so an empty builder gets no extra
        /// subpath.
        /// </summary>
        public void makePathClosed() {
            if (__points .NonEmpty()) {
                __points.Add(new FlexPoint(__points .Head()));
                closePath();
            }
        }
        /// <summary>
        /// Both branches store the current subpath; passing true also repeats its first point at
        /// the end. All subpaths end up in the single Path inside the returned Shape.
        /// </summary>
        public Shape buildShape(bool pathColosed = false) {
            if (pathColosed) {
                makePathClosed();
            }

            else {
                closePath();
            }

            return (new Shape( new List<Path>() { path }));
        }
        /// <summary>
        /// + and - associate left to right, so builder + a - b - c starts one subpath at a and then
        /// appends b and c to it.
        /// </summary>
        public static ShapeBuilder operator +(ShapeBuilder builder, (double, double) point) {
            return (builder.closeAddPosition(point));
        }
        public static ShapeBuilder operator +(ShapeBuilder builder, (Ratio, double) point) {
            return (builder.closeAddPosition(point));
        }
        public static ShapeBuilder operator +(ShapeBuilder builder, (double, Ratio) point) {
            return (builder.closeAddPosition(point));
        }
        public static ShapeBuilder operator +(ShapeBuilder builder, (Ratio, Ratio) point) {
            return (builder.closeAddPosition(point));
        }
        public static ShapeBuilder operator +(ShapeBuilder builder, FlexPoint.FPosition point) {
            return (builder.closeAddPosition(point));
        }
        /// <summary>
        /// C# evaluates * before + and -, so in builder + a * b * c the group a * b * c is combined
        /// before it reaches the builder. This overload unpacks that group: the first position
        /// starts a new subpath through +, and each remaining position is added through * so its
        /// type alternates. The debug assertion expects at least one position.
        /// </summary>
        public static ShapeBuilder operator +(ShapeBuilder builder, FlexPoint.FPositionChain pointChain) {
            Assert.Debug(pointChain.positions .NonEmpty());
            _ = builder + (pointChain.positions .Head());
            foreach (var pt in pointChain.positions .Tail()) {
                _ = builder * pt;
            }

            return builder;
        }
        /// <summary>
        /// * appends the point with the alternating type taken from nextControlPointType.
        /// </summary>
        public static ShapeBuilder operator *(ShapeBuilder builder, (double, double) point) {
            return (builder.addAutoPosition(point));
        }
        public static ShapeBuilder operator *(ShapeBuilder builder, (Ratio, double) point) {
            return (builder.addAutoPosition(point));
        }
        public static ShapeBuilder operator *(ShapeBuilder builder, (double, Ratio) point) {
            return (builder.addAutoPosition(point));
        }
        public static ShapeBuilder operator *(ShapeBuilder builder, (Ratio, Ratio) point) {
            return (builder.addAutoPosition(point));
        }
        public static ShapeBuilder operator *(ShapeBuilder builder, FlexPoint.FPosition point) {
            return (builder.addAutoPosition(point));
        }
        public static ShapeBuilder operator -(ShapeBuilder builder, (double, double) point) {
            return (builder.addOnPathPosition(point));
        }
        public static ShapeBuilder operator -(ShapeBuilder builder, (Ratio, double) point) {
            return (builder.addOnPathPosition(point));
        }
        public static ShapeBuilder operator -(ShapeBuilder builder, (double, Ratio) point) {
            return (builder.addOnPathPosition(point));
        }
        public static ShapeBuilder operator -(ShapeBuilder builder, (Ratio, Ratio) point) {
            return (builder.addOnPathPosition(point));
        }
        public static ShapeBuilder operator -(ShapeBuilder builder, FlexPoint.FPosition point) {
            return (builder.addOnPathPosition(point));
        }
        /// <summary>
        /// Unpacks a chain in the same way as the + overload, but the first position continues the
        /// current subpath as an on-path point instead of starting a new one.
        /// </summary>
        public static ShapeBuilder operator -(ShapeBuilder builder, FlexPoint.FPositionChain pointChain) {
            Assert.Debug(pointChain.positions .NonEmpty());
            _ = builder - (pointChain.positions .Head());
            foreach (var pt in pointChain.positions .Tail()) {
                _ = builder * pt;
            }

            return builder;
        }

        /// <summary>
        /// Short helper for writing ratio coordinates inline, as the circle outline does.
        /// </summary>
        public static Ratio rto(double v) {
            return new Ratio(v);
        }

        /// <summary>
        /// The static factories share one pattern. The letters pick the reference point: L
        /// left-top, R right-top, M middle-top, C left-center, MC middle-center, RC right-center, B
        /// left-bottom, MB middle-bottom, RB right-bottom. The argument types pick the measure: a
        /// double means pixels and a Ratio means a fraction of width or height. The Position
        /// overloads always use pixels.
        /// </summary>
        public static FlexPoint.FPosition L(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefLeftTop, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition L(Position p) {
            return L(p.x, p.y);
        }
        public static FlexPoint.FPosition L(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefLeftTop, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition L(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefLeftTop, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition L(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefLeftTop, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition R(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefRightTop, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition R(Position p) {
            return R(p.x, p.y);
        }
        public static FlexPoint.FPosition R(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefRightTop, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition R(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefRightTop, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition R(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefRightTop, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition M(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefMiddleTop, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition M(Position p) {
            return M(p.x, p.y);
        }
        public static FlexPoint.FPosition M(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefMiddleTop, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition M(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefMiddleTop, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition M(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefMiddleTop, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition C(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefLeftCenter, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition C(Position p) {
            return C(p.x, p.y);
        }
        public static FlexPoint.FPosition C(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefLeftCenter, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition C(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefLeftCenter, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition C(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefLeftCenter, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition MC(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefMiddleCenter, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition MC(Position p) {
            return MC(p.x, p.y);
        }
        public static FlexPoint.FPosition MC(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefMiddleCenter, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition MC(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefMiddleCenter, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition MC(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefMiddleCenter, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition RC(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefRightCenter, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition RC(Position p) {
            return RC(p.x, p.y);
        }
        public static FlexPoint.FPosition RC(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefRightCenter, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition RC(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefRightCenter, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition RC(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefRightCenter, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition B(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefLeftBottom, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition B(Position p) {
            return B(p.x, p.y);
        }
        public static FlexPoint.FPosition B(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefLeftBottom, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition B(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefLeftBottom, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition B(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefLeftBottom, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition MB(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefMiddleBottom, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition MB(Position p) {
            return MB(p.x, p.y);
        }
        public static FlexPoint.FPosition MB(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefMiddleBottom, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition MB(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefMiddleBottom, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition MB(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefMiddleBottom, FlexPoint.MeasureWidthHeight);
        }

        public static FlexPoint.FPosition RB(double x, double y) {
            return new FlexPoint.FPosition(new Position(x, y), FlexPoint.RefRightBottom, FlexPoint.MeasurePixel);
        }
        public static FlexPoint.FPosition RB(Position p) {
            return RB(p.x, p.y);
        }
        public static FlexPoint.FPosition RB(Ratio x, double y) {
            return new FlexPoint.FPosition(new Position(x.value, y), FlexPoint.RefRightBottom, FlexPoint.MeasureWidthPixel);
        }
        public static FlexPoint.FPosition RB(double x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x, y.value), FlexPoint.RefRightBottom, FlexPoint.MeasurePixelHeight);
        }
        public static FlexPoint.FPosition RB(Ratio x, Ratio y) {
            return new FlexPoint.FPosition(new Position(x.value, y.value), FlexPoint.RefRightBottom, FlexPoint.MeasureWidthHeight);
        }

        /// <summary>
        /// Cache for rectangle; it stays null until the first read.
        /// </summary>
        static Shape __rectangle;

        public static Shape rectangle {
            get {
                // ??= builds the shape on first access and returns the same Shape instance on
                // every later access, so all callers share it. Trace: + (0, 0) starts at the
                // left-top reference; - then adds right-top, right-bottom and left-bottom with
                // zero offsets; buildShape(true) appends the left-top point again.
                return __rectangle ??= (new ShapeBuilder() + (0, 0) - R(0, 0) - RB(0, 0) - B(0, 0)).buildShape(true);
            }
        }
        /// <summary>
        /// For r &gt; 0, each corner becomes a quadratic segment: an on-path point offset r pixels
        /// from the corner reference, the corner itself as control, and an on-path point offset r
        /// pixels on the other axis. Trace at the left-top corner: L(0, r) is on-path, (0, 0)
        /// becomes quadControl and (r, 0) becomes onPath. The next point, - R(r, 0), is on-path
        /// again, so a straight top edge runs between the two corners. For r of zero or less, the
        /// cached rectangle is returned.
        /// </summary>
        public static Shape roundRectangle(double r) {
            if (r > 0) {
                var builder = new ShapeBuilder();
                // Each corner group is one chain. The first chain is attached with +, so it opens
                // the subpath, and the other three are attached with -, so they continue it.
                _ = builder + L(0, r) * (0, 0) * (r, 0) - R(r, 0) * R(0, 0) * R(0, r) - RB(0, r) * RB(0, 0) * RB(r, 0) - B(r, 0) * B(0, 0) * B(0, r);
                return (builder.buildShape(true));
            }
            return rectangle;
        }

        static Shape __circle;

        public static Shape circle {
            get {
                // Alternates on-path points added with - and control points added with *. The
                // outline starts at the middle-top reference and passes through right-center,
                // bottom-middle and left-center, with an extra on-path point between each pair.
                // Coordinates are ratios of width and height, so the outline scales with the box.
                // This gives eight quadratic segments, the last one closing back to M(0, 0)
                // through buildShape(true). The instance is cached and shared in the same way as
                // rectangle.
                return __circle ??= (new ShapeBuilder() + M(0, 0) * R(rto(0.293), 0) - R(rto(0.146), rto(0.146)) * R(0, rto(0.293)) - RC(0, 0) * RB(0, rto(0.293)) - RB(rto(0.146), rto(0.146)) * RB(rto(0.293), 0) - MB(0, 0) * B(rto(0.293), 0) - B(rto(0.146), rto(0.146)) * B(0, rto(0.293)) - C(0, 0) * (0, rto(0.293)) - L(rto(0.146), rto(0.146)) * (rto(0.293), 0)).buildShape(true);
            }
        }

        static Shape __left;

        /// <summary>
        /// The four edge shapes are open two-point subpaths along one side of the box. buildShape()
        /// is called without closing, so no point is repeated; left runs from left-top to
        /// left-bottom.
        /// </summary>
        public static Shape left {
            get {
                return __left ??= (new ShapeBuilder() + (0, 0) - B(0, 0)).buildShape();
            }
        }

        static Shape __right;

        public static Shape right {
            get {
                return __right ??= (new ShapeBuilder() + R(0, 0) - RB(0, 0)).buildShape();
            }
        }

        static Shape __top;

        public static Shape top {
            get {
                return __top ??= (new ShapeBuilder() + (0, 0) - R(0, 0)).buildShape();
            }
        }

        static Shape __bottom;

        public static Shape bottom {
            get {
                return __bottom ??= (new ShapeBuilder() + B(0, 0) - RB(0, 0)).buildShape();
            }
        }
    }
}
