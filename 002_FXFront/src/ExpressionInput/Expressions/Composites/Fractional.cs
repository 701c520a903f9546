/*
 * Builds fractions as a vertical stack of numerator, bar and denominator children, centre-aligned,
 * with the bar as the stack's centerline. The children are found by position, so they must be
 * added in that order; FractionView's asserts enforce numerator, then bar, then denominator. The
 * bar's width depends on the other two children, so the fraction re-invalidates the bar whenever
 * another part changes.
 */
using System;

using System.Collections.Generic;
namespace FXCore {

	public class FractionalView: View {

		/// <summary>
		/// Ratios of the font size for the bar's thickness and its top and bottom margins.
		/// </summary>
		public const double barHeightFontRatio = 0.05;
		public const double barMarginTopFontRatio = 0;
		public const double barMarginBottomFontRatio = 0;


		static readonly Composer __composer = new __Composer();
		public FractionalView(ViewPane vpane, ViewModel vmodel)
			: base(vpane, vmodel, __composer) {
			measureSpec.margin = Margin.Spec.em(0.2, 0, 0.2, 0);
		}

		public FractionalView(ViewModel vmodel)
			: this(vmodel.viewPane, vmodel) { }

		public View numerator {
			get { return headChild; }
		}

		public View denominator {
			get {
				// The denominator exists only when all three children are present; with only
				// numerator and bar it is null.
				if (childCount != 3) {
					return null;
				}
				return this[2];
			}
		}

		public View bar {
			get {
				if (childCount < 2) {
					return null;
				}
				return this[1];
			}
		}

		public FractionalView addBar(View v = null) {
			// A bar may be added only after the numerator and only once.
			Assert.Debug(numerator != null && bar == null);
			var b = v != null ? v : new FractionBarView(viewPane);
			// Touch is disabled on the bar.
			b.disableTouch();

			addChild(b);
			return this;
		}

		public class FractionBarView: ShapeView {

			public FractionBarView(ViewPane vpane)
				: base(vpane, null, ShapeBuilder.rectangle, __composer) {
				fillPathViews(false);
			}

			public FractionalView fractionalView {
				get {
					if (parent is FractionalView) {
						return parent as FractionalView;
					}
					return null;
				}
			}

			public static readonly ShapeView.__Composer __composer = new ___Composer();

			class ___Composer: ShapeView.__Composer {
				public override void measureAutoSize(
					Layout.Context context, Layoutable target) {
					if (target.source is FractionBarView bar) {
						var fsize = target.getFontSize();
						// A bar with no fraction parent keeps zero width.
						var width = 0.0;
						if (bar.fractionalView != null) {
							var frac = bar.fractionalView;
							var numerView = frac.numerator;
							var denomView = frac.denominator;
							var numerWidth = numerView?.width ?? 0;
							var denomWidth = denomView?.width ?? 0;
							var maxWidth = Math.Max(numerWidth, denomWidth);
							// Bar width is the wider part plus 0.4 em: at fsize 20 with widths 30
							// and 50 it is 58, and height is 1; if both widths are zero it is 0.6
							// em, 12.
							if (maxWidth > 0) {
								width = maxWidth + fsize * 0.4;
							} else {
								width = fsize * 0.6;
							}
						}

						target.applyContentMeasure(
							context, new Size(width, fsize * barHeightFontRatio),
							new Margin(0, fsize * barMarginTopFontRatio, 0,
										fsize * barMarginBottomFontRatio),
							bar.font, 0.5 * fsize * barHeightFontRatio);
					} else {
						Assert.DebugFalse();
					}
				}
			}
		}

		class __Composer: VerticalComposer {

			public __Composer()
				: base(AlignSpec.Align.alignCenter) { }

			/// <summary>
			/// Returning the bar makes the fraction's centerline line up with its bar.
			/// </summary>
			public override Layoutable centerlinePart(
				Layoutable target) {
				if (target.source is FractionalView) {
					return (target.source as FractionalView).bar.layoutable;
				} else {
					Assert.DebugFalse();
					return null;
				}
			}
		}

		public override List<Layoutable> getAutoPositionMeasureParts() {
			var parts = new List<Layoutable>();
			var hd = numerator;
			if (hd != null) {
				parts.Add(hd.layoutable);
			}
			var dn = denominator;
			if (dn != null) {
				parts.Add(dn.layoutable);
			}
			var br = bar;
			if (br != null) {
				parts.Add(br.layoutable);
			}
			return parts;
		}

		public override void onInvalidate(Layout.InvalidReason reason) {
			//fraction bar special handling invalidate
			var bar = this.bar;
			if (bar != null) {
				// Every invalidation except a layout-only one coming from the bar itself
				// re-invalidates the bar, so the bar's own layout change does not invalidate it
				// again.
				if (!(reason is Layout.InvalidPart) ||
				    ((reason as Layout.InvalidPart).part !=
				     bar.layoutable || !(reason as Layout.InvalidPart).layoutOnly)) {
					bar.layoutable.invalidate();
					bar.invalidateDisplay();
				}
			}
		}

	}

	public class FractionView: FractionalView {
		public FractionView(ViewModel vmodel)
			: base(vmodel.viewPane, vmodel) { }

		public PlaceholderView numeratorHolder {
			get { return numerator as PlaceholderView; }
		}

		public PlaceholderView denominatorHolder {
			get { return denominator as PlaceholderView; }
		}

		/// <summary>
		/// Must be called first, before addBar, since the numerator is the head child.
		/// </summary>
		public FractionView addNumeratorHolder(PlaceholderView nholder) {
			Assert.Debug(numeratorHolder == null);
			addChild(nholder);
			return this;
		}

		public FractionView addDenominatorHolder(PlaceholderView dholder) {
			// Requires numerator and bar to be present already, so the denominator lands as the
			// third child.
			Assert.Debug(numeratorHolder != null && bar != null && denominatorHolder == null);
			addChild(dholder);
			return this;
		}
	}

}
