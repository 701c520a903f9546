/*
 * Builds a DxView frame for a view model and maps at most one argument into it. getArgContainers
 * expects viewModel.view to be a DxView. No arguments yield the empty container list. One argument
 * goes into the DxView, with its getD() view as the second item. Any other count, or a view of
 * another type, asserts and returns null.
 */
using System.Collections.Generic;
using CSExtension;
namespace FXCore {
    internal class DeltaViewBuilder :ViewBuilder  {
        override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            Assert.Debug(viewModel.view == null);
            View view = new DxView(viewModel);
            return view;
        }
        public override List<(View, View?, List<ViewModel>?)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
            DxView? view = viewModel.view as DxView ;
            if(view is DxView wView) {
                if(args.IsEmpty()) {
                    return emptyContainer();
                } else if(args.Count == 1){
                    return argContainer(wView,wView.getD(),args[0]);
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
