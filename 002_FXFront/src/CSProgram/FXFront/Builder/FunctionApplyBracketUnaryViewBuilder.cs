/*
 * Shows a one-argument function application as the function name followed directly by its
 * argument. The argument is bracketed only when needBracket says so, which by default is when it
 * is signature algebraic. createViewFrame makes a horizontal box holding the name view.
 * getArgContainers returns that box, with the name view as the second tuple element, as the
 * container for the argument. getArgView wraps the argument's view in brackets when needed.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    //f arg, only one argument and when argument is signature algebraic it needs bracket 

    public class FunctionApplyBracketUnaryViewBuilder : FunctionApplyBracketViewBuilder
    {
        /// <summary>
        /// An empty name makes the inherited fname getter assert, so a subclass built this way must
        /// override fname.
        /// </summary>
        public FunctionApplyBracketUnaryViewBuilder(string fname = ""):base(fname)
        {
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            Assert.Debug(viewModel.view == null);
            var fname_view = functionNameView(viewModel);
            if (fname_view != null)
            {
                return HorzBoxView.unitBox(viewModel.viewPane, fname_view);
            }
            else
            {
                Assert.DebugFalse();
                // Without a name view an empty box is still returned, so getArgContainers has
                // something to inspect.
                return HorzBoxView.unitBox(viewModel.viewPane);
            }
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            Assert.Debug(viewModel.view != null);
            Assert.Debug(args.Count <= 1);
            // The head child is the name view placed by createViewFrame.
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

        public override View getArgView(ViewModel viewModel, ViewModel arg)
        {
            Assert.Debug(arg.view != null);
            if (needBracket(viewModel, arg))
            {
                // The argument's update wrapper is passed along with its view, so the bracketed
                // result stays linked to the argument model.
                View arg_upd = viewModel.argUpdateWrapper(arg);
                return View.wrapBracket(arg.view, arg_upd);
            }
            else return arg.view;
        }

        /// <summary>
        /// Virtual so subclasses can use another rule for when the single argument needs brackets.
        /// </summary>
        public virtual bool needBracket(ViewModel viewModel, ViewModel arg)
        {
            return ViewModel.isSignatureAlgebraic(arg);
        }
    }

}
