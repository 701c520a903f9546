/*
 * Lays out a logarithm. createViewFrame builds a LogView from a name view made from logString and
 * the hasBase flag. getArgContainers reads the flag back from the view. With the flag set, the
 * first argument goes to nHolder and the second into the view with logHead as the second tuple
 * element. Without it, the single argument goes there instead.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    public class LogViewBuilder : ViewBuilder
    {
        /// <summary>
        /// Virtual default of true, which subclasses can turn off to get the one-argument layout.
        /// </summary>
        public virtual bool hasBase { get { return true; } }

        /// <summary>
        /// Text of the name view, which subclasses can override.
        /// </summary>
        public virtual string logString { get { return "log"; } }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            Assert.Debug(viewModel.view == null);
            var vlog = new LogView(viewModel, ExpressionView.functionName(viewModel, logString), hasBase);
            return vlog;
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            if (viewModel.view is LogView vlog)
            {
                // The flag is read from the view rather than from hasBase, so the placement
                // matches the frame that was actually built.
                if (vlog.withBase)
                {
                    if (args.IsEmpty())
                    {
                        return ViewBuilder.emptyContainer();
                    }
                    else if (args.Count == 1)
                    {
                        return new List<(View containerView, View argOuter, List<ViewModel> argVModels)> {
                        (vlog.nHolder, null, new List<ViewModel>(){args[0]})
                        };
                    }
                    else if (args.Count == 2)
                    {
                        // For arguments [a, b], a goes into nHolder and b into the LogView, with
                        // logHead as the second tuple element.
                        return new List<(View containerView, View argOuter, List<ViewModel> argVModels)> {
                            (vlog.nHolder, null, new List<ViewModel>(){args[0]}),
                            (vlog, vlog.logHead, new List<ViewModel>(){args[1]})
                        };
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return null;
                    }
                }
                else
                {
                    // Without the flag only zero or one argument is accepted, and two arguments
                    // returns null after the assertion.
                    if (args.IsEmpty())
                    {
                        return ViewBuilder.emptyContainer();
                    }
                    else if (args.Count == 1)
                    {
                        return new List<(View containerView, View argOuter, List<ViewModel> argVModels)> {
                            (vlog, vlog.logHead, new List<ViewModel>(){args[0]})
                        };
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return null;
                    }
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
