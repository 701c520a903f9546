/*
 * Block wrapper for one expression with no custom view builder. Setting the expression also makes
 * it a child, and the frame is an ExpressionFrameView in the view model's pane.
 */
using CSExtension;
using System.Collections.Generic;

namespace FXCore {

  public class ExpressionFrame : Block, IExpressionWrapper {
    public Expression expression { get; private set; }
    public void setExpression(Expression expr) {
      expression = expr;
      addChild(expr);
    }

    public ExpressionFrame(int modelId = 0) : base(modelId, null) { }

    override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
      return new ExpressionFrameView(viewModel.viewPane);
    }
  }

}
