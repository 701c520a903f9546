/*
 * Base for expressions that take no arguments. The view frame is built by the subclass's
 * createView, and the argument containers are an empty list because no argument views are created.
 * Both entry points assert that the argument list is empty.
 */
using System;
using System.Collections.Generic;
using CSExtension;
using Xamarin.Forms;

namespace FXCore {
  public abstract class LeafExpression: Expression {
    abstract protected View createView(ViewModel viewModel);

    protected LeafExpression(Type exprType, ValueType valueType = ValueType.typeNumberValue, int modelId = 0)
      :base(exprType, valueType, modelId) { }

    override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
      Assert.Debug(args.IsEmpty());
      return createView(viewModel);
    }

    override public List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
      Assert.Debug(args.IsEmpty());
      return new List<(View, View, List<ViewModel>)>{}; // argView를 만들지 않아서.
    }
  }
}
