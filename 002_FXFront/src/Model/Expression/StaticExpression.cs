/*
 * Document-object wrapper for a single expression. Its view comes from a private HeaderViewBuilder
 * singleton, whose content view is a StaticExpressionView. setExpression also adds the expression
 * as a child.
 */
using CSExtension;
using System.Collections.Generic;

namespace FXCore {

  public class StaticExpression : DocObject, IExpressionWrapper {
    public Expression expression { get; private set; }
    public void setExpression(Expression expr) {
      expression = expr;
      addChild(expr);
    }

    public StaticExpression(int modelId = 0)
      : base(modelId, __ViewBuilder.instance) { }    

    class __ViewBuilder: HeaderViewBuilder {

      public static readonly __ViewBuilder instance = new __ViewBuilder();

      protected override View createContentView(ViewModel viewModel, List<ViewModel> args) {
        return new StaticExpressionView(vpane: viewModel.viewPane);
      }
    }
  }

}
