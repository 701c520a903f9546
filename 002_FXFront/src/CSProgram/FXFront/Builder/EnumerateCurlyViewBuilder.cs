using static FXCore.Font;
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    //f (args where there are commas between args)

    public class EnumerateCurlyViewBuilder : EnumerateViewBuilder
    {
        /// <summary>
        /// Curly models get a vertical box with only a left curly bracket. All other models fall
        /// back to the comma-separated enumeration.
        /// </summary>
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            if (curly(viewModel))
            {
                return BracketWrapperView.left(new VertBoxView(viewModel), BracketView.CurlyLeft);
            }
            else return base.createViewFrame(viewModel, args); 
        }

        /// <summary>
        /// In curly mode all arguments share one container, the vertical box inside the bracket.
        /// With no arguments the result is an empty list, not an entry with an empty argument list.
        /// Any other frame shape returns null.
        /// </summary>
        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            if(curly(viewModel))
            {
                if(viewModel.view is BracketWrapperView bview)
                {
                    //bracket view created by createViewFrame above
                    if (bview.content is VertBoxView vb) 
                    {
                        //every arg that needs a new placeHolder is a container for args (which is only one argument
                        //i.e. the associated expression) and hence an instance of ViewBuilder
                        if(args.IsEmpty())
                        {
                            return ViewBuilder.emptyContainer();
                        }
                        else return new List<(View containerView, View argOuter, List<ViewModel> argVModels)>() {(vb, null, args)};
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
            //containerView of list is bview.content created by createViewFrame above
            else return base.getArgContainers(viewModel, args);
        }
    }

}
