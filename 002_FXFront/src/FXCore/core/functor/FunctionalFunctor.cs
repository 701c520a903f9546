/*
 * Defines the functors that the expression model uses for trigonometric functions, absolute value,
 * logarithms, enumerations, conditions, named phrase functions, function application and the
 * function-algebra operators. Each functor pairs a view builder with edit-term logic. The view
 * builder builds a ViewModel's view frame and decides where argument views go and when they get
 * brackets. The edit-term logic is either a term builder passed to the base constructor or a
 * buildEditTerms override that flattens a FunctionExpression's children into one EditTerm list.
 * Most classes have a private constructor and a static readonly instance, so bracket rules
 * identify operators by reference, as in functor == FunctionAddFunctor.instance.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    /// <summary>
    /// Shows the label "cos" and gets its edit terms from a trigonometric term builder keyed by
    /// Key.cos. Tan, sec, csc and cot below repeat this pattern, each with its own label and key.
    /// </summary>
    public class CosFunctor : TrigonometricFunctor
    {
        CosFunctor() : base(new ViewBuilder("cos"), new TrigonometricFunctorTermBuilder(Key.cos))
        {
        }
        /// <summary>
        /// The only instance, because the constructor is private; other code compares functors
        /// against this reference.
        /// </summary>
        public static readonly CosFunctor instance = new CosFunctor();
    }

    public class TanFunctor : TrigonometricFunctor
    {
        TanFunctor() : base(new ViewBuilder("tan"), new TrigonometricFunctorTermBuilder(Key.tan))
        {
        }
        public static readonly TanFunctor instance = new TanFunctor();
    }

    public class SecFunctor : TrigonometricFunctor
    {
        SecFunctor() : base(new ViewBuilder("sec"), new TrigonometricFunctorTermBuilder(Key.sec))
        {
        }
        public static readonly SecFunctor instance = new SecFunctor();
    }

    public class CscFunctor : TrigonometricFunctor
    {
        CscFunctor() : base(new ViewBuilder("csc"), new TrigonometricFunctorTermBuilder(Key.csc))
        {
        }
        public static readonly CscFunctor instance = new CscFunctor();
    }

    public class CotFunctor : TrigonometricFunctor
    {
        CotFunctor() : base(new ViewBuilder("cot"), new TrigonometricFunctorTermBuilder(Key.cot))
        {
        }
        public static readonly CotFunctor instance = new CotFunctor();
    }

    /// <summary>
    /// Absolute value of a single argument: the view puts vertical bars around it, and the edit
    /// terms wrap it in absLeft and absRight keys.
    /// </summary>
    public class AbsoluteFunctor : Functor
    {
        class __ViewBuilder : ViewBuilder
        {
            public static readonly AbsoluteFunctor.__ViewBuilder instance = new AbsoluteFunctor.__ViewBuilder();
            
            /// <summary>
            /// Builds the frame as bars around an empty placeholder; getArgContainers depends on
            /// this frame being a BracketWrapperView.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                return new BracketWrapperView(new PlaceholderView(viewModel.viewPane), BracketView.BarLeft, BracketView.BarRight);
            }


            /// <summary>
            /// Returns the bracket's content as the one container for the only argument. No
            /// arguments yields the shared empty container. Two or more arguments, or a frame that
            /// is not a BracketWrapperView, trips a debug assertion and returns null.
            /// </summary>
            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
            {
                if (viewModel.view is BracketWrapperView)
                {
                    View outter = (viewModel.view as BracketWrapperView).content;
                    Assert.Debug(outter != null);
                    if(args.IsEmpty())
                    {
                        return ViewBuilder.emptyContainer();
                    }
                    else if(args.Count == 1)
                    {
                        // Each tuple is (container view, second view left null, argument models
                        // placed in that container).
                        return new List<(View, View, List<ViewModel>)>
                        {
                            (outter!, null, new List<ViewModel> { args[0] })
                        };
                        
                    }
                    Assert.DebugFalse();
                    return null;
                }
                Assert.DebugFalse();
                return null;
            }
        }

        public static readonly AbsoluteFunctor instance = new AbsoluteFunctor();

        AbsoluteFunctor() :base(AbsoluteFunctor.__ViewBuilder.instance, Expression.ValueType.typeNumberValue)
        {

        }

        /// <summary>
        /// Flattens the argument's terms and prepends absLeft with Cons, then appends absRight. For
        /// an argument with terms [x, plus, 1] the result is [absLeft, x, plus, 1, absRight]. Any
        /// argument count other than one asserts and returns null.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var eterms = EditTermRun.flatten(args[0].editTerms).Cons(EditKeyTerm.apply(Key.absLeft));
                eterms.Add(EditKeyTerm.apply(Key.absRight));
                return eterms;
            }
            Assert.DebugFalse();
            return null;
        }
    }

    public class LogarithmFunctor : Functor
    {

        /// <summary>
        /// Inside this class, ViewBuilder names the nested class below, so the constructor accepts
        /// only that builder. The term builder is null, so each subclass supplies its edit terms
        /// through buildEditTerms.
        /// </summary>
        protected LogarithmFunctor(ViewBuilder viewBuilder) : base(viewBuilder, Expression.ValueType.typeNumberValue, Functor.Signature.prefixFunction, null)
        {

        }

        /// <summary>
        /// Used only for edit terms: together with needBracketForTerms, it decides whether the
        /// subclasses wrap the argument in parentheses. The view side uses needBracket below, which
        /// tests isSignatureAlgebraic instead of isAlgebraicOperation.
        /// </summary>
        public bool needArgBracket(Model arg)
        {
            return ViewModel.isSignatureProduct(arg) || ViewModel.isPrefixedFunction(arg) || ViewModel.isAlgebraicOperation(arg);
        }
            
        /// <summary>
        /// Because this nested class is inherited, the bare name ViewBuilder in the subclasses
        /// below refers to this class and not to the general ViewBuilder.
        /// </summary>
        public class ViewBuilder : LogViewBuilder
        {
            public readonly string fname;
            /// <summary>
            /// Reported as hasBase, and also exempts the first child from bracketing, because that
            /// child is the base.
            /// </summary>
            public readonly bool withBase;

            public ViewBuilder(string fname, bool withBase)
            {
                this.fname = fname;
                this.withBase = withBase;
            }

            public override bool hasBase
            {
                get { return withBase; }
            }

            public override string logString
            {
                get {return fname; }
            }

            /// <summary>
            /// Wraps the argument view in brackets, through the wrapper that argUpdateWrapper
            /// returns for this argument, when needBracket says so. Otherwise it returns the
            /// argument's own view.
            /// </summary>
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                if (needBracket(viewModel, arg))
                {        
                    var argWrapper = viewModel.argUpdateWrapper(arg);
                    return View.wrapBracket(arg.view, argWrapper, null, null);
                }
                return arg.view;
            }

            /// <summary>
            /// With a base, child 0 is the base and never gets brackets; only the operand after it
            /// is tested. Without a base, every argument is tested against the same three
            /// predicates.
            /// </summary>
            bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                if(withBase)
                {
                    if(viewModel.childIndex(arg) == 0)
                    {
                        return false;
                    }
                }
                return ViewModel.isSignatureProduct(arg) || ViewModel.isPrefixedFunction(arg) || ViewModel.isSignatureAlgebraic(arg);
            }
        }
    }

    /// <summary>
    /// Logarithm without a written base; its edit terms start with an EditLog that carries no base
    /// run.
    /// </summary>
    public class LogFunctor : LogarithmFunctor
    {
        public static readonly LogFunctor instance = new LogFunctor();

        LogFunctor() : base(new ViewBuilder("log", false)) 
        {
        }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            // The single argument is parenthesized when needArgBracket or needBracketForTerms says
            // so, and EditLog is put in front. Any other argument count asserts and returns null.
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var e0 = args[0];
                return wrapParenthesisIf(
                    e0, needArgBracket(e0) || needBracketForTerms(e0, e0.editTerms)
                    ).Cons(new EditLog());
            }
            Assert.DebugFalse();
            return null;
        }
    }

    /// <summary>
    /// Logarithm that takes either one argument or a base followed by an operand. The view builder
    /// is built with withBase true, so its first child is treated as the base.
    /// </summary>
    public class LognFunctor : LogarithmFunctor
    {
        public static readonly LognFunctor instance = new LognFunctor();
        LognFunctor() : base(new ViewBuilder("log", true)) 
        {
        }

        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var e0 = args[0];
                return wrapParenthesisIf(
                    e0, needArgBracket(e0) || needBracketForTerms(e0, e0.editTerms)
                    ).Cons(new EditLog());
            }
            // With two children, the first is the base and the second is the operand, matching the
            // view builder, which skips bracketing child 0.
            if(args.Count == 2)
            {
                var e0 = args[0];
                var e1 = args[1];
                // The base's terms go inside the EditLog term as its run rather than into the flat
                // list, so the base is never parenthesized. Only the operand that follows can be.
                var terms = new List<EditTerm> { new EditLog(EditTermRun.make(e0.editTerms)) };
                terms.AddRange(wrapParenthesisIf(e1, needArgBracket(e1) || needBracketForTerms(e1, e1.editTerms))); 
                return terms;
            }
            Assert.DebugFalse();
            return null;
        }
    }

    public class LnFunctor : LogarithmFunctor 
    {
        public static readonly LnFunctor instance = new LnFunctor();
        LnFunctor() : base(new ViewBuilder("ln", false)) 
        {
        }
        
        /// <summary>
        /// Same rule as LogFunctor, but the leading term is the Key.ln key term instead of an
        /// EditLog.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 1)
            {
                var e0 = args[0];
                return wrapParenthesisIf(
                    e0, needArgBracket(e0) || needBracketForTerms(e0, e0.editTerms)
                    ).Cons(EditKeyTerm.apply(Key.ln));
            }
            Assert.DebugFalse();
            return null;
        }
    }

    /// <summary>
    /// Enumeration functor with no buildEditTerms override, so its edit terms come from the base
    /// Functor.
    /// </summary>
    public class AndFunctor : Functor
    {
        public static readonly AndFunctor instance = new AndFunctor();
        AndFunctor() : base(new EnumerateViewBuilder(), Expression.ValueType.typeNumberValue)
        {

        }
    }

    public class OrFunctor : Functor 
    {
        /// <summary>
        /// Enumeration in curly style whose items are separated by the word "or" instead of the
        /// builder's default separator.
        /// </summary>
        class __ViewBuilder : EnumerateCurlyViewBuilder
        {
            public static readonly ViewBuilder instance = new OrFunctor.__ViewBuilder();
            /// <summary>
            /// Builds a new TextView on every call, with em-based margins around the word.
            /// </summary>
            public override View separator(ViewModel vmodel)
            {
                    return new TextView(vmodel, " or ") { 
                        measureSpec = { margin = Margin.Spec.em(0.3, 0, 0.3, 0) }
                    };
            }
        }

        public static readonly OrFunctor instance = new OrFunctor();
        OrFunctor() : base(OrFunctor.__ViewBuilder.instance, Expression.ValueType.typeNumberValue)
        {

        }
    }

    /// <summary>
    /// Alternatives listing: children are concatenated, with commas inserted according to whether
    /// the previous child is a word.
    /// </summary>
    public class AltFunctor : Functor {
        public static readonly AltFunctor instance = new AltFunctor();
        AltFunctor() : base( new EnumerateViewBuilder(), Expression.ValueType.typeNumberValue)
        {
        }

        /// <summary>
        /// A single child's own term list is returned as is, not copied, and no children give an
        /// empty list. For more children, a comma goes before a child only when the child before it
        /// is not a WordExpression. Example [word w, 1, 2]: flag starts true, so 1 follows w
        /// directly, then flag is false, so a comma goes before 2.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var children = fexpr.childExpressions;
            if(children.Count == 1)
            {
                return children[0].editTerms;
            }
            else if(children.Count > 1)
            {
                var first = children.Head();
                var restChildren = children.Tail();
                var terms = new List<EditTerm>();
                terms.AddRange(first.editTerms);
                var flag = first is WordExpression;
                foreach( var ex in restChildren)
                {
                    if (!flag)
                    {
                        terms.Add(EditKeyTerm.apply(Key.comma));
                    }
                    terms.AddRange(ex.editTerms);
                    // Recomputed for every child, so each comma depends only on the child
                    // immediately before it.
                    flag = ex is WordExpression;
                }
                return terms;
            }
            else 
            {
                return new List<EditTerm>();
            }
        }
    }

    /// <summary>
    /// Range, like TupleFunctor and CoordinateFunctor, uses the wrapping enumeration view and the
    /// base Functor's edit terms.
    /// </summary>
    public class RangeFunctor : Functor {
        public static readonly RangeFunctor instance = new RangeFunctor();
        RangeFunctor() : base(new EnumerateWrapViewBuilder(), Expression.ValueType.typeNumberValue)
        {
        }
    }

    public class EListFunctor : Functor {
        public static readonly EListFunctor instance = new EListFunctor();
        EListFunctor() : base(new EnumerateViewBuilder(), Expression.ValueType.typeNumberValue)
        {
        }

        /// <summary>
        /// Unlike AltFunctor, only the first child decides whether commas appear. If it is a
        /// WordExpression, every child is concatenated without separators. Otherwise a comma is
        /// placed in front of each later child. Example [1, 2, 3] gives terms of 1, comma, 2,
        /// comma, 3.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var children = fexpr.childExpressions;
            if (children.Count == 1)
            {
                return children[0].editTerms;
            }
            else if (children.Count > 1)
            {
                var first = children.Head();
                var rest = children.Tail();
                if(first is WordExpression)
                {
                    var terms = new List<EditTerm>();
                    terms.AddRange(first.editTerms);
                    foreach(var ex in rest)
                    {
                        terms.AddRange(ex.editTerms);
                    }
                    return terms;
                }
                else
                {
                    var terms = new List<EditTerm>();
                    terms.AddRange(first.editTerms);
                    foreach (var ex in rest)
                    {
                        // Cons prepends the comma to this child's terms before they are appended,
                        // so the comma lands between children.
                        terms.AddRange(ex.editTerms.Cons(EditKeyTerm.apply(Key.comma)));
                    }
                    return terms;
                }
            }
            else
            {
                return new List<EditTerm>();
            }

        }
    }

    /// <summary>
    /// Phrase made of words: the children's edit terms are joined with no separators.
    /// </summary>
    public class PhraseWordsFunctor : Functor
    {
        class __ViewBuilder : EnumerateViewBuilder
        {
            /// <summary>
            /// A plain static field, unlike the readonly instances elsewhere; the functor's
            /// constructor reads it as its view builder.
            /// </summary>
            public static ViewBuilder instnace = new PhraseWordsFunctor.__ViewBuilder();

            View makeSep(ViewModel viewModel, View.Context vc)
            {
                return null;
            }
        }
        public static readonly PhraseWordsFunctor instance = new PhraseWordsFunctor();
        PhraseWordsFunctor() : base(PhraseWordsFunctor.__ViewBuilder.instnace, Expression.ValueType.typeNumberValue)
        {
        }

        /// <summary>
        /// One child returns that child's list itself, and no children give an empty list. With
        /// more children, all term lists are copied into a new list with no commas or keys in
        /// between.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var children = fexpr.childExpressions;
            if (children.Count == 1)
            {
                return children[0].editTerms;
            }
            else if (children.Count > 1)
            {
                var first = children.Head();
                var rest = children.Tail();
                
                var terms = new List<EditTerm>();
                terms.AddRange(first.editTerms);
                foreach (var ex in rest)
                {
                    terms.AddRange(ex.editTerms);
                }
                return terms;   
            }
            else
            {
                return new List<EditTerm>();
            }

        }
    }


    public class TupleFunctor : Functor
    {
        public static readonly TupleFunctor instance = new TupleFunctor();
        TupleFunctor() : base(new EnumerateWrapViewBuilder(), Expression.ValueType.typeNumberValue)
        {
        }
    }

    public class CoordinateFunctor : Functor
    {
        public static readonly CoordinateFunctor instance = new CoordinateFunctor();
        CoordinateFunctor() : base(new EnumerateWrapViewBuilder(), Expression.ValueType.typeNumberValue)
        {
        }
    }

    /// <summary>
    /// Condition paired with an expression, such as two parts joined by a comma in edit terms.
    /// </summary>
    public class ConditionalExpressionFunctor : Functor
    {
        class __ViewBuilder : EnumerateViewBuilder
        {
            public static readonly ViewBuilder instance = new ConditionalExpressionFunctor.__ViewBuilder();

            /// <summary>
            /// Asserts at most two arguments in debug builds, then builds the ordinary enumeration
            /// frame.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                Assert.Debug(args.Count <= 2);
                return base.createViewFrame(viewModel, args);
            }
        }

        public static readonly ConditionalExpressionFunctor instance = new ConditionalExpressionFunctor();
        ConditionalExpressionFunctor() : base(ConditionalExpressionFunctor.__ViewBuilder.instance, Expression.ValueType.typeNumberValue)
        {

        }

        /// <summary>
        /// Exactly two children give e0 terms, a comma key, then e1 terms. Any other count asserts
        /// and returns null.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count == 2)
            {
                var e0 = args[0];
                var e1 = args[1];
                var terms = new List<EditTerm>();
                terms.AddRange(e0.editTerms);
                terms.Add(EditKeyTerm.apply(Key.comma));
                terms.AddRange(e1.editTerms);
                return terms;
            }
            Assert.DebugFalse();
            return null;
        }
    }

    public class GcfFunctor : Functor
    {
        static readonly ViewBuilder __viewBuilder = new FunctionApplyPhraseViewBuilder(Localization.ofString("GCF"));

        public static readonly GcfFunctor instance = new GcfFunctor();
        /// <summary>
        /// Prefix function shown as a phrase with the localized label "GCF"; its edit terms come
        /// from the phrase term builder keyed by Key.gcf. LCM, domain and range below follow the
        /// same pattern.
        /// </summary>
        GcfFunctor() : base(new FunctionApplyPhraseViewBuilder(Localization.ofString("GCF")), Expression.ValueType.typeNumberValue, Functor.Signature.prefixFunction, new TFunctionApplyPhraseFunctorTermBuilder(Key.gcf))
        {
        }
    }

    public class LcmFunctor : Functor
    {
        public static readonly LcmFunctor instance = new LcmFunctor();
        LcmFunctor() : base(new FunctionApplyPhraseViewBuilder(Localization.ofString("LCM")), Expression.ValueType.typeNumberValue, Functor.Signature.prefixFunction, new TFunctionApplyPhraseFunctorTermBuilder(Key.lcm))
        {
        }
    }

    public class FunctionDomainFunctor : Functor
    {
        public static readonly FunctionDomainFunctor instance = new FunctionDomainFunctor();
        FunctionDomainFunctor() : base(new FunctionApplyPhraseViewBuilder(Localization.ofString("domain")), Expression.ValueType.typeNumberValue, Functor.Signature.prefixFunction, new TFunctionApplyPhraseFunctorTermBuilder(Key.domain))
        {
        }
    }

    public class FunctionRangeFunctor : Functor
    {
        public static readonly FunctionRangeFunctor instance = new FunctionRangeFunctor();
        FunctionRangeFunctor() : base(new FunctionApplyPhraseViewBuilder(Localization.ofString("range")), Expression.ValueType.typeNumberValue, Functor.Signature.prefixFunction, new TFunctionApplyPhraseFunctorTermBuilder(Key.range))
        {
        }
    }

    public class FunctionPhraseFunctor : Functor
    {
        public static readonly FunctionPhraseFunctor instance = new FunctionPhraseFunctor();
        FunctionPhraseFunctor() : base(FunctionPhraseFunctor.__viewBuilder)
        {
        }

        static readonly ViewBuilder __viewBuilder = ViewBuilder.defaultBuilder;
    }

    public class CommandDeriveFunctor : Functor
    {
        public static readonly CommandDeriveFunctor instance = new CommandDeriveFunctor();
        CommandDeriveFunctor() : base(CommandDeriveFunctor.__viewBuilder)
        {
        }

        static readonly ViewBuilder __viewBuilder = ViewBuilder.defaultBuilder;
    }

    /// <summary>
    /// Application of a function to arguments, f(x, y). Child 0 is the function itself, and the
    /// remaining children are the arguments.
    /// </summary>
    public class FunctionApplyFunctor : Functor
    {
        /// <summary>
        /// The frame is a horizontal box. A child tagged fHolder sits in front and holds the
        /// function, and a bracket wrapper tagged argHolder right after it holds the argument list.
        /// </summary>
        public class __ViewBuilder : FunctionApplyViewBuilder
        {
            public static readonly ViewBuilder instance = new FunctionApplyFunctor.__ViewBuilder();

            __ViewBuilder() : base("")
            {

            }

            /// <summary>
            /// Skips the first child, because that child is the function being applied and not one
            /// of its arguments.
            /// </summary>
            public override List<ViewModel> functionArgs(ViewModel vmodel)
            {
                return vmodel.childList.Tail();
            }

            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                // The frame must not exist yet; the tagged holders are added to it later by
                // getArgContainers.
                Assert.Debug(viewModel.view == null);
                return HorzBoxView.unitBox(viewModel.viewPane);
            }

            /// <summary>
            /// Looks up the holder by tag first, so repeated layout passes reuse the same child
            /// instead of stacking new ones. It is created and placed at the front only when
            /// missing. A model with no view asserts and returns null.
            /// </summary>
            View addFHolder(ViewModel vmodel)
            {
                if (vmodel.view != null)
                {
                    var vframe = vmodel.view;
                    var holder = vframe.findChildWithTag(View.Tag.fHolder);
                    if (holder != null)
                    {
                        return holder;
                    }
                    holder = new HorzBoxView(vmodel);
                    holder.setTag(View.Tag.fHolder);
                    vframe.addChildFront(holder);
                    return holder;
                }
                Assert.DebugFalse();
                return null;
            }

            /// <summary>
            /// An existing tagged holder is reused only if it is a BracketWrapperView; any other
            /// view under that tag asserts and returns null. A new holder gets a horizontal box as
            /// content and is inserted right after the function holder.
            /// </summary>
            BracketWrapperView addArgHolder(ViewModel vmodel, View fholder)
            {
                if (vmodel.view != null)
                {
                    var vframe = vmodel.view;
                    var holder = vframe.findChildWithTag(View.Tag.argHolder);
                    if (holder != null)
                    {
                        if(holder is BracketWrapperView)
                        {
                            return holder as BracketWrapperView;
                        }
                        Assert.DebugFalse();
                        return null;
                        
                    }
                    var wrapholder = new BracketWrapperView(vmodel.viewPane);
                    wrapholder.setTag(View.Tag.argHolder);
                    wrapholder.addContent(new HorzBoxView(vmodel.viewPane, null));
                    vframe.addChildAfter(wrapholder, fholder);
                    // Removes whatever follows the new holder, so the frame ends as exactly
                    // [function holder, argument holder].
                    vframe.removeChildrenAfter(wrapholder);
                    return wrapholder;
                }
                Assert.DebugFalse();
                return null;
            }

            /// <summary>
            /// With no children, the empty container is returned. One child goes into the function
            /// holder alone, with no argument brackets. With more, child 0 goes into the function
            /// holder and all the rest go into the bracket content. Example: children [f, x, y]
            /// give (fholder, [f]) and (content, [x, y]).
            /// </summary>
            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
            {
                if(viewModel.view != null)
                {
                    if(args.IsEmpty())
                    {
                        return ViewBuilder.emptyContainer();
                    }
                    else if(args.Count == 1)
                    {
                        var fholder = addFHolder(viewModel);
                        return new List<(View, View, List<ViewModel>)>
                        {
                            (fholder, null, new List<ViewModel>{args[0] })
                        };
                    }
                    else
                    {
                        var fholder = addFHolder(viewModel);
                        var arg = addArgHolder(viewModel, fholder);
                        if(arg!=null)
                        {
                            Assert.Debug(arg.content != null );
                            return new List<(View, View, List<ViewModel>)>
                            {
                                (fholder, null, new List<ViewModel> { args[0] }),
                                (arg.content!, null, args.Tail())
                            };
                        }
                        Assert.DebugFalse();
                        return null;
                    }
                }
                Assert.DebugFalse();
                return null;
            }

           
            bool needFuctionWrapBracket(ViewModel viewModel, ViewModel arg)
            {
                return FunctionalFunctor.needBracket(viewModel, arg);

            }

            /// <summary>
            /// Only the head argument, the applied function, is checked here, using the shared
            /// FunctionalFunctor rule, so a compound function such as a sum gets brackets before
            /// its argument list. Other arguments use the base builder.
            /// </summary>
            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.Debug(arg.view != null);
                Assert.Debug(viewModel.arguments.Contains(arg));
                if (viewModel.arguments.Head() == arg)
                {
                    if (needFuctionWrapBracket(viewModel, arg))
                    {
                        var argWrapper = viewModel.argUpdateWrapper(arg);
                        return View.wrapBracket(arg.view, argWrapper, null, null);
                    }
                    return arg.view;

                }
                return base.getArgView(viewModel, arg);
            }


        }

        public static readonly FunctionApplyFunctor instance = new FunctionApplyFunctor();
        FunctionApplyFunctor() : base(FunctionApplyFunctor.__ViewBuilder.instance, Expression.ValueType.typeNumberValue)
        {
        }
        
        /// <summary>
        /// Needs at least the function and one argument. Example: for (f+g)(x, y), the function
        /// terms are parenthesized, then come leftParenthesis, x, comma, y, rightParenthesis. Merge
        /// then joins the two lists. Fewer than two children assert and return null.
        /// </summary>
        protected override List<EditTerm> buildEditTerms(FunctionExpression fexpr)
        {
            var args = fexpr.childExpressions;
            if (args.Count >= 2)
            {
                var fname = args[0];
                var arg0 = args[1];
                // Drops both the function and the first argument; each remaining argument below
                // gets a comma in front of it.
                var rest = args.Tail().Tail();
                var termsFun = new List<EditTerm>();
                if(needBracketForFunctor(fname))
                {
                    termsFun = wrapParenthesis(fname);
                }
                else
                {
                    termsFun.AddRange(fname.editTerms);
                }
                var termsArg = new List<EditTerm>();
                termsArg.Add(EditKeyTerm.apply(Key.leftParenthesis));
                termsArg.AddRange(arg0.editTerms);
                foreach(var v in rest)
                {
                    termsArg.Add(EditKeyTerm.apply(Key.comma));
                    termsArg.AddRange(v.editTerms);
                }
                termsArg.Add(EditKeyTerm.apply(Key.rightParenthesis));

                
                return termsFun.Merge(termsArg);
            }
            Assert.DebugFalse();
            return null;
        }

        /// <summary>
        /// Parenthesizes the function when it is a sum, composition, product or quotient of
        /// functions. Unlike FunctionalFunctor.needBracket, FunctionScaleFunctor is not in this
        /// list.
        /// </summary>
        private bool needBracketForFunctor(Expression e)
        {
            if(e is FunctionExpression)
            {
                var fexpr = e as FunctionExpression;
                var functor = fexpr.functor;
                return functor == FunctionAddFunctor.instance
                    || functor == FunctionComposeFunctor.instance
                    || functor == FunctionProductFunctor.instance 
                    || functor == FunctionDivideFunctor.instance;
            }
            return false;
        }

    }


    /// <summary>
    /// Base for operators on functions themselves, such as the sum and product below. It defaults
    /// to the wrapped signature and the number value type.
    /// </summary>
    public class FunctionalFunctor : Functor
    {
        /// <summary>
        /// Returns the functor of a function-expression view model when it is a FunctionalFunctor.
        /// It returns null both for other functors and for models that are not function
        /// expressions.
        /// </summary>
        public static FunctionalFunctor unapply(ViewModel vmodel)
        {
            var funOpt = FunctionExpression.unapply(vmodel);
            if (funOpt != null)
            {
                var (f, _) = funOpt.Value;
                return f as FunctionalFunctor;
            }
            return null;
        }

        /// <summary>
        /// Decides brackets from the argument alone; the viewModel parameter does not affect the
        /// result.
        /// </summary>
        public static bool needBracket(ViewModel viewModel, ViewModel arg)
        {
            var opt = FunctionExpression.unapply(arg);
            if(opt != null)
            {
                var (functor, _) = opt.Value;
                return functor == FunctionAddFunctor.instance
                    || functor == FunctionComposeFunctor.instance
                    || functor == FunctionProductFunctor.instance
                    || functor == FunctionScaleFunctor.instance //2*(y-x)
                    || functor == FunctionDivideFunctor.instance;
            }
            return false;
        }

        protected FunctionalFunctor(
            ViewBuilder viewBuilder = null, 
            Expression.ValueType valueType = Expression.ValueType.typeNumberValue,
            Functor.Signature signature = Functor.Signature.wrapped,
            TFunctorEditTermBuider editTermBuilder = null) : base(viewBuilder, valueType, signature, editTermBuilder)
        {
        }
    }


    //operator functor
    public class FunctionAddFunctor : FunctionalFunctor
    {

        /// <summary>
        /// The plus is dropped only when the right operand is a scale expression whose first
        /// element's model is a negative NumberExpression, so that coefficient's own sign stands
        /// between the operands. Every other right operand, including a missing or empty scale
        /// match, keeps the plus.
        /// </summary>
        public static bool needOperatorSymbolView(ViewModel vmodel, ViewModel arg2)
        {
            var funOpt = FunctionExpression.of(arg2, FunctionScaleFunctor.instance);
            if(funOpt != null && !funOpt.IsEmpty())
            {
                if(funOpt[0].model is NumberExpression neg && neg.isNegative)
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// A null result means no symbol is drawn between the two operands.
        /// </summary>
        public static View operatorSymbolView(ViewModel vmodel, ViewModel arg2)
        {
            if(needOperatorSymbolView(vmodel, arg2))
            {
                return new SymbolView(vmodel, Font.Symbol.symbolPlus);
            }
            return null;
        }

        public static readonly FunctionAddFunctor instance = new FunctionAddFunctor();
        FunctionAddFunctor() : base(new FunctionAddFunctor.__ViewBuilder(),Expression.ValueType.typeNumberValue, Functor.Signature.wrapped,new FunctionAddFunctor.__TermBuilder())
        {
        }
    

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            /// <summary>
            /// Emits the plus key unless the right operand's terms already begin with a minus term.
            /// In that case null means no operator term, so the minus alone separates the operands.
            /// </summary>
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                if (!startWithMinusTerm(rterms))
                {
                    return EditKeyTerm.apply(Key.plus);
                }
                return null;
            }

            /// <summary>
            /// Operands of a function sum are never parenthesized in edit terms, and the view
            /// builder's needBracket below does the same.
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
                get { return Font.Symbol.symbolPlus; }
            }

            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                return needOperatorSymbolView(vmodel, rightArg);
            }

            /// <summary>
            /// The frame calls back for each right operand to get its symbol, so the plus can be
            /// left out per operand as needOperatorSymbolView decides.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                return new BinaryOperatorView(viewModel, (vm) => operatorSymbolView(viewModel, vm)); 
            }
            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                return false;
            }
        }
    }

    

    /// <summary>
    /// Product of functions written by juxtaposition, so there is no operator key in edit terms and
    /// no symbol in the view.
    /// </summary>
    public class FunctionProductFunctor : FunctionalFunctor
    {
        public static readonly FunctionProductFunctor instance = new FunctionProductFunctor();
        FunctionProductFunctor() : base(new FunctionProductFunctor.__ViewBuilder(), Expression.ValueType.typeNumberValue, Functor.Signature.wrapped, new FunctionProductFunctor.__TermBuilder())
        {
        }

        class __TermBuilder : TBinaryOperatorFunctorTermBuilder
        {
            public override EditTerm operatorEditTerm(List<EditTerm> rterms)
            {
                return null;
            }

            /// <summary>
            /// Sums, compositions and quotients are always parenthesized. A scaled function is
            /// parenthesized only as the right operand. Example: with 2f on the left, the product
            /// edits as 2f g; with 2f on the right, it edits as g(2f).
            /// </summary>
            public override bool needBracket(Expression arg, bool leftArg)
            {
                if(arg is FunctionExpression)
                {
                    var fexpr = arg as FunctionExpression;
                    var functor = fexpr.functor; 
                    if(functor == FunctionAddFunctor.instance
                        || functor == FunctionComposeFunctor.instance
                        || functor == FunctionDivideFunctor.instance)
                    {
                        return true;
                    }
                    else
                    {
                        return functor == FunctionScaleFunctor.instance && !leftArg;
                    }
                }
                return false;
            }
        }

        class __ViewBuilder : BinaryOperatorViewBuilder
        {
            protected override Font.Symbol symbol
            {
                get => Font.Symbol.symbolNone;
            }

            protected override bool needSeparator(ViewModel vmodel, ViewModel rightArg)
            {
                return false;
            }

            /// <summary>
            /// Same rule as the term builder on the view side. A scaled function gets brackets
            /// unless it is the first argument, and also when there is no first argument to compare
            /// against.
            /// </summary>
            protected override bool needBracket(ViewModel viewModel, ViewModel arg)
            {
                
                var functor = FunctionalFunctor.unapply(arg);
                if(functor != null)
                {
                    if(functor == FunctionAddFunctor.instance ||
                        functor == FunctionComposeFunctor.instance ||
                        functor == FunctionDivideFunctor.instance)
                    {
                        return true;
                    }
                    else if(functor == FunctionScaleFunctor.instance)
                    {
                        var firstArg = viewModel.arguments.Head();
                        return firstArg == null || firstArg != arg;
                    }
                    return false;
                }
                return false;
            }
        }
    }
}
