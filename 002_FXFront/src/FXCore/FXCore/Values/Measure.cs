/*
 * Combines child layoutables into the size and outer margin of a row or column. Each function
 * recurses on the first part and the Tail of the list, and neighbours share the larger of their
 * facing margins instead of adding both. The outer-side margins of the first and last parts are
 * handed back for the parent to collapse further.
 */
using System;
using System.Collections.Generic;

namespace FXCore
{
	using CSExtension;

	public partial class Measure
	{
		/// <summary>
		/// Row width with collapsed gaps: widths 10 and 20, first right margin 5, second left
		/// margin 3 and second right margin 1 give 10 + 5 + 20 + 1 = 36; the first part's left
		/// margin is not counted.
		/// </summary>
		public static double width(List<Layoutable> measureables) {
			(double, double) marginWidth(List<Layoutable> vs) {
				if (vs.Count >= 1) {
					var part = vs[0];
					var (rmr, tw) = marginWidth(vs.Tail());
					return (part.margin.left, part.width + Math.Max(part.margin.right, rmr) + tw);
				}
				else {
					return (0.0, 0.0);
				}
			}

			return marginWidth(measureables).Item2;
		}

		/// <summary>
		/// Parts line up on their centerlines, or first-line centerlines when alignFirstLine is
		/// set: row height is the largest extent above plus the largest below, and the returned
		/// double is that top extent, the row's centerline. Returned top and bottom margins hold
		/// only what reaches past those extents.
		/// </summary>
		public static (Size, Margin, double) horizontal(List<Layoutable> measureables, bool alignFirstLine = false)
		{
			(double, (double, double), Margin) __measure(List<Layoutable> vs) {
				if (vs.Count >= 1) {
					var part = vs[0];
					(double tw, var thy, var mg) = __measure(vs.Tail());
					var (th, td) = thy;
					var fl = alignFirstLine ? part.firstLineCenterline : part.centerline;
					var ud = part.height - fl;
					var nh = Math.Max(fl, th);
					var nd = Math.Max(ud, td);
					var nt = Math.Max(fl + part.margin.top, th + mg.top);
					var nb = Math.Max(ud + part.margin.bottom, td + mg.bottom);
					var nw = part.width + Math.Max(part.margin.right, mg.left) + tw;
					return (nw, (nh, nd), new Margin(part.margin.left, nt - nh, mg.right, nb - nd));
				}
				else {
					return (0, (0.0, 0.0), new Margin());
				}
			}
			(var width, var hh, var hm) = __measure(measureables);
			(var th, var td) = hh;
			return (new Size(width, th + td), hm, th);
		}

		private struct AlignParam
		{
			public Composer.AlignSpec.Align align;
		}

		public static (Size, Margin) vertical(List<Layoutable> measureables, Composer.AlignSpec.Align align = Composer.AlignSpec.Align.alignLeft)
		{
			var g = new AlignParam() { align = align};
			return verticalAlign(measureables, ref g);
		}

		/// <summary>
		/// Stacks parts top to bottom; a part whose View has its own align spec overrides the given
		/// alignment for that step. Left and right margins keep the larger margin at the aligned
		/// edge or centre: aligning left, widths 10 and 20 with left margins 2 and 0 give width 20
		/// and left 2.
		/// </summary>
		private static (Size, Margin) verticalAlign(List<Layoutable> vs, ref AlignParam alignParam)
		{
			if (vs.Count >= 1) {
				var part = vs[0];
				var (tz, mg) = verticalAlign(vs.Tail(), ref alignParam);
				var width = Math.Max(part.width, tz.width);
				var height = part.height + Math.Max(part.margin.bottom, mg.top) + tz.height;

				var align = alignParam.align;
				if(part.source is View pview) {
					if (pview.getAlignSpec() is Composer.AlignSpec.Align pAlign) {
						align = pAlign;
					}
				}
				var left = 0.0; var right = 0.0;
				switch (align) {
				case Composer.AlignSpec.Align.alignLeft:
					left = Math.Max(part.margin.left, mg.left);
					right = Math.Max(part.width + part.margin.right, tz.width + mg.right) - width;
					break;
				case Composer.AlignSpec.Align.alignCenter:
					left = Math.Max(part.margin.left + part.width * 0.5, mg.left + tz.width * 0.5) - width * 0.5;
					right = Math.Max(part.margin.right + part.width * 0.5, mg.right + tz.width * 0.5) - width * 0.5;
					break;
				case Composer.AlignSpec.Align.alignRight:
					left = Math.Max(part.margin.left + part.width , mg.left + tz.width) - width;
					right = Math.Max(part.margin.right, mg.right);
					break;
				}

				return (new Size(width, height), new Margin(left, part.margin.top, right, mg.bottom));
			}
			else {
				var size = new Size(); var mg = new Margin();
				return (size, mg);
			}
		}
	}


}
