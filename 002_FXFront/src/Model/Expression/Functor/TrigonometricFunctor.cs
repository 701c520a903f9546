/*
 * Base for the trigonometric functors. It fixes the signature to prefixFunction and supplies a
 * view builder that brackets an argument whenever the unary bracket builder already would. It also
 * brackets an argument that is a product-signature expression or a prefixed function.
 */
using CSExtension;

namespace FXCore {
  // ===========================================================
  public class TrigonometricFunctor: Functor {

    protected TrigonometricFunctor(ViewBuilder viewBuilder, TFunctorEditTermBuider editTermBuilder = null)
      : base(viewBuilder, signature: Signature.prefixFunction, editTermBuilder: editTermBuilder) {
    }

    public class ViewBuilder : FunctionApplyBracketUnaryViewBuilder {
      public ViewBuilder(string fname = "") : base(fname: fname) { }

      override public bool needBracket(ViewModel viewModel, ViewModel arg) {
        if(base.needBracket(viewModel, arg))
          return true;
        return ViewModel.isSignatureProduct(arg) || ViewModel.isPrefixedFunction(arg);
      }
    }
  }
}
