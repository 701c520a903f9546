using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    //e.g. +, -, ! with only one argument 

    public class PostFixSymbolViewBuilder : ViewBuilder
    {
        /// <summary>
        /// Subclasses must override this; the base version trips a debug assertion.
        /// </summary>
        protected virtual Symbol symbol { get { Assert.AbstractMethod(); return Symbol.symbolUndefined; } }

        /// <summary>
        /// Finds the tagged symbol if there is one and otherwise creates it, so repeated calls
        /// never add a second symbol.
        /// </summary>
        SymbolView addSymbolView(ViewModel vmodel)
        {
            if (vmodel.view != null)
            {
                View view = vmodel.view;
                if (view.findChildWithTag(View.Tag.symbolTag) is SymbolView symbv)
                {
                    Assert.Debug(symbv.symbol == symbol);
                    return symbv;
                }
                else
                {
                    //see vmodel.view = PostFixSymbolViewBuilder.createViewFrame
                    //every unary model comes with a symbol model (+, - or !) only when it is user model
                    // e.g. a ! e.g. a + b where + is always user model
                    Assert.Debug(symbol != Symbol.symbolNone);
                    symbv = new SymbolView(vmodel, symbol, ExpressionView.EMargin.left(0.1));
                    // The tag is how later calls find this symbol; without it every call would add
                    // another one.
                    symbv.setTag(View.Tag.symbolTag);
                    view.addChild(symbv);
                    return symbv;
                }
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return HorzBoxView.unitBox(viewModel.viewPane);
        }

        /// <summary>
        /// The symbol is added here, not in createViewFrame, and only when there is exactly one
        /// argument. The frame box itself is the container.
        /// </summary>
        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            if (args.IsEmpty())
            {
                return ViewBuilder.emptyContainer();
            }
            else if (args.Count == 1)
            {
                var fargViewModel = args[0];
                //viewModel.view will be a HorzBoxView with symbol (+, - or !) and argView
                //this call will not change viewModel.view e.g. +, - or ! will not be added if already added
                var _ = addSymbolView(viewModel);
                return new List<(View containerView, View argOuter, List<ViewModel> argVModels)>{
                    (viewModel.view, null, new List<ViewModel>() { fargViewModel })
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
