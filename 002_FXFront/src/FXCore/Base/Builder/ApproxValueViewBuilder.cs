/*
 * Builds the frame for one kind of expression view as a PowerView and places its argument in a
 * holder inside it. createViewFrame runs while the view model still has no view and makes the
 * view's baseHolder bold. getArgContainers then expects viewModel.view to hold a PowerView. With
 * one argument it fills the view's powerHolder with the symbol from scriptSymbolView when that
 * holder is empty, and places the argument in the view's baseHolder. Other argument counts or view
 * types hit a debug assertion and yield null.
 */
using System.Collections.Generic;
using CSExtension;
namespace FXCore {
    internal class ApproxValueViewBuilder :ViewBuilder  {
        override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            Assert.Debug(viewModel.view == null);
            PowerView view = new PowerView(viewModel);
            if(view.baseHolder != null) {
                // Only the bold type style is requested here; the typeface is left unspecified.
                view.baseHolder.measureSpec.fontStyle = new Font.Style(Font.TypeFace.unspecifiedFace, Font.TypeStyle.bold, -1);
            }
            return view;
        }
        public override List<(View, View?, List<ViewModel>?)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
            if(viewModel.view is PowerView) {
                PowerView wView = viewModel.view as PowerView;
                if(args.IsEmpty()) {
                    return emptyContainer();
                } else if(args.Count == 1){
                    var viewModel1 = args[0];
                    var baseHolder = wView.powerHolder;
                    var powerHolder = wView.baseHolder;
                    if(baseHolder != null && powerHolder != null) {
                        // The symbol is added only while the holder is still empty, so repeated
                        // calls don't add a second symbol.
                        if(baseHolder.content == null) {
                            baseHolder.addContent(scriptSymbolView(viewModel));
                        }
                        return argContainer(powerHolder,null,viewModel1);
                    } else {
                        Assert.DebugFalse();
                        return null;
                    }
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            } else {
                Assert.DebugFalse();
                return null;
            }
        }
        /// <summary>
        /// Subclasses must override this; the base version asserts and returns null.
        /// </summary>
        protected virtual View scriptSymbolView(ViewModel vmodel) {
            Assert.AbstractMethod();
            return null;
        }

    }
}
