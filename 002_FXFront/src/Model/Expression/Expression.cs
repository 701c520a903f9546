/*
 * Expression is the base Model for math expressions. Each one carries an expression kind and a
 * value type, optional copy and merge sources reported through sourceModels, and a lazily built,
 * cached list of edit terms that subclasses produce in buildEditTerms. The nested Command classes
 * are CharacterCommands that edit the content pane's model tree using parameter expressions: show,
 * replace, replace-self, add, insert before or after, and move. The static apply helpers turn
 * integer marks into value types, creation reasons, dependency kinds and model tags, returning
 * null for unknown codes.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class Expression : Model
    {
        public readonly Type exprType;
        public readonly ValueType valueType;

        public enum Type
        {
            typeFunction,
            typeVariable,
            typeNumber,
            typeReal,
            typeParenthesis,
            typePlaceHolder,
            typeDelimitedBlock,
            typeStatement,
            typePhrase
        }

        public enum ValueType
        {
            typeNumberValue,
            typeFunctionValue,
            typeMatrixValue,
            typeArrayValue,
            typeComplexValue
        }

        public enum CreateReason
        {
            unknown,
            clone,
            compose
        }

        /// <summary>
        /// At most one copy source is expected. Merge sources accumulate in list order through
        /// addDependencies.
        /// </summary>
        private Expression __copySource;
        private List<Expression> __mergeSources = new List<Expression>();

        public Expression(Type exprType, ValueType valueType = ValueType.typeNumberValue, int modelId = 0) : base(modelId)
        {
            this.valueType = valueType;
            this.exprType = exprType;
            createReason = CreateReason.unknown;
        }

        public CreateReason createReason { get; set; }

        // MARK: Dependency
        public struct Dependency
        {
            public readonly Expression expression;
            public readonly Type depType;
            public readonly Part depPart;

            public enum Type
            {
                unknown,
                copySource,
                mergeSource
            }

            /// <summary>
            /// Marks 0, 1 and 3 map to unknown, copySource and mergeSource. Marks 2 and 4, and any
            /// other mark, fire a debug assertion and return null.
            /// </summary>
            public static Type? typeApply(int mark)
            {
                switch (mark)
                {
                    case 0:
                        return Type.unknown;
                    case 1:
                        return Type.copySource;
                    case 2:
                        Assert.DebugFalse();
                        break;
                    case 3:
                        return Type.mergeSource;
                    case 4:
                        Assert.DebugFalse();
                        break;
                    default:
                        Assert.DebugFalse();
                        break;
                }
                return null;
            }

            public enum Part
            {
                partAll = 0
            }

            /// <summary>
            /// Only mark 0 is accepted, as partAll. Every other mark fires an assertion and gives
            /// null.
            /// </summary>
            public static Part? partApply(int mark)
            {
                switch (mark)
                {
                    case 0:
                        return Part.partAll;
                    case 1:
                    case 2:
                        Assert.DebugFalse();
                        break;
                    default:
                        Assert.DebugFalse();
                        break;
                }
                return null;
            }

            public Dependency(Expression expression, Type depType, Part depPart)
            {
                this.expression = expression;
                this.depType = depType;
                this.depPart = depPart;
            }
        }

        /// <summary>
        /// Handles dependencies in list order. A second copySource is caught by a debug assertion,
        /// and an entry of unknown type only asserts.
        /// </summary>
        public void addDependencies(List<Dependency> deps)
        {
            foreach (var d in deps)
            {
                switch (d.depType)
                {
                    case Dependency.Type.copySource:
                        Assert.Debug(__copySource == null);
                        __copySource = d.expression;
                        break;
                    case Dependency.Type.mergeSource:
                        __mergeSources.Add(d.expression);
                        break;
                    default:
                        Assert.DebugFalse();
                        break;
                }
            }
        }

        public override (Model, List<Model>)? sourceModels
        {
            get
            {
                // Null when there are no sources at all. Otherwise the first item may still be
                // null when only merge sources exist; for example, one merge source m and no copy
                // gives (null, [m]).
                if (__copySource != null || __mergeSources.NonEmpty())
                {
                    return ((Model)__copySource, __mergeSources.CastType<Expression, Model>());
                }
                return null;
            }
        }
        // MARK: Content Editing.
        List<EditTerm> __editTerms;
        public List<EditTerm> editTerms
        {
            get
            {
                // Built on first read and cached until resetEditTerms runs. A subclass whose
                // builder returns null fails the assertion that follows.
                if (__editTerms == null)
                {   // lazy init.
                    __editTerms = buildEditTerms();
                }
                Assert.Debug(__editTerms != null);
                return __editTerms;
            }
        }

        /// <summary>
        /// Empties and drops this node's cache, so any caller still holding the old list sees it
        /// emptied. It then recurses into every Expression child so the whole subtree rebuilds.
        /// Non-expression children, and anything below them, are not visited.
        /// </summary>
        public void resetEditTerms()
        {   // Reset edit terms for all child expression models.
            if (__editTerms != null)
            {
                __editTerms.Clear();
                __editTerms = null;
            }
            foreach (var c in children)
            {
                if (c is Expression e)
                {
                    e.resetEditTerms();
                }
            }
        }

        /// <summary>
        /// Each concrete expression type must override this. The base version only asserts as
        /// abstract.
        /// </summary>
        protected virtual List<EditTerm> buildEditTerms()
        {
            Assert.AbstractMethod();
            return null;
        }

        /// <summary>
        /// Returns null when Model.FindModel finds nothing under the id, or finds a model that is
        /// not an Expression.
        /// </summary>
        public static Expression FindExpression(int id)
        {
            var model = Model.FindModel(id);
            if (model != null && model is Expression)
            {
                return model as Expression;
            }
            return null;
        }

        /// <summary>
        /// Common base for the expression commands below, all reported as renderable.
        /// </summary>
        public class Command : CharacterCommand
        {
            protected Command(Character character) : base(character) { }

            public override bool renderable { get { return true; } }
        }

        // MARK: Expression Show.
        public class ShowExpression : Command
        {
            public ShowExpression(Character character) : base(character) { }

            public override List<CharacterCommand> scanCommands(CharacterRenderer characterRenderer)
            {
                // With exactly one parameter that is a Character, scanning descends into that
                // character's own commands. A single non-Character parameter falls back to the
                // base scan. Any other count asserts and returns null.
                if (parameterContents.Count == 1)
                {
                    var character = parameterContents[0] as Character;
                    if (character != null)
                    {
                        return character.scanCommands(characterRenderer);
                    }
                    return base.scanCommands(characterRenderer);
                }
                Assert.DebugFalse();
                return null;
            }

            public override bool execute(CharacterRenderer.Context context)
            {
                // Requires exactly one parameter expression, which the content pane adds as a
                // child of the context model.
                var exprs = parameterExpressions(context);
                if (exprs.Count == 1)
                {
                    context.contentPane.addChildModel(contextModel(context), exprs[0]);
                    return true;
                }
                Assert.DebugFalse();
                return false;
            }
        }

        // MARK: Expression Replace.
        public class ReplaceExpression : Command
        {
            public ReplaceExpression(Character character) : base(character) { }

            public override bool execute(CharacterRenderer.Context context)
            {
                var exprs = parameterExpressions(context);
                // The last parameter replaces all earlier ones; for example, [a, b, c] replaces a
                // and b with c. Each replaced expression needs a view model whose parent view
                // model equals the first one's parent. The replacement is made inside that
                // parent's model. Fewer than two parameters, or a first expression with no view
                // model or parent, asserts and returns false.
                if (exprs.Count >= 2)
                {
                    var previousExprs = exprs.DropRight(1);
                    Assert.Debug(previousExprs.NonEmpty());
                    var lastExpre = exprs.Last();
                    var contentPane = context.contentPane;
                    var previousExprViewModel = contentPane.viewModel(previousExprs.Head());
                    if (previousExprViewModel != null && previousExprViewModel.parent != null)
                    {   // Same parent.
                        var parentViewModel = previousExprViewModel.parent;
                        var parentModel = parentViewModel.model;
                        var isSameParent = true;
                        // Stops at the first expression that has no view model, no parent, or a
                        // different parent.
                        foreach (var e in previousExprs.Tail())
                        {
                            var vm = contentPane.viewModel(e);
                            if (vm != null && vm.parent != null)
                            {
                                isSameParent = parentViewModel == vm.parent;
                            }
                            else
                            {
                                isSameParent = false;
                            }
                            if (!isSameParent)
                            {
                                break;
                            }
                        }
                        if (isSameParent)
                        {   // Replace previous expression(s) with last only one in the same parent.
                            context.contentPane.replaceChildModels(parentModel, previousExprs.Map(e => { return (Model)e; }), lastExpre);
                        }
                        else
                        {   // Multiple expressions can't be replaced for multiple parent.
                            Assert.DebugFalse();
                        }
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return false;
                    }
                }
                else
                {   // Wrong number of expressions to replace.
                    Assert.DebugFalse();
                    return false;
                }
                return true;
            }
        }

        // MARK: Replace-self command. Index converted file only has expression command.
        public class ReplaceSelf : Command
        {
            public ReplaceSelf(Character character) : base(character) { }

            public override bool execute(CharacterRenderer.Context context)
            {
                // Uses the first parameter model to replace the context model. It then records
                // that model as the character's context model, and this command as its loader, so
                // undo can tell whether it is still responsible.
                var replaces = parameterModels(context);
                if ((replaces[0]) is Model replace)
                {   // Replace contextModel with other view tree.
                    // Replacing editMark is trivial. But it is nessesary for user manipulation checking.
                    var replaced = contextModel(context);
                    context.contentPane.replaceModel(replaced, replace);
                    context.setContextModel(contextCharacter, replace);
                    context.setLoaderCommand(contextCharacter, this);
                    return true;
                }
                Assert.DebugFalse();
                return false;
            }

            public override void undo(CharacterRenderer.Context context)
            {
                // Clears the context model only while this command is still the recorded loader.
                // If a later command has since become the loader for the character, undoing this
                // one does nothing.
                if (context.loaderCommandFor(contextCharacter) == this)
                {
                    context.clearContextModel(contextCharacter);
                }
            }
        }

        // MARK: Expression Add.
        // Add expression in to parent expression.
        // In fact, It does not add outside of parent expression.
        public class AddExpression : Command
        {
            public AddExpression(Character character) : base(character) { }

            public override bool execute(CharacterRenderer.Context context)
            {
                // The first parameter is the parent, and every following expression is added to it
                // in order, so at least two parameters are required.
                var exprs = parameterExpressions(context);
                if (exprs.Count >= 2)
                {
                    context.contentPane.addChildModels(exprs[0], exprs.Tail().Map(e => { return (Model)e; }));
                    return true;
                }
                else
                {   // Not enough parameters.
                    Assert.DebugFalse();
                    return false;
                }
            }
        }

        // MARK: Expression AddChild. It can add expression in all context level.
        public class AddChild : Command
        {
            /// <summary>
            /// Selects addChildModelsAfter when true, addChildModelsBefore otherwise.
            /// </summary>
            public readonly bool after;

            public AddChild(Character character, bool after) : base(character)
            {
                this.after = after;
            }

            public override bool execute(CharacterRenderer.Context context)
            {
                // The parameter layout is [target, parent, new...]. For [t, p, x, y] with after =
                // true, x and y are added after t under p.
                var exprs = parameterExpressions(context);
                if (exprs.Count >= 3)
                {
                    var targetExpre = exprs[0];
                    var parentExpre = exprs[1];
                    var newExpres = exprs.Drop(2);
                    if (after)
                    {
                        context.contentPane.addChildModelsAfter(targetExpre, newExpres.Map(e => { return (Model)e; }), parentExpre);
                    }
                    else
                    {   // before.
                        context.contentPane.addChildModelsBefore(targetExpre, newExpres.Map(e => { return (Model)e; }), parentExpre);
                    }
                    return true;
                }
                else
                {
                    Assert.DebugFalse();
                    return false;
                }
            }
        }

        // MARK: Expression Move.
        public class MoveChild : Command
        {
            public readonly bool after;

            public MoveChild(Character character, bool after) : base(character)
            {
                this.after = after;
            }

            public override bool execute(CharacterRenderer.Context context)
            {
                // Uses the same [target, parent, moved...] layout as AddChild, but the listed
                // expressions are moved rather than newly added.
                var exprs = parameterExpressions(context);
                if (exprs.Count >= 3)
                {
                    var targetExpre = exprs[0];
                    var parentExpre = exprs[1];
                    var moves = exprs.Drop(2);
                    if (after)
                    {
                        context.contentPane.moveChildModelsAfter(targetExpre, moves.Map(e => { return (Model)e; }), parentExpre);
                    }
                    else
                    {   // before.
                        context.contentPane.moveChildModelsBefore(targetExpre, moves.Map(e => { return (Model)e; }), parentExpre);
                    }
                    return true;
                }
                else
                {
                    Assert.DebugFalse();
                    return false;
                }
            }
        }

        // MARK: Expression Move sides after and before.
        public class MoveChildSides : Command
        {
            public readonly bool front;

            public MoveChildSides(Character character, bool front) : base(character)
            {
                this.front = front;
            }

            public override bool execute(CharacterRenderer.Context context)
            {
                // Needs exactly [target, parent]. front selects moveChildModelAfter, otherwise
                // moveChildModelBefore, and each is called with null as the third argument.
                var exprs = this.parameterExpressions(context);
                if (exprs.Count == 2)
                {
                    var targetExpre = exprs[0];
                    var parentExpre = exprs[1];
                    if (this.front)
                    {
                        context.contentPane.moveChildModelAfter(targetExpre, parentExpre, null);
                    }
                    else
                    {   // Before.
                        context.contentPane.moveChildModelBefore(targetExpre, parentExpre, null);
                    }
                    return true;
                }
                else
                {
                    Assert.DebugFalse();
                    return false;
                }
            }
        }

        public class TagArgumentData : Model.TagData
        {
            /// <summary>
            /// Argument position decoded by tagApply as an offset from the first argument mark.
            /// </summary>
            public readonly int index;

            public TagArgumentData(Model.Tag tag, int index) : base(tag)
            {
                this.index = index;
            }
        }

        public struct FunctionPhraseId
        {
            static int functionPhraseIdLimit = 6;

            /// <summary>
            /// The limit is exclusive and 0 is excluded, so only ids 1 through 5 are valid; both 0
            /// and 6 are rejected.
            /// </summary>
            public static bool valid(int pid)
            {
                return pid > 0 && pid < functionPhraseIdLimit;
            }
        }

        // Tag value
        public static ValueType? valueTypeApply(int code)
        {
            // Codes 0x7700 through 0x7704 map in order to the five value types. Anything else
            // asserts and returns null.
            switch (code)
            {
                case 0x7700:
                    return ValueType.typeNumberValue;
                case 0x7701:
                    return ValueType.typeFunctionValue;
                case 0x7702:
                    return ValueType.typeMatrixValue;
                case 0x7703:
                    return ValueType.typeArrayValue;
                case 0x7704:
                    return ValueType.typeComplexValue;
                default:
                    Assert.DebugFalse();
                    break;
            }
            return null;
        }

        public static CreateReason? createReasonApply(int mark)
        {
            // Marks 0, 1 and 2 map to unknown, clone and compose. Other marks assert and return
            // null.
            switch (mark)
            {
                case 0:
                    return CreateReason.unknown;
                case 1:
                    return CreateReason.clone;
                case 2:
                    return CreateReason.compose;
                default:
                    Assert.DebugFalse();
                    break;
            }
            return null;
        }

        public static (Model.Tag, Model.TagData)? tagApply(int mark)
        {
            switch (mark)
            {
                case 0x6711:
                    return (Model.Tag.tagEditable, null);
                case 0x6714:
                    return (Model.Tag.tagCurlyBlock, null);
                case 0x6712:
                    return (Model.Tag.tagCurlyBlockOr, null);
                default:
                    // Marks 0x6D20 through 0x6D43 encode an argument tag whose index is the offset
                    // from 0x6D20, so 0x6D20 gives index 0 and 0x6D43 gives 35. Marks outside this
                    // range and the three fixed cases return null without an assertion.
                    if (0x6D20 <= mark && mark <= 0x6D43)
                    {
                        return (Model.Tag.tagArgument, new TagArgumentData(Model.Tag.tagArgument, mark - 0x6D20));
                    }

                    break;
            }
            return null;
        }
    }
}
