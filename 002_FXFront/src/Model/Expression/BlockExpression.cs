/*
 * Block wrapper that holds a single Expression and adds it as a child when it is set. Its frame is
 * a BlockExpressionView in the view model's pane, with em-based padding.
 */
using CSExtension;
using System.Collections.Generic;

namespace FXCore {
  public class BlockExpression : Block, IExpressionWrapper {
    public Expression expression { get; private set; }
    public void setExpression(Expression expr) {
      expression = expr;
      addChild(expr);
    }

    public BlockExpression(int modelId = 0, ViewBuilder viewBuilder = null): base(modelId, viewBuilder ) { }
 
    override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
      return new BlockExpressionView(vpane: viewModel.viewPane) { 
        measureSpec = { padding = Padding.Spec.em(1.0, 0.6, 0.0, 0.6) } };
    }
  }

}
