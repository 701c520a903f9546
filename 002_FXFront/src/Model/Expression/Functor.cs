/*
 * Functor gives a FunctionExpression its behaviour: a signature class, a value type, a ViewBuilder
 * that lays out the expression and its arguments, and an optional edit-term builder. All view
 * calls are forwarded to the ViewBuilder. Edit terms come from the injected builder when present,
 * otherwise from a subclass override of buildEditTerms. Functor.apply maps editor key codes to
 * shared singleton functors. The static helpers test whether a model or view model is a sum,
 * product, multiply, divide or function-scale expression.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore {
  // =======================================================================
  // Functor: Expression 의 함수적 요소, ops, relations, etc
  // =======================================================================

  public class Functor {
    /// <summary>
    /// Broad syntactic class chosen by each subclass; for example, TrigonometricFunctor uses
    /// prefixFunction.
    /// </summary>
    public enum Signature {
      wrapped,            // (a), x, ...
      algebraOperation,
      product,
      power,
      relation,           // relations
      prefixFunction,     // sin, cos, tan, etc
    }

    public readonly Expression.ValueType valueType;
    public readonly Signature signature;
    public readonly ViewBuilder viewBuilder;
    public readonly TFunctorEditTermBuider editTermBuilder;

    //////////////////////////////////////////////////////////////
    //
    public static ViewBuilder viewBuilderFor(ViewModel vm) {
      // Returns the view builder of the functor behind a function-expression view model, or null
      // for any other model.
      if(vm.model is FunctionExpression funcExpr) {
        return funcExpr.functor.viewBuilder;
      } else
        return null;
    }

    public Functor(ViewBuilder viewBuilder = null, Expression.ValueType valueType = Expression.ValueType.typeNumberValue, Signature signature = Signature.wrapped, TFunctorEditTermBuider editTermBuilder = null) {
      // A null builder falls back to ViewBuilder.defaultBuilder, so the forwarding methods below
      // always have a builder to call.
      this.viewBuilder    = viewBuilder     != null ? viewBuilder : ViewBuilder.defaultBuilder;
      this.valueType      = valueType;
      this.signature      = signature;
      this.editTermBuilder = editTermBuilder;
    }

    /// <summary>
    /// These forwarding methods hand the call to the view builder unchanged. FunctionExpression's
    /// view overrides reach the builder only through them.
    /// </summary>
    public List<ViewModel> arguments(ViewModel viewModel) {
      return viewBuilder.arguments(viewModel);
    }
    public View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
      return viewBuilder.createViewFrame(viewModel, args);
    }
    public List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
      return viewBuilder.getArgContainers(viewModel, args);
    }
    public View getArgView(ViewModel viewModel, ViewModel arg) {
      return viewBuilder.getArgView(viewModel, arg);
    }
    public ViewModel argUpdateTarget(ViewModel viewModel, ViewModel arg) {
      return viewBuilder.argUpdateTarget(viewModel, arg);
    }

    public List<EditTerm> doBuildEditTerms(FunctionExpression fexpr) {
      // An injected builder takes precedence. Without one, the virtual buildEditTerms is used, and
      // it asserts unless a subclass overrides it.
      return (editTermBuilder != null) ? editTermBuilder.buildEditTerms(fexpr) : buildEditTerms(fexpr);
    }

    virtual protected List<EditTerm> buildEditTerms(FunctionExpression fexpr) { Assert.AbstractMethod(); return null; }

    public static readonly FractionalViewBuilder TFractionalViewBuilderTrait = new FractionalViewBuilder();

    #region Method
    /////////////////////////////////////////////////////////////////////////
    /// EmitTerm's method
    public List<EditTerm> wrapParenthesis(Expression arg) {
      // Works on the argument's cached editTerms list.
      return wrapParenthesis(arg.editTerms);
    }
    public List<EditTerm> wrapParenthesisIf(Expression arg, bool wrap) {
      // When wrap is false, the argument's own cached list is returned as is.
      return wrap ? wrapParenthesis(arg.editTerms) : arg.editTerms;
    }
    public List<EditTerm> wrapParenthesis(List<EditTerm> terms) {
      // Puts a left-parenthesis key term before the terms and a right-parenthesis term after them,
      // then passes the result through EditTermRun.flatten. For the terms x, +, 1 this gives (, x,
      // +, 1, ) before flattening.
      var res = terms.Cons(EditKeyTerm.apply(Key.leftParenthesis));
      res.Add(EditKeyTerm.apply(Key.rightParenthesis));
      return EditTermRun.flatten(res);
    }

    public bool needBracketForTerms(Model arg, List<EditTerm> aterms) {
      // Brackets are needed when the argument is a sum, multiply or divide expression, or when its
      // terms begin with a minus term.
      if(IsDisitributiveOperation(arg))
        return true;
      return this.startWithMinusTerm(aterms);
    }

    // aterms의 자체적인 내용(맥락과는 상관없이)으로 필요한 판단들이 있는데, 그런 것만 모아서 정의한다.
    public bool startWithDigitTerm(List<EditTerm> aterms) {return EditTerm.startWithDigitTerm(aterms);}
    public bool startWithMinusTerm(List<EditTerm> aterms) {return EditTerm.startWithMinusTerm(aterms);}
    public bool isMinusTerm(EditTerm aterm)             {return EditTerm.isMinusTerm(aterm);}
    #endregion

    #region Instances
    public static Functor apply(int code) {
      // Each supported code returns the single shared instance of its functor, so functors can be
      // compared by reference, as sameNode and FunctionExpression.of do. staticDiff and
      // functionDiff share FunctionDiffFunctor, and the two double forms share
      // FunctionDoubleDiffFunctor.
      switch(code) {
        case EditKey.multiply: return MultiplyFunctor.instance;
        case EditKey.divide: return DivideFunctor.instance;
    
        case EditKey.sigma: return SumFunctor.instance;
        case EditKey.pi: return ProductFunctor.instance;
        case EditKey.fraction: return FractionFunctor.instance;
        case EditKey.power: return PowerFunctor.instance;
        case EditKey.sqrt: return SqrtFunctor.instance;
        case EditKey.root: return RootFunctor.instance;
    
        case EditKey.sin: return SinFunctor.instance;
        case EditKey.cos: return CosFunctor.instance;
        case EditKey.tan: return TanFunctor.instance;
        case EditKey.sec: return SecFunctor.instance;
        case EditKey.csc: return CscFunctor.instance;
        case EditKey.cot: return CotFunctor.instance;
        // The inverse trigonometric codes are not mapped; they hit a TBD assertion and return
        // null.
        case EditKey.asin: case EditKey.acos: case EditKey.atan: 
          Assert.TBD(false); // 역함수는 별도로 처리해야함. arc를 붙인다던가. 이름만 다름.
          return null;
        case EditKey.absolute: return AbsoluteFunctor.instance;
        case EditKey.log: return LogFunctor.instance;
        case EditKey.logBase: return LognFunctor.instance;
        case EditKey.ln: return LnFunctor.instance;
    
        // 저학년에 사용하는 근사값 기호
        case EditKey.approximate: return ApproximateValueFunctor.instance;
        case EditKey.greaterThanApproximate: return ApproximateValueGreaterFunctor.instance;
        case EditKey.lessThanApproximate: return ApproximateValueLesserFunctor.instance;
    
        case EditKey.lim: return LimFunctor.instance; 
        case EditKey.diff: return DifferentiateFunctor.instance;
        case EditKey.integrate: return IntegrateFunctor.instance;
        case EditKey.dintegrate: return DIntegrateFunctor.instance;
        case EditKey.dintegeralInterval: return DIntegralIntervalFunctor.instance;
        case EditKey.partialDerivative: return DeltaFunctor.instance;
    
        case EditKey.equal: return EqualFunctor.instance;
        case EditKey.lessThan: return LessFunctor.instance;
        case EditKey.greaterThan: return GreaterFunctor.instance;
        case EditKey.lessThanOrEqual: return LEFunctor.instance;
        case EditKey.greaterThanOrEqual: return GEFunctor.instance;
        case EditKey.notEqual: return NEFunctor.instance;
    
        case EditKey.deriveTo: return DeriveToFunctor.instance;
        case EditKey.deriveFrom: return DeriveFromFunctor.instance;
        case EditKey.equivalentTo: return EquivalentToFunctor.instance;
        case EditKey.approximateTo: return ApproximateFunctor.instance;
        case EditKey.approach: return ApproachFunctor.instance;
    
        case EditKey.and: return AndFunctor.instance; // F and G, and, conjunction
        case EditKey.or: return OrFunctor.instance;   // F or G, or, disconjunction
    
        case EditKey.alt: return AltFunctor.instance;             // alt{F, G, H}
        case EditKey.range: return RangeFunctor.instance;         // [a, b], (a, b), [a, b), (a, b]
        case EditKey.list: return EListFunctor.instance;          // { F, G, H}
        case EditKey.tuple: return TupleFunctor.instance;         // (F, G, H)
        case EditKey.conditionalExpression: return ConditionalExpressionFunctor.instance; // expression with condition
    
        case EditKey.phraseWords: return PhraseWordsFunctor.instance;
    
        case EditKey.functionApply: return FunctionApplyFunctor.instance; //  y = f(x)
        case EditKey.functionInverse: return FunctionInverseFunctor.instance; // f^{-1}
        case EditKey.functionScale: return FunctionScaleFunctor.instance; // a * f
        case EditKey.functionCompose: return FunctionComposeFunctor.instance; // f ◦ g
        case EditKey.functionAdd: return FunctionAddFunctor.instance; // f + g
        case EditKey.functionProduct: return FunctionProductFunctor.instance; // f * g
        case EditKey.functionDivide: return FunctionDivideFunctor.instance; // f / g
        case EditKey.staticDiff: 
        case EditKey.functionDiff: return FunctionDiffFunctor.instance;  //  f '(x)
        case EditKey.staticDoubleDiff: 
        case EditKey.functionDoubleDiff: return FunctionDoubleDiffFunctor.instance;
    
        case EditKey.matrixComposer: return MatrixComposerFunctor.instance;
        case EditKey.matrixAdd: return MatrixAddFunctor.instance;
        case EditKey.matrixProduct: return MatrixProductFunctor.instance;
        case EditKey.matrixScale: return MatrixScaleFunctor.instance;
        case EditKey.matrixPower: return MatrixPowerFunctor.instance;
        case EditKey.matrixInverse: return MatrixInverseFunctor.instance;
        case EditKey.matrixDeterminant: return MatrixDeterminantFunctor.instance;
    
        case EditKey.GCF: return GcfFunctor.instance;
        case EditKey.LCM: return LcmFunctor.instance;
 
        case EditKey.functionDomain: return FunctionDomainFunctor.instance;
        case EditKey.functionRange: return FunctionRangeFunctor.instance;
        case EditKey.functionAsPhrase: return FunctionPhraseFunctor.instance;
        case EditKey.commandDiff: return CommandDeriveFunctor.instance;
    
        case EditKey.coordiante: return CoordinateFunctor.instance;
    
        // Unknown codes assert in debug and return null, so callers must handle null.
        default:    // functor for a phrase
          Assert.DebugFalse();
          return null;
      }
    }

    public static bool IsDisitributiveOperation(Model model) {
      if(model is FunctionExpression funcExpr) {
        var functor = funcExpr.functor;
        // Only the sum, multiply and divide functors count; product and every other functor give
        // false.
        return functor == SumFunctor.instance || functor == MultiplyFunctor.instance || functor == DivideFunctor.instance;
      }
      else 
        return false;
    }

    public static bool IsDisitributiveOperation(ViewModel vm) {
      // Checks the same three functors through their argument lists. It also returns true when the
      // laid-out view starts with a minus horizontally, a test that is skipped while no view
      // exists yet.
      if(SumOf(vm) != null || MultiplyOf(vm) != null || DivideOf(vm) != null)
        return true;
      if(vm.view != null && vm.view.horzStartWithMinus)
        return true;
      return false;
    }

    /// <summary>
    /// This helper and the four below return the argument view models when the view model's functor
    /// is that singleton, otherwise null.
    /// </summary>
    public static List<ViewModel> SumOf(ViewModel vmodel) => 
      FunctionExpression.of(vmodel, SumFunctor.instance);

    public static List<ViewModel> ProductOf(ViewModel vmodel) => 
      FunctionExpression.of(vmodel, ProductFunctor.instance);

    public static List<ViewModel> MultiplyOf(ViewModel vmodel) => 
      FunctionExpression.of(vmodel, MultiplyFunctor.instance);

    public static List<ViewModel> DivideOf(ViewModel vmodel) => 
      FunctionExpression.of(vmodel, DivideFunctor.instance);

    public static List<ViewModel> FunctionScaleOf(ViewModel vmodel) => 
      FunctionExpression.of(vmodel, FunctionScaleFunctor.instance);
    #endregion
  }

  /** The editor's key codes of the functors: the DocTag functor codes. */
  public struct EditKey {
    /// <summary>
    /// Functor.apply uses these as switch case labels, which must be compile-time constants, so
    /// each key is declared const and aliased from its DocTag value.
    /// </summary>
    public const int multiply = DocTag.__multiply;
    public const int divide = DocTag.__divide;
    public const int sigma = DocTag.__sum;
    public const int pi = DocTag.__product;
    public const int fraction = DocTag.__fraction;
    public const int power = DocTag.__power;
    public const int sqrt = DocTag.__sqrt;
    public const int root = DocTag.__root;
    public const int sin = DocTag.__sin;
    public const int cos = DocTag.__cos;
    public const int tan = DocTag.__tan;
    public const int sec = DocTag.__sec;
    public const int csc = DocTag.__csc;
    public const int cot = DocTag.__cot;
    public const int asin = DocTag.__arcsin;
    public const int acos = DocTag.__arccos;
    public const int atan = DocTag.__arctan;
    public const int absolute = DocTag.__absolute;
    public const int log = DocTag.__log;
    public const int logBase = DocTag.__logn;
    public const int ln = DocTag.__ln;
    public const int approximate = DocTag.__approximateValue;
    public const int greaterThanApproximate = DocTag.__approximateValueGreater;
    public const int lessThanApproximate = DocTag.__approximateValueLesser;
    public const int lim = DocTag.__lim;
    public const int diff = DocTag.__differential;
    public const int integrate = DocTag.__integral;
    public const int dintegrate = DocTag.__dintegral;
    public const int dintegeralInterval = DocTag.__dintegralInterval;
    public const int partialDerivative = DocTag.__delta;
    public const int equal = DocTag.__equality;
    public const int lessThan = DocTag.__lessThan;
    public const int greaterThan = DocTag.__greaterThan;
    public const int lessThanOrEqual = DocTag.__lessThanEqual;
    public const int greaterThanOrEqual = DocTag.__greaterThanEqual;
    public const int notEqual = DocTag.__notEqual;
    public const int deriveTo = DocTag.__deriveTo;
    public const int deriveFrom = DocTag.__deriveFrom;
    public const int equivalentTo = DocTag.__equivalent;
    public const int approximateTo = DocTag.__approximate;
    public const int approach = DocTag.__approach;
    public const int and = DocTag.__and;
    public const int or = DocTag.__or;
    public const int alt = DocTag.__alternative;
    public const int range = DocTag.__range;
    public const int list = DocTag.__list;
    public const int tuple = DocTag.__tuple;
    public const int conditionalExpression = DocTag.__conditionalEval;
    public const int phraseWords = DocTag.__phaseWords;
    public const int functionApply = DocTag.__functionApply;
    public const int functionInverse = DocTag.__functionInverse;
    public const int functionScale = DocTag.__functionScale;
    public const int functionCompose = DocTag.__functionCompose;
    public const int functionAdd = DocTag.__functionAdd;
    public const int functionProduct = DocTag.__functionProduct;
    public const int functionDivide = DocTag.__functionDivide;
    public const int staticDiff = DocTag.__differentialPrime;
    public const int functionDiff = DocTag.__functionDiff;
    public const int staticDoubleDiff = DocTag.__doubleDifferentialPrime;
    public const int functionDoubleDiff = DocTag.__functionDoubleDiff;
    public const int matrixComposer = DocTag.__matrixComposer;
    public const int matrixAdd = DocTag.__matrixAdd;
    public const int matrixProduct = DocTag.__matrixProduct;
    public const int matrixScale = DocTag.__matrixScale;
    public const int matrixPower = DocTag.__matrixPower;
    public const int matrixInverse = DocTag.__matrixInverse;
    public const int matrixDeterminant = DocTag.__matrixDeterminant;
    public const int GCF = DocTag.__gcf;
    public const int LCM = DocTag.__lcm;
    public const int functionDomain = DocTag.__functionDomain;
    public const int functionRange = DocTag.__functionRange;
    public const int functionAsPhrase = DocTag.__functionPhrase;
    public const int commandDiff = DocTag.__commandDerive;
    public const int coordiante = DocTag.__coordinate;
  }
}
