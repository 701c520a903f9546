/*
 * Lays out a limit. createViewFrame builds a LimView. getArgContainers puts the first argument in
 * limBase and the second into the LimView itself, with limBox as the second tuple element.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{

    internal class LimViewBuilder : ViewBuilder
    {
        //lim x_{x = a, x <- y, x -> +∞}[..]
        protected virtual bool hasBody { get { return false; } }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            // The frame is created only while the view model has no view.
            Assert.Debug(viewModel.view == null);
            return new LimView(viewModel);
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            if(viewModel.view is LimView lview)
            {
                if (args.IsEmpty())
                {
                    return ViewBuilder.emptyContainer();
                }
                else if (args.Count == 1)
                {
                    // argContainer builds the single-entry list for the first argument alone.
                    return ViewBuilder.argContainer(lview.limBase, null, args[0]);
                }
                else if (args.Count == 2)
                {
                    // The first argument goes into limBase and the second into the LimView itself,
                    // with limBox passed as the second tuple element.
                    return ViewBuilder.argContainers(
                    lview.limBase, null, args[0],
                    lview, lview.limBox, args[1]
                    );
                }
                else
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }
    }

}
