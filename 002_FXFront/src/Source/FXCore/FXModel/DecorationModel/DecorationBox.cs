/*
 * Model shown as a DecorationBoxView given this model, with its measure position set to an em
 * offset of (0, 0); the optional view builder goes to the base.
 */
using System.Collections.Generic;
using Position = FXCore.Position;

namespace FXCore
{
    public class DecorationBox : Model
    {
        public DecorationBox(int modelId = 0, ViewBuilder viewBuilder = null) : base(modelId, viewBuilder)
        {
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new DecorationBoxView(viewModel, this)
            {
                measureSpec = { position = Position.Spec.em(0, 0) } // avoid position shift
            };
        }
    }
}
