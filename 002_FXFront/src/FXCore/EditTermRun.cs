/*
 * Keeps an ordered run of EditTerm children in a math editor, together with the editor pane's view
 * children that mirror them. A single shared key action controller turns token insertion,
 * shift-left, shift-right and backspace into term edits, cursor moves and history records. The run
 * also turns its terms' tokens into a Phrase tree and caches that tree until resetPhrase clears
 * it. Parsing is a layered descent: parentheses, comma lists, a leading word phrase, relations,
 * absolute and integral wrappers, sums, products, divisions and compositions, dot products, and
 * finally factors built from numbers, variables, groups, postfix and prefix operators. Static make
 * and flatten helpers merge nested runs into one flat list of terms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CSExtension;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace FXCore
{
    /// <summary>
    /// A cursor position inside a run is a term index from 0 to termCount, where index i sits just
    /// before childTerms[i]. Backspace at i removes childTerms[i - 1], and shift-right at i offers
    /// the event to childTerms[i].
    /// </summary>
    public class EditTermRun : EditModel
    {
        /// <summary>
        /// Set by createViewFrame. The key handlers assert that its child count equals termCount,
        /// so every insert or remove must update the pane and the model together.
        /// </summary>
        private ViewModel __viewModel;
        /// <summary>
        /// Cached parse result. Null means the run has not been parsed yet: parse fills it and
        /// resetPhrase clears it.
        /// </summary>
        private Phrase __phrase;
        public EditTermRun():base() {
            Assert.Break();
        }

        #region StandardModelStuff

        /// <summary>
        /// Accepts a child only if it is an EditTerm, which is the rule that lets childTerms treat
        /// every child as an EditTerm.
        /// </summary>
        public override bool validNode(Model c) {
            return c is EditTerm;
        }


        public List<EditTerm> childTerms => childList.CastType<Model, EditTerm>();
        public int termCount => childCount;

        /// <summary>
        /// Concatenates the token keys of all terms in child order, then FilterUnique drops
        /// repeats. For example, terms with keys [a, b] and [b, c] yield a, b and c once each.
        /// </summary>
        public List<TokenKey> tokenKeys =>
            childTerms.FlatMap((EditTerm t) => t.tokenKeys).FilterUnique();
        /// <summary>
        /// Null when the parent is not an EditRunGroup. parse uses this to choose between EmptyRun
        /// and EmptyPhrase for an empty run.
        /// </summary>
        public EditRunGroup parentRunGroup => parent as EditRunGroup;

        /// <summary>
        /// Inserts at index i by adding the term after childTerms[i - 1], or after null when i is
        /// 0, which puts it at the front. For example, i = 2 places the term after childTerms[1].
        /// The model child is added before the pane is told, so the pane receives the same anchor
        /// term. Without an editor, nothing is inserted and only a debug assertion fires.
        /// </summary>
        public void insertTerm(EditTerm term, int i) {
            if(editor != null) {
                var e = editor;
                EditTerm parentTerm = i > 0 ? childTerms[i - 1] : null;
                addChildAfter(term, parentTerm);
                e.editorPane.addChildModelAfter(this, term, parentTerm);
            }
            else {
                Assert.DebugFalse();
            }
        }
        /// <summary>
        /// Removes the term from the editor pane first and from the model children second, which is
        /// the reverse of insertTerm's order. Without an editor, nothing is removed.
        /// </summary>
        public void removeTerm(EditTerm term) {
            if (editor != null) {
                var e = editor;
                e.editorPane.removeChildModel(this, term);
                removeChild(term);
            }
            else {
                Assert.DebugFalse();
            }
        }
        /// <summary>
        /// Each term goes in at idx + i, one after the previous, so the list keeps its order. For
        /// example, inserting [x, y] at 1 into [a, b] gives [a, x, y, b].
        /// </summary>
        public void insertTerms(List<EditTerm> terms, int idx) {
            for (var i = 0; i < terms.Count; i++) {
                insertTerm(terms[i], idx + i);
            }
        }
        /// <summary>
        /// Removes every term through removeTerm, so the pane's view children are dropped along
        /// with the model children.
        /// </summary>
        public void clearTerms() {
            foreach (EditTerm term in childTerms) {
                removeTerm(term);
            }
        }

        /// <summary>
        /// Builds the run's view once; the assertion requires that no view exists yet and that the
        /// view model belongs to this run. The view model is kept for the child-count checks in the
        /// key handlers. Sizes and padding are given in em, so they scale with the font.
        /// </summary>
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
            Assert.Debug(viewModel.view == null && viewModel.model == this);
            __viewModel = viewModel;
            return new __View(this, viewModel) {
                layoutable = {
                    minSizeSpec = Size.Spec.em(0.1, 1)
                },
                measureSpec = {
                    padding = Padding.Spec.em(0.02, 0, 0.05, 0)
                },
                touchPadding = Padding.Spec.make(1, 0.5)
            };
        }
        /// <summary>
        /// A single static controller shared by every run. Each handler finds its run through the
        /// target argument, so the controller must keep no per-run state.
        /// </summary>
        private static __KeyActionController __keyActionController = new __KeyActionController();
        public override ActionController actionController => __keyActionController;
        private class __KeyActionController : KeyActionController {
            public __KeyActionController():base() { }
            /// <summary>
            /// Inserts the term made from the key at the cursor index and records the insertion in
            /// history. If the new term names an inner run as its initial cursor holder, the cursor
            /// moves to index 0 of that run; otherwise it moves just past the new term. For
            /// example, typing a left parenthesis at index 3 inserts at 3 and moves the cursor to 4
            /// when no holder is named, and the right parenthesis is then offered as an option key.
            /// </summary>
            public override void handleTokenKey(TokenKey tkey, KeyAction kaction, Control target) {
                if (target is EditTermRun run && run.editor != null) {
                    if (run.editor.cursor.position is Cursor.Position position) {
                        var e = run.editor;
                        var cursor = e.cursor;
                        Assert.Debug(position.run == run);
                        var termIndex = position.position;
                        Assert.Debug(termIndex <= run.termCount && run.__viewModel != null && run.__viewModel.childCount == run.termCount);
                        EditTerm term = tkey.makeTerm();
                        run.insertTerm(term, termIndex);
						if (term.initialCursorHolder() is EditTermRun mrun) {
                            cursor.setPosition(new Cursor.Position(mrun, 0), useInterval: false);
                        }
						else {
                        	cursor.setPosition(new Cursor.Position(run, termIndex + 1), useInterval: false);
						}
						e.history.recordAddTerm(term);
                        // Offers the matching partner key after an opening key: right parenthesis
                        // after left, absRight after absLeft and the reverse, approach after lim,
                        // dx after integral. The parser's pair wrappers need both ends of each
                        // pair.
                        if (tkey == Key.leftParenthesis) {
                            e.hostWidget.addOptionKeys(new List<Key>() { Key.rightParenthesis });
                        }
                        else if (tkey == Key.absLeft) {
                            e.hostWidget.addOptionKeys(new List<Key>() { Key.absRight });
                        }
                        else if (tkey == Key.absRight) {
                            e.hostWidget.addOptionKeys(new List<Key>() { Key.absLeft });
                        }
						else if (tkey == Key.lim) {
							e.hostWidget.addOptionKeys(new List<Key>() { Key.approach });
                        }
                        else if (tkey == Key.integral) {
                            e.hostWidget.addOptionKeys(new List<Key>() { Key.dx });
						}
						kaction.setDone();
                        return;
                    }
                }
                // Reached when the target is not a run with an editor or the cursor has no
                // position. The action is then not marked done.
                Assert.DebugFalse();
            }
            /// <summary>
            /// In the target phase the cursor is in this run. If a term lies to the left, it is
            /// offered the event by capture; at index 0 the event bubbles to the parent. In the
            /// capture phase the event comes in from outside, and since the move is leftward the
            /// cursor lands at the run's end, termCount. In the bubble phase a child term passed
            /// the event up, and the cursor lands just before that child.
            /// </summary>
            public override void handleShiftLeftKey(KeyAction kaction, Control target) {
                if (target is EditTermRun run && run.editor != null) {
                    var cursor = run.editor.cursor;
                    switch (kaction.phase) {
                        case Event.Phase.target: {
                                Assert.Debug(cursor.position.HasValue && cursor.position.Value.run == run);
                                var termIndex = cursor.position.Value.position;
                                Assert.Debug(termIndex <= run.termCount && run.__viewModel != null && run.__viewModel.childCount == run.termCount);
                                if (termIndex > 0) {
                                    // If the left neighbour accepts the capture, it handles the
                                    // move and this handler stops. Otherwise the cursor steps over
                                    // that term to termIndex - 1.
                                    if (run.dispatcher.captureEvent(kaction, run.childTerms[termIndex - 1])) break;
                                    cursor.setPosition(new Cursor.Position(run, termIndex - 1), useInterval: true);
									kaction.setDone();
                                }
                                else {
                                    run.dispatcher.bubbleEvent(kaction);
                                }
                                break;
                            }
                        case Event.Phase.capture: {
                                cursor.setPosition(new Cursor.Position(run, run.termCount), useInterval: true);
                                kaction.setDone();
                                break;
                            }
                        // lastControl is the child that bubbled the event. For example, a child at
                        // index 2 puts the cursor at position 2, just left of it. A lastControl
                        // that is not one of this run's terms only trips the debug assertion.
                        case Event.Phase.bubble: {
                                var terms = run.childTerms;
                                if (kaction.lastControl is EditTerm sterm) {
                                    var c = terms.FindIndex((EditTerm t) => t == sterm);
                                    if (c >= 0) {
                                        cursor.setPosition(new Cursor.Position(run, c), useInterval: true);
                                        kaction.setDone();
                                    }
                                    else {
                                        Assert.DebugFalse();
                                    }
                                }
                                else {
                                    Assert.DebugFalse();
                                }
                                break;
                            }
                    }
                }
                else {
                    Assert.DebugFalse();
                }
            }
            /// <summary>
            /// Mirror of shift-left. In the target phase the term at termIndex is offered the
            /// capture, and bubbling to the parent happens when the cursor is already at termCount.
            /// A capture from outside lands at index 0, the run's start.
            /// </summary>
            public override void handleShiftRightKey(KeyAction kaction, Control target) {
                if (target is EditTermRun run && run.editor != null) {
                    var cursor = run.editor.cursor;
                    switch (kaction.phase) {
                        case Event.Phase.target: {
                                Assert.Debug(cursor.position.HasValue && cursor.position.Value.run == run);
                                var termIndex = cursor.position.Value.position;
                                Assert.Debug(termIndex <= run.termCount && run.__viewModel != null && run.__viewModel.childCount == run.termCount);
                                if (termIndex < run.termCount) {
                                    // If the right neighbour accepts the capture it handles the
                                    // move; otherwise the cursor steps past it to termIndex + 1.
                                    if (run.dispatcher.captureEvent(kaction, run.childTerms[termIndex])) break;
                                    cursor.setPosition(new Cursor.Position(run, termIndex + 1), useInterval: true);
                                    kaction.setDone();
                                }
                                else {
                                    run.dispatcher.bubbleEvent(kaction);
                                }
                                break;
                            }
                        case Event.Phase.capture: {
                                cursor.setPosition(new Cursor.Position(run, 0), useInterval: true);
                                kaction.setDone();
                                break;
                            }
                        case Event.Phase.bubble: {
                                var terms = run.childTerms;
                                if (kaction.lastControl is EditTerm sterm) {
                                    var c = terms.FindIndex((EditTerm t) => t == sterm);
                                    if (c >= 0) {
                                        // Lands just right of the child that bubbled. For example,
                                        // a child at index 2 gives cursor position 3.
                                        cursor.setPosition(new Cursor.Position(run, c + 1), useInterval: true);
                                        kaction.setDone();
                                    }
                                    else {
                                        Assert.DebugFalse();
                                    }
                                }
                                else {
                                    Assert.DebugFalse();
                                }
                                break;
                            }
                    }
                }
                else {
                    Assert.DebugFalse();
                }
            }

            /// <summary>
            /// Only the target phase is handled; a backspace in capture or bubble phase falls
            /// through the switch and is not marked done.
            /// </summary>
            public override void handleBackspaceKey(KeyAction kaction, Control target) {
                if (target is EditTermRun run && run.editor != null) {
                    var e = run.editor;
                    var cursor = e.cursor;
                    switch (kaction.phase) {
                        case Event.Phase.target: {
                                Assert.Debug(cursor.position?.run == run);
                                // A missing cursor position becomes -1, which reaches neither real
                                // branch and only trips the debug assertion.
                                var termIndex = cursor.position?.position ?? -1;
                                Assert.Debug(termIndex <= run.termCount && run.__viewModel != null && run.__viewModel.childCount == run.termCount);
                                if (termIndex > 0) {
                                    var term = run.childTerms[termIndex - 1];
                                    run.removeTerm(term);
                                    // The cursor is set after the removal so that its index refers
                                    // to the shortened list. For example, cursor 3 removes
                                    // childTerms[2] and the cursor ends at 2.
                                    cursor.setPosition(new Cursor.Position(run, termIndex - 1), useInterval: false);
                                    e.history.recordRemoveTerm(term);
                                    kaction.setDone();
                                }
                                else if (termIndex == 0) {
                                    // At the run's start there is nothing to delete here, so the
                                    // event goes up to the parent.
                                    run.dispatcher.bubbleEvent(kaction);
                                }
                                else {
                                    Assert.DebugFalse();
                                }
                                break;
                            }
                    }
                }
                else {
                    Assert.DebugFalse();
                }
            }
        }
        /// <summary>
        /// Works like token insertion, but the term comes from a PhraseKey, the cursor always moves
        /// just past the new term, and no option keys are offered. Returns true when a term was
        /// inserted, and false when there is no editor or the cursor has no position.
        /// </summary>
        public bool handleInsertWord(PhraseKey wkey)
        {
            if (editor != null) {
                var e = editor;
                if(e.cursor.position is Cursor.Position position) {
                    var cursor = e.cursor;
                    var termIndex = position.position;
                    Assert.Debug(termIndex <= termCount && __viewModel != null && __viewModel.childCount == termCount);
                    EditTerm term = wkey.makeTerm();
                    insertTerm(term, termIndex);
                    cursor.setPosition(new Cursor.Position(this, termIndex + 1), useInterval: false);
                    e.history.recordAddTerm(term);
                    return true;
                }
                else {
                    Assert.DebugFalse();
                    return false;
                }
            }
            else {
                Assert.DebugFalse();
                return false;
            }
        }
        /// <summary>
        /// The run's view: a horizontal composer lays out the term views, and a reference to the
        /// run is kept for the composer and touch handling.
        /// </summary>
        public class __View : View {
            public readonly EditTermRun run;
            public __View(EditTermRun run, ViewModel vmodel) : base(run.editor.editorPane, vmodel, new __Composer(), null, null, new EditTermRunTouchCountrol()) {
                this.run = run;
            }
            private class __Composer : HorizontalComposer {
                /// <summary>
                /// Before the base horizontal measure, each power view among the parts receives the
                /// whole list of parts to synchronise its base against. This way the adjustment is
                /// already in place when the parts are measured.
                /// </summary>
                public override bool beginMeasure(Layout.Context context, Layoutable target) {
                    if(target.source is __View view) {
                        var termParts = view.layoutable.autoPositionParts;
                        foreach(var termPart in termParts) {
                            if (termPart.source is EditPower.__PowerView ppview) {
                                ppview.synchBase(termParts);
                            }
                        }
                        return base.beginMeasure(context, target);
                    }
                    else {
                        Assert.DebugFalse();
                        return false;
                    }
                }
                /// <summary>
                /// An empty run still needs a visible size, so it is measured as empty content at
                /// 0.6 times the view's font size. A run with parts uses the base horizontal
                /// measure.
                /// </summary>
                public override void measureAutoSize(Layout.Context context, Layoutable target) {
                    if(target.source is __View view) {
                        var termParts = view.layoutable.autoPositionParts;
                        if (termParts.IsEmpty()) {
                            var phd = Measure.horizontal(termParts).Item2;
                            var fsize = view.getFontSize() * 0.6;
                            target.applyContentMeasure(context, default(Size), phd, view.font, fsize);
                        }
                        else {
                            base.measureAutoSize(context, target);
                        }
                    }
                    else {
                        Assert.DebugFalse();
                    }
                }
            }

        }
        #endregion

        #region Factoring
        /// <summary>
        /// Wraps the arguments in a list and defers to the list overload.
        /// </summary>
        public static EditTermRun make(params EditModel[] terms) {
            return make(new List<EditModel>(terms));
        }
        /// <summary>
        /// A single argument that is already a run is returned as the same instance. Otherwise a
        /// new run is built, the children of nested runs are spliced in and other terms are added
        /// directly. For example, [a, run(b, c), d] gives run(a, b, c, d).
        /// </summary>
        public static EditTermRun make(List<EditModel> terms) {
            if (terms.Count == 1 && terms[0] is EditTermRun run) {
                return run;
            }
            else {
                var nrun = new EditTermRun();
                foreach (var term in terms) {
                    if (term is EditTermRun run2) {
                        nrun.addChilds(run2.childList);
                    }
                    else {
                        nrun.addChild(term);
                    }
                }
                return nrun;
            }
        }
		/// <summary>
		/// Always builds a new run, even for a single term, adding each term as a direct child.
		/// </summary>
		public static EditTermRun make(List<EditTerm> terms) {
			var nrun = new EditTermRun();
			foreach (var term in terms) {
				nrun.addChild(term);
			}
			return nrun;
		}

        /// <summary>
        /// Replaces each run by its terms and keeps plain terms; any other model is dropped, with a
        /// debug assertion. For example, [a, run(b, c)] gives [a, b, c].
        /// </summary>
        public static List<EditTerm> flatten(List<EditModel> terms) {
            var eterms = new List<EditTerm>();
            foreach (var term in terms) {
                if (term is EditTermRun trun) {
                    eterms.AddRange(trun.childTerms);
                }
                else if (term is EditTerm nterm) {
                    eterms.Add(nterm);
                }
                else {
                    Assert.DebugFalse();
                }
            }
            return eterms;
        }
        /// <summary>
        /// A list of EditTerm is already flat, so the same list instance is returned.
        /// </summary>
        public static List<EditTerm> flatten(List<EditTerm> terms) {
            return terms;
        }

        #endregion Factoring

        #region Phrasing
        /// <summary>
        /// The cached phrase is not rebuilt on its own. Clearing the phrase and the cache here
        /// makes the next parse read the current terms.
        /// </summary>
        public void resetPhrase() {
            __phrase?.clear();
            __phrase = null;
        }
        /// <summary>
        /// One token per term, in child order.
        /// </summary>
        public List<Token> scanTokens() => childTerms.Map((t) => t.token);
        /// <summary>
        /// Each access goes through parse, so it returns the cached phrase when one exists.
        /// </summary>
        public Phrase phrase => parse();

        /// <summary>
        /// An empty run gives EmptyRun when its parent is a run group, and EmptyPhrase otherwise.
        /// Either result is cached like a parsed phrase.
        /// </summary>
        public Phrase parse() {
            if (__phrase == null) {
                var tokens = scanTokens();
                if (tokens.NonEmpty()) {
                    __phrase = parseRun(tokens);
                }
                else {
                    if (parentRunGroup != null) {
                        __phrase = new EmptyRun(this);
                    }
                    else {
                        __phrase = new EmptyPhrase();
                    }
                }
            }
            return __phrase;
        }

        /// <summary>
        /// Applies the given parser only to a non-empty token list; an empty list gives
        /// EmptyPhrase.
        /// </summary>
        Phrase dispatchParser(List<Parseable> tokens, Func<List<Parseable>, Phrase> parser) {
            if (tokens.NonEmpty()) {
                return parser(tokens);
            }
            else {
                return new EmptyPhrase();
            }
        }

        /// <summary>
        /// Views the tokens as Parseables so that later stages can mix tokens with the phrases that
        /// replace them.
        /// </summary>
        Phrase parseRun(List<Token> tokens) {
            var parseables = tokens.CastType<Token, Parseable>();
            return parseExpression(parseables);
        }


        /// <summary>
        /// A lone plus or minus key becomes PlusPhrase or MinusPhrase. Any other non-empty input
        /// has its parenthesis pairs turned into blocks first and is then split into a comma list.
        /// </summary>
        Phrase parseExpression(List<Parseable> parseables) {
            if (parseables.NonEmpty()) {
                if (parseables.Count == 1 && parseables[0] is MathKeyToken mtk) {
                    if (mtk.mathKey == Key.plus) {
                        return new PlusPhrase();
                    }
                    else if (mtk.mathKey == Key.minus) {
                        return new MinusPhrase();
                    }
                    else {
                        return parseList(parseParenthesis(parseables));
                    }
                }
                else {
                    return parseList(parseParenthesis(parseables));
                }
            }
            else {
                return new EmptyPhrase();
            }
        }

        /// <summary>
        /// Each matched left and right parenthesis pair, with its body, is replaced by a
        /// ParenthesisBlock. The body is parsed by parseExpression, so parentheses nest
        /// recursively. Ends that are not punctuation tokens give null after a debug assertion.
        /// </summary>
        List<Parseable> parseParenthesis(List<Parseable> tokens) {
            return Parser.parsePairWrapperPhrase(tokens, PunctuatioKey.LeftParenthesisKey, PunctuatioKey.RightParenthesisKey, 
                (Token leftParen, List<Parseable> bodyTokens, Token rightParen) => {
                    if(leftParen is PunctuationToken leftToken && rightParen is PunctuationToken rightToken) {
                        return new Phrase.ParenthesisBlock(leftToken, rightToken, parseExpression(bodyTokens));
                    }
                    else {
                        Assert.DebugFalse();
                        return null;
                    }
                });
        }
        /// <summary>
        /// Splits at each comma from left to right and parses each segment with parseWordPhrase.
        /// For example, a,b,c gives three phrases wrapped in an ExpressionList, while input with no
        /// comma returns its single phrase unwrapped. An empty segment, such as after a trailing
        /// comma, becomes EmptyPhrase.
        /// </summary>
        Phrase parseList(List<Parseable> tokens) {
            var sep = PunctuatioKey.CommaKey;
            var tks = new List<Parseable>(tokens);
            var phrases = new List<Phrase>();
            var cond = true;
            while (cond) {
                var idx = Parser.findKeySplit(tks, new TokenKey[] { sep });
                if (idx is ValueTuple<List<Parseable>, Token, List<Parseable>> pair) {
                    var (f, m) = (pair.Item1, pair.Item3);
                    phrases.Add(parseWordPhrase(f));
                    tks = m;
                }
                else {
                    phrases.Add(parseWordPhrase(tks));
                    cond = false;
                }
            }
            Assert.Debug(phrases.NonEmpty());
            if(phrases.Count == 1) {
                return phrases[0];
            }
            else {
                return new Phrase.ExpressionList(phrases);
            }
        }
        /// <summary>
        /// A leading WordPhraseToken wraps the relation parsed from the remaining tokens; without
        /// one, the tokens are parsed as a relation directly.
        /// </summary>
        Phrase parseWordPhrase(List<Parseable> tks) {
            if (tks.NonEmpty()) {
                if (tks.Count >= 1 && tks[0] is WordPhraseToken c) {
                    return new Phrase.PhraseExpression(c, parseRelation(tks.Tail()));
                }
                else {
                    return parseRelation(tks);
                }
            }
            else {
                return new EmptyPhrase();
            }
        }
        
        /// <summary>
        /// Chains relations to the left. Each segment between relation keys is parsed by
        /// parseTermExpression, and the relation key just found is kept to join it with the next
        /// segment. Splitting a&lt;b&lt;c in turn gives Relational(&lt;, [Relational(&lt;, [a, b]),
        /// c]).
        /// </summary>
        Phrase parseRelation(List<Parseable> tokens) {
            if (tokens.NonEmpty()) {
                Phrase relPhrase = null;
                MathKeyToken lastRelToken = null;
                {
                    var tks = new List<Parseable>(tokens);
                    var loop = true;
                    while (loop) {
                        List<Parseable> frontTokens = new List<Parseable>();
                        MathKeyToken relToken = null;
                        List<Parseable> nextTokens = new List<Parseable>();
                        var opt = Parser.findKeySplit(tks, Key.relationKeys);
                        if (opt is ValueTuple<List<Parseable>, Token, List<Parseable>> topt && topt.Item2 is MathKeyToken mtk) {
                            var (f, m) = (topt.Item1, topt.Item3);
                            frontTokens = f;
                            relToken = mtk;
                            nextTokens = m;
                        }
                        else {
                            frontTokens = tks;
                            loop = false;
                        }
                        var p = parseTermExpression(frontTokens);
                        if (relPhrase != null) {
                            if(lastRelToken == null) {
                                Assert.Debug(false);
                            }
                            relPhrase = Phrase.Relational.apply(lastRelToken, new List<Phrase> { relPhrase, p });

                        }
                        else {
                            relPhrase = p;
                        }
                        lastRelToken = relToken;
                        tks = nextTokens;
                    }
                }
                // The last pass finds no relation key, so no relation is left pending and a phrase
                // has been built.
                Assert.Debug(lastRelToken == null && relPhrase != null);
                return relPhrase;
            }
            else {
                return new EmptyPhrase();
            }
        }
        /// <summary>
        /// Absolute-value pairs are replaced first and integral...dx pairs second; the sum parser
        /// then sees those wrappers as single items.
        /// </summary>
        Phrase parseTermExpression(List<Parseable> tokens) {
            if (tokens.NonEmpty()) {
                var parseables = tokens;
                parseables = parseAbsoute(parseables);
                parseables = parseIntegral(parseables);
                return parseSum(parseables);
            }
            else {
                return new EmptyPhrase();
            }
        }
        /// <summary>
        /// The body between AbsLeft and AbsRight is parsed at term level, that is as a sum and
        /// below, and wrapped in an AbsoluteExpression.
        /// </summary>
        List<Parseable> parseAbsoute(List<Parseable> tokens) {
            return Parser.parsePairWrapperPhrase(tokens, MathKey.AbsLeftKey, MathKey.AbsRightKey, 
                (Token leftParen, List<Parseable> bodyTokens, Token rightParen) => {
                    return new Phrase.AbsoluteExpression(leftParen, rightParen, parseTermExpression(bodyTokens));
                });
        }

        /// <summary>
        /// An integral key and its dx key enclose a body parsed at term level. Both ends must be
        /// run-group tokens of EditIntegral and EditDx; otherwise the pair becomes EmptyPhrase
        /// after a debug assertion.
        /// </summary>
        List<Parseable> parseIntegral(List<Parseable> tokens) {
            return Parser.parsePairWrapperPhrase(tokens, MathKey.IntegralKey, MathKey.DxKey,
                (Token _integral, List<Parseable> bodyTokens, Token _dx) => {
                    if (_integral is RunGroupTokenT<EditIntegral> integral && _dx is RunGroupTokenT<EditDx> dx) {
                        return Phrase.IntegralExpression.apply(integral, parseTermExpression(bodyTokens), dx);
                    }
                    else {
                        Assert.DebugFalse();
                        return new EmptyPhrase();
                    }
                });
        }
        /// <summary>
        /// Splits at plus and minus keys and negates each operand that follows a minus. For
        /// example, -a+b first meets an empty front with no earlier operator and skips it, then
        /// adds negate(a), then b, giving Sum of [negate(a), b]. A trailing operator leaves nothing
        /// to parse, so it adds no phrase.
        /// </summary>
        Phrase parseSum(List<Parseable> tokens) {
            if (tokens.NonEmpty()) {
                var plus = MathKey.PlusKey;
                var minus = MathKey.MinusKey;
                var productPhrases = new List<Phrase>();
                {
                    var nexts = tokens;
                    Token lastOp = null;
                    while (nexts.NonEmpty()) {
                        var frontTokens = new List<Parseable>();
                        Token opToken = null;
                        var next = new List<Parseable>(); 
                        var opt = Parser.findKeySplit(nexts, new TokenKey[] { plus, minus });
                        if (opt is ValueTuple<List<Parseable>, Token, List<Parseable>> topt) {
                            var (f, k, m) = (topt.Item1, topt.Item2, topt.Item3);
                            frontTokens = f;
                            opToken = k;
                            next = m;
                        }
                        else {
                            frontTokens = nexts;
                        }

                        // An empty front is skipped only before the first operator, so a leading
                        // sign does not add an empty operand.
                        if(lastOp != null || frontTokens.NonEmpty()) {
                            var p = parseMultiplyDivide(frontTokens);
                            if (lastOp != null && lastOp.isKeyTokenOf(minus)) {
                                productPhrases.Add(Phrase.Product.negate(p));
                            }
                            else {
                                productPhrases.Add(p);
                            }
                        }
                        lastOp = opToken;
                        nexts = next;
                    }
                }
                return Phrase.Sum.apply(productPhrases);
            }
            else {
                return new EmptyPhrase();
            }
        }
        /// <summary>
        /// Combines multiply, divide and compose to the left: a×b÷c gives Divide(Multiply(a, b),
        /// c). The loop keeps going while an operator is pending, even after the tokens run out. A
        /// trailing operator therefore gets EmptyPhrase as its right operand, as in a× giving
        /// Multiply(a, EmptyPhrase).
        /// </summary>
        Phrase parseMultiplyDivide(List<Parseable> tokens) {
            if (tokens.NonEmpty()) {
                var multiply = MathKey.MultiplyKey;
                var divide = MathKey.DivideKey;
                var compose = PunctuatioKey.OpenBulletKey;
                Phrase p = null;
                Token lastOp = null;
                {
                    var tks = tokens;
                    while (lastOp != null || tks.NonEmpty()) {
                        var frontTokens = new List<Parseable>();
                        Token opToken = null;
                        var nextTokens = new List<Parseable>();

                        var opt = Parser.findKeySplit(tks, new TokenKey[] { multiply, divide, compose });
                        if (opt is ValueTuple<List<Parseable>, Token, List<Parseable>> topt) {
                            var (f, k, m) = (topt.Item1, topt.Item2, topt.Item3);
                            frontTokens = f;
                            opToken = k;
                            nextTokens = m;
                        }
                        else {
                            frontTokens = tks;
                        }
                        var p2 = parseDotProduct(frontTokens);
                        if (p != null) {
                            Assert.Debug(lastOp != null);
                            if (lastOp.isKeyTokenOf(multiply)) {
                                p = new Phrase.Multiply(lastOp, p, p2);
                            }
                            else if (lastOp.isKeyTokenOf(divide)) {
                                p = new Phrase.Divide(lastOp, p, p2);
                            }
                            else {
                                Assert.Debug(lastOp.isKeyTokenOf(compose));
                                p = new Phrase.FunctionCompose(lastOp, p, p2);
                            }
                        }
                        else {
                            p = p2;
                        }
                        lastOp = opToken;
                        tks = nextTokens;
                    }
                }
                // Every loop pass either consumes an operator or clears it, so the loop ends with
                // no operator pending and a phrase built.
                Assert.Debug(p != null && lastOp == null);

                return p;
            }
            else {
                return new EmptyPhrase();
            }
        }

        /// <summary>
        /// Splits at each centre dot and concatenates the factors parsed from every segment into a
        /// single Product. For example, 2x·y gives the factors of 2x followed by those of y.
        /// </summary>
        Phrase parseDotProduct(List<Parseable> tokens) {
            if (tokens.NonEmpty()) {
                var dot = PunctuatioKey.CDotKey;
                var factors = new List<Phrase>();
                var cond = true;
                var tks = tokens;
                while (cond) {
                    var idx = Parser.findKeySplit(tks, new TokenKey[] { dot });
                    if (idx is ValueTuple<List<Parseable>, Token, List<Parseable>> pair) {
                        var (f, m) = (pair.Item1, pair.Item3);
                        factors.AddRange(parseFactors(f));
                        tks = m;
                    }
                    else {
                        factors.AddRange(parseFactors(tks));
                        cond = false;
                    }
                }
                Assert.Debug(factors.NonEmpty());
                return Phrase.Product.apply(factors);
            }
            else {
                return new EmptyPhrase();
            }
        }
        /// <summary>
        /// The stages run in a fixed order: numbers, then variables, then run groups, then postfix
        /// and prefix operators. Each stage replaces tokens with phrases. If any item is still not
        /// a Phrase afterwards, a single PhraseErrorFatal is returned.
        /// </summary>
        List<Phrase> parseFactors(List<Parseable> parseables) {
            if (parseables.NonEmpty()) {
                var parseables2 = parseables;
                parseables2 = extractNumbers(parseables2, Parser.getKeys(parseables2));
                parseables2 = extractVariables(parseables2, Parser.getKeys(parseables2));
                parseables2 = parseGroups(parseables2);
                parseables2 = extractPostfixes(parseables2);
                parseables2 = extractPrefixes(parseables2);

                if (parseables2.ForAll(p => p is Phrase)) {
                    return parseables2.CastType<Parseable, Phrase>();
                }
                else {
                    Assert.DebugFalse();
                    return new List<Phrase> { new PhraseErrorFatal() };
                }
            }
            else {
                return new List<Phrase> { new EmptyPhrase() };
            }
        }
        /// <summary>
        /// Calls Number.extract only when some key is a digit or the decimal point.
        /// </summary>
        List<Parseable> extractNumbers(List<Parseable> parseables, List<TokenKey> keys) {
            if (keys.Exists(k => k is DigitKey || k == PunctuatioKey.DotKey)) {
                return Phrase.Number.extract(parseables);
            }
            else {
                return parseables;
            }
        }
        /// <summary>
        /// Calls Variable.extract only when some key is an alphabet or symbol key.
        /// </summary>
        List<Parseable> extractVariables(List<Parseable> parseables, List<TokenKey> keys) {
            if (keys.Exists(k => k is AlphabetKey || k is SymbolKey)) {
                return Phrase.Variable.extract(parseables);
            }
            else {
                return parseables;
            }
        }
        /// <summary>
        /// Each run-group token is replaced in place by its own parseable; other items keep their
        /// position.
        /// </summary>
        List<Parseable> parseGroups(List<Parseable> parseables) {
            var list = new List<Parseable>();
            foreach (var pb in parseables) {
                if (pb is RunGroupToken group) {
                    list.Add(group.parseable());
                }
                else {
                    list.Add(pb);
                }
            }
            return list;
        }
        /// <summary>
        /// Repeatedly finds a token that can parse as a postfix and lets it rewrite the list around
        /// itself. The loop stops only when no such token remains, so each parsePostfix call must
        /// consume its token.
        /// </summary>
        List<Parseable> extractPostfixes(List<Parseable> parseables) {
            var cond = true;
            var tbl = parseables;
            while (cond) {
                var opt = Parser.findTokenSplit(tbl, (t) => t.canParsePostfix);
                if (opt is ValueTuple<List<Parseable>, Token, List<Parseable>> topt) {
                    var (f, k, m) = (topt.Item1, topt.Item2, topt.Item3);
                    tbl = k.parsePostfix(f, k, m);
                }
                else {
                    cond = false;
                }
            }
            return tbl;
        }
        /// <summary>
        /// Applies the prefix groups in a fixed order: trig, log, differential, lim, then domain,
        /// range and det. It repeats while each pass lowers the count of keys left. The loop stops
        /// once no keys remain or a pass removes none, which prevents an endless loop on prefixes
        /// that cannot be parsed.
        /// </summary>
        List<Parseable> extractPrefixes(List<Parseable> parseables) {
            var tbl = parseables;
            var keys = Parser.getKeys(tbl);
            var kcount = keys.Count;
            while (keys.NonEmpty()) {
                tbl = extractPrefixesOf(tbl, Key.trigKeys);
                tbl = extractPrefixesOf(tbl, Key.logKeys);
                tbl = extractPrefixesOf(tbl, new List<TokenKey>() { Key.differential });
                tbl = extractPrefixesOf(tbl, new List<TokenKey>() { Key.lim });
                tbl = extractPrefixesOf(tbl, new List<TokenKey>() { Key.domain, Key.range, Key.det });
                keys = Parser.getKeys(tbl);
                Assert.Debug(keys.Count < kcount);
                if (keys.Count >= kcount) break;
                kcount = keys.Count;
            }
            return tbl;
        }

        /// <summary>
        /// Uses the reverse split, so the prefix key found by findKeySplitReverse is parsed first
        /// and its result is available to any prefix before it. If parsePrefix returns null, the
        /// loop stops and the list from before that call is kept.
        /// </summary>
        List<Parseable> extractPrefixesOf(List<Parseable> parseables, List<TokenKey> keys) {
            var cond = true;
            var tbl = parseables;
            while (cond) {
                var opt = Parser.findKeySplitReverse(tbl, keys);
                if(opt is ValueTuple<List<Parseable>, Token, List<Parseable>> topt) {
                    var (f, k, m) = (topt.Item1, topt.Item2, topt.Item3);
                    Assert.Debug(k.canParsePrefix);
                    var t = k.parsePrefix(f, k, m);
                    if (t != null) {
                        tbl = t;
                    }
                    else {
                        cond = false;
                    }
                }
                else {
                    cond = false;
                }
            }
            return tbl;
        }
        #endregion
    }
}
