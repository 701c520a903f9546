/*
 * Turns a text layoutable into one line element per word, measured with its font, and caches the
 * elements on the target so later calls reuse them.
 */
using System.Collections.Generic;

namespace FXCore
{
	public abstract class TextLineComposer: LineComposer
	{
		public abstract List<string> words(Layoutable target);
		public abstract List<LineLayout.TextElement>? textElements(Layoutable target);
		public abstract void setTextElements(Layoutable target, List<LineLayout.TextElement> textElements);
		public override List<LineLayout.Element> lineBreakableElements(LineLayout.Context lineContext, Layoutable target)
		{
			Assert.Debug(target.font != null);
			// A cached list, even an empty one, is returned as a copy without measuring again.
			var ele = textElements(target);
			if (ele != null) {
				return new List<LineLayout.Element>(ele);
			}
			var tElements = new List<LineLayout.TextElement>();
			var wordsList = words(target);
			// With fewer than two words an empty list is cached and returned, leaving the text
			// unsplit.
			if (wordsList.Count >= 2) {
				var lContext = lineContext.layoutContext;
				Assert.Debug(target.font != null);
				var font = target.font!.Value;
				foreach (string word in wordsList) {
					var size = lContext.measureString(font, word);
					var centerline = font.centerline;
					var widthBound = size.width;
					Assert.Debug(word.Length > 0);
					// A trailing space is taken off the width bound, so "hello " measuring 40 with
					// a space of 5 gets 35 while its size stays 40.
					if (word[word.Length - 1] == ' ') {
						widthBound -= lContext.measureString(font, " ").width;
					}
					var tElement = new LineLayout.TextElement(target, word, size, centerline, new Margin(0, target.margin.top, 0, target.margin.bottom), widthBound);
					tElements.Add(tElement);
				}
			}
			setTextElements(target, tElements);
			return new List<LineLayout.Element>(tElements);
		}
	}

}
