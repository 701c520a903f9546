/*
 * Model with two tagged children, a content and a background, each found by its tag when read. Its
 * view is a BackgroundDecoView that is given this model, so it can reach both children.
 */
using System.Collections.Generic;

namespace FXCore
{
    public class BackgroundDecoModel : Model
    {
        public BackgroundDecoModel(int modelId = 0) : base(modelId)
        {
        }

        // createViewFrame
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new BackgroundDecoView(viewModel, this);
        }

        public Model content
        {
            get
            {
                return findChildWithTag(Tag.tagDecorationContent);
            }
        }

        public Model background
        {
            get
            {
                return findChildWithTag(Tag.tagDecorationBackground);
            }
        }
    }

}
