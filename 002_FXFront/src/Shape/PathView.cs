/*
 * Shows one Path as a child view, drawn either filled or as a stroke in the view's fill colour.
 * Layout sizes it to its parent ShapeView when there is one. Display creates a PathDisplay from
 * the path, the stroke style, the fill colour and the content offset, and afterwards pushes only
 * fill-colour changes to it.
 */
using CSExtension;

namespace FXCore {
	public class PathView : View {
		public readonly Path path;
		public readonly bool stroke;

		/// <summary>
		/// Thickness is 3% of the device reference font size, e.g. 0.6 for a font size of 20.
		/// </summary>
		public static StyleSpec.LineStyle defaultLineStyle(StyleSpec.Color lineColor) {
			return new StyleSpec.LineStyle(Measure.deviceRefFontSize * 0.03, lineColor, StyleSpec.LineStyle.Style.solid);
		}

		public PathView(ViewPane vpane, ViewModel vmodel, Path path, bool stroke) : base(vpane, vmodel, __composer, null, __drawable, null) {
			this.path = path; this.stroke = stroke;
		} // constructor

		/// <summary>
		/// When logicalUnitPath is set, the path is converted once here, so the stored path is
		/// already in device pixel units.
		/// </summary>
		public PathView(ViewPane vpane, ViewModel vmodel, Path path, bool stroke, bool logicalUnitPath) : this(vpane, vmodel, logicalUnitPath ? path.convertToDevicePixelUnit() : path, stroke) {
		} // constructor

		public PathView(ViewModel vmodel, Path path, bool stroke, bool logicalUnitPath) : this(vmodel.viewPane, vmodel, path, stroke, logicalUnitPath) {
		} // constructor

		public ShapeView shapeView { get { return parentView as ShapeView; } }

		/// <summary>
		/// Stroke colour always comes from fillColor. Thickness and style come from this view's
		/// lineStyle, else from the parent ShapeView's, else from the default. The result is null
		/// when the path is filled rather than stroked.
		/// </summary>
		public StyleSpec.LineStyle? strokeStyle {
			get {
				if(stroke) {
					if(null != lineStyle) {
						return new StyleSpec.LineStyle(lineStyle.Value.thickness, fillColor, lineStyle.Value.style);
					}else if(null != shapeView && null != shapeView.lineStyle) {
						return new StyleSpec.LineStyle(shapeView.lineStyle.Value.thickness, fillColor, shapeView.lineStyle.Value.style);
					}else {
						return defaultLineStyle(fillColor);
					}
				} else {
					return null;
				}
			}
		}

		private static readonly Composer __composer = new __Composer();

		private class __Composer : Composer {
			public override void measureAutoSize(Layout.Context context, Layoutable target) {
				if(target.source is PathView) {
					var view = target.source as PathView;
					var parent = view.shapeView;
					if(null != parent) {
						// The path view takes the whole parent size, so all paths of one shape
						// share a coordinate frame; half the parent height is passed along with
						// that size.
						target.applyContentMeasure(context, parent.size, new Margin(), view.font,
						                           parent.height * 0.5, -1e+07);
					}else {
						target.applyContentMeasure(context, new Size(), new Margin(), view.font,
						                           0.0, -1e+07);
					}
				}else {
					Assert.DebugFalse();
				}
			} // measureAutoSize
		} // __Composer

		private static readonly Displayer __drawable = new __Drawable();

		private class __Drawable : Drawable {
			public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target) {
				var view = target as PathView;
				if (null != view) {
					return new PathDisplay(dcontext.displayPane, view.path, view.strokeStyle, view.fillColor, view.stroke, view.contentOffset);
				} else {
					Assert.DebugFalse();
					return null;
				}
			}

			public override void updateDisplay(Display.Context dcontext, Displayable target) {
				base.updateDisplay(dcontext, target);
				var view = target as PathView;
				if (null != view && view.display is PathDisplay) {
					var pdisp = view.display as PathDisplay;
					// A display with no fill colour is compared as StyleSpec.Color.None, so a view
					// colour of None is not pushed to such a display.
					if (view.fillColor != (pdisp.fillColor ?? StyleSpec.Color.None)) {
						dcontext.setFillColor(pdisp, view.fillColor);
					}
				} else {
					Assert.DebugFalse();
				}
			} // updateDisplay
		} // __Drawable
	} // PathView
} // FXCore
