/*
 * Container views for lists and grids. A ListView tags each item it adds as a list item and,
 * through a separator factory, may insert a separator view before it; the horizontal and vertical
 * kinds differ only in the composers they pass down. The holder kinds accept only placeholder
 * items. A GridView keeps its children in row-major order, with row and column counts clamped to
 * at least 1. A GridHolderView fills every cell with a placeholder up front, may add a thin
 * vertical bar after a given number of side columns, and inserts or removes placeholders as the
 * grid is resized.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class ListView : View
    {
        /// <summary>
        /// Called each time a separator is needed. A factory that returns null means the list shows
        /// no separators.
        /// </summary>
        public readonly Func<Context, View> makeSeparator;
        public readonly bool explicitSeparator = false;

        protected ListView(ViewPane vpane, ViewModel vmodel, Func<Context, View> makeSeparator, Composer composer = null, LineComposer lineComposer = null) : base(vpane, vmodel, composer, lineComposer)
        {
            this.makeSeparator = makeSeparator;
            // Calls the factory once, only to learn whether it produces a view at all. The view it
            // returns here is thrown away and never added.
            this.explicitSeparator = (makeSeparator(viewContext) != null);
        }

        /// <summary>
        /// Separators share the child list but carry a different tag, so this list holds only
        /// items. Item indexes therefore ignore separators.
        /// </summary>
        public List<View> items
        {
            get
            {
                return getChildsWithTag(Tag.listViewItem);
            }
        }

        public View item(int n)
        {
            var items = this.items;

            // Returns null for an index at or beyond the item count instead of throwing.
            return (n < items.Count) ? items[n] : null;
        }

        public virtual void addItem(View v, bool addSep = true)
        {
            // The separator goes in before the new item, so separators only ever fall between
            // items.
            if (addSep)
            {
                addSeparator();
            }

            addChild(v + Tag.listViewItem);
        }

        public void addSeparator()
        {
            // A separator is appended only when the list already has children and the last child
            // is not itself a separator. The first item therefore gets none, and two separators
            // never sit next to each other.
            var append = childNonEmpty;
            var item = childList.Last();
            if (item != null && item.hasTag(Tag.listViewSeparator)) append = false;


            if (append)
            {
                var sep = makeSeparator(viewContext);
                // A null result from the factory means no separator is added for this item.
                if (sep != null)
                {
                    addChild(sep + Tag.listViewSeparator);
                }
            }
        }

        public PlaceholderView placeHolder(int n)
        {
            // Null both when no item exists at n and when the item there is not a placeholder.
            return item(n) as PlaceholderView;
        }


        /// <summary>
        /// Returns the placeholder at item index n, creating it on demand.
        /// </summary>
        public PlaceholderView getPlaceHolder(int n, ViewModel beforeArgViewModel, ViewModel argViewModel)
        {
            var pv = placeHolder(n);
            if (pv != null) return pv;

            // Recursion first ensures that items 0 to n-1 exist, so the new placeholder lands at
            // index n. For an empty list, getPlaceHolder(2, …) creates item 0 without a separator,
            // then items 1 and 2 each with one. The inner calls pass null models, so they always
            // request a separator.
            if (n >= 1) getPlaceHolder(n - 1, null, null);

            pv = new PlaceholderView(viewPane);

            bool addSep = true;
            // The separator is skipped when the model before this argument is a WordExpression.
            if (beforeArgViewModel != null && beforeArgViewModel.model is WordExpression)
                addSep = false;

            addItem(pv, addSep);
            return pv;
        }
    }

    public class HorzListView : ListView
    {
        public HorzListView(ViewPane vpane, ViewModel vmodel, Func<Context, View> makeSeparator) : base(vpane, vmodel, makeSeparator, Composer.horizontalComposer, LineComposer.lineBreakComposer)
        {
        }
        public HorzListView(ViewPane vpane, Func<Context, View> makeSeparator) : this(vpane, null, makeSeparator) { }

        public HorzListView(ViewModel vmodel, Func<Context, View> makeSeparator) : this(vmodel.viewPane, vmodel, makeSeparator) { }

        /// <summary>
        /// Each separator is a fresh SymbolView showing the given symbol.
        /// </summary>
        public HorzListView(ViewModel vmodel, Font.Symbol symbol) : this(vmodel.viewPane, vmodel, (vc) => new SymbolView(vmodel, symbol)) { }

        /// <summary>
        /// These factories build the placeholder-only variant with the same separator choices as
        /// the constructors.
        /// </summary>
        public static HorzListHolderView holder(ViewPane vpane, Func<Context, View> makeSeparator)
        {
            return new HorzListHolderView(vpane, null, makeSeparator);
        }

        public static HorzListHolderView holder(ViewModel vmodel, Func<Context, View> makeSeparator)
        {
            return new HorzListHolderView(vmodel.viewPane, vmodel, makeSeparator);
        }

        public static HorzListHolderView holder(ViewModel vmodel, Font.Symbol symbol)
        {
            return new HorzListHolderView(vmodel.viewPane, vmodel, (vc) => new SymbolView(vmodel, symbol));
        }
    }

    public class HorzListHolderView : HorzListView
    {
        public HorzListHolderView(ViewPane vpane, ViewModel vmodel, Func<Context, View> makeSeparator) : base(vpane, vmodel, makeSeparator) { }

        public override void addItem(View v, bool addSep = true)
        {
            // Only checked in debug builds. Release builds accept any view.
            Assert.Debug(v is PlaceholderView);

            base.addItem(v, addSep);
        }

        public List<PlaceholderView> placeHolders
        {
            get
            {
                var vs = items;
                // A debug check over all items. The cast below yields null for any item that is
                // not a placeholder.
                Assert.Debug(vs.ForAll((v) => v is PlaceholderView));
                return vs.Map((v) => v as PlaceholderView);
            }
        }
    }

    public class VertListView : ListView
    {
        public VertListView(ViewPane vpane, ViewModel vmodel, Func<Context, View> makeSeparator) : base(vpane, vmodel, makeSeparator, Composer.verticalComposer) { }

        /// <summary>
        /// This factory always returns null, so the list has no separators and explicitSeparator is
        /// false.
        /// </summary>
        public VertListView(ViewPane vpane) : this(vpane, null, vc => null) { }

        public VertListView(ViewModel vmodel) : this(vmodel.viewPane, vmodel, (vc) => null) { }

        public VertListView(ViewPane vpane, Func<Context, View> makeSeparator) : this(vpane, null, makeSeparator) { }

        public VertListView(ViewModel vmodel, Func<Context, View> makeSeparator) : this(vmodel.viewPane, vmodel, makeSeparator) { }

        public VertListView(ViewModel vmodel, Font.Symbol symbol) : this(vmodel.viewPane, vmodel, (vc) => new SymbolView(vmodel, symbol)) { }


        public static VertListHolderView holder(ViewPane vpane)
        {
            return new VertListHolderView(vpane, null, (vc) => null);
        }

        public static VertListHolderView holder(ViewModel vmodel)
        {
            return new VertListHolderView(vmodel.viewPane, vmodel, (vc) => null);
        }

        public static VertListHolderView holder(ViewPane vpane, Func<Context, View> makeSeparator)
        {
            return new VertListHolderView(vpane, null, makeSeparator);
        }

        public static VertListHolderView holder(ViewModel vmodel, Func<Context, View> makeSeparator)
        {
            return new VertListHolderView(vmodel.viewPane, vmodel, makeSeparator);
        }

        public static VertListHolderView holder(ViewModel vmodel, Font.Symbol symbol)
        {
            return new VertListHolderView(vmodel.viewPane, vmodel, (vc) => new SymbolView(vmodel, symbol));
        }
    }
    public class VertListHolderView : VertListView
    {
        public VertListHolderView(ViewPane vpane, ViewModel vmodel, Func<Context, View> makeSeparator) : base(vpane, vmodel, makeSeparator) { }

        public override void addItem(View v, bool addSep = true)
        {
            Assert.Debug(v is PlaceholderView);

            base.addItem(v, addSep);
        }

        public List<PlaceholderView> placeHolders
        {
            get
            {
                var vs = items;
                Assert.Debug(vs.ForAll((v) => v is PlaceholderView));
                return vs.Map((v) => v as PlaceholderView);
            }
        }
    }

    /// <summary>
    /// A horizontal, placeholder-only list whose separator factory is supplied by the caller.
    /// </summary>
    public class EnumerationView : HorzListHolderView
    {
        public EnumerationView(ViewModel vmodel, Func<Context, View> makeSeparator) : base(vmodel.viewPane, vmodel, makeSeparator) { }
    }

    public class GridView : View
    {
        public readonly Composer.AlignSpec.Align align;
        public readonly Margin.Spec? elementMargin;

        /// <summary>
        /// Backing counts, kept at 1 or more by the constructor and the setters.
        /// </summary>
        int __rowCount, __columnCount;

        /// <summary>
        /// Uses the grid composer below unless a subclass passes its own.
        /// </summary>
        public GridView(ViewPane vpane, ViewModel vmodel, int rowCount, int columnCount, Composer.AlignSpec.Align align, Margin.Spec? elementMargin, Composer composer = null) : base(vpane, vmodel, composer ?? new __Composer(align))
        {
            this.align = align;
            this.elementMargin = elementMargin;

            __rowCount = Math.Max(rowCount, 1);
            __columnCount = Math.Max(columnCount, 1);

        }

        public GridView(ViewModel vmodel, int rowCount, int columnCount, Composer.AlignSpec.Align align, Margin.Spec? elementMargin = null) : this(vmodel.viewPane, vmodel, rowCount, columnCount, align, elementMargin)
        {
        }

        protected class __Composer : GridComposer
        {
            public __Composer(Composer.AlignSpec.Align align) : base(align)
            {
            }

            /// <summary>
            /// Tells the grid composer the grid size by reading the current counts from the
            /// GridView being laid out.
            /// </summary>
            public override (int, int) getDimension(Layoutable target)
            {
                if (target.source is GridView)
                {
                    var gridView = target.source as GridView;
                    return (gridView.rowCount, gridView.columnCount);
                }
                Assert.DebugFalse();
                return (0, 0);
            }
        }


        public int rowCount
        {
            get { return __rowCount; }
        }

        public virtual void setRowCount(int r)
        {
            __rowCount = Math.Max(r, 1);
        }

        public int columnCount
        {
            get { return __columnCount; }
        }

        public virtual void setColumnCount(int c)
        {
            __columnCount = Math.Max(c, 1);
        }

        public int maxItemCount
        {
            get
            {
                // Capacity of the grid. For example, 3 rows and 4 columns give 12.
                return rowCount * columnCount;
            }
        }

        public List<View> items
        {
            get
            {
                return childList;
            }
        }

        public int itemCount
        {
            get
            {
                return childCount;
            }
        }

        /// <summary>
        /// Row-major index. With 3 columns, cell (1, 2) maps to 1*3+2 = 5.
        /// </summary>
        public int index(int m, int n)
        {
            return m * columnCount + n;
        }

        public View item(int m, int n)
        {
            // Coordinates outside the grid trigger a debug assertion and return null.
            if (m < rowCount && n < columnCount)
            {
                var i = index(m, n);
                // A cell inside the grid that has not been filled yet also returns null.
                return (i < itemCount) ? items[i] : null;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public void addItem(View v)
        {
            // Items beyond rowCount*columnCount are not added. In debug builds this triggers an
            // assertion.
            if (itemCount < maxItemCount)
            {
                addChild(v);
            }
            else
            {
                Assert.DebugFalse();
            }
        }
    }

    public class GridHolderView : GridView
    {
        /// <summary>
        /// Number of leading columns that sit to the left of the side bar. A value of 0 or less
        /// means no bar.
        /// </summary>
        public readonly int sideColumnCount;

        public GridHolderView(ViewPane vpane, ViewModel vmodel, int rowCount, int columnCount, Composer.AlignSpec.Align align, Margin.Spec? elementMargin, int sideColumnCount) : base(vpane, vmodel, rowCount, columnCount, align, elementMargin, new __Composer(align))
        {
            this.sideColumnCount = sideColumnCount;
            // The placeholders are added before the bar, so the bar is the last child. Row-major
            // item(m, n) lookups rely on this, because the bar never shifts cell indexes.
            fillPlaceHolders();

            addSideColumnBar();
        }

        public GridHolderView(ViewModel vmodel, int rowCount, int columnCount, Composer.AlignSpec.Align align, Margin.Spec? elementMargin = null, int sideColumnCount = -1) : this(vmodel.viewPane, vmodel, rowCount, columnCount, align, elementMargin, sideColumnCount)
        {
        }

        public class SideBarView : View
        {
            public readonly GridHolderView gridView;

            public SideBarView(GridHolderView gridView) : base(gridView.viewPane, gridView.viewModel, __composer, null, __drawable)
            {
                this.gridView = gridView;
            }

            private static readonly __Composer __composer = new __Composer();
            private static readonly __Drawable __drawable = new __Drawable();

            private class __Composer : Composer
            {
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if (target.source is SideBarView)
                    {
                        // Measures the bar as empty. Its real size is applied later by the grid
                        // holder's composer.
                        target.applyContentMeasure(context, new Size(), new Margin(), target.font);
                    }
                    else
                        Assert.DebugFalse();
                }
            }

            private class __Drawable : ShapeDrawable
            {
                public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target)
                {
                    if (target is SideBarView)
                    {
                        var sideBarView = target as SideBarView;
                        // Draws the bar as a rectangle in the pane's foreground colour.
                        return new ShapeDisplay(dcontext.displayPane, ShapeBuilder.rectangle, null, sideBarView.viewPane.forgroundColor);
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return base.createDrawableDisplay(dcontext, target);
                    }
                }
            }
        }

        public SideBarView sideColumnBar
        {
            get
            {
                return __sideColumnBar;
            }
        }
        SideBarView __sideColumnBar = null;

        public override List<Layoutable> getAutoPositionParts()
        {
            /// autoPositionParts does not include sideColumnBar. sideColumnBar must be laid out manually.

            var orig = base.getAutoPositionParts();

            var sideBar = sideColumnBar;
            if (sideBar != null)
            {
                // Keeps the bar out of automatic grid placement. The grid holder's composer
                // positions it instead.
                return orig.Filter((p) => p.source != sideBar);
            }
            return orig;
        }

        /// <summary>
        /// Margin for the last column before the bar, with the right side doubled. For a spec with
        /// left 2 and right 2, this gives right 4.
        /// </summary>
        private Margin.Spec? elementMargin__
        {
            get
            {
                if (elementMargin != null)
                {
                    var m = (Margin.Spec)elementMargin;
                    return new Margin.Spec(m.left, m.top, m.right * 2.0, m.bottom);
                }
                return null;
            }
        }

        /// <summary>
        /// Margin for the first column after the bar, with the left side doubled. For a spec with
        /// left 2 and right 2, this gives left 4.
        /// </summary>
        private Margin.Spec? __elementMargin
        {
            get
            {
                if (elementMargin != null)
                {
                    var m = (Margin.Spec)elementMargin;
                    return new Margin.Spec(m.left * 2.0, m.top, m.right, m.bottom);
                }
                return null;
            }
        }
        private class __Composer : GridView.__Composer
        {
            public __Composer(Composer.AlignSpec.Align align) : base(align)
            {
            }

            public override void composeNoneAutoParts(Layout.Context context, Layoutable target)
            {
                if (target.source is GridHolderView)
                {
                    var gridView = target.source as GridHolderView;

                    /// layout sideColumnBar
                    var sideBar = gridView.sideColumnBar;
                    if (sideBar != null)
                    {
                        // Sizes the bar to one device pixel wide and the content height less 0.3
                        // of the font size.
                        sideBar.layoutable.applyContentMeasure(context, new Size(Measure.converToDevicePixelUnit(1), gridView.contentHeight - gridView.layoutable.getFontSize() * 0.3), new Margin(), gridView.layoutable.font, gridView.contentHeight * 0.5);

                        // Finds the rightmost edge reached by any cell in column sideColumnCount-1
                        // across all rows.
                        var left_col_xmax = 0.0;
                        for (int m = 0; m < gridView.rowCount; ++m)
                        {
                            var b = gridView.item(m, gridView.sideColumnCount - 1);
                            if (b != null)
                            {
                                left_col_xmax = Math.Max(left_col_xmax, b.x + b.width);
                            }
                            else
                            {
                                Logger.displayLayout("GridHolderView:: layout error", false);
                            }
                        }

                        // Starts far beyond the grid's width, so any real cell x in the next
                        // column is smaller.
                        var right_col_xmin = gridView.width + 1000000;

                        for (int m = 0; m < gridView.rowCount; ++m)
                        {
                            var b = gridView.item(m, gridView.sideColumnCount);
                            if (b != null)
                            {
                                right_col_xmin = Math.Min(right_col_xmin, b.x);
                            }
                            else
                            {
                                Logger.displayLayout("GridHolderView:: layout error", false);
                            }
                        }

                        // Centres the bar in the gap between the two columns. For example, if the
                        // left edge reaches 40 and the right column starts at 50, x is 45 minus
                        // contentOffset_x, and y is 0.15 of the font size.
                        gridView.layoutable.setChildPosition(sideBar.layoutable, new Position(0.5 * (left_col_xmax + right_col_xmin) - gridView.contentOffset_x, 0.15 * gridView.layoutable.getFontSize()));
                    }
                }
                else
                    Assert.DebugFalse();
            }
        }


        /// <summary>
        /// The default j of -1 matches neither side column, so placeholders created while resizing
        /// get the plain element margin.
        /// </summary>
        private PlaceholderView newPlaceHolder(int i = -1, int j = -1)
        {
            var pv = PlaceholderView.withMinSize(viewPane, 0.4, 1);

            if (elementMargin != null)
            {
                var m = (Margin.Spec)elementMargin;

                if (sideColumnCount > 0 && j == (sideColumnCount - 1))
                {
                    pv.measureSpec.margin = elementMargin__;
                }
                else if (sideColumnCount > 0 && j == sideColumnCount)
                {
                    pv.measureSpec.margin = __elementMargin;
                }
                else
                {
                    pv.measureSpec.margin = m;
                }
            }
            return pv;
        }

        private void fillPlaceHolders()
        {
            for (int m = 0; m < rowCount; ++m)
            {
                for (int n = 0; n < columnCount; ++n)
                {
                    // Passes the column index so the columns on either side of the bar get their
                    // widened margins.
                    addChild(newPlaceHolder(m, n));
                }
            }
        }

        private void addSideColumnBar()
        {
            // Adds the bar at most once, and only when side columns are requested. The default of
            // -1 adds none.
            if (sideColumnBar == null && sideColumnCount > 0)
            {
                Assert.Debug(sideColumnCount < columnCount);
                __sideColumnBar = new SideBarView(this);
                addChild(__sideColumnBar);
            }
        }

        public override void setRowCount(int r)
        {
            // Children are adjusted first, while rowCount still holds the old value that extendRow
            // and shrinkRow read. The stored count is updated afterwards.
            var newCount = Math.Max(r, 1);

            if (newCount > rowCount)
            {
                extendRow(newCount - rowCount);
            }
            else if (newCount < rowCount)
            {
                shrinkRow(rowCount - newCount);
            }

            base.setRowCount(newCount);
        }

        private void extendRow(int r)
        {
            Assert.Debug(r > 0);

            // Target child count includes the bar. For example, going from 2 to 3 rows with 4
            // columns and a bar gives 3*4+1 = 13.
            int tcount = (rowCount + r) * columnCount + (sideColumnBar != null ? 1 : 0);
            var a = item(rowCount - 1, columnCount - 1);
            while (itemCount < tcount)
            {
                // Inserts after the last grid cell so the bar stays the final child.
                a = addChildAfter(newPlaceHolder(), a);
            }
        }

        private void shrinkRow(int r)
        {
            Assert.Debug(r > 0);
            Assert.Debug(r < rowCount);

            // Index of the first cell in the first row being removed. Removing at that same index
            // repeatedly deletes the rows that follow it, and the bar at the end is kept.
            int tcount = (rowCount - r) * columnCount;
            while (itemCount > tcount + (sideColumnBar != null ? 1 : 0))
            {
                removeChild(items[tcount]);
            }
        }

        /// <summary>
        /// As with rows, the children are changed while columnCount still holds the old value.
        /// </summary>
        public override void setColumnCount(int c)
        {
            var newCount = Math.Max(c, 1);

            if (newCount > columnCount)
            {
                extendColumn(newCount - columnCount);
            }
            else if (newCount < columnCount)
            {
                shrinkColumn(columnCount - newCount);
            }

            base.setColumnCount(newCount);
        }

        private void extendColumn(int dc)
        {
            Assert.Debug(dc > 0);

            // Works from the bottom row up. Inserting into row M then never shifts the indexes of
            // the rows above, which are still computed with the old column count.
            for (int m = 0; m < rowCount; ++m)
            {
                var M = rowCount - 1 - m;
                var a = item(M, columnCount - 1);

                for (int n = 0; n < dc; ++n)
                {
                    // Each new placeholder goes right after the previous one, keeping the new
                    // columns in order at the end of the row.
                    a = addChildAfter(newPlaceHolder(), a);
                }
            }
        }

        private void shrinkColumn(int dc)
        {
            Assert.Debug(dc > 0);
            Assert.Debug(dc < columnCount);

            // Removes from the bottom row up and from the last column leftward, so each item(M, N)
            // lookup still matches the old layout.
            for (int m = 0; m < rowCount; ++m)
            {
                var M = rowCount - 1 - m;
                for (int n = 0; n < dc; ++n)
                {
                    var N = columnCount - 1 - n;
                    removeChild(item(M, N));
                }
            }
        }

        public List<PlaceholderView> placeHolders
        {
            get
            {
                // Leaves out the side bar, the only child that is not a grid cell.
                var vs = items.Filter((v) => v != sideColumnBar);
                Assert.Debug(vs.ForAll((i) => i is PlaceholderView));
                return vs.Map((it) => it as PlaceholderView);
            }
        }

        public PlaceholderView placeHolder(int m, int n)
        {
            return item(m, n) as PlaceholderView;
        }
    }
}
