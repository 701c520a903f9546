/*
 * Margin holds four side widths with sums, an offset, per-side max and min, and tolerant equality.
 * Its nested Spec stores an optional unit per side and measures each one against a layout context,
 * treating a missing side as 0.
 */
using System;

namespace FXCore {
// ********************************************************
// Sides
// ********************************************************
	public struct Margin : Sides {
		//----------------------------------------------
		// Constructor
		//----------------------------------------------
		public Margin(double left = 0, double top = 0, double right = 0, double bottom = 0) {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
		public double left { get; private set; }
		public double top { get; private set; }
		public double right { get; private set; }
		public double bottom { get; private set; }
		/// <summary>
		/// Total horizontal space the margin takes, left plus right; topBottom is the vertical
		/// counterpart.
		/// </summary>
		public double leftRight {
			get {
				return (this.left + this.right);
			}
		}
		public double topBottom {
			get {
				return (this.top + this.bottom);
			}
		}
		/// <summary>
		/// Top-left displacement of content inside the margin.
		/// </summary>
		public Position offset {
			get {
				return new Position(this.left, this.top);
			}
		}
		//----------------------------------------------
		// Equality
		//----------------------------------------------
		public override bool Equals(object obj) {
			// Only a Margin can be equal. The components are compared through the Sides view with
			// Measure.equalValue.
			if (obj == null) {
				return false;
			}
			if (!(obj is Margin)) {
				return false;
			}
			var other = (Sides)obj;
			return Measure.equalValue(left, other.left) && Measure.equalValue(top, other.top) && Measure.equalValue(right, other.right) && Measure.equalValue(bottom, other.bottom);
		}
		public override int GetHashCode() {
			return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode();
		}
		/// <summary>
		/// Side-by-side maximum, e.g. (4,0,2,0).max((1,3,5,0)) gives (4,3,5,0); min takes each
		/// smaller side instead.
		/// </summary>
		public Margin max(Sides sides) {
			return new Margin(Math.Max(this.left, sides.left), Math.Max(this.top, sides.top),
				Math.Max(this.right, sides.right), Math.Max(this.bottom, sides.bottom));
		}
		public Margin min(Sides sides) {
			return new Margin(Math.Min(this.left, sides.left), Math.Min(this.top, sides.top),
				Math.Min(this.right, sides.right), Math.Min(this.bottom, sides.bottom));
		}
		//----------------------------------------------
		// Measure
		//----------------------------------------------
		public struct Spec : TMeasureObject<Margin> {
			/// <summary>
			/// Each side is optional; a null side measures to 0 in getMeasure.
			/// </summary>
			public readonly Measure.FixableUnit left;
			public readonly Measure.FixableUnit top;
			public readonly Measure.FixableUnit right;
			public readonly Measure.FixableUnit bottom;
			public Margin nullValue {
				get {
					return new Margin();
				}
			}
			/// <summary>
			/// Measures each present side against the context and layoutable, and always returns a
			/// Margin.
			/// </summary>
			public Margin? getMeasure(Layout.Context context, Layoutable layoutable) {
				return new Margin(
					this.left == null ? 0 : this.left.measure(context, layoutable),
					this.top == null ? 0 : this.top.measure(context, layoutable),
					this.right == null ? 0 : this.right.measure(context, layoutable),
					this.bottom == null ? 0 : this.bottom.measure(context, layoutable));
			}
			public Margin measure(Layout.Context context, Layoutable layoutable) {
				var v = this.getMeasure(context, layoutable);
				return v ?? this.nullValue;
			}
			//----------------------------------------------
			// Constructor
			//----------------------------------------------
			public Spec(Measure.FixableUnit left = null, Measure.FixableUnit top = null, 
				Measure.FixableUnit right = null, Measure.FixableUnit bottom = null) {
				this.left = left;
				this.top = top;
				this.right = right;
				this.bottom = bottom;
			}
			/// <summary>
			/// Numeric sides become pixel units; em() builds em units instead.
			/// </summary>
			public Spec(double left = 0, double top = 0, double right = 0, double bottom = 0) : this(
				new Measure.Unit.Pixel(left), new Measure.Unit.Pixel(top), 
				new Measure.Unit.Pixel(right), new Measure.Unit.Pixel(bottom)) {
			}
			public static Spec em(double left = 0, double top = 0, double right = 0, double bottom = 0) {
				return new Spec(new Measure.Unit.Em(left), new Measure.Unit.Em(top),
					new Measure.Unit.Em(right), new Measure.Unit.Em(bottom));
			}
		}
	}
}
