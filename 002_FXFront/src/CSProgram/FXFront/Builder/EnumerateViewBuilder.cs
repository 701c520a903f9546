using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

  //f (args where there are commas between args)

    public class EnumerateViewBuilder : ViewBuilder
    {
        //comma after the last argument is not shown as a view e.g. {x, y,}[z = 20]
        public virtual View separator(ViewModel vmodel)
        {
            // Pads the comma and marks a line break as allowed after it, so a long enumeration can
            // wrap after a comma.
            var symb = new SymbolView(vmodel, Symbol.symbolComma, null, null);
            symb.measureSpec.padding = Padding.Spec.em(0,0, 0.2,0);
            symb.layoutable.setLineBreakableAfter();
            return symb;
        }

        /// <summary>
        /// Either curly tag makes the model curly.
        /// </summary>
        public virtual bool curly(ViewModel vmodel)
        {
            return vmodel.model.hasTag(Model.Tag.tagCurlyBlock) || vmodel.model.hasTag(Model.Tag.tagCurlyBlockOr);
        }

        /// <summary>
        /// Curly models are built only by the curly subclass, so here they trip a debug assertion
        /// and return null. The separator factory builds a new SymbolView on every call.
        /// </summary>
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            if (curly(viewModel) == false)
            {
                return new EnumerationView(viewModel, (View.Context vc) => separator(viewModel));
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Must run after createViewFrame, which sets viewModel.view.
        /// </summary>
        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            //viewModel.view is computed by createViewFrame above
            Assert.Debug(viewModel.view != null);
            if (curly(viewModel) == false)
            {
                if (viewModel.view is EnumerationView eview)
                {
                    var res = ViewBuilder.emptyContainer();
                    //name of the argument (if any); required to see if a new placeHolder should be created
                    ViewModel prevArg = null;
                    // One container per argument, in order. getPlaceHolder gets the index and the
                    // previous argument, which is null for the first one.
                    for (int n = 0; n < args.Count; n++)
                    {
                        //arg = argn = args[n]
                        var arg = args[n];
                        //every arg that needs a new placeHolder is a container for args (which is only one argument
                        //i.e. the associated expression) and hence an instance of ViewBuilder
                        //arg is of the form name [= or := or <- or ← ...],
                        //where oper is := or = or :
                        res.Add((eview.getPlaceHolder(n, prevArg, arg), null, new List<ViewModel>() { arg }));

                        prevArg = arg;
                    }
                    return res;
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
