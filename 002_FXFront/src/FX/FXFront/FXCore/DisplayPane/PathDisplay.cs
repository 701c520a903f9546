/*
 * Draws a Path in one of two ways: filled and outlined in one pass, or, when stroke is set, as a
 * progressive outline whose visible share is a percentage from 0 to 100. Animations move that
 * percentage through setStrokePortionValue, and strokePath turns it into a partial render path.
 * Rendered geometry is cached per size, and partial strokes are cached per rendered path and
 * percentage.
 */
using System;
using static FXCore.StyleSpec;

namespace FXCore
{
	public class PathDisplay : DrawableDisplay
	{
		public readonly Path path;
		public readonly LineStyle? lineStyle = null;
		public Color? fillColor { get; private set; }

		public readonly bool stroke;
		int __strokePortion;

		public PathDisplay(DisplayPane displayPane, Path path, LineStyle? lineStyle, Color? fillColor, bool stroke, Position offset)
			:base (displayPane, offset)
		{
			this.path = path;
			this.lineStyle = lineStyle;
			this.fillColor = fillColor;
			this.stroke = stroke;
			// A stroked path starts hidden at 0 percent and is revealed by animation; a plain path
			// counts as fully drawn at 100.
			__strokePortion = stroke ? 0 : 100;
		}

		public void setFillColor(Color color)
		{
			fillColor = color;
		}

		public int strokePortion { get { return __strokePortion; } }
		public void setStrokePortionValue(double t)
		{
			// Scales the 0..1 fraction to a clamped whole percent, truncating: 0.426 gives 42, 1.5
			// gives 100 and -0.2 gives 0.
			int st = Math.Max (0, (int)Math.Min(100*t, 100));
			if (__strokePortion != st) {
				__strokePortion = st;
				displayPane.addInvalid (this);
			}
		}
		public void setStrokeAll()
		{
			setStrokePortionValue (1);
		}
		public void showBorder()
		{
			setStrokeAll ();
		}


		public bool stroken { get { return strokePortion >= 100; } }

		(RenderPath Item1, Size Item2)? __renderPath = null;
		public RenderPath renderPath {
			get {
				// The cached path is reused only while the size matches the one it was built for;
				// any size change rebuilds it.
				if (__renderPath != null && __renderPath.Value.Item2 == size) {
					return __renderPath.Value.Item1;
				}
				RenderPath path = this.path.renderPath (size);
				__renderPath = (path, new Size(size));
				return path;
			}
		}

		(RenderPath Item1, int Item2, RenderPath Item3)? __strokePath = null;
		public RenderPath strokePath()
		{
			// At 100 the whole path is used and at 0 nothing is stroked (null). In between, a
			// segment of the given percent is built and cached until the render path or the
			// percent changes.
			if (100 <= strokePortion) {
				return renderPath;
			} else if (0 < strokePortion) {
				RenderPath rPath = renderPath;
				if (__strokePath == null || __strokePath.Value.Item1 != rPath || __strokePath.Value.Item2 != strokePortion) {
					__strokePath = (rPath, strokePortion, rPath.segmentedPath (strokePortion));
				}
				return __strokePath.Value.Item3;
			}
			return null;
		}

		public override DisplayAnimator.Transformer transformerForShow (DisplayAnimator displayAnimator)
		{
			Assert.Debug (drawn == false);
			if (stroke) {
				if (displayAnimator is PathAnimator) {
					PathAnimator pathAnimator = displayAnimator as PathAnimator;
					Assert.Debug (pathAnimator.targetPath == this);
					// The stroker reveals the path through its stroke portion, so transparency is
					// set to fully visible up front.
					setTransparencyValue (1.0f);
					return new DisplayAnimator.Stroker (pathAnimator);
				} else {
                    Assert.DebugFalse();
                    return base.transformerForShow(displayAnimator);
				}
			} else {
				return base.transformerForShow (displayAnimator);
			}
		}

		protected override void drawSelf(DrawContext context)
		{
			if (absolutePosition != null) {
				Position absolutePosition = (Position)this.absolutePosition;
				if (stroke) {
					RenderPath sPath = strokePath ();
					// In stroke mode nothing is drawn without a line style, or while no portion is
					// visible yet.
					if (sPath != null && lineStyle != null) {
						context.strokePath (absolutePosition.x + drawableOffset.x, absolutePosition.y + drawableOffset.y, sPath, (LineStyle)lineStyle);
					}
				} else { 
					context.drawPath (absolutePosition.x + drawableOffset.x, absolutePosition.y + drawableOffset.y, renderPath, lineStyle, fillColor);
				}
			} else {
				Assert.DebugFalse ();
			}
		}


		public override Display cloneSelf()
		{
			return initClone (new PathDisplay(displayPane,path,lineStyle,fillColor,stroke,drawableOffset));
		}

		public override Display initClone(Display clone)
		{
			if (clone is PathDisplay) {
				PathDisplay pathClone = clone as PathDisplay; 
				base.initClone(clone);

                // The constructor sets the portion from stroke, so it is copied here to keep the
                // clone at the same progress.
                pathClone.__strokePortion = this.__strokePortion;

				return clone;
			} else {
				Assert.DebugFalse ();
				return clone;
			}
		}

	}
}
