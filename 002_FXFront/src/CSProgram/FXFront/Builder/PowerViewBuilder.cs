/*
 * Lays out a power. createViewFrame builds a PowerView. getArgContainers places the first argument
 * in the base holder and the second in the power holder. getArgView may bracket only the first
 * argument, according to needBaseBracket, which subclasses must override.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    internal class PowerViewBuilder : ViewBuilder
    {
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            // The frame is created only while the view model has no view.
            Assert.Debug(viewModel.view == null);
            return new PowerView(viewModel);
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            var res = ViewBuilder.emptyContainer();
            if (viewModel.view is PowerView pview)
            {
                // No arguments gives an empty list silently, while three or more trip the
                // assertion and also give an empty list.
                if (!(args.IsEmpty()))
                {
                    if (args.Count == 1)
                    {
                        res.Add((pview.baseHolder, null, new List<ViewModel>() { args[0] }));
                    }
                    else if (args.Count == 2)
                    {
                        res.Add((pview.baseHolder, null, new List<ViewModel>() { args[0] }));
                        res.Add((pview.powerHolder, null, new List<ViewModel>() { args[1] }));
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

        public override View getArgView(ViewModel viewModel, ViewModel arg)
        {
            Assert.Debug(arg.view != null);
            // Only the head of viewModel.arguments can be bracketed, so the exponent's view is
            // always returned as is.
            if (viewModel.arguments.Head() == arg && needBaseBracket(viewModel, arg))
            {
                View arg_upd = viewModel.argUpdateWrapper(arg);
                return View.wrapBracket(arg.view, arg_upd);
            }
            else
            {
                return arg.view;
            }
        }

        /// <summary>
        /// The default hits the abstract-method assertion and then returns false, so no base
        /// bracket is added.
        /// </summary>
        protected virtual bool needBaseBracket(ViewModel viewModel, ViewModel vmodel)
        {
            Assert.AbstractMethod();
            return false;
        }

    }

}
