/*
 * Model whose view frame is the horizontal box that HorzBoxView.unitBox builds for the view model.
 */
using System.Collections.Generic;

namespace FXCore
{
    public class HorizontalBoxModel : Model
    {
        public HorizontalBoxModel(int modelId = 0) : base(modelId)
        {
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return HorzBoxView.unitBox(viewModel);
        }
    }
}
