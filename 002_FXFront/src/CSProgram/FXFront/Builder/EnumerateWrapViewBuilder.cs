using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

  //f (args where there are commas between args)

    public class EnumerateWrapViewBuilder : EnumerateViewBuilder
    {
        /// <summary>
        /// Never curly, so the base createViewFrame always builds an EnumerationView and never
        /// reaches its curly assertion.
        /// </summary>
        public override bool curly(ViewModel vmodel)
        {
            return false;
        }

        /// <summary>
        /// The wrapping brackets are always parentheses.
        /// </summary>
        public (BracketView.BType, BracketView.BType) bracketType 
        { 
            get 
            {
                return (BracketView.ParenthesisLeft, BracketView.ParenthesisRight);
            } 
        }

        /// <summary>
        /// Wraps the enumeration in brackets, so getArgContainers has to look through
        /// BracketWrapperView.content to reach it.
        /// </summary>
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            var v0 = base.createViewFrame(viewModel, args);
            var (t1, t2) = bracketType;
            return new BracketWrapperView(v0, t1, t2);
        }

        //overriden to yield results only on EnumerationView
        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            // Same per-argument loop as the base. It cannot reuse the base, which expects
            // viewModel.view itself to be the EnumerationView.
            if(viewModel.view is BracketWrapperView bview)
            {
                if (bview.content is EnumerationView eview)
                {
                    var res = ViewBuilder.emptyContainer();
                    //name of the argument (if any); required to see if a new placeHolder should be created
                    ViewModel prevArg = null;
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
