/*
 * Lays out a binary relation as a left side, the relation symbol and a right side. createViewFrame
 * builds a BinaryRelationView with the symbol, and getArgContainers, which needs that frame
 * attached as viewModel.view, maps the first argument to the left holder and the second to the
 * right holder. The symbol comes from the constructor, or a subclass must override the symbol
 * property when none was given.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    public class BinaryRelationViewBuilder : ViewBuilder
    {
        /// <summary>
        /// symbolUndefined here means the symbol property must be overridden.
        /// </summary>
        public readonly Symbol initialSymbol;

        protected BinaryRelationViewBuilder(Symbol symbol = Symbol.symbolUndefined)
        {
            initialSymbol = symbol;
        }

        public virtual Symbol symbol
        {
            get
            {
                // For example, a builder constructed with a symbol returns it here, while the
                // default hits the abstract-method assertion and returns symbolUndefined.
                if (initialSymbol != Symbol.symbolUndefined)
                {
                    return initialSymbol;
                }
                else
                {
                    Assert.AbstractMethod();
                    return Symbol.symbolUndefined;
                }
            }
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new BinaryRelationView(viewModel, symbol);
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            // Unlike the zero-argument case, which gives an empty list, a wrong view type or more
            // than two arguments returns null after the assertion.
            if (viewModel.view is BinaryRelationView brview)
            {
                if (args.IsEmpty())
                {
                    return ViewBuilder.emptyContainer();
                }
                else if (args.Count == 1)
                {
                    return new List<(View containerView, View argOuter, List<ViewModel> argVModels)>() {
                    (brview.getLeftHolder(), null, new List<ViewModel>() { args[0] })};
                }
                else if (args.Count == 2)
                {
                    var vmleft = args[0];
                    var vmright = args[1];
                    // The right holder is requested for the specific right argument model, so the
                    // view can shape it per argument.
                    return new List<(View containerView, View argOuter, List<ViewModel> argVModels)>() {
                    (brview.getLeftHolder(), null, new List<ViewModel>() { vmleft }),
                    (brview.getRightHolder(vmright), null, new List<ViewModel>() { vmright })};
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
