/*
 * Resolves the view that a layout setting refers to, stores the measured result of a layout pass,
 * and turns length units into numbers within a layout context. A TSpecSource holds at most one
 * TSourceRef, set fluently by source(...), and asks it for a view only when getSource runs with a
 * context, so model lookups happen at layout time. Measure carries size, margins, padding, font
 * and line positions. Unit subclasses yield nullable lengths that measure() turns into 0.0 when
 * unresolved. Spec gathers optional per-view settings that stay null until assigned.
 */
using System;

namespace FXCore
{
	public abstract class TSourceRef
	{
		/// <summary>
		/// Public entry point; forwards to the subclass's getSourceRef unchanged.
		/// </summary>
		public View? sourceRef(Layout.Context context, Layoutable layoutable) { return getSourceRef(context, layoutable); }
		public abstract View? getSourceRef(Layout.Context context, Layoutable layoutable);
	}

	public class TSelfRef: TSourceRef
	{
		public override View? getSourceRef(Layout.Context context, Layoutable layoutable)
		{
			// Resolves to the layoutable's own source, or null when that source is not a View.
			if(layoutable.source is View view) return view;
			return null;
		}
	}

	public class TViewRef: TSourceRef
	{
		private readonly View? sourceView;
		public TViewRef(View? sourceView) { this.sourceView = sourceView; }
		public override View? getSourceRef(Layout.Context context, Layoutable layoutable) { return sourceView; }
	}


	public class TModelRef: TSourceRef
	{
		public readonly Model? sourceModel;
		public TModelRef(Model? sourceModel) { this.sourceModel = sourceModel; }
		/// <summary>
		/// Looks the model up in the model pane of the context's window on every call, so the
		/// result follows whichever view currently shows the model; null when none does.
		/// </summary>
		public override View? getSourceRef(Layout.Context context, Layoutable layoutable) {
			if (
				context.viewContext.viewWindow.modelPane.viewFor(sourceModel) is View sview
			) {
				return sview;
			}
			else {
				return null;
			}
		}
	}

	public class TSpecSource
	{
		/// <summary>
		/// Null until a source overload is called; each call replaces the previous reference, so
		/// the last one wins.
		/// </summary>
		private TSourceRef? __source;

		public TSpecSource source(View sview) { __source = new TViewRef(sview); return this; }
		public TSpecSource source(Model smodel) { __source = new TModelRef(smodel); return this; }
		public bool sourceSpecified { get { return __source != null; } }

		/// <summary>
		/// Returns null when no source was set, otherwise whatever the stored reference resolves to
		/// in this context.
		/// </summary>
		public View? getSource(Layout.Context context, Layoutable layoutable)
		{
			if(__source is TSourceRef source) {
				return source.getSourceRef(context, layoutable);
			}
			return null;
		}
	}

	public partial class Measure
	{

		public Measure(
			Size size = new Size(), Margin margin = new Margin(), Padding padding = new Padding(),
			Font? font = null, double centerline = 0.0, double baseline = -1000.0, double? widthBound =null
		) {
			this.size = size; this.margin = margin; this.padding = padding;
			this.font = font;
			this.centerline = centerline;
			// A baseline below the centerline, including the default -1000, is replaced when a
			// font is given: font size 20 and centerline 10 give 10 + 20 * 0.26 = 15.2. Without a
			// font the passed baseline is kept as is.
			this.baseline = (font != null) && (baseline < centerline) ? centerline + baselineOffest(font!.Value.size) : baseline;
			this.widthBound = widthBound;
		}

		public Size size; public Margin margin; public Padding padding;
		public Font? font;
		public double centerline;
		public double baseline;
		public double? widthBound;
		public LineLayout.Info? lineLayoutInfo;
		public (double, double)? topBottomCenterline;
		/// <summary>
		/// Tolerance used by equalValue: 1.000001 and 1.000005 count as equal, 1.0 and 1.0001 do
		/// not.
		/// </summary>
		private const double errorMargin = 1e-05;
		public static double baselineOffest(double fontSize)
		{
			return fontSize * 0.26;
		}

		public static bool equalValue(double a, double b)
		{
			return Math.Abs(a - b) < errorMargin;
		}
		public static double deviceRefFontSize { get { Assert.TBD(false); ; return 0; } }

		/// <summary>
		/// Read anew from the platform device on every conversion, so both converters follow its
		/// current ratio; with a ratio of 2, converToDevicePixelUnit(10) is 20 and
		/// converToLogicalPixelUnit(20) is 10.
		/// </summary>
		private static double __devicePixelUnitRatio
		{
			get
			{
				return Platform.device.dpToPixel(1.0);
			}
		}

		public static double converToDevicePixelUnit(double d)
		{
			return d * __devicePixelUnitRatio;
		}
		public static double converToLogicalPixelUnit(double d)
		{
			return d / __devicePixelUnitRatio;
		}

		/// <summary>
		/// fixable is true for every FixableUnit and false for FontSizeProportion; measure() gives
		/// a number, while getMeasure() lets a caller tell an unresolved value from zero.
		/// </summary>
		public abstract class Unit: TMeasureObject<double>
		{
			public readonly bool fixable;
			protected Unit(bool fixable) { this.fixable = fixable; }
			public abstract double? getMeasure(Layout.Context context, Layoutable? layoutable);
			public double nullValue { get { return 0.0; } }
			public double measure(Layout.Context context, Layoutable? layoutable)
			{
				var m = getMeasure(context, layoutable);
				return m ?? nullValue;
			}
			public class Pixel: FixableUnit
			{
				public readonly double length;

				/// strictly, this conversion is not always correct. Usually, using logical pixel expression is for
				/// sizes of components that do not have any relation to the resolution of device. However, keeping
				/// the ratio of this sizes to fontsize would be helpful when resolution is changed, and because of
				/// that this conversion is inevitable.
				public static Pixel fromLogicalPixel(double l) { return new Pixel(converToDevicePixelUnit(l)); }

				public Pixel(double length = 0) { this.length = length; }

				public override FixableUnit scale(double r) { return new Pixel(length * r); }
				/// <summary>
				/// Ignores context and layoutable, so the value is the same for every view.
				/// </summary>
				public override double? getMeasure(Layout.Context context, Layoutable? layoutable) {
					return length;
				}
			}
			public class Em: FixableUnit
			{
				public readonly double length;
				public Em(double length = 0) { this.length = length; }
				public override FixableUnit scale(double r) { return new Em(length * r); }
				/// <summary>
				/// Relative to the context's font size, not the layoutable's: 1.5 em at font size
				/// 16 gives 24.
				/// </summary>
				public override double? getMeasure(Layout.Context context, Layoutable? layoutable) {
					return context.fontSize * length;
				}
			}
			public class FontSizeProportion: Unit
			{
				public readonly double proportion;
				public readonly Model? source;
				public FontSizeProportion(double proportion, Model? source = null): base(false)
				{
					this.proportion = proportion; this.source = source;
				}
				/// <summary>
				/// Null when there is no layoutable or the source model has no view in the model
				/// pane; otherwise uses the source view's font size if a model was given, else the
				/// layoutable's, so 0.5 at size 18 gives 9.
				/// </summary>
				public override double? getMeasure(Layout.Context context, Layoutable? layoutable) {
					if (layoutable != null) {
						if (source is Model smodel) {
							var sview = context.viewContext.viewWindow.modelPane.viewFor(smodel);
							if (sview is View view) {
								return view.getFontSize() * proportion;
							}
							else {
								return null;
							}
						}
						else {
							return layoutable.getFontSize() * proportion;
						}
					}
					else {
						return null;
					}
				}
			}
		}

		public abstract class FixableUnit: Unit
		{
			public abstract FixableUnit scale(double r);
			protected FixableUnit(): base(true) { }
			/// <summary>
			/// Delegates to scale, so new Em(2) * 0.5 yields an Em of length 1 and keeps the unit
			/// kind.
			/// </summary>
			public static FixableUnit operator *(FixableUnit funit, double r) { return funit.scale(r); }
		}

		public class Spec
		{
			public Position.Spec? position { get; set;}

			public Position.Spec? positionSpec { get { return position; } }
			public Size.Spec? size { get; set; }
			public Size.Spec? sizeSpec { get { return size; } }

			public Size.Spec? minSize { get; set; }
			public Size.Spec? minSizeSpec { get { return minSize; } }

			public Spec(
				Position.Spec? positionSpec = null, Size.Spec? sizeSpec = null,
				Margin.Spec? margin = null, Padding.Spec? padding = null,
				Font.Style? fontStyle = null, Unit? widthBound = null
			) {
				// minSize starts equal to the size spec; align, overflowAlign and lineStyle cannot
				// be passed here and start null.
				position = positionSpec; size = sizeSpec; minSize = sizeSpec;
				this.margin = margin; this.padding = padding; this.fontStyle = fontStyle; this.widthBound = widthBound;
				align = null; overflowAlign = null; lineStyle = null;
			}
			public Margin.Spec? margin { get; set; }
			public Margin.Spec? marginSpec { get { return margin; } }
			public Padding.Spec? padding { get; set; }
			public Padding.Spec? paddingSpec { get { return padding; } }
			public Font.Style? fontStyle { get; set; }
			public Font.Style? fontStyleSpec { get { return fontStyle; } }
			public Unit? widthBound { get; set; }
			/// <summary>
			/// Unlike the other *Spec aliases, this one is writable and sets the same backing
			/// property as widthBound.
			/// </summary>
			public Unit? widthBoundSpec { get { return widthBound; } set { widthBound = value; } }
			public Composer.AlignSpec? align { get; set; }
			public Composer.AlignSpec? alignSpec { get { return align; } }
			public Composer.OverflowAlignSpec? overflowAlign { get; set; }
			public Composer.OverflowAlignSpec? overflowAlignSpec { get { return overflowAlign; } }
			public LineSpec? lineStyle { get; set; }
			public LineSpec? lineStyleSpec { get { return lineStyle; } }

		}

	}
}
