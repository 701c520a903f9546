/*
 * Commands belong to a character script: each one is read from a stream, stored on its character
 * and later run against a renderer or player context. A command's parameters are pairs of a
 * content id and an eval id. They resolve through Content lookups and the per-context model map
 * into contents, models or expressions. The static apply factory turns a numeric command code into
 * a subclass and stamps the immediate mode, target id and command id on it. Running goes through
 * scanCommands, then render or play, which both end in execute, with undo reversing what execute
 * added.
 */
using System.Collections.Generic;

namespace FXCore
{
    // Character Command
    public class CharacterCommand
    {
        /// <summary>
        /// Owning character; contextModel resolves its model through the renderer context, so one
        /// command can map to different models in different contexts.
        /// </summary>
        public readonly Character contextCharacter;
        private List<Parameter> __params = new List<Parameter>();
        private bool scriptCommandHook;

        public CharacterCommand(Character contextCharacter, bool scriptCommandHook = false)
        {
            this.contextCharacter = contextCharacter;
            this.scriptCommandHook = scriptCommandHook;
            // The -1 defaults mean "unset": targetContext only looks up ids above zero, so a
            // command built without apply has no target.
            commandId = -1;
            targetContextId = -1;
            immediateMode = false;
        }

        public int targetContextId { get; set; }
        public bool immediateMode { get; set; }
        public int commandId { get; set; }

        // MARK: Context
        public Model contextModel(CharacterRenderer.Context context)
        {
            // The model comes from the context's own map, not from the character, so it is only
            // available once a load has set it in that context.
            var m = context.contextModel(contextCharacter);
            Assert.Debug(m != null);
            return m;
        }

        public Content targetContext(CharacterRenderer.Context context)
        {
            // Zero and negative ids both mean no explicit target, and the caller then falls back
            // to its own scope.
            if (targetContextId > 0)
            {
                return Content.findContent(targetContextId);
            }
            return null;
        }

        public Model targetContextModel(CharacterRenderer.Context context)
        {
            var targetContext = this.targetContext(context);
            if (targetContext != null)
            {
                // Characters are resolved per context, like contextModel; any other content
                // returns its own model directly.
                if (targetContext is Character)
                {
                    return context.contextModel(targetContext as Character);
                }
                return targetContext.getModel();
            }
            return null;
        }

        /// <summary>
        /// Appends, so parsing a command twice would append its parameters a second time.
        /// </summary>
        private void addParameter(List<Parameter> _params)
        {
            __params.AddRange(_params);
        }

        /// <summary>
        /// Returns the live list itself, so a caller that adds to it changes the command's
        /// parameters.
        /// </summary>
        public List<Parameter> parameters => __params;
        public int parameterCount => __params.Count;

        /// <summary>
        /// An index at or past the end yields null instead of throwing; the struct is wrapped in a
        /// nullable for that reason.
        /// </summary>
        public Parameter? parameter(int i)
        {
            if (i < __params.Count)
            {
                return __params[i];
            }
            return null;
        }

        public Content parameterContent(int i)
        {
            var param = parameter(i);
            if (param != null)
            {
                // Only the content id is used here; the eval id is ignored.
                return Content.findContent(param.Value.contentId);
            }
            return null;
        }

        /// <summary>
        /// Rebuilt on every access. Parameters whose content is not found are dropped, so the
        /// result can be shorter than parameterCount and its indices need not match parameter
        /// indices.
        /// </summary>
        public List<Content> parameterContents
        {
            get
            {
                var contents = new List<Content>();
                for (int b = this.parameterCount, i = 0; i < b; i++)
                {
                    var oneContent = this.parameterContent(i);
                    if (oneContent != null)
                    {
                        contents.Add(oneContent);
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }
                return contents;
            }
        }

        /// <summary>
        /// An eval id of 0 means plain content, and anything else means an expression. For example
        /// Parameter(12, 0) gives content 12's model, while Parameter(0, 5) gives expression 5
        /// looked up in this command's context model. The Expression result is assigned as a Model.
        /// </summary>
        public Model parameterModel(CharacterRenderer.Context context, int i)
        {
            Model model = null;
            var param = parameter(i);
            if (param != null)
            {
                var d = param.Value;
                // With eval id 0 and a content id of zero or less there is nothing to resolve, so
                // the result stays null.
                if (d.evalId == 0)
                {
                    if (d.contentId > 0)
                    {
                        var content = Content.findContent(d.contentId);
                        if (content != null)
                        {   // Ignoring eval context.
                            model = content.getModel();
                        }
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }
                else
                {
                    model = parameterExpression(context, i);
                }
            }
            Assert.Debug(model != null);
            return model;
        }

        /// <summary>
        /// Unlike parameterExpressions, null results are kept, so the list length always equals
        /// parameterCount and indices line up.
        /// </summary>
        public List<Model> parameterModels(CharacterRenderer.Context context)
        {
            var models = new List<Model>();
            for (int ps = this.parameterCount, i = 0; i < ps; i++)
            {
                var model = this.parameterModel(context, i);
                Assert.Debug(model != null);
                models.Add(model);
            }
            return models;
        }

        /// <summary>
        /// Picks the model to search first: a positive content id uses that content's model, and
        /// zero or negative uses this command's context model. The expression is looked up there by
        /// eval id. If that model is missing or lacks the id, the global Content store is tried.
        /// </summary>
        public Expression parameterExpression(CharacterRenderer.Context context, int i)
        {
            Expression expr = null;
            var p = parameter(i);
            if (p != null)
            {
                var param = p.Value;
                var evalId = param.evalId;
                var contentId = param.contentId;

                Model contextModel = null;
                if (contentId > 0)
                {
                    var content = Content.findContent(contentId);
                    if (content != null)
                    {
                        contextModel = content.getModel();
                    }
                }
                else
                {   // param.contentId == 0.
                    // Context model is "this" model of this command.
                    contextModel = this.contextModel(context);
                }
                // If the content lookup failed, contextModel is still null and only the global
                // fallback is tried.
                if (contextModel != null)
                {
                    expr = contextModel.findExpression(evalId);
                }
                if (expr == null)
                {   // Fallback. Try find expression directly in model store.
                    expr = Content.FindExpression(evalId);
                }
            }
            Assert.Debug(expr != null);
            return expr;
        }

        /// <summary>
        /// Null expressions are skipped, so positions in the result need not match parameter
        /// indices.
        /// </summary>
        public List<Expression> parameterExpressions(CharacterRenderer.Context context)
        {
            var exprs = new List<Expression>();
            for (int b = this.parameterCount, i = 0; i < b; i++)
            {
                var expr = this.parameterExpression(context, i);
                if (expr != null)
                {
                    exprs.Add(expr);
                }
            }
            return exprs;
        }

        // MARK: Command Action. No UI actions here.
        public virtual bool? parseCommand(Character character, Stream stream)
        {
            var ret = parseCommandParams(character, stream);
            if (ret != null)
            {
                character.addCommand(this);
                return true;
            }
            else
            {
                Assert.DebugFalse();
            }
            return null;
        }

        /// <summary>
        /// Reads (short, int) pairs until the terminating short id, prepending each pair to the
        /// list built from the rest so the order matches the stream. For example short 7, int 0,
        /// short 3, int 9, then the terminator gives [Parameter(7,0), Parameter(3,9)]. Recursion
        /// depth equals the parameter count, and any failed read makes the whole list null, so
        /// nothing is added.
        /// </summary>
        protected bool? parseCommandParams(Character character, Stream stream)
        {
            List<Parameter> readParams()
            {   // Maybe using recursion is not good. :-)
                var id = stream.readShort(false);
                if (id != null)
                {
                    if (id == 0x71C3)
                    {   // Param list end.
                        return new List<Parameter>();
                    }
                    var mark = stream.readInt(false);
                    // The rest is read before the mark is checked, so a failed int read still
                    // recurses before the whole result turns null.
                    var prs = readParams();
                    if (mark != null && prs != null)
                    {
                        // The short becomes the content id and the int becomes the eval id.
                        var paramDecl = new Parameter(id.Value, mark.Value);
                        var paramsDecl = new List<Parameter> { paramDecl };
                        paramsDecl.AddRange(prs);
                        return paramsDecl;
                    }
                }
                return null;
            }

            var ps = readParams();
            if (ps != null)
            {
                addParameter(ps);
                return true;
            }
            Assert.DebugFalse();
            return null;
        }

        // MARK: Command Run.
        public virtual List<CharacterCommand> scanCommands(CharacterRenderer characterRenderer)
        {
            return new List<CharacterCommand> { this };
        }

        /// <summary>
        /// The base renderable is false, so commands that do not override it are skipped here while
        /// play still executes them.
        /// </summary>
        public virtual void render(CharacterRenderer.Context context)
        {
            if (renderable)
            {
                this.execute(context);
            }
        }

        public virtual bool renderable { get { return false; } }

        /// <summary>
        /// Ignores renderable: in play every command executes.
        /// </summary>
        public virtual bool play(CharacterPlayer.PContext context)
        {
            return this.execute(context);
        }

        public virtual void undo(CharacterRenderer.Context context) { }

        /// <summary>
        /// Subclasses must override this; the base reports failure.
        /// </summary>
        public virtual bool execute(CharacterRenderer.Context context)
        {
            Assert.AbstractMethod();
            return false;
        }

        // MARK: Command Class.
        public static CharacterCommand apply(int commandCode, bool immediateMode, Character contextObject, int contextCharaterId, int commandId)
        {
            CharacterCommand c = null;
            switch (commandCode)
            {
                case 0x010E:
                    c = new ParallelCharacterCommand(contextObject);
                    break;
                case 0x0001:
                    c = new CharacterShowCommand(contextObject);
                    break;
                case 0x0002:
                    Assert.DebugFalse();
                    break;
                case 0x0101:
                    c = new Expression.ShowExpression(contextObject);
                    break;
                case 0x0102:
                    c = new Expression.ReplaceExpression(contextObject);
                    break;
                case 0x0105:
                    c = new Expression.ReplaceSelf(contextObject);
                    break;
                case 0x0104:
                    c = new Expression.AddExpression(contextObject);
                    break;
                case 0x0106:
                    c = new Expression.AddChild(contextObject, true);
                    break;
                case 0x0107:
                    c = new Expression.AddChild(contextObject, false);
                    break;
                case 0x0108:
                    c = new Expression.MoveChild(contextObject, true);
                    break;
                case 0x0109:
                    c = new Expression.MoveChild(contextObject, false);
                    break;
                case 0x010B:
                    c = new Expression.MoveChildSides(contextObject, true);
                    break;
                case 0x010C:
                    c = new Expression.MoveChildSides(contextObject, false);
                    break;
                case 0x0130:
                case 0x0131:
                    c = new Focus.ShowCommand(contextObject);
                    break;
                case 0x0132:
                    c = new Focus.HideCommand(contextObject);
                    break;
                case 0x0140:
                    c = new Canvas.ShowPenTip(contextObject);
                    break;
                case 0x0141:
                    c = new Canvas.HidePenTip(contextObject);
                    break;
                case 0x0148:
                    c = new Marker.ShowCommand(contextObject);
                    break;
                case 0x014B:
                    c = new Marker.HideCommand(contextObject);
                    break;
                case 0x014C:
                    c = new Marker.RemoveCommand(contextObject);
                    break;
                case 0x013A:
                    c = new Note.ShowNoteCommand(contextObject);
                    break;
                case 0x013B:
                    c = new Note.HideNoteCommand(contextObject);
                    break;
                case 0x0150:
                    c = new PauseCommand(contextObject);
                    break;
                case 0x0160:
                    c = new Derivation.BeginDerivation(contextObject);
                    break;
                case 0x0161:
                    c = new Derivation.EndDerivation(contextObject);
                    break;
                default:
                    Assert.DebugFalse();
                    break;
            }

            // Set after construction because the constructors reset these to -1 or false;
            // contextCharaterId ends up as the target id.
            if (c != null)
            {
                c.immediateMode = immediateMode;
                c.targetContextId = contextCharaterId;
                c.commandId = commandId;
            }
            return c;
        }

        /// <summary>
        /// One parsed parameter: a content id plus an eval id, where an eval id of 0 means the
        /// parameter is plain content.
        /// </summary>
        public struct Parameter
        {
            public readonly int contentId;
            public readonly int evalId;

            public Parameter(int contentId, int evalId)
            {
                this.contentId = contentId;
                this.evalId = evalId;
            }
        }
    }

    // MARK: Content load command.
    public class ContentLoadCommand : CharacterCommand
    {
        /// <summary>
        /// Attaches the context character's model under the right parent view model and records
        /// itself as the character's loader so undo can detach it.
        /// </summary>
        public ContentLoadCommand(Character character) : base(character) { }

        public override bool renderable => true;

        /// <summary>
        /// The PauseCommand added here is never parsed, so its duration stays at the default 0.
        /// </summary>
        public override List<CharacterCommand> scanCommands(CharacterRenderer characterRenderer)
        {   // Do both load (self) and pause run.
            return new List<CharacterCommand> { this, new PauseCommand(contextCharacter) };
        }

        /// <summary>
        /// The parent is the root view model for a global-context model or for the play-scope
        /// character, otherwise the view model of the parent character's model. Any other case
        /// fails. The child is then added, and the context model and loader are recorded.
        /// </summary>
        public override bool execute(CharacterRenderer.Context context)
        {
            var contentPane = context.contentPane;

            var loadContextModel = this.contextModel(context);
            var parentViewModel = default(ViewModel);
            if (loadContextModel.hasTag(Model.Tag.tagGlobalContext))
            {
                parentViewModel = context.characterRootViewModel;
            }
            else if (this.contextCharacter == context.playScopeCharacter)
            {
                parentViewModel = context.characterRootViewModel;
            }
            else if (this.contextCharacter.parent is Character)
            {
                var parentModel = context.contextModel(this.contextCharacter.parent as Character);
                if (parentModel != null)
                {
                    parentViewModel = contentPane.viewModel(parentModel);
                }
                else
                {
                    Assert.DebugFalse();
                    return false;
                }
            }
            else
            {
                Assert.DebugFalse();
                return false;
            }

            if (parentViewModel != null)
            {
                var loadce = contentPane.getViewModel(loadContextModel);
                // A model already under the parent is left alone and counts as success, without
                // recording the context model or loader again.
                if (!parentViewModel.hasChild(loadce))
                {
                    if (context.addChildModelFor(this, parentViewModel.model, loadContextModel))
                    {
                        context.setContextModel(this.contextCharacter, loadContextModel);
                        context.setLoaderCommand(this.contextCharacter, this);
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return false;
                    }
                }
            }
            else
            {   // Error or character is not in any content view.
                Assert.DebugFalse();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the command recorded as the character's loader undoes the load, so an undo from any
        /// other command changes nothing.
        /// </summary>
        public override void undo(CharacterRenderer.Context context)
        {   // Undo load command.
            if (context.loaderCommandFor(contextCharacter) == this)
            {
                var contentPane = context.contentPane;

                var loadContextModel = contextModel(context);
                var parentViewModel = default(ViewModel);
                if (loadContextModel.hasTag(Model.Tag.tagGlobalContext))
                {
                    parentViewModel = context.characterRootViewModel;
                }
                else if (this.contextCharacter == context.playScopeCharacter)
                {
                    parentViewModel = context.characterRootViewModel;
                }
                else if (this.contextCharacter.parent is Character)
                {
                    var parentModel = context.contextModel(this.contextCharacter.parent as Character);
                    if (parentModel != null)
                    {
                        parentViewModel = contentPane.viewModel(parentModel);
                    }
                }
                if (parentViewModel != null)
                {
                    // The model is removed before the character's context model is cleared, which
                    // undoes both steps of execute.
                    context.contentPane.removeChildModel(parentViewModel, loadContextModel);
                    context.clearContextModel(this.contextCharacter);
                }
                else
                {
                    Assert.DebugFalse();
                }
            }
        }
    }

    /// <summary>
    /// Base for commands holding an ordered list of sub-commands that addCommand appends to; its
    /// constructor is protected, so only subclasses build it.
    /// </summary>
    public class CompositeCharacterCommand : CharacterCommand
    {
        private List<CharacterCommand> __subCommands = new List<CharacterCommand>();

        protected CompositeCharacterCommand(Character character) : base(character) { }

        public List<CharacterCommand> subCommands => __subCommands;

        public void addCommand(CharacterCommand cmd) { __subCommands.Add(cmd); }
    }

    public class ParallelCharacterCommand : CompositeCharacterCommand
    {
        public ParallelCharacterCommand(Character character) : base(character) { }

        public override bool renderable { get { return true; } }

        /// <summary>
        /// Registers itself first, then marks itself as the character's parallel command while
        /// sub-commands are read and resets the mark afterwards, also on failure. The result is
        /// true if at least one sub-command was read before a non-matching code, and false if the
        /// first code does not match. It is null if peeking or reading fails anywhere, because a
        /// null from the innermost call propagates up.
        /// </summary>
        public override bool? parseCommand(Character character, Stream stream)
        {
            bool? readSubCommands()
            {
                // Only peeked, so a non-matching code stays in the stream for whoever reads next.
                var code = stream.peekShort();
                if (code != null)
                {
                    if (code == 0x5AB8)
                    {
                        if (Reader.readCommand(character, stream) != null)
                        {
                            if (readSubCommands() != null)
                            {
                                return true;
                            }
                        }
                        return null;
                    }
                    else
                    {
                        return false;
                    }
                }
                return null;
            }

            character.addCommand(this);
            character.setParallelCommand(this);
            var ret = readSubCommands();
            character.resetParallelCommand(this);
            return ret;
        }

        /// <summary>
        /// Runs every sub-command in list order and ignores their results. A play context with
        /// forRender off plays them, a render-mode play context or a show context renders them, and
        /// any other context fails.
        /// </summary>
        public override bool execute(CharacterRenderer.Context context)
        {
            if (context is CharacterPlayer.PContext)
            {
                var playContext = (context as CharacterPlayer.PContext);
                // Rendering only runs sub-commands whose renderable is true, while playing runs
                // all of them.
                if (!context.forRender)
                {   // Play context.
                    foreach (var c in subCommands)
                    {
                        c.play(playContext);
                    }
                }
                else
                {   // Render context.
                    foreach (var c in subCommands)
                    {
                        c.render(playContext);
                    }
                }
            }
            else if (context is CharacterShower.SContext)
            {
                var showContext = (context as CharacterShower.SContext);
                foreach (var c in subCommands)
                {
                    c.render(showContext);
                }
            }
            else
            {
                Assert.DebugFalse();
                return false;
            }
            return true;
        }
    }

    // MARK: Character Show.
    public class CharacterShowCommand : CharacterCommand
    {
        /// <summary>
        /// Adds exactly one content parameter's model under a target model and records character
        /// content's loader for cleanup.
        /// </summary>
        public CharacterShowCommand(Character character) : base(character) { }

        public override bool renderable { get { return true; } }

        /// <summary>
        /// With exactly one content, a Character expands into that character's own scanned
        /// commands, and other content keeps this command. Any other count returns null.
        /// </summary>
        public override List<CharacterCommand> scanCommands(CharacterRenderer characterRenderer)
        {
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
            // parameterContents is rebuilt on each access, so the count check and the element read
            // below are separate lookups.
            if (parameterContents.Count == 1)
            {
                var content = parameterContents[0];

                var targetContext = this.targetContext(context);
                Model targetModel = null;
                if (targetContext != null)
                {
                    // Uses getModel directly rather than targetContextModel, so a target
                    // character's per-context model is not consulted.
                    targetModel = targetContext.getModel();
                }
                // A missing or unresolved target falls back to this command's context model.
                if (targetModel == null)
                {   // this scope
                    targetModel = this.contextModel(context);
                }
                Assert.Debug(targetModel != null);

                if (context.addChildModelFor(this, targetModel, content.getModel()))
                {   // Store loader command for resource clean up at the end.
                    if (content is Character)
                    {
                        context.setLoaderCommand(content as Character, this);
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return false;
                }
            }
            else
            {
                Assert.DebugFalse();
                return false;
            }
            return true;
        }

        public override void undo(CharacterRenderer.Context context)
        {
            // Mirrors execute: the same target fallback, then removal of the content's model and
            // release of the loader record.
            if (parameterContents.Count == 1)
            {
                var content = parameterContents[0];

                var targetContext = this.targetContext(context);
                Model targetModel = null;
                if (targetContext != null)
                {
                    targetModel = targetContext.getModel();
                }
                if (targetModel == null)
                {   // this scope
                    targetModel = this.contextModel(context);
                }
                if (targetModel != null)
                {
                    context.contentPane.removeChildModel(targetModel, content.getModel());
                    if (content is Character)
                    {
                        context.resetLoaderCommand(content as Character, this);
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return;
                }
            }
            else
            {
                Assert.DebugFalse();
            }
        }
    }

    /// <summary>
    /// Reads one int as its duration through Reader.convertToDouble; its execute does nothing, and
    /// since renderable stays false, render skips it.
    /// </summary>
    public class PauseCommand : CharacterCommand
    {
        private double duration;

        public PauseCommand(Character character) : base(character) { }

        /// <summary>
        /// Does not use the parameter list format: a single int follows, and if it cannot be read
        /// the command is not registered and null is returned.
        /// </summary>
        public override bool? parseCommand(Character character, Stream stream)
        {
            bool? ret = default(bool?);
            var param = stream.readInt(false);
            if (param != null)
            {
                duration = Reader.convertToDouble(param.Value);

                character.addCommand(this);
                ret = true;
            }
            return ret;
        }

        public override bool execute(CharacterRenderer.Context context)
        {   // Do it in playing.
            return true;
        }
    }

}
