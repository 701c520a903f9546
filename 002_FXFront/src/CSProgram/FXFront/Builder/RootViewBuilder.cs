/*
 * Lays out a root. createViewFrame builds a RootView and adds its nHolder. getArgContainers puts
 * the first argument in nHolder and the second in bodyHolder.
 */
using System.Collections.Generic;
using CSExtension;
using System.Runtime.CompilerServices;

namespace FXCore

{

    public class RootViewBuilder : ViewBuilder
    {
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            Assert.Debug(viewModel.view == null);
            var rview = new RootView(viewModel);
            // Only nHolder is added here, and bodyHolder is read from the RootView as it is.
            rview.addNHolder();
            return rview;
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            // A wrong view type or more than two arguments returns null after the assertion, while
            // no arguments gives an empty list.
            if (viewModel.view is RootView rview)
            {
                if (args.IsEmpty())
                {
                    return ViewBuilder.emptyContainer();
                }
                else if (args.Count == 1)
                {
                    // With a single argument it goes into nHolder and bodyHolder stays unfilled.
                    return new List<(View containerView, View argOuter, List<ViewModel> argVModels)> {
                (rview.nHolder, null, new List<ViewModel>() { args[0] }) };
                }
                else if (args.Count == 2)
                {
                    var argVModel0 = args[0];
                    var argVModel1 = args[1];
                    return new List<(View containerView, View argOuter, List<ViewModel> argVModels)> {
                (rview.nHolder, null, new List<ViewModel>() { argVModel0 }),
                (rview.bodyHolder, null, new List<ViewModel>() {argVModel1})};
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
