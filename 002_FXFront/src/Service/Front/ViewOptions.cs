/*
 * Describes how a view is decorated: which edges of a box get a line and in what style, the
 * colours and corner radius a view asks for, and cached snapshots of drawn geometry. Border pairs
 * a Side, which is a list of single edges, with a line style, turns those edges into a Shape from
 * ShapeBuilder's per-edge shapes, and caches the resulting render paths per size and radius.
 * ViewStyleSpec gathers borders and will not add a set that covers an edge already covered.
 * FillBoxStyle and BorderStyle record the size, radius and inputs they were built for, so callers
 * can test compatible() before reusing one; BorderStyle.draw strokes each border's cached paths.
 */
using System.Collections.Generic;

using CSExtension;
using Xamarin.Forms;

namespace FXCore {
	//
	public class Border {
		//
		public enum SingleSide {left, top, right, bottom}
		/// <summary>
		/// Side is a struct holding a list reference, so copies of a Side share the same list.
		/// </summary>
		public struct Side {
			public readonly List<SingleSide> sides;
			public Side(params SingleSide[] sides) {
				// Edges keep argument order and duplicates are kept, so new Side(left, left) holds
				// two entries.
				this.sides = new List<SingleSide>(sides);
			}
			public static readonly Side all = new Side(SingleSide.left, SingleSide.top, SingleSide.right, SingleSide.bottom);
			public static readonly Side left = new Side(SingleSide.left);
			public static readonly Side right = new Side(SingleSide.right);
			public static readonly Side top = new Side(SingleSide.top);
			public static readonly Side bottom = new Side(SingleSide.bottom);
			public static readonly Side leftTop = new Side(SingleSide.left, SingleSide.top);
			public static readonly Side leftBottom = new Side(SingleSide.left, SingleSide.bottom);
			public static readonly Side rightTop = new Side(SingleSide.right, SingleSide.top);
			public static readonly Side rightBottom = new Side(SingleSide.right, SingleSide.bottom);
			public static readonly Side leftRight = new Side(SingleSide.left, SingleSide.right);
			public static readonly Side topBottom = new Side(SingleSide.top, SingleSide.bottom);
			//
			public static bool exclusive(List<Side> sides) {
				// Sides are exclusive when no edge appears twice across them. leftTop with
				// rightBottom flattens to four distinct edges, giving true; leftTop with topBottom
				// flattens to left, top, top, bottom, a set of 3 against 4 entries, giving false.
				// Zero or one Side always yields true.
				if (sides.Count >= 2) {
					List<SingleSide> flattens = Util.Flatten(sides.Map(s=>s.sides));
					return flattens.Count == new HashSet<SingleSide>(flattens).Count;
				}
				else {
					return true;
				}
			}
			public Shape shape(double cornerRadius) {
				// A single edge returns ShapeBuilder's shape as is; several edges merge every edge
				// shape's paths into one new Shape.
				if (sides.Count == 1) {
					return singleSideShape(sides[0], cornerRadius);
				}
				else {
					return new Shape(Util.Flatten(sides.Map((sd) => singleSideShape(sd, cornerRadius).paths)));
				}
			}
		}
		/// <summary>
		/// Each factory converts the line style to device pixel units before storing it, so borders
		/// built here hold device-unit styles.
		/// </summary>
		public static Border makeAll(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.all, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeLeft(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.left, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeRight(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.right, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeTop(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.top, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeBottom(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.bottom, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeLeftTop(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.leftTop, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeLeftBottom(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.leftBottom, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeRightTop(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.rightTop, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeRightBottom(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.rightBottom, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeLeftRight(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.leftRight, lineStyle.convertToDevicePixelUnit());
		}
		public static Border makeTopBottom(StyleSpec.LineStyle lineStyle) {
			return new Border(Side.topBottom, lineStyle.convertToDevicePixelUnit());
		}
		//
		public static bool exclusive(List<Border> borders) {
			// Only the sides are compared; line styles play no part in exclusivity.
			return Side.exclusive(borders.Map(b=>b.side));
		}
		//
		public Border(Side side, StyleSpec.LineStyle lineStyle) {
			this.side = side;
			this.lineStyle = lineStyle;
		}
		public readonly Side side;
		public readonly StyleSpec.LineStyle lineStyle;
		public static Shape singleSideShape(SingleSide side, double cornerRadius) {
			switch (side) {
			case SingleSide.left: return ShapeBuilder.left;
			case SingleSide.top: return ShapeBuilder.top;
			case SingleSide.right: return ShapeBuilder.right;
			case SingleSide.bottom: return ShapeBuilder.bottom;
			// None of the four enum values reach here; any other value fails a debug assertion and
			// yields null.
			default:
				Assert.DebugFalse();
				return null;
			}
		}
		/// <summary>
		/// Cache of the last render paths together with the size and radius they were built for.
		/// </summary>
		private List<RenderPath> __renderPaths = new List<RenderPath>();
		private Size? __captureSize = null;
		private double __captureRadius = 0;
		public List<RenderPath> renderPaths(Size size, double r) {
			// Paths are rebuilt when the cache is empty, no size was captured, the size changed,
			// or the radius differs by Measure.equalValue. Two calls at the same size with radius
			// 4 reuse one list; a later call with radius 6 rebuilds it. If the shape yields no
			// paths, the empty cache makes every call rebuild.
			if (__renderPaths.IsEmpty() || !__captureSize.HasValue || size != __captureSize.Value || !Measure.equalValue(__captureRadius, r)) {
				__renderPaths = side.shape(r).renderPaths(size);
				__captureSize = size;
				__captureRadius = r;
			}
			return __renderPaths;
		}
	}
	
	//
	public class ViewStyleSpec {
		//
		public static ViewStyleSpec border(StyleSpec.Color? color = null, double thickness = 1) {
			var result = new ViewStyleSpec();
			// With no colour given the border is black; it is solid, thickness 1 by default, and
			// covers all four edges.
			var c = color != null ? (StyleSpec.Color)color : StyleSpec.Color.Black;
			// Assignment goes through the borderStyles setter, which appends to the list created
			// at construction.
			result.borderStyles = new List<Border>{Border.makeAll(new StyleSpec.LineStyle(thickness, c, StyleSpec.LineStyle.Style.solid))};
			return result;
		}
		
		//
		public ViewStyleSpec() {}
		public ViewStyleSpec(params Border[] borders) : this() {
			this.borderStyles = new List<Border>(borders);
		}
		public ViewStyleSpec(List<Border> borders) : this() {
			// The given list is not kept; the setter copies its items into the private list after
			// the exclusivity check.
			this.borderStyles = borders;
		}
		public ViewStyleSpec(StyleSpec.Color background, params Border[] borders) : this() {
			this.backgroundColor = background;
			this.borderStyles = new List<Border>(borders);
		}
		public ViewStyleSpec(Measure.Unit radius, params Border[] borders) : this() {
			this.cornerRadius = radius;
			this.borderStyles = new List<Border>(borders);
		}
		public ViewStyleSpec(StyleSpec.Color background, Measure.Unit radius, params Border[] borders) : this() {
			this.backgroundColor = background;
			this.cornerRadius = radius;
			this.borderStyles = new List<Border>(borders);
		}
		
		//
		private Measure.Unit __cornerRadius = null;
		public Measure.Unit cornerRadius {
			get {return __cornerRadius;}
			set {__cornerRadius = value;}
		}
		
		//
		private StyleSpec.Color __backgroundColor = StyleSpec.Color.None;
		public StyleSpec.Color backgroundColor {
			get {return __backgroundColor;}
			set {__backgroundColor = value;}
		}
		
		//
		private StyleSpec.Color __foregroundColor = StyleSpec.Color.None;
		public StyleSpec.Color foregroundColor {
			get {return __foregroundColor;}
			set {__foregroundColor = value;}
		}
		
		//
		private List<Border> __borderStyles = new List<Border>();
		public List<Border> borderStyles {
			get {return __borderStyles;}
			set {
				// Assignment appends instead of replacing: the new borders are merged with the
				// current ones and added only if no edge repeats; otherwise Assert.TBD runs and
				// the list stays as it was. With makeLeft present, assigning {makeTop} gives
				// [left, top]; assigning {makeAll} then fails because left would appear twice.
				// Call cleareBorders first to replace.
				if (Border.exclusive(value.Merge(__borderStyles))) {
					__borderStyles.AddRange(value);
				}
				else {
					Assert.TBD(false);
				}
			}
		}
		/// <summary>
		/// The only way to drop borders, since the setter only adds.
		/// </summary>
		public void cleareBorders() {__borderStyles.Clear();}
		
		
		//
		private StyleSpec.Color __fillColor = StyleSpec.Color.None;
		public StyleSpec.Color fillColor {
			get {return __fillColor;}
			set {
				__fillColor = value;
			}
		}
	}
	
	//
	public class FillBoxStyle {
		/// <summary>
		/// Snapshot of one fill: the size, radius and colour used and the render paths built from
		/// them.
		/// </summary>
		public readonly Size size;
		public readonly double cornerRadius;
		public readonly StyleSpec.Color color;
		public readonly List<RenderPath> renderPaths;
        public FillBoxStyle(Size size, double cornerRadius, StyleSpec.Color color, List<RenderPath> renderPaths) {
			this.size = size;
			this.cornerRadius = cornerRadius;
			this.color = color;
			this.renderPaths = renderPaths;
		}
		public bool compatible(Size _size, double _cornerRadius, StyleSpec.Color _color) {
			// Size and colour use equality and the radius uses Measure.equalValue's tolerance; the
			// stored render paths are not part of the check.
			return size == _size && Measure.equalValue(cornerRadius, _cornerRadius) && color == _color;
		}
	}
	/// <summary>
	/// BackgroundStyle and ForegroundStyle add no members; only their types tell a background fill
	/// from a foreground fill.
	/// </summary>
	public class BackgroundStyle : FillBoxStyle {
		public BackgroundStyle(Size size, double cornerRadius, StyleSpec.Color color, List<RenderPath> renderPaths)
		 : base(size, cornerRadius, color, renderPaths) {}
	}
	public class ForegroundStyle : FillBoxStyle {
		public ForegroundStyle(Size size, double cornerRadius, StyleSpec.Color color, List<RenderPath> renderPaths)
		 : base(size, cornerRadius, color, renderPaths) {}
	}

	//
	public class BorderStyle {
		public readonly Size size;
		public readonly double cornerRadius;
		public readonly List<Border> borders;
		public BorderStyle(Size size, double cornerRadius, List<Border> borders) {
			this.size = size;
			this.cornerRadius = cornerRadius;
			this.borders = borders;
		}
		public bool compatible(Size _size, double _cornerRadius, List<Border> _borders) {
			// Borders are compared by list reference, so an equal list held in another instance
			// counts as incompatible.
			return size == _size && Measure.equalValue(cornerRadius, _cornerRadius) && borders == _borders;
		
		}
		public void draw(DrawContext context, Position position) {
			// Borders are stroked in list order, each at the given position, using the border's
			// path cache for this style's size and radius.
			foreach (Border border in borders) {
				foreach (var renderPath in border.renderPaths(size, cornerRadius)) {
					context.strokePath(position.x, position.y, renderPath, border.lineStyle);
				}
			}
		}

	}
}
