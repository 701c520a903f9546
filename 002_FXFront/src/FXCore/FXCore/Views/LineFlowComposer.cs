/*
 * Makes each auto-positioned part its own line element, so a line may break between any two parts.
 */
using System.Collections.Generic;

namespace FXCore
{
	using CSExtension;

	public class LineFlowComposer: LineComposer
	{
		public override List<LineLayout.Element> lineBreakableElements(LineLayout.Context lineContext, Layoutable target)
		{
			return target.autoPositionParts.Map<Layoutable, LineLayout.Element>((Layoutable p) => new LineLayout.LayoutElement(new List<Layoutable>() { p }));
		}
	}

}
