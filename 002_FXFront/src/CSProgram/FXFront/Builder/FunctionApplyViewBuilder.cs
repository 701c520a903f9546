/*
 * Base for function application builders. It holds the function name, builds the name view and
 * decides in getArgView which argument views get a trailing comma. functionArgs, which by default
 * is all children, defines the argument list used for that decision, and subclasses may override
 * it.
 */
using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    //f (args where there are commas between args)

    public class FunctionApplyViewBuilder : ViewBuilder
    {
        /// <summary>
        /// An empty string means a subclass must supply the name by overriding fname.
        /// </summary>
        public readonly string initialFname;

        public FunctionApplyViewBuilder(string fname = "")
        {
            initialFname = fname;
        }

        public virtual string fname
        {
            get
            {
                if (initialFname == "")
                {
                    Assert.AbstractMethod();
                    return "";
                }
                else return initialFname;
            }
        }

        public virtual View functionNameView(ViewModel viewModel)
        {
            // With an empty name, callers get null and lay out the frame without a name.
            if (this.fname != "")
            {
                return ExpressionView.functionName(viewModel, fname);
            }
            else return null;
        }

        public override View getArgView(ViewModel viewModel, ViewModel arg)
        {
            Assert.Debug(arg.view != null);
            if (needCommaSeparator(viewModel, arg))
            {
                View arg_upd = viewModel.argUpdateWrapper(arg);
                return View.wrapPostfixSymbol(arg.view, arg_upd, Symbol.symbolComma);
            }
            else
            {
                return arg.view;
            }
        }

        public virtual List<ViewModel> functionArgs(ViewModel vmodel)
        {
            return vmodel.childList;
        }

        /// <summary>
        /// For arguments [x, y, z], x and y get a comma and z does not. With a single argument [x]
        /// there is no comma, and an argument that is not in the list never gets one.
        /// </summary>
        public bool needCommaSeparator(ViewModel viewModel, ViewModel arg)
        {
            var fargs = functionArgs(viewModel);
            return fargs.Contains(arg) && fargs.Count >= 2 && fargs.Last() != arg;
        }

    }

}
