/*
 * Defines matrix functors for scaling, power, inverse and determinant. Scale, power and inverse
 * derive from MatrixFunctor and receive a view builder and a term builder. Determinant is a
 * number-valued Functor displayed as a "det" phrase applied to its argument. Bracket decisions
 * compare functors by reference to the singleton instances, so a nested matrix operation gets
 * parentheses in both the view and the edit terms.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    /// <summary>
    /// Scalar times matrix written by juxtaposition with no operator symbol between the operands.
    /// </summary>
    public class MatrixScaleFunctor : MatrixFunctor
    {
        MatrixScaleFunctor() : base(new __ViewBuilder(), new __TermBuilder()) { }
        public static readonly MatrixScaleFunctor instance = new MatrixScaleFunctor();

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            /// <summary>
            /// A left number for which isMunsOne holds is typed as a lone minus key term, so
            /// scaling by it shows as -A. Other left operands use the base terms.
            /// </summary>
            public override List<EditTerm> leftEditTerms(Expression left)
            {
                if (left is NumberExpression a && a.isMunsOne)
                {
                    return new List<EditTerm> { (EditKeyTerm.apply(MathKey.MinusKey))};
                }
                else
                {
                    return base.leftEditTerms(left);
                }
            }

            /// <summary>
            /// Returning null means no operator key is emitted between the two operands.
            /// </summary>
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                return null;
            }

            /// <summary>
            /// An argument that is a matrix sum, scale, power or inverse is bracketed. The decision
            /// depends only on the argument's functor, not on which side it is on.
            /// </summary>
            public override bool needBracket(Expression arg, bool leftArg)
            {
                if (arg is FunctionExpression f)
                {
                    var g = f.functor;
                    return g == MatrixAddFunctor.instance || g == MatrixScaleFunctor.instance  || g == MatrixPowerFunctor.instance || g == MatrixInverseFunctor.instance;
                }
                return false;
            }
        }

        class __ViewBuilder : BinaryOperatorViewBuilder
        {
            protected override Font.Symbol symbol => Font.Symbol.symbolNone;

            /// <summary>
            /// No separator view goes between scalar and matrix, matching the null operator term.
            /// </summary>
            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                return false;
            }

            /// <summary>
            /// The right operand is bracketed only when it is a matrix sum, scale, power or
            /// inverse. A left operand that is a number is never bracketed; other left operands
            /// follow the base rule.
            /// </summary>
            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                if (viewModel.arguments.Head() is ViewModel left)
                {
                    if (left != arg)
                    {
                        return arg.functor is Functor f && (f == MatrixAddFunctor.instance || f == MatrixScaleFunctor.instance || f == MatrixPowerFunctor.instance || f == MatrixInverseFunctor.instance);
                    }
                    else
                    {
                        if (arg.model is NumberExpression)
                        {
                            return false;
                        }
                        return base.needBracket(viewModel, arg);
                    }
                }
                else 
                {
                    // A view model with no arguments is not expected here; this asserts and uses
                    // no bracket.
                    Assert.DebugFalse();
                    return false;
                }

            }
        }
    }

    public class MatrixPowerFunctor : MatrixFunctor
    {
        MatrixPowerFunctor() : base(new __ViewBuilder(), new __TermBuilder()) { }

        public static readonly MatrixPowerFunctor instance = new MatrixPowerFunctor();

        /// <summary>
        /// The base is bracketed when the generic term check asks for it, or when it is any matrix
        /// function expression, so the power of A+B or of A⁻¹ stays unambiguous.
        /// </summary>
        class __TermBuilder : TPowerEditTermBuider
        {
            public override bool needBaseBracket(Model _base, List<EditTerm> baseTerms)
            {
                if (needBracketForTerms (_base, baseTerms))
                {
                    return true;
                }
                if (_base is FunctionExpression f)
                {
                    if (f.functor is MatrixFunctor m)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        class __ViewBuilder : PowerViewBuilder
        {
            /// <summary>
            /// On the view side, the base is bracketed whenever unapply returns a value for it.
            /// </summary>
            protected override bool needBaseBracket(ViewModel viewModel, ViewModel _base)
            {
                return unapply(_base) != null;
            }
        }
    }

    /// <summary>
    /// Matrix inverse, laid out and typed like a power, with the same base-bracket rules as
    /// MatrixPowerFunctor.
    /// </summary>
    public class MatrixInverseFunctor : MatrixFunctor
    {
        MatrixInverseFunctor() : base(new __ViewBuilder(), new __TermBuilder()) { }

        public static readonly MatrixInverseFunctor instance = new MatrixInverseFunctor();

        class __TermBuilder : TPowerEditTermBuider
        {
            public override bool needBaseBracket(Model _base, List<EditTerm> baseTerms)
            {
                if (needBracketForTerms(_base, baseTerms))
                {
                    return true;
                }
                if (_base is FunctionExpression f)
                {
                    if (f.functor is MatrixFunctor m)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        class __ViewBuilder : PowerViewBuilder
        {
            protected override bool needBaseBracket(ViewModel viewModel, ViewModel _base)
            {
                return unapply(_base) != null;
            }
        }

    }

    /// <summary>
    /// Determinant yields a number and is typed with the det key. It is shown as a
    /// function-application phrase whose label is the localized string for "det".
    /// </summary>
    public class MatrixDeterminantFunctor : Functor
    {
        MatrixDeterminantFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.wrapped
            , new TFunctionApplyPhraseFunctorTermBuilder(Key.det)
            ) { }

        public static readonly MatrixDeterminantFunctor instance = new MatrixDeterminantFunctor();
        class __ViewBuilder : FunctionApplyPhraseViewBuilder
        {
            public __ViewBuilder() : base(Localization.ofString("det"))
            {
            }
        }
    }
}
