/*
 * Builds a DIntegralView frame and distributes up to four arguments over its holders in a fixed
 * order. Arguments fill the lower bound holder, then the upper bound holder, then the body holder,
 * so a count of n uses the first n of these. A fourth argument goes into the DIntegralView itself,
 * paired with the body holder. No arguments yield the empty container list. Five or more
 * arguments, or a view of another type, assert and return null.
 */
using System.Collections.Generic;
using CSExtension;
namespace FXCore {
    internal class IntegralViewBuilder :ViewBuilder  {
        override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            Assert.Debug(viewModel.view == null);
            View view = new DIntegralView(viewModel);
            return view;
        }
        public override List<(View, View?, List<ViewModel>?)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
            if(viewModel.view is DIntegralView) {
                DIntegralView iView = viewModel.view as DIntegralView;
                if(args.IsEmpty()) {
                    return emptyContainer();
                } else if(args.Count == 1){
                    return argContainer(iView.getLowerBoundHolder(),null,args[0]);
                } else if(args.Count == 2){
                    var viewModel1 = args[0];
                    var viewModel2 = args[1];
                    return argContainers(iView.getLowerBoundHolder(),null,viewModel1,iView.getUpperBoundHolder(),null,viewModel2);
                } else if(args.Count == 3){
                    // Each larger count repeats the shorter cases' pairs, so with three arguments
                    // args[0] is the lower bound, args[1] the upper bound and args[2] the body.
                    var (viewModel1,viewModel2,viewModel3) = (args[0],args[1],args[2]);
                    return argContainers(iView.getLowerBoundHolder(),null,viewModel1,iView.getUpperBoundHolder(),null,viewModel2,iView.getBodyHolder(),null,viewModel3);
                } else if(args.Count == 4){
                    var (viewModel1,viewModel2,viewModel3,viewModel4) = (args[0],args[1],args[2],args[3]);
                    return argContainers(iView.getLowerBoundHolder(),null,viewModel1,iView.getUpperBoundHolder(),null,viewModel2,iView.getBodyHolder(),null,viewModel3,iView,iView.getBodyHolder(),viewModel4);
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            } else {
                Assert.DebugFalse();
                return null;
            }
        }
        protected virtual bool hasBody {get=>false;}

    }
}
