/*
 * Builds a DifferentialView frame and maps up to two arguments into it. One argument goes into the
 * view from getDx(), paired with dx.getD(). A second argument is accepted only when hasBody is
 * true; it goes into the DifferentialView itself, paired with d_dx. Any other count, or a view of
 * another type, asserts and returns null.
 */
using System.Collections.Generic;
using CSExtension;
namespace FXCore {
    internal class DifferentialViewBuilder :ViewBuilder  {
        override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            Assert.Debug(viewModel.view == null);
            View view = new DifferentialView(viewModel);
            return view;
        }
        public override List<(View, View?, List<ViewModel>?)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
            if(viewModel.view is DifferentialView) {
                DifferentialView dView = viewModel.view as DifferentialView;
                if(args.IsEmpty()) {
                    return emptyContainer();
                } else if(args.Count == 1){
                    return argContainer(dView.getDx(),dView.dx.getD(),args[0]);
                } else if(args.Count == 2 && hasBody){
                    var viewModel1 = args[0];
                    var viewModel2 = args[1];
                    return argContainers(dView.getDx(),dView.dx.getD(),viewModel1,dView,dView.d_dx,viewModel2);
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
        /// False here, so the two-argument case is open only to subclasses that override this
        /// property.
        /// </summary>
        protected virtual bool hasBody {get=>false;}
        

    }
}
