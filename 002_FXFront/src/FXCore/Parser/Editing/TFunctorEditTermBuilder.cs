using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    // A functor that converts functor expressions into a list of edit terms.
    // This is the default base class for handling how the different functor expressions in a function expression are handled.
    // An expression that has a functor expression that is not supported will use this builder to build the edit terms for the function expression.
    // The edit terms for an expression are inserted into an edit terms run. The terms in the edit terms run are then edited.
    public class TFunctorEditTermBuider
    {
        // return the implemenation's edit terms w/o adding parethesis that maybe needed
        public virtual List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            // Subclasses must override this. The base asserts and returns an empty list.
            Assert.AbstractMethod();
            return new List<EditTerm>();
        }

        // add parenthesis around the argument; used by several of the build edit terms to wrap the terms of their arguments before combining them.
        public List<EditTerm> wrapParenthesis(Expression arg) {
            // This reads the argument's current edit terms.
            return wrapParenthesis(arg.editTerms);
        }

        public List<EditTerm> wrapParenthesisIf(Expression arg, bool wrap) {
            return wrap ? wrapParenthesis(arg.editTerms) : arg.editTerms;
        }

        public List<EditTerm> wrapParenthesis(List<EditTerm> terms) {
            // The result is flattened: for terms x + y it gives ( x + y ) as one flat list.
            return
                EditTermRun.flatten(
                    new List<EditTerm> { (EditTerm)EditKeyTerm.apply(Key.leftParenthesis) }
                        .Merge(terms)
                        .Merge(new EditTerm[] { EditKeyTerm.apply(Key.rightParenthesis) })
                )
            ;
        }

        // Determine whether the argument with the edit terms in its edit terms run whiile need to be places in parenthesis to distinquished its terms from the rest of expression when it is inserted into the parent's edit terms list.
        public bool needBracketForTerms(Model arg, List<EditTerm> aterms) {
            // A bracket is needed when the argument is a distributive operation or its terms begin
            // with a minus term.
            return Functor.IsDisitributiveOperation(arg) || startWithMinusTerm(aterms);
        }

        // Determine whether an expressions is may need to be embraced with brackets
        public bool startWithDigitTerm(List<EditTerm> aterms) {
            return EditTerm.startWithDigitTerm(aterms);
        }

        public bool startWithMinusTerm(List<EditTerm> aterms) {
            return EditTerm.startWithMinusTerm(aterms);
        }

        public bool isMinusTerm(EditTerm aterm) {
            return EditTerm.isMinusTerm(aterm);
        }
    }

    // A functor that does not have an edit biulder yet.
    // an expression that has an unsupported functor will return thiss functor builder to build the edit temrs
    public class TFunctorEditTermBuiderUnsuppoted : TFunctorEditTermBuider
    {
        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            // Callers receive null for unsupported functors.
            Assert.DebugFalse();
            return null;
        }
    }

    // A generic binary operator
    // It's possible that its two args need to be placed in parenthesis so that they will be implement in the intended order.
    // The terms of an argument will be placed in parenthesis if they are distributive, such as could be the case for a sum or difference (addition or subtractor)
    // A distributive operation has the form (x + y) * z  making the parenthesis necessary if it's first arg is a sum or difference.
    // Parenthesis will also be needed for the right hand arg of subtraction if the arg starts with a minus sign. This is used to distinuested operator minus sign from the negative sign for terms where the minus sign is construed as negating the minus sign of the subtracton operation.
    // The args terms are combined by placing the operator's term insertion between the right and the left arms of the operation.
    public class TBinaryOperatorFunctorTermBuilder : TFunctorEditTermBuider
    {
        public virtual List<EditTerm> leftEditTerms(Expression left) {
            // A left argument is bracketed only when it is distributive.
            return needBracket(left, true) ? wrapParenthesis(left) : left.editTerms;
        }

        public virtual List<EditTerm> rightEditTerms(Expression right) {
            return needBracket(right, false) ? wrapParenthesis(right) : right.editTerms;
        }

        /// <summary>
        /// This gets the right terms after any bracketing, so the operator can depend on how the
        /// right side begins. Returning null joins the two sides with no operator term.
        /// </summary>
        public virtual EditTerm operatorEditTerm(List<EditTerm> rterms) {
            Assert.AbstractMethod();
            return null;
        }

        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            List <Expression> args = fexpr.childExpressions;
            if (args.Count == 2) {
                Expression left = args[0];
                Expression right = args[1];
                List<EditTerm> lterms = leftEditTerms(left);
                List<EditTerm> rterms = rightEditTerms(right);
                EditTerm opterm = operatorEditTerm(rterms); // need to check right's terms, rather than right
                // Result is left, operator, right. For a - (-b), the right side starts with minus
                // and is wrapped, giving a - ( - b ).
                return lterms.Merge(opterm != null ? rterms.Cons(opterm) : rterms);
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }

        // return true iff the arg is a distributive operator (is a sum or difference), or, if the leftArg = false and the arg starts with a negative sign
        public virtual bool needBracket(Expression arg, bool leftArg) {
            // A leading minus matters only on the right, where it would sit directly after the
            // operator.
            return Functor.IsDisitributiveOperation(arg) || (!leftArg && startWithMinusTerm(arg.editTerms)); // for right arg, check if arg's editTerms are prefixed by minus sign.
        }
    }

    // This is for the functor of binary relations, suchh as less than, lessthan or equal, equal, etc
    // Placess the term or the relation operator between thea rms of the relationg expression.
    public class TBinarySymbolRelationTermBuilder : TFunctorEditTermBuider
    {
        public virtual EditTerm relationEditTerm { get { Assert.AbstractMethod(); return null; } }

        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            if (args.Count == 2) {
                Expression left = args[0];
                Expression right = args[1];
                // A relation never brackets either side. It returns left, relation, right.
                return left.editTerms.Merge(right.editTerms.Cons(relationEditTerm));
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }
    }

    // build the edit terms for a fraction; the numerator and the denominator each get their own edit terms run.
    public class TFractionEditTermBuider : TFunctorEditTermBuider
    {
        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            if (args.Count == 2) {
                Expression numerator = args[0];
                Expression denominator = args[1];
                var numeratorTerms = EditTermRun.make(numerator.editTerms);
                var denominatorTerms = EditTermRun.make(denominator.editTerms);
                // The fraction is one term holding two separate runs, so neither side needs
                // parentheses.
                return new List<EditTerm>() { new EditFraction(numeratorTerms, denominatorTerms) };
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }
    }

    // A bianry operator functor that builds the operator term as 'pow'
    // the term is placed between the two args terms, and the right arg must be wrapped in parenthesis to separate it terms from the pow operator.
    // The left arm must also wrapped in parenthesis if its not an Expression.variable, MVariable, or an MSubscript expression, in ordere to render the exponent as inteded (see EditPower for whether a power's base requires parenthesis as well.)
    internal class TPowerEditTermBuider : TFunctorEditTermBuider
    {
        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            if (args.Count == 2) {
                Expression _base = args[0];
                Expression _exp = args[1];
                var baseTerms = _base.editTerms;
                if (needBaseBracket(_base, baseTerms)) { // if the base is a ductributive operation then the base's edit terms need uo be wrapped in a parthesis, since the base is an arg to a power function.
                    baseTerms = wrapParenthesis(baseTerms);
                }
                // The exponent gets its own run inside EditPower and is never bracketed. Only the
                // base may be wrapped, so a base of x + 1 gives ( x + 1 ) followed by the power
                // term.
                var expTerms = EditTermRun.make(_exp.editTerms);
                return baseTerms.Merge(new List<EditTerm>() { new EditPower(expTerms) });
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }

        public virtual bool needBaseBracket(Model _base, List<EditTerm> baseTerms) {
            return needBracketForTerms(_base, baseTerms);
        }
    }

    // build the edit terms for 1/_expr or _expr^-1
    public class TInversePowerEditTermBuider : TFunctorEditTermBuider
    {
        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            if (args.Count == 1) {
                Expression _base = args[0];
                var baseTerms = _base.editTerms;
                if (needBaseBracket(_base, baseTerms)) { // if the base is a ductributive operation then the base's edit terms need uo be wrapped in a parthesis, since the base is an arg to a power function.
                    baseTerms = wrapParenthesis(baseTerms);
                }
                // The exponent is always the run - 1, so x gives x followed by a power term
                // holding - 1.
                var expTerms = EditTermRun.make(new EditModel[] {EditKeyTerm.apply(Key.minus),EditKeyTerm.apply(Key.one)});
                return baseTerms.Merge(new List<EditTerm>() { new EditPower(expTerms) });
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }
        
        public bool needBaseBracket(Model _base, List<EditTerm> baseTerms) {
            return needBracketForTerms(_base, baseTerms);
        }
    }

    // a generic base class for builders of prefix functions
    public class TFunctionApplyFunctorTermBuilder : TFunctorEditTermBuider
    {
        /// <summary>
        /// Subclasses must override this. The base asserts and returns an empty key.
        /// </summary>
        public virtual TokenKey functionNameKey { get { Assert.AbstractMethod(); return new TokenKey(); } }
        public EditTerm functionNameEditTerm { get { return EditKeyTerm.apply(functionNameKey); } }
    }

    // used by prefex funcitons, such as cos, sin, tan, etc.
    // places the function name in from of the arg term
    // an argument composed a sum or difference must be wrapped in parenthesis, as must the arg of a trignomometric function be embraced if the terms are a  sum or difference or if it is a product of three or more terms, or if the first term is a prefex function.
    public class TFunctionApplyBracketUnaryFunctorTermBuilder : TFunctionApplyFunctorTermBuilder // for trigonometic functions
    {
        public virtual bool needBracket(Model arg, List<EditTerm> aterms) {
            return needBracketForTerms(arg, aterms);
        }
        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            if (args.Count == 1) {
                Expression arg = args[0];
                // The bracket test looks at the flattened argument terms. For a + b the result is
                // name ( a + b ).
                var argTerms = EditTermRun.flatten(arg.editTerms);
                var funcTerms = new List<EditTerm>() { functionNameEditTerm };
                if (needBracket(arg, argTerms)) {
                    return funcTerms.Merge(new EditTerm[] {EditKeyTerm.apply(Key.leftParenthesis)}).Merge(argTerms).Merge(new EditTerm[] {EditKeyTerm.apply(Key.rightParenthesis)});
                }
                else {
                    return funcTerms.Merge(argTerms);
                }
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }
    }

    // edit terms for functors that are phrases that begin with function name and whose remaining are args.
    // ifargs is phrase's arg list = _arg1, _arg2, ..., _argn, then this formats the terms as func _arg1, _arg2, ..., _argn.
    public class TFunctionApplyPhraseFunctorTermBuilder : TFunctionApplyFunctorTermBuilder
    {
        public readonly TokenKey functionKey;
        public TFunctionApplyPhraseFunctorTermBuilder(TokenKey functionKey) {
            this.functionKey = functionKey;
        }
        public override TokenKey functionNameKey {
            get {
                return functionKey;
            }
        }

        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            // At least one argument is required. Each later argument is preceded by a comma,
            // giving name a , b , c with no brackets around the arguments.
            if (args.Count >= 1) {
                Expression arg = args[0];
                var moreTerms = args.Tail().FlatMap((Expression a) => a.editTerms.Cons(EditKeyTerm.apply(Key.comma)));
                return EditTermRun.flatten(new List<EditTerm>() { functionNameEditTerm }.Merge(arg.editTerms).Merge(moreTerms));
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }
    }

    // generic postfix symbol, maybe with brackets around the arg
    public class TPostFixSymbolFunctorTermBuilder : TFunctorEditTermBuider
    {
        public virtual EditTerm symbolEditTerm { get { Assert.AbstractMethod(); return null; } }

        public override List<EditTerm> buildEditTerms(FunctionExpression fexpr) {
            var args = fexpr.childExpressions;
            // Only the first argument is used, and any further arguments are ignored.
            if (args.Count >= 1) {
                Expression arg = args[0];
                List<EditTerm> argTerms;
                if (needBracket(arg)) {
                    argTerms = wrapParenthesis(arg);
                }
                else {
                    argTerms = arg.editTerms;
                }
                var postfixTerms = new List<EditTerm>() { symbolEditTerm };
                // A distributive argument is wrapped first, so a + b gives ( a + b ) followed by
                // the symbol.
                return argTerms.Merge(postfixTerms);
            }
            else {
                Assert.DebugFalse();
                return null;
            }
        }

        public virtual bool needBracket(Expression arg) {
            return Functor.IsDisitributiveOperation(arg);
        }
    }

    // trigononometric prefix functor
    public class TrigonometricFunctorTermBuilder : TFunctionApplyBracketUnaryFunctorTermBuilder // handles the trig functions
    {
        public readonly TokenKey functionKey;
        public TrigonometricFunctorTermBuilder(TokenKey functionKey) {
            this.functionKey = functionKey;
        }

        public override TokenKey functionNameKey {
            get {
                return functionKey;
            }
        }

        // add some trig function cases to the super's behavior
        public override bool needBracket(Model arg, List<EditTerm> aterms) { 
            // Beyond the base rule, signature products and arguments that are prefixed functions
            // are also bracketed.
            return needBracketForTerms(arg, aterms) || ViewModel.isSignatureProduct(arg) || ViewModel.isPrefixedFunction(arg);
        }
    }

}
