/*
 * Defines the single-instance functors for operators on functions (product, composition, quotient,
 * inverse, first and second derivative), limits, one-sided approximate values, derivatives with
 * respect to a variable, differentials, indefinite and definite integrals, and matrix sums and
 * products. Each functor passes its base a view builder, which picks the symbol, the separators,
 * the brackets and where argument views sit. For editing, it also passes an edit-term builder or
 * overrides buildEditTerms to flatten the child expressions into a list of edit terms. Bracket
 * rules often come in pairs, one over Expression for edit terms and one over ViewModel for views.
 * Operators are recognised by reference comparison against the static instance fields, and each
 * concrete functor has a private constructor so that its instance field is its only object.
 */
using System;
using System.Collections.Generic;
using FXCore;
using static CSExtension.ListExtension;
using static FXCore.Expression;
using static FXCore.Expression.ValueType;

namespace FXCore
{
    #region f * g
    /// <summary>
    /// Writes the product of two function-valued operands as plain juxtaposition. The edit side
    /// returns no operator term, and the view side draws symbolNone without a separator, so only
    /// the bracket rules keep the operands apart.
    /// </summary>
    public class FunctionScaleFunctor : FunctionalFunctor
    {
        /// <summary>
        /// Private so that instance is the only object. Bracket checks in this file compare
        /// functors with == against these instance fields, so a second object would not match them.
        /// </summary>
        FunctionScaleFunctor() : base(viewBuilder: new __ViewBuilder(),
                                      valueType: typeNumberValue,
                                      signature: Signature.wrapped,
                                      editTermBuilder: new __TermBuilder())
        { }

        public static readonly FunctionScaleFunctor instance = new FunctionScaleFunctor();

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            public override List<EditTerm> leftEditTerms(Expression left)
            {
                // A left operand that is a NumberExpression flagged by isMunsOne is entered as a
                // lone minus key instead of its own terms. The product then reads as a sign in
                // front of the right operand rather than a number next to it. Any other left
                // operand uses the base terms.
                if ((left is NumberExpression) && (left as NumberExpression).isMunsOne)
                {
                    return new List<EditTerm>() { EditKeyTerm.apply(MathKey.MinusKey) };
                }
                else
                {
                    return base.leftEditTerms(left);
                }
            }
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                // No operator term goes between the two operands, which matches the symbolNone
                // symbol and the absent separator on the view side.
                return null;
            }
            public override bool needBracket(Expression arg, bool leftArg)
            {
                // A left operand that is a number is never bracketed, so a numeric coefficient
                // stays bare. Any other left operand falls back to the base rule.
                if (leftArg)
                {
                    if (arg is NumberExpression)
                    {
                        return false;
                    }
                    else
                    {
                        return base.needBracket(arg, leftArg);
                    }
                }
                else if (arg is FunctionExpression)
                {
                    var f = (arg as FunctionExpression).functor;
                    return f == FunctionAddFunctor.instance
                        || f == FunctionComposeFunctor.instance
                        || f == FunctionDivideFunctor.instance
                        || f == FunctionScaleFunctor.instance;
                }
                else
                {
                    return false;
                }
            }
        }
        class __ViewBuilder : BinaryOperatorViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get
                {
                    return Font.Symbol.symbolNone;
                }
            }

            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                return false;
            }

            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(viewModel.arguments.NonEmpty());
                // Any argument other than the first is taken as the right operand. It gets the
                // same four-functor rule as the edit-side needBracket, so edited and displayed
                // forms bracket the same right operands. The Debug assert above guards the Head
                // call.
                if ((viewModel.arguments.Head()) != arg)
                {
                    // unapply gives null when the argument is not an application of a
                    // FunctionalFunctor, and the null check makes that case unbracketed.
                    var f = FunctionalFunctor.unapply(arg);
                    return (f != null)
                        && (f == FunctionAddFunctor.instance
                            || f == FunctionComposeFunctor.instance
                            || f == FunctionScaleFunctor.instance
                            || f == FunctionDivideFunctor.instance);
                }
                else
                {
                    // The first argument mirrors the edit side's left-operand rule: numeric models
                    // stay bare and everything else defers to the base builder.
                    if (arg.model is NumberExpression)
                    {
                        return false;
                    }
                    else
                    {
                        return base.needBracket(viewModel, arg);
                    }
                }
            }
        }
    }
    #endregion

    #region f ° g
    /// <summary>
    /// Composition of two functions, entered with the open-bullet key and drawn with the
    /// open-bullet symbol. A separator is always placed next to the right operand.
    /// </summary>
    public class FunctionComposeFunctor : FunctionalFunctor
    {
        FunctionComposeFunctor() : base(viewBuilder: new __ViewBuilder(),
                                        valueType: typeNumberValue,
                                        signature: Signature.wrapped,
                                        editTermBuilder:new __TermBuilder())
        {
            Assert.Break();
        }

        public static readonly FunctionComposeFunctor instance = new FunctionComposeFunctor();

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                // The operator term is always the open-bullet key, whatever the right operand's
                // terms look like.
                return EditKeyTerm.apply(Key.openBullet);
            }

            public override bool needBracket(Expression arg, bool leftArg)
            {
                // leftArg is ignored, so both operands are bracketed under one rule: only when
                // they are a function-level sum, composition, quotient or product. For example, (f
                // + g) composed with h keeps the brackets around f + g, while f composed with g
                // needs none.
                if (arg is FunctionExpression)
                {
                    var functr = (arg as FunctionExpression).functor;
                    return functr == FunctionAddFunctor.instance
                        || functr == FunctionComposeFunctor.instance
                        || functr == FunctionDivideFunctor.instance
                        || functr == FunctionScaleFunctor.instance;
                }
                else
                {
                    return false;
                }
            }
        }
        class __ViewBuilder : BinaryOperatorViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get
                {
                    return Font.Symbol.symbolOpenBullet;
                }
            }

            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                // Unlike the product above, composition always asks for a separator around the
                // right operand.
                return true;
            }
        }
    }
    #endregion

    #region FunctionDivideFunctor
    /// <summary>
    /// Quotient of functions. It reuses the general fractional view builder and fraction edit-term
    /// builder unchanged. Its only job here is to be a distinct instance that the product and
    /// composition bracket rules can test for.
    /// </summary>
    public class FunctionDivideFunctor : FunctionalFunctor
    {
        FunctionDivideFunctor() : base(viewBuilder: new FractionalViewBuilder(),
                                        valueType: typeNumberValue,
                                        signature: Signature.wrapped,
                                        editTermBuilder: new TFractionEditTermBuider())
        { }

        public static readonly FunctionDivideFunctor instance = new FunctionDivideFunctor();
    }
    #endregion

    #region FunctionInverseFunctor
    /// <summary>
    /// Inverse of a function. The inverse view builder adds one rule: when the base is brackets,
    /// and the inverse edit-term builder supplies the edit terms.
    /// </summary>
    public class FunctionInverseFunctor : FunctionalFunctor
    {
        FunctionInverseFunctor() : base (viewBuilder:new __ViewBuilder(),
                                         valueType:typeNumberValue,
                                         signature:Signature.wrapped,
                                         editTermBuilder: new TInversePowerEditTermBuider())
        { }

        public static readonly FunctionInverseFunctor instance = new FunctionInverseFunctor();

        class __ViewBuilder : InverseViewBuilder
        {
            protected override bool needBaseBracket(ViewModel viewModel, ViewModel base_)
            {
                // Any base that unapply recognises as an application of a FunctionalFunctor is
                // bracketed, whatever that functor is. Plain bases, and applications of other
                // functors, are drawn bare.
                var f = FunctionalFunctor.unapply(base_);
                if (f != null)
                {
                    return true;
                }
                return false;
            }
        }
    }
    #endregion

    #region FunctionDiffFunctor
    /// <summary>
    /// First derivative of a function, shown as a postfix prime. The edit side enters the prime key
    /// and the view side draws the prime symbol.
    /// </summary>
    public class FunctionDiffFunctor : FunctionalFunctor
    {
        FunctionDiffFunctor() : base(viewBuilder:new __ViewBuilder(),
                                     valueType:typeNumberValue,
                                     signature:Signature.wrapped,
                                     editTermBuilder: new __TermBuilder())
        { }

        public static readonly FunctionDiffFunctor instance = new FunctionDiffFunctor();

        class __TermBuilder : TPostFixSymbolFunctorTermBuilder
        {
            public override EditTerm symbolEditTerm
            {
                get
                {
                    return EditKeyTerm.apply(Key.prime);
                }
            }
            public override bool needBracket(Expression arg)
            {
                // The argument is bracketed on the edit side exactly when it applies a
                // FunctionalFunctor. For example, the derivative of f + g becomes (f + g) followed
                // by a prime, while a plain f becomes f followed by a prime.
                if (arg is FunctionExpression && (arg as FunctionExpression).functor is FunctionalFunctor)
                {
                    return true;
                }
                return false;
            }
        }

        class __ViewBuilder : PostFixSymbolArgBracketViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get
                {
                    return Font.Symbol.symbolPrime;
                }
            }

            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                // This is the view-side counterpart of the edit rule: a non-null unapply result
                // means a functional application, which gets brackets before the prime.
                return FunctionalFunctor.unapply(arg) != null;
            }
        }
    }
    #endregion

    #region FunctionDoubleDiffFunctor
    /// <summary>
    /// Second derivative of a function. It has the same structure and bracket rules as
    /// FunctionDiffFunctor but uses the double-prime key and symbol.
    /// </summary>
    public class FunctionDoubleDiffFunctor : FunctionalFunctor
    {
        FunctionDoubleDiffFunctor() : base(viewBuilder:new __ViewBuilder(),
                                           valueType:typeNumberValue,
                                           signature:Signature.wrapped,
                                           editTermBuilder: new __TermBuilder())
        { }

        public static readonly FunctionDoubleDiffFunctor instance = new FunctionDoubleDiffFunctor();

        class __TermBuilder : TPostFixSymbolFunctorTermBuilder
        {
            public override EditTerm symbolEditTerm
            {
                get
                {
                    return EditKeyTerm.apply(Key.doublePrime);
                }
            }
            public override bool needBracket(Expression arg)
            {
                if (arg is FunctionExpression && (arg as FunctionExpression).functor is FunctionalFunctor)
                {
                    return true;
                }
                return false;
            }
        }

        class __ViewBuilder : PostFixSymbolArgBracketViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get
                {
                    return Font.Symbol.symbolDoublePrime;
                }
            }

            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                return FunctionalFunctor.unapply(arg) != null;
            }
        }
    }
    #endregion

    #region LimFunctor
    /// <summary>
    /// Limit written as a prefix function. The expression carries two children: first the variable
    /// table (the subscript under the limit) and then the body.
    /// </summary>
    public class LimFunctor : Functor
    {
        LimFunctor() : base(viewBuilder: new __ViewBuilder(),
                            valueType: typeNumberValue,
                            signature: Signature.prefixFunction)
        { }
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            // Any other child count trips the debug assert and returns null, so callers receive no
            // edit terms for malformed limits.
            if (args.Count == 2)
            {
                var vartableExp = args[0];
                var bodyExp = args[1];
                // The body's terms, wrapped in parentheses when needBracketForTerms asks for it,
                // are combined by Cons with an EditLim. The EditLim holds the variable table's
                // terms packed into a single run.
                return CSExtension.ListExtension.Cons(wrapParenthesisIf(bodyExp, needBracketForTerms(bodyExp, bodyExp.editTerms)), new EditLim(EditTermRun.make(vartableExp.editTerms)));
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public static readonly LimFunctor instance = new LimFunctor();

        class __ViewBuilder : LimViewBuilder
        {
            protected override bool hasBody
            {
                get
                {
                    return true;
                }
            }
            /// <summary>
            /// The argument's view must already exist. When needBracket holds, it is wrapped
            /// through the wrapper that argUpdateWrapper gives for that argument; otherwise the
            /// argument's own view is returned unchanged.
            /// </summary>
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                if (needBracket(viewModel: viewModel, arg: arg))
                {
                    var wrapper = viewModel.argUpdateWrapper(arg);                    
                    return View.wrapBracket(arg.view, wrapper);
                }
                else
                {
                    return arg.view;
                }
            }
            bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                // childIndex is nullable, and a null index compares unequal to 1. So only the
                // child at index 1, the body (args[1] in buildEditTerms), can be bracketed, and
                // only when its signature is algebraic.
                int? argIndex = viewModel.childIndex(arg);
                return ((argIndex == 1)) && (ViewModel.isSignatureAlgebraic(arg));
            }
        }
    }
    #endregion


    #region ApproximateValueFunctor
    /// <summary>
    /// Approximate value. It keeps the base view frame and changes only its font style to bold, and
    /// it defines no edit terms of its own.
    /// </summary>
    public class ApproximateValueFunctor : Functor
    {
        ApproximateValueFunctor() : base(viewBuilder:new __ViewBuilder(),
                                         valueType:typeNumberValue,
                                         signature:Signature.wrapped)
        { }
        public static readonly ApproximateValueFunctor instance = new ApproximateValueFunctor();

        class __ViewBuilder : ViewBuilder
        {
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                var view = base.createViewFrame(viewModel, args);
                // The style sets unspecifiedFace with bold. The remaining fields of the frame
                // built by the base builder are left as they were.
                view.measureSpec.fontStyle = new Font.Style(Font.TypeFace.unspecifiedFace, Font.TypeStyle.bold, -1);
                return view;
            }
        }
    }
    #endregion

    #region ApproximateValueGreaterFunctor

    /// <summary>
    /// Approximate value approached from above. It takes exactly one argument, entered as that
    /// argument followed by a superscript plus.
    /// </summary>
    public class ApproximateValueGreaterFunctor : Functor
    {
        ApproximateValueGreaterFunctor() : base(viewBuilder:new __ViewBuilder(),
                                                valueType:typeNumberValue,
                                                signature:Signature.wrapped)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var valueExp = args[0];
                // needBracketForTerms is asked with an empty term list rather than the value's own
                // terms. When it answers true, wrapParenthesis(valueExp) supplies the bracketed
                // terms; otherwise the value's editTerms are used directly.
                var editTermsOfValueExp = (needBracketForTerms(valueExp, new List<EditTerm>())) ? wrapParenthesis(valueExp) : valueExp.editTerms;
                var ssEdit = EditTermRun.make(EditKeyTerm.apply(Key.plus));
                // The superscript is an EditPower whose run holds a single plus key. It is
                // appended after the value, so an argument x yields x's terms followed by the
                // power term.
                editTermsOfValueExp.Add(new EditPower(ssEdit));
                return editTermsOfValueExp;
            }
            else
            {
                // Any child count other than one trips the debug assert and yields null.
                Assert.DebugFalse();
                return null;
            }
        }
        public static readonly ApproximateValueGreaterFunctor instance = new ApproximateValueGreaterFunctor();
        class __ViewBuilder: ApproxValueViewBuilder
        {
            /// <summary>
            /// The view builder's only change is the script symbol, a plus drawn by a SymbolView
            /// tied to this view model.
            /// </summary>
            protected override View scriptSymbolView(ViewModel vmodel)
            {
                return new SymbolView(vmodel: vmodel, symbol: Font.Symbol.symbolPlus);
            }
        }
    }
    #endregion

    #region ApproximateValueLesserFunctor
    /// <summary>
    /// Approximate value approached from below. It mirrors ApproximateValueGreaterFunctor, with a
    /// minus key in the superscript and a minus symbol in the view.
    /// </summary>
    public class ApproximateValueLesserFunctor : Functor
    {
        ApproximateValueLesserFunctor() : base(viewBuilder: new __ViewBuilder(),
                                               valueType: typeNumberValue,
                                               signature: Signature.wrapped)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var valueExp = args[0];
                // Same bracket test as the greater variant: the empty term list is passed, and
                // wrapParenthesis is used only when the test asks for brackets.
                var editTermsOfValueExp = (needBracketForTerms(valueExp, new List<EditTerm>())) ? wrapParenthesis(valueExp) : valueExp.editTerms;
                var ssEdit = EditTermRun.make(EditKeyTerm.apply(Key.minus));
                editTermsOfValueExp.Add(new EditPower(ssEdit));
                return editTermsOfValueExp;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }
        public static readonly ApproximateValueLesserFunctor instance = new ApproximateValueLesserFunctor();
        class __ViewBuilder:ApproxValueViewBuilder
        {
            protected override View scriptSymbolView(ViewModel vmodel)
            {
                return new SymbolView(vmodel: vmodel, symbol: Font.Symbol.symbolMinus);
            }
        }
    }
    #endregion

    #region DifferentiateFunctor
    /// <summary>
    /// Derivative with respect to a variable, as a prefix function with two children: a variable
    /// table and a body. The variable table must reduce to a single key term.
    /// </summary>
    public class DifferentiateFunctor : Functor
    {
        DifferentiateFunctor() : base(viewBuilder:new __ViewBuilder(),
                                      valueType: typeNumberValue,
                                      signature: Signature.prefixFunction)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 2)
            {
                var vartableExp = args[0];
                var bodyExp = args[1];
                var vartable = vartableExp.editTerms;
                // Example: a variable table whose terms are exactly one EditKeyTerm x gives an
                // EditDifferential built from x, joined by Cons to the possibly bracketed body
                // terms. A table with two terms, or one term that is not a key term, falls through
                // to the assert and null.
                if (vartable.Count == 1)
                {
                    var edTerm = vartable[0];  //vartable must be have one term
                    EditKeyTerm edKeyTerm = edTerm as EditKeyTerm;
                    if (edKeyTerm != null)
                    {
                        return CSExtension.ListExtension.Cons(wrapParenthesisIf(bodyExp, needBracketForTerms(bodyExp, bodyExp.editTerms)), new EditDifferential(edKeyTerm));
                    }
                }
                Assert.DebugFalse();
                return null;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public static readonly DifferentiateFunctor instance = new DifferentiateFunctor();

        class __ViewBuilder : DifferentialViewBuilder
        {
            protected override bool hasBody
            {
                get
                {
                    return true;
                }
            }
            /// <summary>
            /// Uses the same bracketing path as LimFunctor: the argument view must be built, and
            /// brackets come from argUpdateWrapper plus View.wrapBracket.
            /// </summary>
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                if (needBracket(viewModel: viewModel, arg: arg))
                {
                    var wrapper = viewModel.argUpdateWrapper(arg);
                    return View.wrapBracket(arg.view, wrapper);
                }
                else
                {
                    return arg.view;
                }
            }
            bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                int? argIndex = viewModel.childIndex(arg);
                // Only index 1, the body, is bracketed, and only when its signature is algebraic.
                // The variable at index 0 is always drawn bare.
                return (argIndex == 1) && (ViewModel.isSignatureAlgebraic(arg));
            }
        }
    }
    #endregion

    #region DeltaFunctor
    /// <summary>
    /// Differential. It expects exactly one argument whose edit terms are a single key term, and it
    /// uses DeltaViewBuilder unchanged. The class has no public modifier, so it is internal to the
    /// assembly.
    /// </summary>
    class DeltaFunctor : Functor
    {
        DeltaFunctor() : base(viewBuilder: new DeltaViewBuilder(),
                              valueType: typeNumberValue,
                              signature: Signature.wrapped)
        { }
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var argExpr = args[0];
                var terms = argExpr.editTerms;
                // Example: an argument entered as the single key x yields a one-element list
                // holding EditDx(x). An argument with several terms, or one whose only term is not
                // a key term, hits the debug assert and returns null.
                if(terms.Count == 1)
                {
                    EditKeyTerm editKey = terms[0] as EditKeyTerm;
                    if (editKey != null)
                    {
                        return new List<EditTerm>() { new EditDx(editKey) };
                    }
                }
                Assert.DebugFalse();
                return null;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }
        public static readonly DeltaFunctor instance = new DeltaFunctor();
    }
    #endregion

    #region IntegrateFunctor
    /// <summary>
    /// Indefinite integral with two children, the body and then the differential. Edit terms are an
    /// EditIntegral with no bounds, then the body terms, bracketed if needed, then the
    /// differential's terms unchanged.
    /// </summary>
    public class IntegrateFunctor : Functor
    {
        IntegrateFunctor() : base(viewBuilder: new __ViewBuilder(),
                                  valueType: typeNumberValue,
                                  signature:Signature.wrapped)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 2)
            {
                var bodyExp = args[0];
                var dxExp = args[1];
                var ret = new List<EditTerm>() { new EditIntegral() };
                ret.AddRange(wrapParenthesisIf(bodyExp, needBracketForTerms(bodyExp, bodyExp.editTerms)));
                ret.AddRange(dxExp.editTerms);
                return ret;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public static readonly IntegrateFunctor instance = new IntegrateFunctor();

        class __ViewBuilder : ViewBuilder
        {
            /// <summary>
            /// The view frame is always a fresh IIntegralView, and the assert requires that none
            /// exists yet. getArgContainers below depends on this frame already being stored in
            /// viewModel.view.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                Assert.Debug(viewModel.view == null);
                return new IIntegralView(viewModel);
            }

            /// <summary>
            /// Maps arguments onto holders of the IIntegralView by count. No arguments gives an
            /// empty container list, and one argument fills the body holder. Two arguments place
            /// the body and the differential.
            /// </summary>
            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
            {
                if (viewModel.view is IIntegralView)
                {
                    var thisView = viewModel.view as IIntegralView;
                    if (args.IsEmpty())
                    {
                        return emptyContainer();
                    }
                    else if (args.Count == 1)
                    {
                        return argContainer(thisView.getBodyHolder(), null, args[0]);
                    }
                    else if(args.Count == 2)
                    {
                        var bodyViewModel = args[0];
                        var dxViewModel = args[1];
                        // The differential's entry passes the integral view itself and its body
                        // holder, where the body's entry passes the body holder and null.
                        return argContainers(thisView.getBodyHolder(), null, bodyViewModel, thisView, thisView.getBodyHolder(), dxViewModel);
                    }
                    else
                    {
                        // Three or more arguments, or a view that is not an IIntegralView, trips
                        // the debug assert and yields null.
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
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                if (needBracket(viewModel: viewModel, arg: arg))
                {
                    var wrapper = viewModel.argUpdateWrapper(arg);
                    return View.wrapBracket(arg.view, wrapper);
                }
                else
                {
                    return arg.view;
                }
            }
            bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                int? argIndex = viewModel.childIndex(arg);
                // Only the body at index 0 can be bracketed, and only when
                // IsDisitributiveOperation is true for it. The differential at index 1 is never
                // wrapped.
                return argIndex == 0 && IsDisitributiveOperation(arg);
            }
        }
    }
    #endregion

    #region DIntegrateFunctor
    /// <summary>
    /// Definite integral with four children: the domain, the variable table, the body and the
    /// differential.
    /// </summary>
    public class DIntegrateFunctor : Functor
    {
        DIntegrateFunctor() :base(viewBuilder:new __ViewBuilder(),
                                  valueType:typeNumberValue,
                                  signature:Signature.wrapped)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 4)
            {
                var domainExp = args[0];
                var xvarTableExp = args[1];
                var bodyExp = args[2];
                var dxExp = args[3];
                // The domain and variable-table terms each become one EditTermRun inside the
                // EditIntegral. The body, with its brackets when needed, and then the
                // differential's terms follow it in the list.
                var ret = new List<EditTerm>() { new EditIntegral(EditTermRun.make(domainExp.editTerms), EditTermRun.make(xvarTableExp.editTerms)) };
                ret.AddRange(wrapParenthesisIf(bodyExp, needBracketForTerms(bodyExp, bodyExp.editTerms)));
                ret.AddRange(dxExp.editTerms);
                return ret;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }
        public static readonly DIntegrateFunctor instance = new DIntegrateFunctor();

        class __ViewBuilder : IntegralViewBuilder
        {
            protected override bool hasBody
            {
                get
                {
                    return true;
                }
            }
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                if (needBracket(viewModel: viewModel, arg: arg))
                {
                    var wrapper = viewModel.argUpdateWrapper(arg);
                    return View.wrapBracket(arg.view, wrapper);
                }
                else
                {
                    return arg.view;
                }
            }
            bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                int? argIndex = viewModel.childIndex(arg);
                // Index 2 is the body here, matching args[2] in buildEditTerms. Only that child
                // can receive brackets, under the IsDisitributiveOperation test.
                return argIndex == 2 && IsDisitributiveOperation(arg);
            }
        }

    }
    #endregion

    #region DIntegralIntervalFunctor
    /// <summary>
    /// Interval part of a definite integral. It has a view builder only, with no buildEditTerms
    /// override. It places up to three arguments into a DIntegralIntervalView.
    /// </summary>
    public class DIntegralIntervalFunctor : Functor
    {
        DIntegralIntervalFunctor() :base(viewBuilder:new __ViewBuilder(),
                                         valueType:typeNumberValue,
                                         signature:Signature.wrapped)
        { }
        public static readonly DIntegralIntervalFunctor instance = new DIntegralIntervalFunctor();

        class __ViewBuilder : ViewBuilder
        {
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                Assert.Debug(viewModel.view == null);
                return new DIntegralIntervalView(viewModel);
            }
            /// <summary>
            /// Placement depends on the argument count. One argument goes to the body holder. Two
            /// arguments put the second into the lower-bound holder, and three fill the body,
            /// lower-bound and upper-bound holders in that order.
            /// </summary>
            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
            {
                if (viewModel.view is DIntegralIntervalView)
                {
                    var thisView = viewModel.view as DIntegralIntervalView;
                    if (args.IsEmpty())
                    {
                        return emptyContainer();
                    }
                    if (args.Count == 1)
                    {
                        return argContainer(thisView.getBodyHolder(), null, args[0]);
                    }
                    else if (args.Count == 2)
                    {
                        var bodyViewModel = args[0];
                        var dxViewModel = args[1];
                        // With two arguments, the view model bound to dxViewModel goes into the
                        // lower-bound holder, not a separate differential slot.
                        return argContainers(thisView.getBodyHolder(), null, bodyViewModel, thisView.getLowerBoundHolder(), null, dxViewModel);
                    }
                    else if (args.Count == 3)
                    {
                        var bodyViewModel = args[0];
                        var lowerBoundViewModel = args[1];
                        var upperBoundViewModel = args[2];

                        return argContainers(thisView.getBodyHolder(), null, bodyViewModel, thisView.getLowerBoundHolder(), null, lowerBoundViewModel, thisView.getUpperBoundHolder(), null, upperBoundViewModel);
                    }
                    else
                    {
                        // More than three arguments, or a frame that is not a
                        // DIntegralIntervalView, hits the debug assert and returns null.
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
    #endregion

    #region MatrixComposerFunctor
    /// <summary>
    /// Matrix built from its children. The row, column and side-column counts are integer tags on
    /// the model, not child expressions.
    /// </summary>
    public class MatrixComposerFunctor : Functor
    {
        /// <summary>
        /// findTag yields a nullable pair whose second item must be a TagIntValue. A missing tag,
        /// or a tag holding some other value type, returns -1.
        /// </summary>
        public static int intTagValue(Model model, Model.Tag tag)
        {
            var tagn = model.findTag(tag);
            if (tagn != null)
            {
                var intv = tagn.Value.Item2 as Model.TagIntValue;
                if(intv != null)
                {
                    return intv.value;
                }
                else
                {
                    return -1;
                }
                
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// The Debug assert requires a positive count. Outside debug checks a missing tag still
        /// passes -1 to the caller.
        /// </summary>
        public static int rowCount(Model model)
        {
            var n = intTagValue(model, Model.Tag.tagMatrixRowCount);
            Assert.Debug(n > 0);
            return n;
        }
        public static int columnCount(Model model)
        {
            var n = intTagValue(model, Model.Tag.tagMatrixColumnCount);
            Assert.Debug(n > 0);
            return n;
        }
        /// <summary>
        /// Not asserted, so -1 is returned as-is when the side-column tag is absent, and
        /// MatrixViewBuilder receives it unchanged.
        /// </summary>
        public static int sideColumnCount(Model model)
        {
            return intTagValue(model, Model.Tag.tagMatrixSideColumnCount);
        }

        MatrixComposerFunctor() : base(viewBuilder: new __ViewBuilder(),
                                       valueType: typeNumberValue,
                                       signature: Signature.wrapped)
        { }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            // Dimensions are read from the expression's own tags before any child is visited.
            var rowCount = MatrixComposerFunctor.rowCount(model: fexpr);
            var columnCount = MatrixComposerFunctor.columnCount(model: fexpr);
            var edit = EditMatrix.apply(rowCount, columnCount);
            var args = fexpr.childExpressions;
            // Example: with 2 rows and 3 columns, six children are expected. Each child becomes
            // its own EditTermRun, added to the EditMatrix in child order.
            Assert.Debug(args.Count == rowCount * columnCount);
            foreach (var arg in args)
            {
                edit.addChild(EditTermRun.make(arg.editTerms));
            }
            return new List<EditTerm>() { edit };
        }
        public static readonly MatrixComposerFunctor instance = new MatrixComposerFunctor();

        /// <summary>
        /// The view builder reads the same three tags from viewModel.model, so the edit and view
        /// sides take their dimensions from one source.
        /// </summary>
        class __ViewBuilder : MatrixViewBuilder
        {
            protected override int rowCount(ViewModel viewModel)
            {
                return MatrixComposerFunctor.rowCount(model: viewModel.model);
            }
            protected override int columnCount(ViewModel viewModel)
            {
                return MatrixComposerFunctor.columnCount(model: viewModel.model);
            }
            protected override int sideColumnCount(ViewModel viewModel)
            {
                return MatrixComposerFunctor.sideColumnCount(model: viewModel.model);
            }
        }
    }
    #endregion

    #region MatrixFunctor
    /// <summary>
    /// Common base for matrix operators. It fixes the number value type and the wrapped signature,
    /// and it provides pattern helpers that pick matrix applications out of view models.
    /// </summary>
    public class MatrixFunctor : Functor
    {
        /// <summary>
        /// Succeeds only when FunctionExpression.unapply recognises a function application and its
        /// functor is some MatrixFunctor subtype. It then returns that functor with the argument
        /// view models; every other case gives null.
        /// </summary>
        public static (MatrixFunctor, List<ViewModel>)? unapply(ViewModel vmodel)
        {
            var funcAndArgs = FunctionExpression.unapply(vmodel);
            if (funcAndArgs != null)
            {
                var (functor, args) = funcAndArgs.Value;
                var mfunctor = functor as MatrixFunctor;
                if (mfunctor != null)
                {
                    return (mfunctor, args);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Narrows unapply to one specific functor by reference. It returns that application's
        /// arguments, or null when the view model applies a different matrix functor or none.
        /// </summary>
        public static List<ViewModel> of(MatrixFunctor mf, ViewModel vmodel)
        {
            var fAndArgs = unapply(vmodel);
            if (fAndArgs != null)
            {
                var (f, s) = fAndArgs.Value;
                if (mf == f)
                {
                    return s;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        protected MatrixFunctor(ViewBuilder viewBuilder, TFunctorEditTermBuider editTermBuilder = null) : base(viewBuilder: viewBuilder,
                                                  valueType: typeNumberValue,
                                                  signature: Signature.wrapped,
                                                  editTermBuilder: editTermBuilder)
        { }
    }
    #endregion

    #region MatrixAddFunctor
    public class MatrixAddFunctor : MatrixFunctor
    {
        /// <summary>
        /// Decides whether a plus is drawn before the right operand. Only a MatrixScaleFunctor
        /// application whose first argument is a negative NumberExpression, or one with no
        /// arguments, suppresses it. Example: A + (-2)B has right operand scale(-2, B), so no plus
        /// is drawn and the number's own sign stands between. A + 3B still gets a plus.
        /// </summary>
        public static bool needOperatorSymbolView(ViewModel vmodel, ViewModel arg2)
        {
            var args = MatrixFunctor.of(MatrixScaleFunctor.instance, arg2);//because the left operand may be a negative number
            if (args != null)
            {
                if (args.IsEmpty())
                {
                    return false;
                }
                else
                {
                    var lv = args.Count;
                    if (lv >= 1)
                    {
                        var arg1 = args[0].model as NumberExpression;
                        if (arg1 != null)
                        {
                            if (arg1.isNegative)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Returns null instead of a symbol view when no plus is needed, so the caller can leave
        /// the gap empty.
        /// </summary>
        public static View operatorSymbolView(ViewModel vmodel, ViewModel arg2)
        {
            if (needOperatorSymbolView(vmodel:vmodel, arg2:arg2))
            {
                return new SymbolView(vmodel: vmodel, symbol: Font.Symbol.symbolPlus);
            }
            else
            {
                return null;
            }
        }
        MatrixAddFunctor() : base(viewBuilder: new __ViewBuilder(),
                                    editTermBuilder:new __TermBuilder())
        { }

        public static readonly MatrixAddFunctor instance = new MatrixAddFunctor();

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                // This is the edit-side counterpart of the view rule. When the right operand's
                // terms start with a minus term, no plus key is inserted, so A plus minus 2B is
                // entered as A minus 2B.
                if (!startWithMinusTerm(rterms))
                {
                    return EditKeyTerm.apply(Key.plus);
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// Operands of a matrix sum are never bracketed on either side.
            /// </summary>
            public override bool needBracket(Expression arg, bool leftArg)
            {
                return false;
            }
        }
        class __ViewBuilder : BinaryOperatorViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get
                {
                    return Font.Symbol.symbolPlus;
                }
            }

            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                return needOperatorSymbolView(vmodel, rightArg);
            }
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                // The frame gets a callback that builds the operator symbol for each right
                // operand. This lets the plus be dropped for some operands and kept for others,
                // through operatorSymbolView.
                return new BinaryOperatorView(viewModel, (vm)=>MatrixAddFunctor.operatorSymbolView(viewModel, vm));
            }
            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                return false;
            }
        }
    }
    #endregion

    #region MatrixProductFunctor
    /// <summary>
    /// Matrix product written as juxtaposition, with no operator key, symbol or separator.
    /// </summary>
    public class MatrixProductFunctor : MatrixFunctor
    {
        MatrixProductFunctor() : base(viewBuilder:new __ViewBuilder(),
                                                editTermBuilder: new __TermBuilder())
        { }

        public static readonly MatrixProductFunctor instance = new MatrixProductFunctor();

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                return null;
            }
            /// <summary>
            /// A matrix sum is bracketed on either side. A matrix scaling is bracketed only as the
            /// right operand: for example, 2B times C reads as 2BC, but A times 2B becomes A(2B).
            /// Everything else is bare.
            /// </summary>
            public override bool needBracket(Expression arg, bool leftArg)
            {
                if (arg is FunctionExpression)
                {
                    var functr = (arg as FunctionExpression).functor;
                    if (functr == MatrixAddFunctor.instance)
                    {
                        return true;
                    }
                    else if(functr == MatrixScaleFunctor.instance && !leftArg)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        class __ViewBuilder : BinaryOperatorViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get
                {
                    return Font.Symbol.symbolNone;
                }
            }

            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                return false;
            }

            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                // The view side has the same rule as the edit side. Any argument that is not the
                // first counts as the right operand, and a null first argument also leads to
                // brackets for a scaling.
                var functr = arg.functor;
                if (functr != null)
                {
                    if (functr == MatrixAddFunctor.instance)
                    {
                        return true;
                    }
                    else if (functr == MatrixScaleFunctor.instance)
                    {
                        var frstArg = viewModel.arguments.Head();
                        return (frstArg == null) || !(frstArg == arg);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
    }
    #endregion
}
