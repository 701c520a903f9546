/*
 * Lays its parts out as wrapped lines within the view's width bound. The shared composer measures
 * by building a LineLayout.Context, storing it on the view, fitting every part into it and
 * measuring the resulting line container; layout then installs that stored context on the layout
 * context for the span of the pass. measureAutoSize must therefore run before layout, and the line
 * composer reports the container's lines, or the layoutable itself before any measurement.
 */
using System.Collections.Generic;

namespace FXCore
{
	using CSExtension;

	public class MultiLineComposerView: View
	{
		public MultiLineComposerView(ViewPane vpane, ViewModel vmodel): base(vpane, vmodel, __composer, __lineComposer) {
		}

		public LineLayout.Context? lineContext { get; set; }

		private class __LineComposer: LineComposer
		{
			public override List<Layoutable> lines(Layoutable layoutable)
			{
				if (layoutable.source is MultiLineComposerView mlcview) {
					if (mlcview.lineContext == null) {
						return new List<Layoutable> { layoutable };
					}
					return mlcview.lineContext.lineContainer.lineElements.Map((e) => e.layoutable);
				}
				Assert.DebugFalse();
				return new List<Layoutable>(); 
			}
		}

		/// <summary>
		/// One instance of each serves every view; per-view state lives in the view's lineContext,
		/// not in these composers.
		/// </summary>
		private static readonly __LineComposer __lineComposer = new __LineComposer();
		private static readonly __Composer __composer = new __Composer();

		private class __Composer: Composer
		{
			public override void measureAutoSize(Layout.Context context, Layoutable target)
			{
				if (target.source is MultiLineComposerView mlcview) {
					Assert.Debug(mlcview.widthBound != null);
					// Replacing lineContext here discards the lines of any earlier measurement.
					var lcontext = new LineLayout.Context(context, mlcview, mlcview.contentWidthBound);
					mlcview.lineContext = lcontext;
					var lineContainer = lcontext.lineContainer;
					foreach (Layoutable part in target.autoPositionParts) {
						part.fitLine(lcontext);
					}
					// Invalidated so the container measures from the lines just filled by fitLine
					// rather than from cached sizes.
					foreach (Layoutable line in lineContainer.lines) {
						line.setMeasureInvald();
					}
					lineContainer.layoutable.setMeasureInvald();
					lineContainer.layoutable.measure(context);
					// The content's centerline sits at half the container height, for example 40
					// for a height of 80.
					target.applyContentMeasure(
						context, lineContainer.layoutable.size, lineContainer.layoutable.margin, mlcview.font,
						lineContainer.layoutable.height * 0.5, -10000000.0
					);

					// Layouts from the measuring pass are cleared on every line and element before
					// the container is laid out again, and the container is then placed at the
					// origin.
					foreach (var l in lineContainer.lineElements) {
						l.layoutable.clearLayout();
						foreach (var ele in l.elements) {
							ele.layoutable.clearLayout();
						}
					}

					lineContainer.layoutable.setMeasureInvald();
					lineContainer.layoutable.layout(context);
					lineContainer.layoutable.position = new Position();
				} else {
					Assert.DebugFalse();
				}
			}

			protected override void beginLayout(Layout.Context context, Layoutable target)
			{
				base.beginLayout(context, target);
				if (target.source is MultiLineComposerView mlcview) {
					// The context holds one line context at a time; endLayout clears it before the
					// base end step, so parts laid out in between see this view's lines.
					Assert.Debug(context.lineContext == null);
					context.lineContext = mlcview.lineContext;
				} else {
					Assert.DebugFalse();
				}
			}
			protected override void endLayout(Layout.Context context, Layoutable target)
			{
				if (target.source is MultiLineComposerView mlcview) {
					Assert.Debug(context.lineContext == mlcview.lineContext);
					context.clearLineContext();
				} else {
					Assert.DebugFalse();
				}
				base.endLayout(context, target);
			}

			public override void composeAutoParts(Layout.Context context, Layoutable layoutable)
			{
				if (layoutable.source is MultiLineComposerView mlcview) {
					Assert.Debug(context.lineContext == mlcview.lineContext);
					// Each part's position comes from the line layout info set during fitting;
					// layout must leave lineLayoutInfo filled before setChildPosition reads it.
					foreach (Layoutable part in layoutable.autoPositionParts) {
						part.layout(context);
						Assert.Debug(part.lineLayoutInfo != null);
						var info = part.lineLayoutInfo!;
						mlcview.layoutable.setChildPosition(part, info.position);
					}
				} else {
					Assert.DebugFalse();
				}
			}
		}

	}

}
