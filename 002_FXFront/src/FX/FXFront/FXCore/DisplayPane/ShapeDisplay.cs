/*
 * Draws a group of shapes at one position. Each ShapeDef carries its own line style and fill and
 * caches render paths for the last size it was drawn at. All the constructors lead into the list
 * form, turning tuples into ShapeDefs, and setting fillColor on the display overwrites the fill of
 * every def. Clones get fresh ShapeDefs, so their caches and fill changes are their own.
 */
using System.Collections.Generic;

using static FXCore.StyleSpec;
using CSExtension;

namespace FXCore
{
	public class ShapeDisplay : DrawableDisplay
	{
		List<ShapeDef> shapeDefs;

		Color? __fillColor = null;
		public Color? fillColor {
			get
			{
				return __fillColor;
			}
			set
			{
				__fillColor = value;
				foreach (ShapeDef shape in shapeDefs) {
					shape.fillColor = value;
				}
			}
		}

		public ShapeDisplay (DisplayPane displayPane, List<ShapeDef> shapeDefs, Position offset, Color? fillColor)
			: base (displayPane, offset)
		{
			this.shapeDefs = shapeDefs;
			// Stored without touching the defs; only the property setter passes a colour down to
			// them.
			this.__fillColor = fillColor;
		}

		public ShapeDisplay (DisplayPane displayPane, List<(Shape shape, LineStyle? lineStyle, Color? color)> shapeDefs, Position offset, Color? fillColor = null)
			: this (displayPane,
					shapeDefs.Map<(Shape,LineStyle?,Color?),ShapeDef>((sd) => new ShapeDef (sd.Item1, sd.Item2, sd.Item3)),
					offset, fillColor)
		{
		}

		/// <summary>
		/// Here the single def and the display share the same fill; in the tuple forms the display
		/// fill defaults to null whatever colour each tuple holds.
		/// </summary>
		public ShapeDisplay (DisplayPane displayPane, Shape shape, LineStyle? lineStyle = null, Color? fillColor = null, Position offset = default)
			: this (displayPane, new List<ShapeDef> { new ShapeDef (shape, lineStyle, fillColor) }, offset, fillColor)
		{
		}
		public ShapeDisplay (DisplayPane displayPane, Position offset, params (Shape shape, LineStyle? lineStyle, Color? color)[] shapeDefs)
			: this (displayPane, new List<(Shape, LineStyle?, Color?)> (shapeDefs), offset, null)
		{
		}


		protected override void drawSelf (DrawContext context)
		{
			if (absolutePosition != null) {
				Position absolutePosition = (Position)this.absolutePosition;
				foreach (ShapeDef shape in shapeDefs) {
					// Every def gets the same origin and the display's size, and renders its paths
					// to that size.
					shape.draw (context, absolutePosition.x + drawableOffset.x, absolutePosition.y + drawableOffset.y, size);
				}
			} else {
				Assert.DebugFalse ();
			}
		}

		public override Display cloneSelf()
		{
			return initClone (new ShapeDisplay (displayPane,
					shapeDefs.Map<ShapeDef,ShapeDef>((sd) => new ShapeDef (sd.shape, sd.lineStyle, sd.fillColor)),
					drawableOffset, fillColor));
		}

		public override Display initClone(Display clone)
		{
			if (clone is ShapeDisplay) {
				return base.initClone (clone);
			} else {
				Assert.DebugFalse ();
				return clone;
			}
		}

		public class ShapeDef
		{
			public readonly Shape shape;
			public readonly LineStyle? lineStyle;

			Color? __fillColor;
			public Color? fillColor {
				get
				{
					return __fillColor;
				}
				set
				{
					__fillColor = value;
				}
			}

			(Size Item1, List<RenderPath> Item2)? __renderPaths = null;

			public ShapeDef (Shape shape, LineStyle? lineStyle, Color? fillColor)
			{
				this.shape = shape;
				this.lineStyle = lineStyle;
				this.fillColor = fillColor;
			}

			List<RenderPath> renderPaths (Size sz)
			{
				// Holds one RenderPath per Path in the shape, rebuilt whenever the requested size
				// differs from the cached one.
				if (__renderPaths == null || __renderPaths.Value.Item1 != sz) {
					Size msize = new Size (sz);
					__renderPaths = (msize, shape.paths.Map<Path,RenderPath>((p) => p.renderPath (msize)));
				}
				return __renderPaths.Value.Item2;
			}

			public void draw (DrawContext context, double x, double y, Size sz)
			{
				// Fill takes priority: with a fill colour the paths are filled, and also outlined
				// if a line style is set. Only without a fill are they stroked alone, and with
				// neither nothing is drawn.
				Assert.Debug (fillColor != null || lineStyle != null);
				if (fillColor != null) {
					Color fillColor = this.fillColor.Value;
					foreach (RenderPath path in renderPaths(sz)) {
						context.drawPath (x, y, path, lineStyle, fillColor);
					}
				} else if (lineStyle != null) {
					LineStyle lineStyle = this.lineStyle.Value;
					foreach (RenderPath path in renderPaths (sz)) {
						context.strokePath (x, y, path, lineStyle);
					}
				}
			}
		}
	}
}
