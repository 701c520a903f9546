/*
 * Lays out a target's auto-positioned parts as a grid, as flowing fixed-width cells, or as one row
 * aligned on first lines. GridComposer splits the parts into rows of columnCount and builds the
 * column transpose. It measures rows horizontally and columns vertically, then places each part
 * from those cached measures. GridFlowComposer packs parts into lines of unit cells sized from the
 * target's width bound. Each class keeps state from measureAutoSize for composeAutoParts, so
 * measure must run first on the same target.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    /// <summary>
    /// Subclasses supply the grid shape via getDimension; only columnCount decides how parts are
    /// split, while rowCount is only stored.
    /// </summary>
    public abstract class GridComposer : Composer
    {
        public readonly AlignSpec.Align align;
        int rowCount = 0;
        int columnCount = 0;

        public GridComposer(AlignSpec.Align align) =>
            this.align = align;

        /// <summary>
        /// Both counts must be positive; measureAutoSize debug-asserts this.
        /// </summary>
        public abstract (int rowCount, int columnCount) getDimension(Layoutable target);

        List<List<Layoutable>> __rows = new List<List<Layoutable>>();
        List<List<Layoutable>> __columns = new List<List<Layoutable>>();

        List<(Size size, Margin margin, double wl)> __rowMeasureInfo = new List<(Size size, Margin margin, double wl)>();
        List<(Size size, Margin margin)> __columnMeasureInfo = new List<(Size size, Margin margin)>();

        /// <summary>
        /// Splits parts into consecutive chunks of columnCount, leaving any remainder as a shorter
        /// last row; e.g. 5 parts with columnCount 2 give [[a,b],[c,d],[e]].
        /// </summary>
        List<List<Layoutable>> rows(Layoutable target)
        {
            var parts = target.autoPositionParts;
            List<List<Layoutable>> __rows(List<Layoutable> elements)
            {
                if (elements.IsEmpty())
                    return new List<List<Layoutable>>();
                if (elements.Count <= columnCount)
                    return new List<List<Layoutable>> { elements };
                var rt = new List<List<Layoutable>>
                {
                    elements.DropRight(elements.Count - columnCount)
                };
                rt.AddRange(__rows(elements.Drop(columnCount)));
                return rt;
            }
            return __rows(parts);
        }

        /// <summary>
        /// Transposes the row split so column i holds the i-th element of every row that has one; 5
        /// parts with columnCount 2 give [[a,c,e],[b,d]].
        /// </summary>
        List<List<Layoutable>> columns(Layoutable target)
        {
            var parts = target.autoPositionParts;
            List<List<Layoutable>> __columns(List<Layoutable> elements)
            {
                if (elements.IsEmpty())
                    return new List<List<Layoutable>>();
                if (elements.Count <= columnCount)
                    return elements.Map(l => new List<Layoutable> { l });
                var rt = new List<List<Layoutable>>();
                var firstRow = elements.DropRight(elements.Count - columnCount);
                var restCols = __columns(elements.Drop(columnCount));
                for (int i = 0; i < firstRow.Count; i++)
                {
                    // When the remaining rows supply no column i, firstRow[i] starts a column of
                    // its own; this happens when later rows are shorter.
                    rt.Add(i < restCols.Count ? restCols[i].Cons(firstRow[i]) : new List<Layoutable> { firstRow[i] });
                }
                return rt;
            }
            return __columns(parts);
        }

        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            var (rows_ct, cols_ct) = getDimension(target);
            Assert.Debug(rows_ct > 0 && cols_ct > 0);
            rowCount = rows_ct;
            columnCount = cols_ct;

            // Rows and columns are cached because composeAutoParts pairs them with the measure
            // lists by index.
            __rows = rows(target);
            __columns = columns(target);

            __rowMeasureInfo = 
                __rows.Map(r => Measure.horizontal(r));
            // Column measures give each column's width and margins; every cell in a column is
            // later aligned within that width.
            __columnMeasureInfo = 
                __columns.Map(c => Measure.vertical(c, align));

            var (firstColSize, firstColMargin) = __columnMeasureInfo.Head();
            // Adjacent column margins collapse to the larger of the two instead of adding; e.g.
            // right margin 4 next to left margin 6 adds a gap of 6.
            double w_lm = firstColMargin.left, w = firstColSize.width, w_rm = firstColMargin.right;
            foreach (var (s, m) in __columnMeasureInfo.Tail())
            {
                w += Math.Max(w_rm, m.left) + s.width;
                w_rm = m.right;
            }

            var firstRow = __rowMeasureInfo.Head();
            double h_tm = firstRow.margin.top, h = firstRow.size.height, h_bm = firstRow.margin.bottom;
            foreach (var (s, m, _) in __rowMeasureInfo.Tail())
            {
                h += Math.Max(h_bm, m.top) + s.height;
                h_bm = m.bottom;
            }
            // The outer left and right margins are halved, and 0.5 * h is passed as the centerline
            // before the row-based values below are set.
            target.applyContentMeasure(context, new Size(w, h), new Margin(w_lm * 0.5, h_tm, w_rm * 0.5, h_bm), target.font, 0.5 * h);

            if (__rowMeasureInfo.NonEmpty())
            {
                var lastRow = __rowMeasureInfo.Last();
                // Top centerline comes from the first row's wl; the bottom one is measured up from
                // the last row's bottom edge.
                target.setTopBottomCenterline(firstRow.wl, lastRow.size.height - lastRow.wl);
            }
        }

        public override void composeAutoParts(Layout.Context context, Layoutable target)
        {
            Assert.Debug(__rows.NonEmpty() && __columns.NonEmpty());
            Assert.Debug(__rowMeasureInfo.NonEmpty()
                     && __columnMeasureInfo.NonEmpty());

            double yOffset = 0;
            double preBottomMargin = 0;
            var rowInd = 0;
            // Rows and row measures are zipped in order, so __rows and __rowMeasureInfo must come
            // from the same measure pass.
            foreach (var (elements, (size, margin, wl)) in __rows.Zip(__rowMeasureInfo))
            {
                if (rowInd > 0)
                    yOffset += Math.Max(preBottomMargin, margin.top);
                double xOffset = 0;
                double preRightMargin = 0;
                // Each element is zipped with the column measure at its position, so a short last
                // row uses only the leading columns.
                foreach (var (e, (s, m)) in elements.Zip(__columnMeasureInfo)) {
                    if (e != elements.Head())
                        xOffset += Math.Max(preRightMargin, m.left);
                    target.setChildPosition(e,
                        xOffset + AlignSpec.alignX(align, e, s.width),
                        yOffset + wl - e.centerline);
                    xOffset += s.width;
                    preRightMargin = m.right;
                }
                yOffset += size.height;
                preBottomMargin = margin.bottom;
                rowInd += 1;
            }
        }
    }

    /// <summary>
    /// Puts each part into a run of equal-width cells on a line, wrapping to a new line when
    /// maxColumnCount cells are used.
    /// </summary>
    public class GridFlowComposer : Composer
    {
        public readonly AlignSpec.Align align;
        public readonly int maxColumnCount;

        public GridFlowComposer(int maxColumnCount, 
            AlignSpec.Align align =
                                AlignSpec.Align.alignLeft)
        {
            this.maxColumnCount = maxColumnCount;
            this.align = align;
        }

        public double interCellSpaceEm => 0.5;
        public double interLineSpecEm  => 0.1;

        /// <summary>
        /// Both fields are set by measureAutoSize and read by composeAutoParts.
        /// </summary>
        double cellWidth = -1;
        (double size, double baseline, List<(int, Layoutable)> cells)[] lineCells = null;

        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            this.cellWidth = -1;
            this.lineCells = new (double, double, List<(int, Layoutable)>)[] { };

            double fontSize = context.fontSize,
                cellSpace = interCellSpaceEm * fontSize;
            double interLineSpec = interLineSpecEm * fontSize;

            Assert.Debug(target.widthBound != null);
            // One unit is a maxColumnCount-th of the bound plus one gap; e.g. bound 190, font size
            // 20 (gap 10) and 4 columns give units of 50.
            double unitWidth = (target.widthBound.Value + cellSpace) / maxColumnCount;
            double cellWidth = 0;
            var lineCells = new List<(double size, double baseline, List<(int, Layoutable)> cells)>();

            var line = new List<(int, Layoutable)>();
            int lineCellCount = 0;
            double upperHeight = 0, lowerHeight = 0;
            foreach (var pt in target.autoPositionMeasureParts)
            {
                double width = pt.width, firstLineCenterline = pt.firstLineCenterline;
                width += cellSpace;
                // A part spans one unit more than its padded width fills fully; width 65 plus gap
                // 10 is 75, giving 2 units and a cell width candidate of 37.5.
                var sizeMultiple = 1 + (int)(width / unitWidth);
                // The widest per-unit width across all parts becomes the shared cell width, so
                // every cell index maps to one x step.
                cellWidth = Math.Max(cellWidth, width / sizeMultiple);
                var blMargin = pt.height - firstLineCenterline;
                if (lineCellCount + sizeMultiple <= maxColumnCount)
                {
                    upperHeight = Math.Max(upperHeight, firstLineCenterline);
                    lowerHeight = Math.Max(lowerHeight, blMargin);
                    // Each entry records the starting cell index so composeAutoParts can compute x
                    // as index times cellWidth.
                    line.Add((lineCellCount, pt));
                    lineCellCount += sizeMultiple;
                }
                else
                {
                    if (line.NonEmpty()) {
                        lineCells.Add((upperHeight + lowerHeight, upperHeight, line));
                        line = new List<(int, Layoutable)>();
                        upperHeight = firstLineCenterline;
                        lowerHeight = blMargin;
                        line.Add((0, pt));
                        lineCellCount = sizeMultiple;
                    } else {
                        lineCells.Add((firstLineCenterline + blMargin, firstLineCenterline,
                            new List<(int, Layoutable)>{(0, pt)}));
                        upperHeight = 0; lowerHeight = 0;
                        lineCellCount = 0;
                    }
                }
            }
            if (line.NonEmpty())
            {
                lineCells.Add((upperHeight + lowerHeight, upperHeight, line));
            }
            this.cellWidth = cellWidth;
            this.lineCells = lineCells.ToArray();

            var __width = 0.0;
            foreach (var lc in lineCells)
            {
                var (ii, pt) = lc.cells.Last();
                // Line width is the last cell's start plus its part's own width, without the
                // trailing gap.
                var l = ii * cellWidth + pt.width;
                __width = Math.Max(__width, l);
            }
            var __height = 0.0;
            if (lineCells.NonEmpty())
            {
                __height = lineCells.Head().size;
                foreach (var (ls, _, _) in lineCells.Tail())
                {
                    __height += interLineSpec + ls;
                }
            }
            // With no lines the baseline falls back to half of a zero height.
            var __baseline = 0.5 * __height;
            if (lineCells.NonEmpty())
                __baseline = lineCells.Head().baseline;
            target.applyContentMeasure(context, new Size(__width, __height), new Margin(),
                target.font, __baseline);
        }

        public override void composeAutoParts(Layout.Context context, Layoutable target)
        {
            double interLineSpec = interLineSpecEm * target.getFontSize();
            double y = 0;
            foreach (var (ls, bl, cells) in lineCells)
            {
                foreach (var (i, pt) in cells)
                {
                    // Parts are shifted so their first-line centerline sits on the line's
                    // baseline, the tallest upper extent in that line.
                    target.setChildPosition(pt, cellWidth * i, y + bl - pt.firstLineCenterline);
                }
                y += ls + interLineSpec;
            }
        }
    }

    /// <summary>
    /// Measures and places parts in one row with alignFirstLine set, with the row's baseline taken
    /// from target.centerline minus the top padding.
    /// </summary>
    public class FirstLineHorzComposer : HorizontalWidthBoundComposer
    {
        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            (Size size, Margin margin, double wl) = Measure.horizontal(target.autoPositionMeasureParts, alignFirstLine: true);
            target.applyContentMeasure(context, size, margin, target.font, wl);
        }

        public override void composeAutoParts(Layout.Context context, Layoutable target) =>
            Layout.horizontal(target, target.autoPositionParts,
                              target.centerline - target.padding.top,
                              alignFirstLine: true);
    }
}
