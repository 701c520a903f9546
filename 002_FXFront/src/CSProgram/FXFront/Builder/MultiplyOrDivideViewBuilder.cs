using static FXCore.Font;
using CSExtension;

namespace FXCore

{
    public abstract class MultiplyOrDivideViewBuilder : BinaryOperatorViewBuilder
    {
        /// <summary>
        /// A left operand that is itself a multiply or divide stays unbracketed, as in a*b*c or
        /// a/b*c. The right operand always falls through to the base rule.
        /// </summary>
        protected override bool needBracket(ViewModel viewModel, ViewModel arg)
        {
            if (viewModel.childList[0] == arg)
            {
                //a*b * c - if arg is a * b then we need no bracket
                if (Functor.MultiplyOf(arg) != null)
                {
                    return false;
                }
                //a / b * c - if arg is a / b then we need no bracket
                else if (Functor.DivideOf(arg) != null)
                {
                    return false;
                }
                else return base.needBracket(viewModel, arg);
            }
            else return base.needBracket(viewModel, arg);
        }

        /// <summary>
        /// Every multiply and divide always gets a separator before its right operand.
        /// </summary>
        protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
        {
            return true;
        }

        public class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
        };
    }

}
