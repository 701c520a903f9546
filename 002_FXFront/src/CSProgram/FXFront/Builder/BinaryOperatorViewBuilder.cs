/*
 * Lays out a binary operator expression. createViewFrame makes a BinaryOperatorView that carries
 * the subclass's symbol. getArgContainers reads that view back from viewModel.view, so it must run
 * after the frame is attached, and hands out left and right holders for up to two arguments.
 * Subclasses supply the symbol and decide whether a separator goes before the right argument.
 * needBracket decides which argument views are wrapped in brackets.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    public abstract class BinaryOperatorViewBuilder : ArgBracketViewBuilder
    {
        protected abstract Symbol symbol { get; }

        protected abstract bool needSeparator(ViewModel vmodel, ViewModel rightArg);

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return BinaryOperatorView.make(viewModel, symbol);
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            var res = ViewBuilder.emptyContainer();
            // Any other view type, or more than two arguments, trips a debug assertion and yields
            // an empty list rather than null.
            if (viewModel.view is BinaryOperatorView boview)
            {
                // With fewer than two arguments there is no right side, so any separator left from
                // an earlier build is removed.
                if (args.IsEmpty())
                {
                    boview.removeSeparator();
                }
                else if (args.Count == 1)
                {
                    boview.removeSeparator();
                    res.Add((boview.getLeftHolder(), null, new List<ViewModel>() { args[0] }));
                }
                else if (args.Count == 2)
                {
                    var left = args[0];
                    var right = args[1];
                    // The separator is added before the right holder is requested, and it is tied
                    // to the right argument model.
                    if (needSeparator(viewModel, right))
                    {
                        boview.addSeparator(right);
                    }
                    res.Add((boview.getLeftHolder(), null, new List<ViewModel>() { left }));
                    res.Add((boview.getRightHolder(right), null, new List<ViewModel>() { right }));
                }
                else
                {
                    Assert.DebugFalse();
                }
            }
            else
            {
                Assert.DebugFalse();
            }
            return res;
        }

        protected override bool needBracket(ViewModel viewModel, ViewModel arg)
        {
            // A distributive operation is bracketed on either side, before the position is even
            // checked.
            if (Functor.IsDisitributiveOperation(arg))
            {
                return true;
            }
            else if (viewModel.childIndex(arg) == 1)
            {
                if (Functor.viewBuilderFor(arg) is BinaryOperatorViewBuilder bvbuild)
                {
                    //unary is not an issue, it needs bracket only for negative constant
                    return !(bvbuild.symbol == Symbol.symbolNone);
                }
                else return false;
            }
            else return false;
        }

    }

}
