/*
 * Shows a function application as an optional name followed by a bracketed horizontal box that
 * holds all arguments. createViewFrame builds an outer box of either the name and the bracket
 * wrapper or only the wrapper. getArgContainers finds the wrapper as the second child and returns
 * its content box as the one container for all arguments. Commas between them come from the
 * inherited getArgView.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    //f (args) used for unary and binary operations

    public class FunctionApplyBracketViewBuilder : FunctionApplyViewBuilder
    {
        public FunctionApplyBracketViewBuilder(string fname = ""):base(fname)
        {
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            Assert.Debug(viewModel.view == null);
            //left and right bracket and append horz center vertically
            var pview = viewModel.viewPane;
            var brView = new BracketWrapperView(pview);
            brView.addContent(new HorzBoxView(pview));
            var fname_view = functionNameView(viewModel);
            if (fname_view != null)
            {
                return HorzBoxView.unitBox(pview, fname_view, brView);
            }
            else return HorzBoxView.unitBox(pview, brView);
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            var res = ViewBuilder.emptyContainer();
            //viewModel.view is computed by createViewFrame above
            if (viewModel.view is HorzBoxView hb && hb.childList.Count == 2)
            {
                // Item2 of the unapplied wrapper is the content box added in createViewFrame, and
                // every argument goes into it.
                var unapplied = BracketWrapperView.unapply(hb.childList[1]);
                if (unapplied.HasValue)
                {
                    var bcontent_op = unapplied.Value.Item2;
                    if (bcontent_op != null)
                    {
                        res.Add((bcontent_op, null, args));
                    }
                }
            }
            Assert.Debug(!res.IsEmpty());
            return res;
        }

    }

}
