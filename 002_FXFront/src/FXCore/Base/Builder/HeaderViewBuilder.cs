/*
 * Wraps a content view from createContentView in a HeaderHolderView when the model supplies a
 * header symbol view, and otherwise returns the content view alone. getArgContainers follows the
 * same split. With a header holder, all arguments go to it, paired with the header. Otherwise they
 * go to viewModel.view with no second item.
 */
using System.Collections.Generic;
namespace FXCore {
    public class HeaderViewBuilder :ViewBuilder  {
        override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            var contentView = createContentView(viewModel,args);
            if(viewModel.model.createHeaderSymbolView(viewModel,".") is View headerView ) {
                headerView.measureSpec.margin = ExpressionView.EMargin.right(0.35);
                return new HeaderHolderView(viewModel,headerView,contentView);
            } else {
                return contentView;
            }
        }
        override public List<(View, View?, List<ViewModel>?)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
            if(viewModel.view is HeaderHolderView headerHolderView) {
                return argContainer(headerHolderView,headerHolderView.header,args);
            } else {
                return argContainer(viewModel.view,null,args);
            }
        }
        /// <summary>
        /// Subclasses supply the content; the base version asserts and returns a bare View.
        /// </summary>
        virtual protected View createContentView(ViewModel viewModel, List<ViewModel> args) {
            Assert.AbstractMethod();
            return new View( viewModel.viewPane,null,null,null,null,null);
        }
    }
}
