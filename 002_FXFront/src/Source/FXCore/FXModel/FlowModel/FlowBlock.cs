/*
 * Model for a block of flowing children with a default em margin. When a column count above one is
 * specified it lays them out in a grid flow; otherwise it stacks them vertically.
 */
using System.Collections.Generic;
using Position = FXCore.Position;

namespace FXCore
{
    public class FlowBlock : Model
    {
        public FlowBlock(int modelId = 0, ViewBuilder viewBuilder = null) : base(modelId, viewBuilder)
        {
            marginSpec = Margin.Spec.em(0, 0.4, 0, 0.3);
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            var c = specColumnCount;
            // A null column count, or one of 0 or 1, falls back to VertBoxView. Example: 3 builds
            // a view whose GridFlowComposer gets 3 and left alignment.
            if (c.HasValue && c.Value > 1)
            {
                return new __View(this, c.Value, viewModel);
            }
            else
            {
                return new VertBoxView(viewModel);
            }
        }

        /// <summary>
        /// Keeps the block and the column count; the layout itself comes from the GridFlowComposer
        /// handed to the base.
        /// </summary>
        private class __View : View
        {
            public readonly FlowBlock flowBlock;
            public readonly int maxColumnCount;

            public __View(FlowBlock flowBlock, int maxColumnCount, ViewModel vmodel) : base(vmodel.viewPane, vmodel, new GridFlowComposer(maxColumnCount, Composer.AlignSpec.Align.alignLeft))
            {
                this.flowBlock = flowBlock;
                this.maxColumnCount = maxColumnCount;
            }
        }
    }
}
