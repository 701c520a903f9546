/*
 * Describes path points whose coordinates are resolved against a container size only at render
 * time. A FlexPoint wraps an FPosition, which pairs a raw Position with two settings: a
 * SizeMeasure, which decides which axes are fractions of the size and which are pixels, and a
 * PositionRef, which decides which corner, edge middle or centre the offset is taken from.
 * Measuring first scales through the SizeMeasure and then offsets through the PositionRef, giving
 * a concrete Path.Point. FlexPath holds nested lists of FlexPoints and resolves them all for one
 * size to build a RenderPath. The `*` operators collect FPositions into an FPositionChain list.
 */
using System.Collections.Generic;


using CSExtension;

namespace FXCore {
	/// <summary>
	/// Carries the point type from Path.TPoint; the position itself stays unresolved until
	/// measurePoint is given a size.
	/// </summary>
	public class FlexPoint : Path.TPoint {
		public readonly FPosition fposition;

		public FlexPoint(FPosition fposition, Path.PointType pointType) : base(pointType) {
			this.fposition = fposition;
		}

		public FlexPoint(FPosition fposition) : base(Path.PointType.onPath) {
			this.fposition = fposition;
		}

		public FlexPoint(Position position, Path.PointType pointType, PositionRef positionRef, SizeMeasure sizeMeasure) : base(pointType) {
			fposition = new FPosition(position, positionRef, sizeMeasure);
		} // constructor

		/// <summary>
		/// Shares the source's FPosition instance rather than copying it; FPosition's fields are
		/// readonly, so neither point can reassign them.
		/// </summary>
		public FlexPoint(FlexPoint flexPoint) : base(flexPoint.pointType) {
			fposition = flexPoint.fposition;
		} // copy constructor

		/// <summary>
		/// Yields a point without a size only for a left-top reference with pixel measure, the one
		/// combination where measuring returns the position unchanged. Every other combination
		/// gives null, so callers must fall back to measurePoint.
		/// </summary>
		public Path.Point toPoint {
			get {
				if(fposition.isAbsolute) {
					return new Path.Point(fposition.position, pointType);
				} else {
					return null;
				}
			}
		} // toPoint

		/// <summary>
		/// Resolves the point for one container size; see FPosition.measure for the two-step
		/// calculation.
		/// </summary>
		public Path.Point measurePoint(Size size) {
			return new Path.Point(fposition.measure(size), pointType);
		} // measurePoint

		/// <summary>
		/// Converts only the pixel-based coordinates to device pixel units, keeping the reference,
		/// the measure and the point type.
		/// </summary>
		public FlexPoint convertToDevicePixelUnit() {
			return new FlexPoint(fposition.convertToDevicePixelUnit(), pointType);
		} // convertToDevicePixelUnit

		public class FPosition { // base point object
			public readonly Position position; // abstract coordinate position
			public readonly PositionRef positionRef;
			public readonly SizeMeasure sizeMeasure;

			public FPosition(Position position, PositionRef positionRef, SizeMeasure sizeMeasure) {
				this.position = position;
				this.positionRef = positionRef;
				this.sizeMeasure = sizeMeasure;
			} // constructor

			/// <summary>
			/// Scales first, then offsets. Example: size 200x100, position (0.25, 10),
			/// MeasureWidthPixel and RefRightBottom. Scaling gives (50, 10), and the reference then
			/// gives (200 - 50, 100 - 10) = (150, 90).
			/// </summary>
			public Position measure(Size size) {
				return positionRef.measure(sizeMeasure.measure(position, size), size);
			} // measure

			/// <summary>
			/// Compares by reference against the shared singleton instances, so only the exact
			/// objects returned by RefLeftTop and MeasurePixel count.
			/// </summary>
			public bool isAbsolute { get { return (RefLeftTop == positionRef && MeasurePixel == sizeMeasure); } }

			/// <summary>
			/// Conversion is delegated to the SizeMeasure because only it knows which axes hold
			/// pixels; fraction axes pass through unchanged.
			/// </summary>
			public FPosition convertToDevicePixelUnit() {
				return new FPosition(sizeMeasure.convertToDevicePixelUnit(position), positionRef, sizeMeasure);
			} // convertToDevicePixelUnit

			// chain operator
			public static FPositionChain operator *(FPosition p1, FPosition p2) {
				// Starts a new chain that holds both operands in order.
				return new FPositionChain(p1, p2);
			} // FPositionChain

			// chain append operator
			public static FPositionChain operator *(FPosition p, (double, double) point) { return new FPositionChain(p, ShapeBuilder.L(point.Item1, point.Item2)); }
			/// <summary>
			/// These tuple overloads, like the one above, turn the pair into an FPosition through
			/// ShapeBuilder.L. Each axis can be a plain double or a ShapeBuilder.Ratio, and the
			/// result then starts a chain as the FPosition overload does.
			/// </summary>
			public static FPositionChain operator *(FPosition p, (ShapeBuilder.Ratio, double) point) { return new FPositionChain(p, ShapeBuilder.L(point.Item1, point.Item2)); }
			public static FPositionChain operator *(FPosition p, (double, ShapeBuilder.Ratio) point) { return new FPositionChain(p, ShapeBuilder.L(point.Item1, point.Item2)); }
			public static FPositionChain operator *(FPosition p, (ShapeBuilder.Ratio, ShapeBuilder.Ratio) point) { return new FPositionChain(p, ShapeBuilder.L(point.Item1, point.Item2)); }
		} // FPosition

		public class FPositionChain {
			/// <summary>
			/// Holds positions in the order of the `*` operands.
			/// </summary>
			public List<FPosition> positions;
			public FPositionChain(FPosition p1, FPosition p2) {
				positions = new List<FPosition> { p1, p2 };
			} // constructor

			/// <summary>
			/// Appends to the left operand's own list and returns that same object, so `a * b * c *
			/// d` builds a single list. Extending one stored chain twice also grows that one list.
			/// </summary>
			public static FPositionChain operator *(FPositionChain chain, FPosition p) {
				chain.positions.Add(p);
				return chain;
			} // FPositionChain

			/// <summary>
			/// The tuple forms convert through ShapeBuilder.L and reuse the FPosition append above.
			/// </summary>
			public static FPositionChain operator *(FPositionChain chain, (double, double) point) { return chain * ShapeBuilder.L(point.Item1, point.Item2); }
			public static FPositionChain operator *(FPositionChain chain, (ShapeBuilder.Ratio, double) point) { return chain * ShapeBuilder.L(point.Item1, point.Item2); }
			public static FPositionChain operator *(FPositionChain chain, (double, ShapeBuilder.Ratio) point) { return chain * ShapeBuilder.L(point.Item1, point.Item2); }
			public static FPositionChain operator *(FPositionChain chain, (ShapeBuilder.Ratio, ShapeBuilder.Ratio) point) { return chain * ShapeBuilder.L(point.Item1, point.Item2); }
		} // FPositionChain

		public abstract class PositionRef {
			/// <summary>
			/// Implementations receive an already scaled position and return it in top-left
			/// coordinates for the given size.
			/// </summary>
			public abstract Position measure(Position position, Size size); // return (x, y) reference to the top-left position
		} // PositionRef

		private class __RefLeftTop : PositionRef {
			public override Position measure(Position position, Size size) {
				return position;
			} // measure
		} // __RefLeftTop

		private class __RefLeftCenter : PositionRef {
			public override Position measure(Position position, Size size) {
				// y is measured from the vertical middle: with height 100 and y 10 the result y is
				// 60, and a negative y moves upward.
				return new Position(position.x, 0.5 * size.height + position.y);
			} // measure
		} // __RefLeftCenter

		private class __RefLeftBottom : PositionRef {
			public override Position measure(Position position, Size size) {
				// Bottom references measure y upward from the bottom edge: height 100 and y 10
				// give 90.
				return new Position(position.x, size.height - position.y);
			} // measure
		} // __RefLeftBottom

		private class __RefMiddleTop : PositionRef {
			public override Position measure(Position position, Size size) {
				return new Position(0.5 * size.width + position.x, position.y);
			} // measure
		} // __RefMiddleTop

		private class __RefMiddleCenter : PositionRef {
			public override Position measure(Position position, Size size) {
				return new Position(0.5 * size.width + position.x, 0.5 * size.height + position.y);
			} // measure
		} // __RefMiddleCenter

		private class __RefMiddleBottom : PositionRef {
			public override Position measure(Position position, Size size) {
				return new Position(0.5 * size.width + position.x, size.height - position.y);
			} // measure
		} // __RefMiddleBottom

		private class __RefRightTop : PositionRef {
			public override Position measure(Position position, Size size) {
				// Right references measure x leftward from the right edge: width 200 and x 30 give
				// 170.
				return new Position(size.width - position.x, position.y);
			} // measure
		} // __RefRightTop

		private class __RefRightCenter : PositionRef {
			public override Position measure(Position position, Size size) {
				return new Position(size.width - position.x, 0.5 * size.height + position.y);
			} // measure
		} // __RefRightCenter

		private class __RefRightBottom : PositionRef {
			public override Position measure(Position position, Size size) {
				return new Position(size.width - position.x, size.height - position.y);
			} // measure
		} // __RefRightBottom

		/// <summary>
		/// One stateless instance per reference; isAbsolute compares against these exact instances.
		/// </summary>
		private static PositionRef __refLeftTop = new __RefLeftTop();
		public static PositionRef RefLeftTop { get { return __refLeftTop; } }
		private static PositionRef __refLeftCenter = new __RefLeftCenter();
		public static PositionRef RefLeftCenter { get { return __refLeftCenter; } }
		private static PositionRef __refLeftBottom = new __RefLeftBottom();
		public static PositionRef RefLeftBottom { get { return __refLeftBottom; } }
		private static PositionRef __refMiddleTop = new __RefMiddleTop();
		public static PositionRef RefMiddleTop { get { return __refMiddleTop; } }
		private static PositionRef __refMiddleCenter = new __RefMiddleCenter();
		public static PositionRef RefMiddleCenter { get { return __refMiddleCenter; } }
		private static PositionRef __refMiddleBottom = new __RefMiddleBottom();
		public static PositionRef RefMiddleBottom { get { return __refMiddleBottom; } }
		private static PositionRef __refRightTop = new __RefRightTop();
		public static PositionRef RefRightTop { get { return __refRightTop; } }
		private static PositionRef __refRightCenter = new __RefRightCenter();
		public static PositionRef RefRightCenter { get { return __refRightCenter; } }
		private static PositionRef __refRightBottom = new __RefRightBottom();
		public static PositionRef RefRightBottom { get { return __refRightBottom; } }

		public abstract class SizeMeasure {
			/// <summary>
			/// Turns a raw position into pixels for the given size by scaling the axes that hold
			/// fractions of that size.
			/// </summary>
			public abstract Position measure(Position position, Size size);
			/// <summary>
			/// Converts the pixel axes to device pixel units and leaves fraction axes as they are.
			/// </summary>
			public abstract Position convertToDevicePixelUnit(Position position);
		} // SizeMeasure

		private class __MeasurePixel : SizeMeasure {
			public override Position measure(Position position, Size size) {
				return position;
			} // measure

			public override Position convertToDevicePixelUnit(Position position) {
				return new Position(Measure.converToDevicePixelUnit(position.x), Measure.converToDevicePixelUnit(position.y));
			} // convertToDevicePixelUnit
		} // __MeasurePixel

		private class __MeasureWidthPixel : SizeMeasure {
			public override Position measure(Position position, Size size) {
				// x is a fraction of the width and y is already in pixels: width 200 and x 0.25
				// give x 50.
				return new Position(position.x * size.width, position.y);
			} // measure

			public override Position convertToDevicePixelUnit(Position position) {
				return new Position(position.x, Measure.converToDevicePixelUnit(position.y));
			} // convertToDevicePixelUnit
		} // __MeasureWidthPixel

		private class __MeasurePixelHeight : SizeMeasure {
			public override Position measure(Position position, Size size) {
				// y is a fraction of the height: height 100 and y 0.5 give y 50, while x stays in
				// pixels.
				return new Position(position.x, position.y * size.height);
			} // measure

			public override Position convertToDevicePixelUnit(Position position) {
				return new Position(Measure.converToDevicePixelUnit(position.x), position.y);
			} // convertToDevicePixelUnit
		} // __MeasurePixelHeight

		private class __MeasureWidthHeight : SizeMeasure {
			public override Position measure(Position position, Size size) {
				return new Position(position.x * size.width, position.y * size.height);
			} // measure

			public override Position convertToDevicePixelUnit(Position position) {
				// Both axes are fractions of the size, so there is nothing to convert.
				return position;
			} // convertToDevicePixelUnit
		} // __MeasureWidthHeight

		private static SizeMeasure __measurePixel = new __MeasurePixel();
		public static SizeMeasure MeasurePixel { get { return __measurePixel; } }
		private static SizeMeasure __measureWidthPixel = new __MeasureWidthPixel();
		public static SizeMeasure MeasureWidthPixel { get { return __measureWidthPixel; } }
		private static SizeMeasure __measurePixelHeight = new __MeasurePixelHeight();
		public static SizeMeasure MeasurePixelHeight { get { return __measurePixelHeight; } }
		private static SizeMeasure __measureWidthHeight = new __MeasureWidthHeight();
		public static SizeMeasure MeasureWidthHeight { get { return __measureWidthHeight; } }

	} // FlexPoint

	/// <summary>
	/// Keeps the nesting of the point lists: each inner list becomes one subpath of the resulting
	/// RenderPath.
	/// </summary>
	public class FlexPath : Path { // the flex path representation
		public readonly List<List<FlexPoint>> paths;

		public FlexPath(List<List<FlexPoint>> flexPoints) {
			paths = flexPoints;
		} // constructor

		protected override RenderPath makeRenderPath(Size size) {
			// Every point is resolved against the same size, and each call here creates a new
			// RenderPath.
			return new RenderPath(paths.Map(pth => pth.Map(p => p.measurePoint(size))));
		} // makeRenderPath

		public override Path convertToDevicePixelUnit() {
			// Returns a new FlexPath; the original keeps its unconverted points.
			return new FlexPath(paths.Map(pth => pth.Map(p => p.convertToDevicePixelUnit())));
		} // convertToDevicePixelUnit

	} // FlexPath
} // FXCore
