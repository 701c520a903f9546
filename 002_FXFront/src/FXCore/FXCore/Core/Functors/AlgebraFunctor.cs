/*
 * Defines the singleton functors for arithmetic: sum, product, multiply, divide, fraction, power,
 * square root and root. Each functor pairs a view builder with a way to build edit terms. The view
 * builder lays out the argument views and adds plus signs, brackets or centered dots. The edit
 * terms either come from an overridden buildEditTerms or from a term builder handed to the Functor
 * base, and they turn a function expression's children back into a flat key sequence. Constructors
 * are private, so each functor is reached only through its static instance field. Other code
 * compares functors by reference to these instances, as ProductFunctor's view builder does with
 * SumFunctor.instance.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{


    /// <summary>
    /// N-ary sum whose arguments are written in order and joined by plus signs.
    /// </summary>
    public class SumFunctor : Functor
    {
        SumFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.algebraOperation)
        {
        }

        /// <summary>
        /// The first argument's terms are copied unchanged. Each later argument gets a plus key
        /// term before it unless its own terms already start with a minus term. So arguments a, -b,
        /// c become a - b + c rather than a + -b + c.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count >= 1)
            {
                var larg = args[0];
                // Every argument after the first; these are the ones that may need a plus prefix.
                var remain_args = args.Tail();
                var result = new List<EditTerm>();
                result.AddRange(larg.editTerms);

                foreach (var arg in remain_args)
                {
                    var r_terms = arg.editTerms;
                    if (!startWithMinusTerm(r_terms))
                    {
                        result.Add(EditKeyTerm.apply(Key.plus));
                    }
                    result.AddRange(r_terms);
                }
                return result;
            }
            else
            {
                // With no arguments there is nothing to join: this asserts in debug builds and
                // returns null to the caller.
                Assert.DebugFalse();
                return null;
            }
        }

        public static readonly SumFunctor instance = new SumFunctor();

        /// <summary>
        /// Mirrors the edit-term rule on the view side: a plus sign goes before every non-head
        /// argument that does not already show a sign.
        /// </summary>
        class __ViewBuilder : ViewBuilder
        {
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                Assert.Debug(viewModel.hasChild(arg));

                // The head child is never prefixed. A later child whose view starts with a minus
                // or plus-minus symbol is shown as it is, so no "+ -" appears.
                if (viewModel.headChild != arg && !ExpressionView.startWithSymbol(arg.view, Font.Symbol.symbolMinus) && !ExpressionView.startWithSymbol(arg.view, Font.Symbol.symbolPlusminus))
                {
                    return wrapPrefixPlus(arg, viewModel.argUpdateWrapper(arg));
                }
                return arg.view;
            }

            /// <summary>
            /// When argUpdateWrapper supplied a wrapper, the plus symbol is attached through it.
            /// Otherwise a new prefixed view and symbol view are made, and the argument view is
            /// linked as the prefixed body.
            /// </summary>
            View wrapPrefixPlus(ViewModel arg, View r_wrapper)
            {
                Assert.Debug(arg.view != null);
                if (r_wrapper != null)
                {
                    return View.wrapPrefixSymbol(arg.view, r_wrapper, Font.Symbol.symbolPlus);
                }
                var (prefixed, symbolView) = SymbolView.makePrefix(arg.view, Font.Symbol.symbolPlus);
                prefixed.setPrefix(arg.view, symbolView);
                return prefixed;
            }
        }
    }

    /// <summary>
    /// Product written by juxtaposition. Brackets are added where a factor needs them, and a
    /// centered dot is inserted only before factors that start with a digit.
    /// </summary>
    public class ProductFunctor : Functor
    {
        ProductFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.product)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count >= 1)
            {
                var head = args[0];
                var tail = args.Tail();
                var result = new List<EditTerm>();

                var lterms = head.editTerms;
                // The head's bracket check gets an empty term list rather than its own terms,
                // while tail factors pass theirs.
                var needLBracket = needBracketForTerms(head, new List<EditTerm>());
                if (needLBracket)
                { 
                    result.AddRange(wrapParenthesis(head));
                }
                else
                {
                    result.AddRange(lterms);
                }

                foreach (var expr in tail)
                {
                    var term = expr.editTerms;
                    var needBracket = needBracketForTerms(expr, term);
                    if (needBracket)
                    {
                        result.AddRange(wrapParenthesis(expr));
                    }
                    else
                    {
                        // A factor starting with a digit would merge with the previous digits (2
                        // then 3 reads as 23), so a separator or special handling is needed.
                        if (startWithDigitTerm(term))
                        {
                            // The cdot is skipped when this is the first tail factor and the
                            // result so far ends with a minus term, so a head that is only "-"
                            // followed by 3 yields -3, not -·3.
                            if (expr != tail.Head() || !result.NonEmpty() || !isMinusTerm(result.Last()))
                            {
                                // If the head produced exactly minus followed by digit 1 (a -1
                                // coefficient), the 1 is removed instead of adding a cdot.
                                // Example: -1 times 3 gives [-, 3].
                                if (result.Count == 2 && result[0] is EditMathTerm minusTerm && minusTerm.mathKey == MathKey.MinusKey && result[1] is EditDigitTerm oneTerm && oneTerm.digitKey.digit == 1)
                                {
                                    result.Remove(oneTerm);
                                }
                                else
                                {
                                    result.Add(EditKeyTerm.apply(Key.cdot));
                                }
                            }
                        }
                        result.AddRange(term);
                    }
                }
                // Final clean-up: a leading minus followed by digit 1 is reduced to the minus
                // alone, unless the third term is also a digit, which keeps numbers like -12
                // intact. Example: [-, 1, x] becomes [-, x] by dropping two terms and prepending
                // the minus again.
                if (result.Count >= 3 && result[0] is EditMathTerm m && m.mathKey == MathKey.MinusKey && result[1] is EditDigitTerm d && d.digitKey.digit == 1)
                {
                    if (result[2] is EditDigitTerm)
                    {
                        return result;
                    }
                    else
                    {
                        return result.Tail().Tail().Cons(m);
                    }
                }
                return result;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }

        }

        public static readonly ProductFunctor instance = new ProductFunctor();

        class __ViewBuilder : ViewBuilder
        {
            /// <summary>
            /// Factors are laid out side by side in a horizontal box with no delimiters of its own.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                return new HorzBoxView(viewModel.viewPane, null, null);
            }
            /// <summary>
            /// Brackets are applied first, so the cdot check in needCdot inspects the possibly
            /// bracketed view.
            /// </summary>
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                Assert.Debug(viewModel.hasChild(arg));

                var r_wrapper = viewModel.argUpdateWrapper(arg);
                var r_view = arg.view;
                if (needBracket(viewModel, arg))
                {
                    r_view = View.wrapBracket(r_view, r_wrapper);
                }
                if (needCdot(viewModel, arg, r_view) )
                {
                    r_view = View.wrapPrefixSymbol(r_view, r_wrapper, Font.Symbol.symbolCdot);
                }
                return r_view;
            }

            /// <summary>
            /// A sum argument is always bracketed, even in head position. Other head arguments
            /// never are. Any other argument is bracketed when its view starts horizontally with a
            /// minus.
            /// </summary>
            bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                if (arg.functor == SumFunctor.instance)
                {
                    return true;
                }
                if (viewModel.headChild == arg)
                {
                    return false;
                }
                return arg.view != null && arg.view.horzStartWithMinus;
            }

            /// <summary>
            /// Only non-head arguments whose view starts with a digit can get a cdot. For the
            /// second child, no cdot is used when the head view is a minus or plus-minus symbol, or
            /// a MinusOneView, so -1 followed by 3 shows as -3. Every other digit-leading argument
            /// gets the cdot.
            /// </summary>
            bool needCdot(ViewModel viewModel, ViewModel arg, View aview)
            {
                if (viewModel.headChild is ViewModel head)
                {
                    if (head != arg && ExpressionView.startWithDigit(aview))
                    {
                        if (viewModel.childCount > 1 && arg == viewModel.childList[1])
                        {
                            if (head.view is var v && v != null)
                            {
                                if (v is SymbolView s)
                                {
                                    if (s.symbol == Font.Symbol.symbolMinus || s.symbol == Font.Symbol.symbolPlusminus)
                                    {
                                        return false;
                                    }
                                }
                                if (v is MinusOneView m)
                                {
                                    return false;
                                }
                                return true;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        return true;
                    }
                    return false;
                }
                else
                {
                    // A product view model without a head child is not expected; this asserts and
                    // shows no cdot.
                    Assert.DebugFalse();
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Binary multiplication with an explicit sign. Layout and term building come from the shared
    /// MultiplyOrDivide builders; only the operator key and symbol differ.
    /// </summary>
    public class MultiplyFunctor : Functor
    {
        MultiplyFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.algebraOperation, new ____TermBuilder())
        { }

        public static readonly MultiplyFunctor instance = new MultiplyFunctor();

        class ____TermBuilder : MultiplyOrDivideViewBuilder.__TermBuilder
        {
            /// <summary>
            /// The operator term is the multiply key regardless of the right operand's terms.
            /// </summary>
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                return EditKeyTerm.apply(Key.multiply);
            }
        }

        class __ViewBuilder : MultiplyOrDivideViewBuilder
        {
            protected override Font.Symbol symbol => Font.Symbol.symbolMultiply;
        }
    }

    /// <summary>
    /// Same structure as MultiplyFunctor, differing only in the divide key and divide symbol.
    /// </summary>
    public class DivideFunctor : Functor
    {
        DivideFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.algebraOperation, new ____TermBuilder())
        { }

        public static readonly DivideFunctor instance = new DivideFunctor();

        class ____TermBuilder : MultiplyOrDivideViewBuilder.__TermBuilder
        {
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                return EditKeyTerm.apply(Key.divide);
            }
        }

        class __ViewBuilder : MultiplyOrDivideViewBuilder
        {
            protected override Font.Symbol symbol => Font.Symbol.symbolDivide;
        }
    }

    /// <summary>
    /// Fraction layout and terms come entirely from the shared FractionalViewBuilder and
    /// TFractionEditTermBuider.
    /// </summary>
    class FractionFunctor : Functor
    {
        FractionFunctor() : base(new FractionalViewBuilder(), Expression.ValueType.typeNumberValue, Signature.wrapped, new TFractionEditTermBuider())
        {}

        public static readonly FractionFunctor instance = new FractionFunctor();
    }

    public class PowerFunctor : Functor
    {
        PowerFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.power, new ____TermBuilder())
        { }

        public static readonly PowerFunctor instance = new PowerFunctor();

        class ____TermBuilder : TPowerEditTermBuider
        {
            /// <summary>
            /// A variable base is never bracketed. A number base is bracketed only when negative,
            /// so -2 squared keeps its brackets. Any other base is always bracketed.
            /// </summary>
            public override bool needBaseBracket(Model _base, List<EditTerm> baseTerms)
            {
                if (_base is VariableExpression)
                {
                    return false;
                }
                if (_base is NumberExpression n)
                {
                    return n.isNegative;
                }
                return true;
            }
        }

        class __ViewBuilder : PowerViewBuilder
        {
            /// <summary>
            /// Applies the same base rule to view models, recovering the expression kind through
            /// unapply.
            /// </summary>
            protected override bool needBaseBracket(ViewModel viewModel, ViewModel _base)
            {
                if (VariableExpression.unapply(_base) != null)
                {
                    return false;
                }

                if (NumberExpression.unapply(_base) is NumberExpression n)
                {
                    return n.isNegative;
                }
                return true;
            }
        }
    }

    public class SqrtFunctor : Functor
    {
        SqrtFunctor() : base(new __ViewBuilder(), Expression.ValueType.typeNumberValue, Signature.wrapped)
        { }

        /// <summary>
        /// Exactly one argument is accepted; its terms are gathered into a run and wrapped in a
        /// single EditRoot term. Any other count asserts and returns null.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var r = EditTermRun.make(args[0].editTerms);
                var result = new List<EditTerm> { new EditRoot(r) };
                return result;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public static readonly SqrtFunctor instance = new SqrtFunctor();

        class __ViewBuilder : ViewBuilder
        {
            /// <summary>
            /// The frame is a SqrtView built from the view model; this expects the view model to
            /// have no view yet.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                Assert.Debug(viewModel.view == null);
                return new SqrtView(viewModel);
            }
            /// <summary>
            /// The single argument is placed in the root view's bodyHolder with no wrapper. No
            /// arguments give emptyContainer. More than one argument, or a frame that is not a
            /// RootView, asserts and returns null.
            /// </summary>
            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
            {
                if (viewModel.view is RootView r)
                {
                    if (args.IsEmpty())
                    {
                        return emptyContainer();
                    }
                    else if (args.Count == 1)
                    {
                        return new List<(View container, View wrapper, List<ViewModel> viewModels)>{
                        (r.bodyHolder, null, new List<ViewModel>{args[0]})};
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return null;
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }

    }

    /// <summary>
    /// Root functor accepting one or two arguments, laid out by the shared RootViewBuilder.
    /// </summary>
    public class RootFunctor : Functor
    {
        RootFunctor() : base(new RootViewBuilder(), Expression.ValueType.typeNumberValue, Signature.wrapped)
        { }

        /// <summary>
        /// One argument builds an EditRoot exactly as SqrtFunctor does. Two arguments become two
        /// runs, in argument order, passed to the two-run EditRoot. Any other count asserts and
        /// returns null.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var r = EditTermRun.make(args[0].editTerms);
                var result = new List<EditTerm> { new EditRoot(r) };
                return result;
            }
            else if (args.Count == 2)
            {
                var head = args[0];
                var tail = args[1];
                var r = EditTermRun.make(head.editTerms);
                var r2 = EditTermRun.make(tail.editTerms);
                var result = new List<EditTerm> { new EditRoot(r, r2) };
                return result;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }
        public static readonly RootFunctor instance = new RootFunctor();


    }
}
