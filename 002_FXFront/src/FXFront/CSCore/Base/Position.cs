/*
 * A 2-D point value with vector arithmetic, path length, bounding box, and linear and quadratic
 * interpolation helpers, plus a measurable position spec used during layout. Spec combines a
 * source, an anchor on that source (the TSourcePosition subclasses), x and y offsets in measure
 * units, and an anchor on the target (the TTargetPosition subclasses). getMeasure finds the source
 * anchor point, adds the measured offsets, and converts that point into the top-left position the
 * target must take so that its chosen anchor lands there. The result is then moved into the
 * target's coordinate space when source and target views sit in different trees, and corrected by
 * the container's content offset. Each anchor setter on Spec is fluent and is meant to be called
 * at most once before measuring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSExtension;

namespace FXCore {
	// ********************************************************
	// Position
	// ********************************************************
	public struct Position {
		public double x { get; set; }
		public double y { get; set; }
		//----------------------------------------------
		// Constructor
		//----------------------------------------------
		public Position(double x = 0, double y = 0) {
			this.x = x;
			this.y = y;
		}
		public Position(Position pos) {
			this.x = pos.x;
			this.y = pos.y;
		}
		/// <summary>
		/// Euclidean distance from the origin, e.g. (3,4) gives 5; distance() relies on this for
		/// segment lengths.
		/// </summary>
		public double length {
			get {
				return Math.Sqrt(x * x + y * y);
			}
		}
		//----------------------------------------------
		// Equality
		//----------------------------------------------
		public override bool Equals(object obj) {
			// Equality compares each component through Measure.equalValue rather than with ==, the
			// same test the == operator uses, so Equals and == agree.
			if (obj == null) {
				return false;
			}
			if (!(obj is Position)) {
				return false;
			}
			var other = (Position)obj;
			return Measure.equalValue(x, other.x) && Measure.equalValue(y, other.y);
		}
		public override int GetHashCode() {
			// Combines the component hashes with XOR.
			return x.GetHashCode() ^ y.GetHashCode();
		}
		public static bool operator ==(Position left, Position right) {
			return Measure.equalValue(left.x, right.x) && Measure.equalValue(left.y, right.y);
		}
		public static bool operator !=(Position left, Position right) {
			return !(left == right);
		}
		//----------------------------------------------
		// Arithmetic operators
		//----------------------------------------------
		public static Position operator +(Position position, Position other) {
			return new Position(position.x + other.x, position.y + other.y);
		}
		public static Position operator -(Position position, Position other) {
			return new Position(position.x - other.x, position.y - other.y);
		}
		/// <summary>
		/// Scales both components by f, e.g. (2,-3) * 0.5 gives (1,-1.5).
		/// </summary>
		public static Position operator *(Position position, double f) {
			return new Position(position.x * f, position.y * f);
		}
		//----------------------------------------------
		// Spec
		//----------------------------------------------
		public static Position.Spec makeSpec(PositionSpec spc) {
			// Turns the logical-pixel coordinates of a PositionSpec into measure units, giving a
			// Spec with no source and no anchors.
			return new Spec(
				(Measure.Unit)Measure.Unit.Pixel.fromLogicalPixel(spc.position.x),
				(Measure.Unit)Measure.Unit.Pixel.fromLogicalPixel(spc.position.y));
		}
		//----------------------------------------------
		// Operations
		//----------------------------------------------
		public static double distance(Position p, Position q) {
			// Straight-line distance, taken as the length of the difference vector.
			return (p - q).length;
		}
		public static double distance(List<Position> ps) {
			// Sums the lengths of consecutive segments along the path, so (0,0),(3,4),(3,10) gives
			// 5 + 6 = 11. An empty list or a single point gives 0.
			if (ps.Count >= 1) {
				var pprev = ps[0];
				var d = 0.0;
				foreach (var p in ps.Tail()) {
					d = d + (p - pprev).length;
					pprev = p;
				}
				return d;
			} else {
				return 0.0;
			}
		}
		public static Rect bound(List<Position> ps) {
			// Tracks the minimum and maximum x and y over all points and passes them to Rect in
			// the order minx, miny, maxx, maxy.
			if (ps.Count >= 1) {
				var p = ps[0];
				var minx = p.x;
				var maxx = p.x;
				var miny = p.y;
				var maxy = p.y;
				foreach (var p2 in ps.Tail()) {
					minx = Math.Min(minx, p2.x);
					maxx = Math.Max(maxx, p2.x);
					miny = Math.Min(miny, p2.y);
					maxy = Math.Max(maxy, p2.y);
				}
				return new Rect(minx, miny, maxx, maxy);
			} else {
				// An empty list trips a debug assertion, and a rect at the origin with a default
				// Size is returned.
				Assert.DebugFalse();
				return new Rect(new Position(), new Size());
			}
		}
		//----------------------------------------------
		// Interpolation [p1,p2]. m=(p1)-(p2)
		//----------------------------------------------
		public static Position interpolation(Position p1, Position p2, double m) {
			// m = 0 gives p1 and m = 1 gives p2. For example, p1 (0,0), p2 (10,20) and m 0.25 give
			// (2.5,5). Values of m outside [0,1] extrapolate along the line.
			return new Position(p1.x * (1 - m) + p2.x * m, p1.y * (1 - m) + p2.y * m);
		}
		public static double quadDistance(Position A, Position C, Position B) {
			Assert.TBD(false);
			return 0;
		}
		public static (Position, Position, Position) quadraticInterpolation(Position A, Position C, Position B, double m) {
			// One de Casteljau step on the quadratic curve A, C, B, where C is the control point.
			// px lies on A–C, py lies on C–B, and p on px–py is the curve point at m. For example,
			// A (0,0), C (10,10), B (20,0) and m 0.5 give px (5,5), p (10,5), py (15,5).
			var px = interpolation(A, C, m);
			var py = interpolation(C, B, m);
			var p = interpolation(px, py, m);
			return (px, p, py);
		}
		public static (Position, Position, Position) quadraticMiddle(Position A, Position C, Position B) {
			// Evaluates the curve at its parameter midpoint, returning the same triple as
			// quadraticInterpolation.
			return quadraticInterpolation(A, C, B, 0.5);
		}
		/// <summary>
		/// Strategy for choosing an anchor point on a source layoutable. Each subclass offsets the
		/// source's top-left position by fractions of its size, or by its centerline, and returns
		/// null when the data it needs is missing.
		/// </summary>
		public abstract class TSourcePosition {
			abstract public Position ? getSourcePosition(Layoutable src);
			/// <summary>
			/// Non-virtual entry point that Spec.sourcePosition calls; it forwards to the override.
			/// </summary>
			public Position ? sourcePosition(Layoutable src) {
				return this.getSourcePosition(src);
			}
		}
		public class TSourcePositionLeftTop : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				// The top-left anchor is the position itself, null if the source has none.
				return src.getPosition();
			}
		}
		public class TSourcePositionCenterTop : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					// Horizontal middle of the top edge. For example, position (10,20) with width
					// 100 gives (60,20).
					return new Position(pos.Value.x + 0.5f * size.Value.width, pos.Value.y);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionRightTop : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + size.Value.width, pos.Value.y);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionLeftCenter : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x, pos.Value.y + 0.5f * size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionCenter : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + 0.5f * size.Value.width, pos.Value.y + 0.5f * size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionRightCenter : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + size.Value.width, pos.Value.y + 0.5f * size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionLeftCenterline : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				if (pos != null) {
					// Only the position is needed here, because the centerline is an offset
					// measured down from the top.
					return new Position(pos.Value.x, pos.Value.y + src.centerline);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionCenterline : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + 0.5f * size.Value.width, pos.Value.y + src.centerline);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionRightCenterline : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + size.Value.width, pos.Value.y + src.centerline);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionLeftBottom : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x, pos.Value.y + size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionCenterBottom : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + 0.5f * size.Value.width, pos.Value.y + size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TSourcePositionRightBottom : TSourcePosition {
			override public Position ? getSourcePosition(Layoutable src) {
				var pos = src.getPosition();
				var size = src.getSize();
				if (pos != null && size != null) {
					return new Position(pos.Value.x + size.Value.width, pos.Value.y + size.Value.height);
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Inverse of TSourcePosition: given the point where the target's anchor should land,
		/// returns the top-left position the target must take. The result is null when the target's
		/// size is unknown.
		/// </summary>
		public abstract class TTargetPosition {
			abstract public Position ? getTargetPosition(Layoutable target, Position pos);
			public Position ? targetPosition(Layoutable target, Position pos) {
				return this.getTargetPosition(target, pos);
			}
		}
		public class TTargetPositionLeftTop : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				// The point already is the top-left position, so it passes through unchanged.
				return pos;
			}
		}
		public class TTargetPositionCenterTop : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					// Moves left by half the width, so anchor point (100,50) and width 40 give
					// top-left (80,50).
					return new Position(pos.x - 0.5f * size.Value.width, pos.y);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionRightTop : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - size.Value.width, pos.y);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionLeftCenter : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x, pos.y - 0.5f * size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionCenter : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - 0.5f * size.Value.width, pos.y - 0.5f * size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionRightCenter : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - size.Value.width, pos.y - 0.5f * size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionLeftCenterline : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					// Moves up by the target's centerline so that its centerline meets pos.y; the
					// size test only decides between this and null.
					return new Position(pos.x, pos.y - target.centerline);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionCenterline : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - 0.5f * size.Value.width, pos.y - target.centerline);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionRightCenterline : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - size.Value.width, pos.y - target.centerline);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionLeftBottom : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x, pos.y - size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionCenterBottom : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - 0.5f * size.Value.width, pos.y - size.Value.height);
				} else {
					return null;
				}
			}
		}
		public class TTargetPositionRightBottom : TTargetPosition {
			override public Position ? getTargetPosition(Layoutable target, Position pos) {
				var size = target.getSize();
				if (size != null) {
					return new Position(pos.x - size.Value.width, pos.y - size.Value.height);
				} else {
					return null;
				}
			}
		}
		/// <summary>
		/// Fluent, measurable position. It holds the offset units, the optional source and target
		/// anchors, and the content-position flag, and implements TMeasureObject so layout can
		/// measure it against a context.
		/// </summary>
		public class Spec : TSpecSource, TMeasureObject<Position> {
			/// <summary>
			/// Offsets added to the source anchor point, measured against the source's layoutable
			/// in getMeasure.
			/// </summary>
			public readonly Measure.Unit x;
			public readonly Measure.Unit y;
			/// <summary>
			/// Source anchor. When null, sourcePosition falls back to the source's plain position.
			/// </summary>
			TSourcePosition __from = null;
			/// <summary>
			/// Target anchor. When null, the offset point is used directly as the top-left
			/// position.
			/// </summary>
			TTargetPosition __to = null;
			/// <summary>
			/// Set only by the Model overload of setSource. It adds the source's contentOffset when
			/// no source anchor is chosen.
			/// </summary>
			bool __fromContentPosition = false;
			/// <summary>
			/// Value that measure returns in place of a null getMeasure result.
			/// </summary>
			public Position nullValue {
				get {
					return new Position(0, 0);
				}
			}
			public Spec(Measure.Unit x, Measure.Unit y) {
				this.x = x;
				this.y = y;
			}
			/// <summary>
			/// Plain numbers are taken as pixel units; em() builds the same spec in em units.
			/// </summary>
			public Spec(double x, double y) : this(
				new Measure.Unit.Pixel(x), new Measure.Unit.Pixel(y)) {
			}
			public static Spec em(double x, double y) {
				return new Spec(new Measure.Unit.Em(x), new Measure.Unit.Em(y));
			}
			public Spec setSource(View sview) {
				// Records the view as the source that getSource resolves while measuring; returns
				// this for chaining.
				this.source(sview);
				return this;
			}
			public Spec setSource(Model smodel, bool fromContentPosition = false) {
				// Same as the View overload, and also sets whether the source's content offset is
				// added to its position.
				this.source(smodel);
				__fromContentPosition = fromContentPosition;
				return this;
			}
			public Spec fromLeftTop() {
				// A debug assertion allows each spec only one source anchor. The from* and of*
				// families follow the same pattern.
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionLeftTop();
				return this;
			}
			public Spec fromCenterTop() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionCenterTop();
				return this;
			}
			public Spec fromRightTop() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionRightTop();
				return this;
			}
			public Spec fromLeftCenter() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionLeftCenter();
				return this;
			}
			public Spec fromCenter() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionCenter();
				return this;
			}
			public Spec fromRightCenter() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionRightCenter();
				return this;
			}
			public Spec fromLeftCenterline() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionLeftCenterline();
				return this;
			}
			public Spec fromCenterline() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionCenterline();
				return this;
			}
			public Spec fromRightCenterline() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionRightCenterline();
				return this;
			}
			public Spec fromLeftBottom() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionLeftBottom();
				return this;
			}
			public Spec fromCenterBottom() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionCenterBottom();
				return this;
			}
			public Spec fromRightBottom() {
				Assert.Debug(__from == null);
				this.__from = new TSourcePositionRightBottom();
				return this;
			}
			public Spec ofLeftTop() {
				// Target anchors are guarded the same way as source anchors, with the check made
				// on __to.
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionLeftTop();
				return this;
			}
			public Spec ofCenterTop() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionCenterTop();
				return this;
			}
			public Spec ofRightTop() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionRightTop();
				return this;
			}
			public Spec ofLeftCenter() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionLeftCenter();
				return this;
			}
			public Spec ofCenter() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionCenter();
				return this;
			}
			public Spec ofRightCenter() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionRightCenter();
				return this;
			}
			public Spec ofLeftCenterline() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionLeftCenterline();
				return this;
			}
			public Spec ofCenterline() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionCenterline();
				return this;
			}
			public Spec ofRightCenterline() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionRightCenterline();
				return this;
			}
			public Spec ofLeftBottom() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionLeftBottom();
				return this;
			}
			public Spec ofCenterBottom() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionCenterBottom();
				return this;
			}
			public Spec ofRightBottom() {
				Assert.Debug(__to == null);
				this.__to = new TTargetPositionRightBottom();
				return this;
			}
			/// <summary>
			/// Order of choice: the explicit anchor first, then position plus contentOffset when
			/// the flag is set, otherwise the raw position.
			/// </summary>
			public Position ? sourcePosition(Layoutable src) {
				var from = this.__from;
				if (from != null) {
					return from.sourcePosition(src);
				} else if (__fromContentPosition) {
					return src.position + src.contentOffset;
				} else {
					return src.position;
				}
			}
			/// <summary>
			/// Returns pos unchanged when no target anchor was chosen.
			/// </summary>
			public Position ? targetPosition(Layoutable target, Position pos) {
				var to = this.__to;
				if (to != null) {
					return to.targetPosition(target, pos);
				} else {
					return pos;
				}
			}
			/// <summary>
			/// Never returns null: an unresolved position becomes (0,0).
			/// </summary>
			public Position measure(Layout.Context context, Layoutable layoutable) {
				var v = this.getMeasure(context, layoutable);
				return v ?? this.nullValue;
			}
			/// <summary>
			/// Returns null when the source anchor or target anchor cannot be resolved, when
			/// layoutable is null, or when the cross-tree shift has no absolute position.
			/// </summary>
			public Position ? getMeasure(Layout.Context context, Layoutable layoutable) {
				//↓Source 
				var source = this.getSource(context, layoutable);
				// Without a source, the offsets are measured from the origin.
				Position ? spos = source != null ? sourcePosition(source.layoutable) : new Position();
				//↑Position
				Position ? pos = null;
				if (spos != null) {
					var sp = spos.Value;
					if (layoutable != null) {
						//↓Target
						var srcLayout = this.getSource(context, layoutable)?.layoutable;
						// Example: source at (10,20) with width 100 and fromRightTop gives anchor
						// (110,20). If x and y measure to 5 and 0, ofLeftTop gives (115,20).
						var p = targetPosition(layoutable,
							sp + new Position(x.measure(context, srcLayout),
											  y.measure(context, srcLayout)));
						//↑Target
						if (p != null) {
							if (layoutable.source is View) {
								var toSource = layoutable.source as View;
								// When the source view has a different parent and a different root
								// from the target's view, the point is in the source tree's local
								// space, so the source parent's absolute position is added.
								if (this.getSource(context, layoutable) is View displaySource &&
									displaySource.parentView != null &&
									displaySource.parentView != toSource.parentView &&
									displaySource.root != toSource.root) {
									var absolutePosition = displaySource.parentView.absolutePosition;
									// If that absolute position is not known yet, pos stays null.
									if (absolutePosition != null) {
										pos = p.Value + absolutePosition.Value;
									}
								} else {
									pos = p;
								}
							} else {
								pos = p;
							}
						}
					}
				}
				if (pos != null && layoutable != null) {
					// Subtracts the container's content offset, so a target inside a scrolled
					// container moves with the scroll. For example, (115,20) with contentOffset
					// (0,8) becomes (115,12).
					var scroller = layoutable.container;
					if (scroller != null) {
						pos = pos.Value - scroller.contentOffset;
						//↑Scroller
					}
					//↑Layoutable
				}
				return pos;
			}
		}
	}
}
