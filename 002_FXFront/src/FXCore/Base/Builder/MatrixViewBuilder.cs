/*
 * Builds a bracketed grid for matrix-like expressions. createViewFrame puts a GridHolderView
 * between two thick brackets inside a BracketWrapperView, sized from rowCount, columnCount and
 * sideColumnCount, which subclasses must supply. getArgContainers then maps the flat argument list
 * onto grid cells in row-major order and gives each cell a one-element argument list. Both methods
 * call columnCount for the same view model, so it must give the same answer each time or the cells
 * won't line up with the grid.
 */
using System.Collections.Generic;
namespace FXCore {
    public class MatrixViewBuilder :ViewBuilder  {
        /// <summary>
        /// Abstract hooks: the base versions assert and return 0.
        /// </summary>
        virtual protected int rowCount(ViewModel viewModel) {
            Assert.AbstractMethod();
            return 0;
        }
        virtual protected int columnCount(ViewModel viewModel) {
            Assert.AbstractMethod();
            return 0;
        }
        virtual protected int sideColumnCount(ViewModel viewModel) {
            Assert.AbstractMethod();
            return 0;
        }
        override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            var rowCount = this.rowCount(viewModel);
            var columnCount = this.columnCount(viewModel);
            var bracketView = new BracketWrapperView(viewModel);
            bracketView.measureSpec.margin = Margin.Spec.em(0.3, 0.2, 0.3, 0.2);
            var content = new GridHolderView(viewModel,rowCount,columnCount,align: Composer.AlignSpec.Align.alignCenter,elementMargin:Margin.Spec.em(0.5, 0.07, 0.5, 0.07),sideColumnCount: sideColumnCount(viewModel));
            bracketView.addLeftBracket(new Bracket(true));
            // Touch is disabled on each bracket right after it is added; the null-conditional
            // skips the call when the bracket property is null.
            bracketView.leftBracket?.disableTouch();
            bracketView.addContent(content);
            bracketView.addRightBracket(new Bracket(false));
            bracketView.rightBracket?.disableTouch();
            return bracketView;
        }
        /// <summary>
        /// Bracket block drawn in a thick style, with one static __Style instance shared by every
        /// Bracket.
        /// </summary>
        public class Bracket :BracketView.Block  {
            public Bracket(bool leftSide):base(__style,leftSide) {}
            static readonly __Style __style = new __Style();
            private class __Style :BracketView.Block.__Thick  {
                protected override(double height,double centerline) measureHeight(Layout.Context context,BracketView bracketView) {
                    return BracketView.TSideHeightMeasure.lineFitMeasure.measureHeight(context,bracketView);
                }
               protected override double measureWidth(Layout.Context context,BracketView bracketView) {
                   // Width scales with the font size: at font size 20 the bracket is 6 wide.
                   return (bracketView.layoutable!.getFontSize() * 0.3);
               }
               public override Margin measureMargin(Layout.Context context,BracketView bracketView) {
                   return default;
               }
            }
        }
        public override List<(View, View?, List<ViewModel>?)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
            if(viewModel.view is BracketWrapperView bracketView) {
                if(bracketView.content is GridHolderView gridHolderView) {
                    var columnCount = this.columnCount(viewModel);
                    var retval = new List<(View frameView, View? element, List<ViewModel>? args)>();
                    for(int i = 0; i < args.Count; i++) {
                        var arg = args[i];
                        // Row-major placement: with columnCount 3, argument index 4 lands at row
                        // 1, column 1, and index 5 at row 1, column 2.
                        var row = i / columnCount; var column = i % columnCount;
                        var placeHolderView = gridHolderView.placeHolder(row,column);
                        // placeHolder must return a cell for every index, so args.Count should not
                        // exceed rowCount times columnCount.
                        Assert.Debug(placeHolderView != null);
                        retval.Add((placeHolderView!,null,new List<ViewModel>{arg}));
                    }
                    return retval;
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            } else {
                Assert.DebugFalse();
                return null;
            }
        }
    }
}
