/*
 * Model whose view frame is a new VertBoxView over the given view model; the args list is ignored.
 */
using System.Collections.Generic;

namespace FXCore
{
    public class VerticalBoxModel : Model
    {
        public VerticalBoxModel(int modelId = 0) : base(modelId)
        {

        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new VertBoxView(viewModel);
        }
    }
}
