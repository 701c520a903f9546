/*
 * Lays out a fraction. createViewFrame builds a FractionView from a minimum-size numerator
 * placeholder, a bar and a minimum-size denominator placeholder. getArgContainers then puts the
 * first argument in the numerator holder and the second in the denominator holder.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    public class FractionalViewBuilder : ViewBuilder
    {
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            // The frame is built only while the view model has no view yet.
            Assert.Debug(viewModel.view == null);
            FractionView fview = new FractionView(viewModel);
            fview.addNumeratorHolder(PlaceholderView.withMinSize(viewModel.viewPane, 0.4, 1));
            fview.addBar();
            fview.addDenominatorHolder(PlaceholderView.withMinSize(viewModel.viewPane, 0.4, 1));
            return fview;
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            var res = ViewBuilder.emptyContainer();
            if (viewModel.view is FractionView fview)
            {
                // No arguments gives an empty list without an assertion. Three or more trip the
                // assertion and still return an empty list, so no holder is filled.
                if (!(args.IsEmpty()))
                {
                    if (args.Count == 1)
                    {
                        res.Add((fview.numeratorHolder, null, new List<ViewModel>() { args[0] }));
                    }
                    else if (args.Count == 2)
                    {
                        res.Add((fview.numeratorHolder, null, new List<ViewModel>() { args[0] }));
                        res.Add((fview.denominatorHolder, null, new List<ViewModel>() { args[1] }));
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }
            }
            else
            {
                Assert.DebugFalse();
            }
            return res;
        }

    }
}
