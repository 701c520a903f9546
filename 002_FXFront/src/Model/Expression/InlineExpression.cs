/*
 * Document-object wrapper that holds one expression inline. Setting the expression also adds it as
 * a child, and the frame is an InlineExpressionView in the view model's pane.
 */
using CSExtension;
using System.Collections.Generic;

namespace FXCore {
  public class InlineExpression : DocObject, IExpressionWrapper {
    public Expression expression { get; private set; }
    public void setExpression(Expression expr) {
      expression = expr;
      addChild(expr);
    }

    public InlineExpression(int modelId = 0) : base(modelId, null) { }
 
    override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
      return new InlineExpressionView(vpane: viewModel.viewPane);
    }
  }

}
