/*
 * Displays a function name followed by its arguments without brackets. The name view gets its own
 * margins. createViewFrame puts it in a horizontal box, and getArgContainers returns that box,
 * with the name view as the second tuple element, as the container for all arguments. Comma
 * placement comes from the inherited getArgView.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    //fname args without brackets, args is a list of comma separated things

    public class FunctionApplyPhraseViewBuilder : FunctionApplyViewBuilder
    {
        /// <summary>
        /// A name is required, because there are no brackets to show the application otherwise.
        /// </summary>
        public FunctionApplyPhraseViewBuilder(string fname):base(fname){}

        public override View functionNameView(ViewModel viewModel)
        {
            Assert.Debug(fname != "");
            // The right margin is wider than the left, 0.5 against 0.15, which separates the name
            // from the arguments that follow it.
            var margin = ExpressionView.EMargin.leftRight(0.15, 0.5);
            return ExpressionView.functionName(viewModel, fname, margin);
        }

        //containerView with no argument
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            var fname_view = functionNameView(viewModel);
            // If no name view comes back, null is returned after the assertion instead of a frame.
            if (fname_view != null) return HorzBoxView.unitBox(viewModel.viewPane, fname_view);
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            //viewModel.view is computed by createViewFrame above
            if (viewModel.view is HorzBoxView hb && hb.childList.Count >= 1)
            {
                var containerView = hb.childList.Head();
                return new List<(View containerView, View argOuter, List<ViewModel> argVModels)> {
                    (hb, containerView, args)
                };
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }
    }

}
