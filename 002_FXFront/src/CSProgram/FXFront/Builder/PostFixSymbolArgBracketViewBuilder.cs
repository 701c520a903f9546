using static FXCore.Font;
using CSExtension;

namespace FXCore
{
    //f (x) e.g. unary + . + . f[x]

    public class PostFixSymbolArgBracketViewBuilder : PostFixSymbolViewBuilder
    {
        /// <summary>
        /// arg must be a child of viewModel. Brackets appear only when a subclass's needBracket
        /// allows them.
        /// </summary>
        public override View getArgView(ViewModel viewModel, ViewModel arg)
        {
            Assert.Debug(arg.view != null);
            Assert.Debug(viewModel.hasChild(arg));
            var arg_upd = viewModel.argUpdateWrapper(arg);
            //arg_view will not have any bracket
            //negative constant (-1 in y + -1) gets a bracket irrespecitve of being in a list or not
            if (needBracket(viewModel, arg))
            {
                return View.wrapBracket(arg.view, arg_upd);
            }
            else
            {
                //signature algebraic e.g. f[x] * g[y] shows arg_view has binary operator
                //who on the top e.g. x!
                return arg.view;
            }
        }

        /// <summary>
        /// Default is no brackets; subclasses opt in.
        /// </summary>
        protected virtual bool needBracket(ViewModel viewModel, ViewModel arg)
        {
            return false;
        }

    }

}
