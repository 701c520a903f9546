/*
 * FunctionExpression is an Expression whose behaviour comes from its Functor. The value type, edit
 * terms, view frame, argument containers, argument views and update targets are all delegated to
 * the functor, and the arguments are its Expression children. The static unapply and of helpers
 * let callers pattern-match a model or view model against one specific functor instance.
 */
using CSExtension;
using System;
using System.Collections.Generic;

namespace FXCore {

  public class FunctionExpression: Expression {
    public readonly Functor functor;

    /// <summary>
    /// The value type is taken from the functor, so it cannot be set independently here.
    /// </summary>
    public FunctionExpression(Functor functor) : base(Type.typeFunction, functor.valueType) {
      this.functor = functor;
    }
    public FunctionExpression(Functor functor, params Expression[] args) : this(functor) {
      addChild(args);
    }

    public override Functor getFunctor => functor;

    /// <summary>
    /// Keeps only Expression children, in child order.
    /// </summary>
    public List<Expression> childExpressions =>
      childList.Filter((c) => c is Expression).Map((c) => c as Expression);

    #region EditTerm
    override protected List<EditTerm> buildEditTerms() {
      return functor.doBuildEditTerms(this);
    }
    #endregion
    /// <summary>
    /// Compares only the functor, by reference. Children are not compared, so sin(x) and sin(y)
    /// count as the same node.
    /// </summary>
    override public bool sameNode(Model other) {
      FunctionExpression rhs = other as FunctionExpression;
      return rhs != null && functor == rhs.functor;
    }

    override public List<ViewModel> arguments(ViewModel viewModel) => 
      functor.arguments(viewModel);

    override public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
      Assert.Debug(viewModel.view == null);   // 중복 생성을 막기위해 체크함.
      return functor.createViewFrame(viewModel, args);
    }

    override public List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
      Assert.Debug(viewModel.view != null);
      return functor.getArgContainers(viewModel, args);
    }

    override public View getArgView(ViewModel viewModel, ViewModel arg) {
      Assert.Debug(arg.view != null);  // UI 객체가 생성되어 부모객체에 부착된 상태.
      return functor.getArgView(viewModel, arg);
    }

    override public ViewModel argUpdateTarget(ViewModel viewModel, ViewModel arg) {
      return functor.argUpdateTarget(viewModel, arg);
    }

    /// <summary>
    /// Splits the model into its functor and expression children, or returns null for any other
    /// model. The ViewModel overload returns the view model's arguments instead of child
    /// expressions.
    /// </summary>
    public static (Functor, List<Expression>)? unapply(Model model) {
      if(model is FunctionExpression funcExpr)
        return (funcExpr.functor, funcExpr.childExpressions);
      else
        return null;
    }

    public static (Functor, List<ViewModel>)? unapply(ViewModel viewModel) {
      if(viewModel.model is FunctionExpression funcExpr)
        return (funcExpr.functor, viewModel.arguments);
      else
        return null;
    }

    /// <summary>
    /// Returns the arguments only when the model is a FunctionExpression built with exactly this
    /// functor instance. For example, Functor.SumOf passes SumFunctor.instance, so a multiply
    /// expression yields null.
    /// </summary>
    public static List<ViewModel> of(ViewModel viewModel, Functor funct) {
      var res = unapply(viewModel);
      if(res.HasValue) {
        var (functor, args) = res.Value;
        if(functor == funct)
          return args;
        else
          return null;
      }
      else
        return null;
    }
  }
}
