/*
 * Splits a layoutable's auto-positioned parts into runs that line layout keeps together, one
 * LayoutElement per run.
 */
using System.Collections.Generic;

namespace FXCore
{
	using CSExtension;

	public class LineBreakComposer: LineComposer
	{
		private List<List<Layoutable>> splitLineBreakables(Layoutable target)
		{
			// Keeps the open run in cspan: a part breakable before closes a non-empty run and
			// opens a new one with itself; one breakable after ends the run with itself; others
			// join the run. Parts a, b (after), c (before), d give [[a, b], [c, d]]. The last run
			// is always appended, so no parts give one empty run.
			List<List<Layoutable>> split(List<Layoutable> views, List<Layoutable> cspan)
			{
				if (views.Count >= 1) {
					var part = views[0];
					if (part.lineBreakableBefore) {
						if (cspan.NonEmpty()) {
							return (new List<List<Layoutable>> { cspan }).Merge(split(views.Tail(), new List<Layoutable>() { part }));
						}
						else {
							return split(views.Tail(), new List<Layoutable>() { part });
						}
					}
					else if (part.lineBreakableAfter) {
						return (new List<List<Layoutable>> { cspan.Merge(new List<Layoutable>() { part }) }).Merge(split(views.Tail(), new List<Layoutable>()));
					}
					else {
						return split(views.Tail(), cspan.Merge(new List<Layoutable>() { part }));
					}
				}
				else {
					return new List<List<Layoutable>>() { cspan };
				}
			}
			var ls = split(target.autoPositionParts, new List<Layoutable>());
			return ls;
		}
		public override List<LineLayout.Element> lineBreakableElements(LineLayout.Context lineContext, Layoutable target)
		{
			return splitLineBreakables(target).Map<List<Layoutable>, LineLayout.Element>((List<Layoutable> ll) => new LineLayout.LayoutElement(ll));
		}
	}

}
