/*
 * Covers four groups: error phrases produced by parsing, the parsers for run-group math terms
 * (power, fraction, root, log, limit, dx, differential, integral, matrix), the token classes that
 * pair each edit term with a parser, and the Derivation block models. A Token forwards prefix or
 * postfix parsing to its TokenParser only when that parser allows that direction.
 * MathKeyToken.apply picks the trig or ln parser for named functions and the default math-key
 * parser otherwise. RunGroupToken.apply creates a fresh parser for each group token, and that
 * parser caches its parseGroup result until resetParseable. A Derivation builds a DerivationView
 * unless a view builder is supplied, and its Begin and End character commands call overridable
 * hooks on the model.
 */
using System;
using System.Collections.Generic;
using CSExtension;

#pragma warning disable CS1591

namespace FXCore {

////////////////////////////////////////////////////////////////////////
// PhraseError

public class PhraseError : Phrase {

    /// <summary>
    /// The tokens this error covers; the constructor replaces null with an empty list, so this is
    /// never null.
    /// </summary>
    public readonly List<Token> termTokens;

    ////////////////////////////////

    public PhraseError (List<Token> termTokens = null) {
        this.termTokens = termTokens != null ? termTokens : new List<Token>();
    }

    public PhraseError (params Token[] termTokens) : this(new List<Token>(termTokens)) {}

    ////////////////////////////////

    public List<Token> termTokenList =>
        termTokens;

    /// <summary>
    /// Maps each token to its edit term and views it as a Model; EmptyRun overrides this to report
    /// its run instead.
    /// </summary>
    public virtual List<Model> sourceModels =>
        termTokenList.Map(t => t.editTerm).CastType<EditTerm,Model>();
    
    ////////////////////////////////
    
    public override Level selfLevel =>
        Level.None;

    /// <summary>
    /// Error phrases are not expected to be encoded: a debug assertion fires and an empty string is
    /// returned.
    /// </summary>
    public override string encodeString() {
        Assert.DebugFalse();
        return "";
    }
}

public class PhraseErrorFatal : PhraseError {
    public PhraseErrorFatal(params Token[] termTokens) : base(new List<Token>(termTokens)) {}
}

/// <summary>
/// Has no term tokens; the partial phrases are kept as child models.
/// </summary>
public class IncompletePhrase : PhraseError {
    public IncompletePhrase (List<Phrase> phrases) : base(null as List<Token>) {
        addChilds(phrases);
    }
}

////////////////////////////////

public class EmptyPhrase : PhraseError {

    /// <summary>
    /// An EmptyPhrase starts with no tokens; PowerParser.composePhrase uses this to record the
    /// power group token when the base is empty.
    /// </summary>
    public void addTermToken (Token token) {
        termTokens.Add(token);
    }

    public EmptyPhrase () : base(null as List<Token>) {}
}

public class EmptyRun : EmptyPhrase {
    public readonly EditTermRun run;

    /// <summary>
    /// The implicit parameterless base constructor runs first, so the token list starts empty.
    /// </summary>
    public EmptyRun (EditTermRun run) {
        this.run = run;
    }
    
    public override List<Model> sourceModels =>
        new List<Model>() { run };
}

////////////////////////////////

public class UnmatchedParenthesis : PhraseError {
    public readonly PunctuationToken parenthesis;

    /// <summary>
    /// The parenthesis is also the only term token, so sourceModels reports its edit term.
    /// </summary>
    public UnmatchedParenthesis (PunctuationToken parenthesis) : base(new List<Token>() { parenthesis }) {
        this.parenthesis = parenthesis;
    }
}

public class UnmatchedToken : PhraseError {
    public readonly Token unmatchedToken;

    public UnmatchedToken (Token unmatchedToken) : base(new List<Token>() { unmatchedToken }) {
        this.unmatchedToken = unmatchedToken;
    }
}

////////////////////////////////

public class MultipleDotNumber : PhraseError {
    public MultipleDotNumber(params Token[] termTokens) : base(new List<Token>(termTokens)) {}
}

////////////////////////////////

class PlusPhrase : PhraseError {
    /// <summary>
    /// PlusPhrase and MinusPhrase are markers that PowerParser.childPhrases makes for an exponent
    /// of a lone plus or minus; composePhrase turns them into an ApproximateValue.
    /// </summary>
    public PlusPhrase() : base(null as List<Token>) {}
}

class MinusPhrase : PhraseError {
    public MinusPhrase() : base(null as List<Token>) {}
}

////////////////////////////////////////////////////////////////////////
// RunGroupParser

public class RunGroupParser : TokenParser {
    
    /// <summary>
    /// The two flags set which of Token.parsePrefix and Token.parsePostfix are allowed to reach
    /// this parser.
    /// </summary>
    protected RunGroupParser (bool canParsePrefix=false, bool canParsePostfix=false) : base(canParsePrefix, canParsePostfix) {}

    ////////////////////////////////

    Parseable __parseable;
    /// <summary>
    /// The first call runs parseGroup and caches the result. RunGroupToken.apply gives each token
    /// its own parser instance, so the cache belongs to one token.
    /// </summary>
    public Parseable parseable (RunGroupToken token) {
        if (__parseable == null) {
            __parseable = parseGroup(token);
        }
        return __parseable;
    }

    /// <summary>
    /// A cached Phrase is cleared before it is dropped; a cached Token is just dropped.
    /// </summary>
    public void resetParseable () {
        (__parseable as Phrase)?.clear();
        __parseable = null;
    }

    /// <summary>
    /// By default, each child run is parsed for its side effect and the token itself is returned;
    /// child phrases are read later from each run's phrase.
    /// </summary>
    public virtual Parseable parseGroup (RunGroupToken token) {
        foreach (var run in token.runGroup.childRuns) {
            run.parse();
        }
        return token;
    }

    public virtual List<Phrase> childPhrases (RunGroupToken token) {
        return token.runGroup.childRuns.Map(r => r.phrase);
    }
}

////////////////////////////////

class PowerParser : RunGroupParser {
    public PowerParser () : base(canParsePostfix:true) {}

    /// <summary>
    /// Exactly one run is expected. If that run holds a single plus or minus term, the result is
    /// the matching marker phrase; otherwise it is the run's phrase. More than one run fails a
    /// debug assertion and yields an EmptyPhrase.
    /// </summary>
    public override List<Phrase> childPhrases (RunGroupToken token) {
        var runs = token.runGroup.childRuns;
        if (runs.Count == 1) {
            var run = runs[0];
            var terms = run.childTerms;
            if (terms.Count == 1) {
                var term = terms[0];
                if (term.tokenKey == Key.plus) {
                    return new List<Phrase>() { new PlusPhrase() };
                }
                else if (term.tokenKey == Key.minus) {
                    return new List<Phrase>() { new MinusPhrase() };
                }
                else {
                    return new List<Phrase>() { run.phrase };
                }
            }
            else {
                return new List<Phrase>() { run.phrase };
            }
        }
        else {
            Assert.DebugFalse();
            return new List<Phrase>() { new EmptyPhrase() };
        }
    }

    /// <summary>
    /// Only applies when ps is this same group token. Examples: with base x and exponent 2, the
    /// result is Power(x, 2). With exponent "+", it is ApproximateValue(x, true). If the base is
    /// already a Power, the result is two parseables, the old power and Power(EmptyPhrase, 3),
    /// rather than a nested power.
    /// </summary>
    public override List<Parseable> composePhrase (Token _token, Phrase arg, Parseable ps) {
        if (_token is RunGroupToken token) {
            if (ps is Token _t && token == _t) {
                (arg as EmptyPhrase)?.addTermToken(_t);
                var childs = token.childPhrases;
                if (childs.Count == 1) {
                    var c = childs[0];
                    if (c is PlusPhrase) {
                        return new List<Parseable>() { new Phrase.ApproximateValue(arg, true) };
                    }
                    else if (c is MinusPhrase) {
                        return new List<Parseable>() { new Phrase.ApproximateValue(arg, false) };
                    }
                    else if (c is EmptyPhrase) {
                        // An empty exponent leaves the base unchanged.
                        return new List<Parseable>() { arg };
                    }
                    else if (arg is Phrase.Power) {
                        return new List<Parseable>() { arg, new Phrase.Power(new EmptyPhrase(), c) };
                    }
                    else {
                        return new List<Parseable>() { new Phrase.Power(arg, c) };
                    }
                }
                else {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }
        Assert.DebugFalse();
        return null;
    }
}

////////////////////////////////

class FractionParser : RunGroupParser {
    /// <summary>
    /// Numerator and denominator are parsed separately into a Fraction; if either part is missing,
    /// or the token is of the wrong kind, a debug assertion fires and an EmptyPhrase is returned.
    /// </summary>
    public override Parseable parseGroup (RunGroupToken token) {
        if (token is RunGroupTokenT<EditFraction> t) {
            var numTerm = t.mathTerm.numerator;
            var denomTerm = t.mathTerm.denominator;
            if (numTerm != null && denomTerm != null) {
                var num = numTerm.parse();
                var denom = denomTerm.parse();
                return new Phrase.Fraction(num, denom);
            }
            Assert.DebugFalse();
            return new EmptyPhrase();
        }
        Assert.DebugFalse();
        return new EmptyPhrase();
    }

    public FractionParser() : base(false) {}
}

////////////////////////////////

class RootParser : RunGroupParser {
    /// <summary>
    /// Parses the index n and the radicand arg into a Root; a token of any other kind gives an
    /// EmptyPhrase.
    /// </summary>
    public override Parseable parseGroup (RunGroupToken token) {
        if (token is RunGroupTokenT<EditRoot> t) {
            var n = t.mathTerm.n.parse();
            var arg = t.mathTerm.arg.parse();
            return new Phrase.Root(n, arg);
        }
        Assert.DebugFalse();
        return new EmptyPhrase();
    }

    public RootParser() : base(false) {}
}

////////////////////////////////

class LimParser : RunGroupParser {
    public LimParser() : base(canParsePrefix:true) {}

    /// <summary>
    /// Phrase.Lim.extract builds the limit phrase from the token and the following parseables and
    /// returns it with what remains. The limit is put in front of that remainder, and the remainder
    /// is merged after ps__. A failed extraction or a wrong token kind returns null.
    /// </summary>
    public override List<Parseable> parsePrefix (
        Token token, List<Parseable> ps__, Parseable p, List<Parseable> __ps
    ) {
        if (token is RunGroupTokenT<EditLim> t) {
            var __p = Phrase.Lim.extract(t, __ps);
            if (__p != null) {
                var (p1, __ps1) = __p.Value;
                var lp = p1;
                Assert.Debug(lp is Phrase.Lim);
                return ps__.Merge(__ps1.Cons(lp));
            }
            Assert.DebugFalse();
            return null;
        }
        Assert.DebugFalse();
        return null;
    }
}

////////////////////////////////

class DxParser : RunGroupParser {
    /// <summary>
    /// The Dx phrase is built directly from the token, without parsing child runs.
    /// </summary>
    public override Parseable parseGroup (RunGroupToken token) {
        if (token is RunGroupTokenT<EditDx> t) {            
            return new Phrase.Dx(t);
        }
        Assert.DebugFalse();
        return new EmptyPhrase();
    }

    public DxParser() : base(false) {}
}

////////////////////////////////

class DifferentialParser : RunGroupParser {
    public DifferentialParser() : base(canParsePrefix:true) {}

    public override List<Parseable> parsePrefix (
        Token token, List<Parseable> ps__, Parseable p, List<Parseable> __ps
    ) {
        if (token is RunGroupTokenT<EditDifferential> t) {
            var __p = Phrase.Differential.extract(t, __ps);
            if (__p != null) {
                var (p1, __ps1) = __p.Value;
                var dfp = p1;
                Assert.Debug(dfp is Phrase.Differential);
                return ps__.Merge(__ps1.Cons(dfp));
            }
            Assert.DebugFalse();
            return null;
        }
        Assert.DebugFalse();
        return null;
    }
}

////////////////////////////////

class IntegralParser : RunGroupParser {
    /// <summary>
    /// Allows neither prefix nor postfix parsing and keeps the default parseGroup.
    /// </summary>
    public IntegralParser() : base(false,false) {}
}

////////////////////////////////

class MatrixParser : RunGroupParser {
    /// <summary>
    /// The number of child phrases must equal the matrix's element count, for example 6 for 2 rows
    /// and 3 columns. A mismatch gives a PhraseErrorFatal with no tokens.
    /// </summary>
    public override Parseable parseGroup (RunGroupToken token) {
        if (token is RunGroupTokenT<EditMatrix> t) {
            var childs = t.childPhrases;
            if (childs.Count == t.mathTerm.elementCount) {
                return new Phrase.Matrix(t, t.mathTerm.rowCount, t.mathTerm.columnCount, childs);
            }
            Assert.DebugFalse();
            return new PhraseErrorFatal();
        }
        Assert.DebugFalse();
        return new EmptyPhrase();
    }

    public MatrixParser() : base() {}
}

////////////////////////////////

class LogParser : RunGroupParser {
    public LogParser () : base(canParsePrefix:true) {}

    /// <summary>
    /// Same extract-and-merge pattern as LimParser, but it matches a LogToken and uses
    /// Phrase.Log.extract.
    /// </summary>
    public override List<Parseable> parsePrefix (Token token,
        List<Parseable> ps__, Parseable p, List<Parseable> __ps
    ) {
        if (token is LogToken lt) {
            var __p = Phrase.Log.extract(lt, __ps);
            if (__p != null) {
                var (p1, __ps1) = __p.Value;
                var logp = p1;
                Assert.Debug(logp is Phrase.Log);
                return ps__.Merge(__ps1.Cons(logp));
            }
            Assert.DebugFalse();
            return null;
        }
        Assert.DebugFalse();
        return null;
    }
}

////////////////////////////////////////////////////////////////////////
// Token

public class Token : Parseable {

    /// <summary>
    /// The edit term this token stands for; its tokenKey supplies key.
    /// </summary>
    public readonly EditTerm editTerm;
    /// <summary>
    /// Decides whether prefix or postfix parsing is allowed and does that parsing.
    /// </summary>
    public readonly TokenParser tokenParser;

    ////////////////////////////////////////

    public Parseable thisParseable => this;

    ////////////////////////////////////////
    
    public Token(EditTerm editTerm, TokenParser tokenParser) {
        this.editTerm = editTerm;
        this.tokenParser = tokenParser;
    }

    public TokenKey key => editTerm.tokenKey;
    public bool isKeyTokenOf(TokenKey key1) =>
        key1 == key;
    public bool isKeyTokenOf(TokenKey key1, TokenKey key2) =>
        key == key1 || key == key2;
    public bool isKeyTokenOf(TokenKey key1, TokenKey key2, TokenKey key3) =>
        key == key1 || key == key2 || key == key3;
    public bool isKeyTokenOf(TokenKey key1, TokenKey key2, TokenKey key3, TokenKey key4) =>
        key == key1 || key == key2 || key == key3 || key == key4;
    public bool isKeyTokenOf(List<TokenKey> keys) =>
        keys.Contains(key);
    /// <summary>
    /// The token key is cast to Key before the lookup, so this overload works with plain Key lists.
    /// </summary>
    public bool isKeyTokenOf(List<Key> keys) =>
        keys.Contains((Key)key);

    ////////////////////////////////

    public bool canParsePrefix => tokenParser.canParsePrefix;
    public bool canParsePostfix => tokenParser.canParsePostfix;

    /// <summary>
    /// Reaches the parser only when it allows prefix parsing; otherwise a debug assertion fires and
    /// null is returned, as parsePostfix does for postfix parsing.
    /// </summary>
    public List<Parseable> parsePrefix (List<Parseable> ps__, Parseable p, List<Parseable> __ps) {
        if (canParsePrefix) {
            return tokenParser.parsePrefix(this, ps__, p, __ps);
        }
        else {
            Assert.DebugFalse();
            return null;
        }
    }

    public List<Parseable> parsePostfix (List<Parseable> ps__, Parseable p, List<Parseable> __ps) {
        if (canParsePostfix) {
            return tokenParser.parsePostfix(this, ps__, p, __ps);
        }
        else {
            Assert.DebugFalse();
            return null;
        }
    }
}

////////////////////////////////

public class KeyTermToken : Token {
    public readonly EditKeyTerm editKeyTerm;

    protected KeyTermToken(EditKeyTerm editKeyTerm, TokenParser tokenParser) : base(editKeyTerm, tokenParser) {
        this.editKeyTerm = editKeyTerm;
    }
}

public class DigitToken : KeyTermToken {
    public readonly EditDigitTerm digitTerm;

    /// <summary>
    /// Every digit token shares the single static DigitParser.
    /// </summary>
    public DigitToken(EditDigitTerm digitTerm) : base(digitTerm, TokenParser.DigitParser) {
        this.digitTerm = digitTerm;
    }

    public int digit => digitTerm.digitKey.digit;
}

public class AlphabetToken : KeyTermToken {
    public readonly EditAlphabetTerm alphabetTerm;

    public AlphabetToken(EditAlphabetTerm alphabetTerm) : base(alphabetTerm, TokenParser.AlphabetParser) {
        this.alphabetTerm = alphabetTerm;
    }
}

public class SymbolToken : KeyTermToken {
    public readonly EditSymbolTerm symbolTerm;

    public SymbolToken(EditSymbolTerm symbolTerm) : base(symbolTerm, TokenParser.SymbolParser) {
        this.symbolTerm = symbolTerm;
    }
}

public class PunctuationToken : KeyTermToken {
    public readonly EditPunctuationTerm punctuationTerm;
    
    public PunctuationToken(EditPunctuationTerm punctuationTerm) : base(punctuationTerm, TokenParser.PunctuationParser) {
        this.punctuationTerm = punctuationTerm;
    }

    public PunctuatioKey punctuationKey => punctuationTerm.punctuationKey;
}

public class WordPhraseToken : KeyTermToken {
    public readonly EditPhraseTerm phraseTerm;

    public WordPhraseToken(EditPhraseTerm phraseTerm) : base(phraseTerm, TokenParser.WordPhraseParser) {
        this.phraseTerm = phraseTerm;
    }

    public PhraseKey phraseKey => phraseTerm.phraseKey;
}

public class MathKeyToken : KeyTermToken {
    public readonly EditMathTerm mathTerm;

    /// <summary>
    /// MathKeyParser is used when no parser is supplied.
    /// </summary>
    public MathKeyToken (EditMathTerm mathTerm, TokenParser tokenParser = null) : base(mathTerm, tokenParser != null ? tokenParser : TokenParser.MathKeyParser) {
        this.mathTerm = mathTerm;
    }

    public MathKey mathKey => mathTerm.mathKey;

    /// <summary>
    /// Branches on the kind of key: a Unicode operator, a non-empty name, or an image. For example,
    /// "sin" gets TrigParser, "ln" gets LnParser, and plus gets MathKeyParser. Any unlisted key
    /// fails a debug assertion but still gets a token with the default parser.
    /// </summary>
    public static MathKeyToken apply (EditMathTerm mathTerm) {
        var mathKey = mathTerm.mathKey;
        if (mathKey.unicode is Unicode u) {
            switch (u) {
                case Unicode.plus :
                case Unicode.less :
                case Unicode.equal :
                case Unicode.greater :
                case Unicode.multiply :
                case Unicode.divide :
                case Unicode.arrow_right :
                case Unicode.minus :
                case Unicode.approximate_equal :
                case Unicode.less_equal :
                case Unicode.greater_equal :
                    return new MathKeyToken(mathTerm);
                default :
                    Assert.DebugFalse();
                    return new MathKeyToken(mathTerm);
            }
        }
        else if (mathKey.str.Length > 0) {
            switch (mathKey.str) {
                case "sin" :
                case "cos" :
                case "tan" :
                case "csc" :
                case "sec" :
                case "cot" :
                    return new MathKeyToken(mathTerm, TokenParser.TrigParser);
                case "ln" :
                    return new MathKeyToken(mathTerm, TokenParser.LnParser);
                default :
                    Assert.DebugFalse();
                    return new MathKeyToken(mathTerm);
            }
        }
        else if (mathKey.imageId is Image.Id id) {
            switch (id) {
                case Image.Id.mkin_sigma :
                case Image.Id.mkin_integral :
                    return new MathKeyToken(mathTerm);
                default :
                    Assert.DebugFalse();
                    return new MathKeyToken(mathTerm);
            }
        }
        else {
            Assert.DebugFalse();
            return new MathKeyToken(mathTerm);
        }
    }
}

////////////////////////////////

public class RunGroupToken : Token {
    public readonly EditRunGroup runGroup;
    /// <summary>
    /// The same object as the base tokenParser, kept with its RunGroupParser type so the group
    /// methods can be called.
    /// </summary>
    readonly RunGroupParser groupParser;

    protected RunGroupToken (EditRunGroup runGroup, RunGroupParser groupParser) : base(runGroup, groupParser) {
        this.runGroup = runGroup;
        this.groupParser = groupParser;
    }

    public Parseable parseable() {
        return groupParser.parseable(this);
    }

    public List<Phrase> childPhrases => groupParser.childPhrases(this);

    public void resetParseable () {
        groupParser.resetParseable();
    }

    /// <summary>
    /// A new parser is made for each token, and an EditLog becomes a LogToken. An unlisted group
    /// kind fails a debug assertion and gets a null parser.
    /// </summary>
    public static RunGroupToken apply (EditRunGroup mathTerm) {
        switch (mathTerm) {
            case EditPower    p   : return new RunGroupTokenT<EditPower>(p, new PowerParser ());
            case EditFraction f   : return new RunGroupTokenT<EditFraction>(f, new FractionParser ());
            case EditRoot     r   : return new RunGroupTokenT<EditRoot>(r, new RootParser ());
            case EditLog      l   : return new LogToken(l);
            case EditLim      lim : return new RunGroupTokenT<EditLim>(lim, new LimParser ());
            case EditDx       dx  : return new RunGroupTokenT<EditDx>(dx, new DxParser ());
            case EditDifferential dif : return new RunGroupTokenT<EditDifferential>(dif, new DifferentialParser ());
            case EditIntegral int_ : return new RunGroupTokenT<EditIntegral>(int_, new IntegralParser ());
            case EditMatrix   mat : return new RunGroupTokenT<EditMatrix>(mat, new MatrixParser ());
            default           :
                Assert.DebugFalse();
                return new RunGroupToken(mathTerm, null);
        }
    }
}

public class RunGroupTokenT<T> : RunGroupToken where T : EditRunGroup {
    public readonly T mathTerm;

    public RunGroupTokenT (T mathTerm, RunGroupParser groupParser) : base(mathTerm, groupParser) {
        this.mathTerm = mathTerm;
    }

    public MathKey mathKey => mathTerm.mathTokenKey;
}

public class LogToken : RunGroupTokenT<EditLog> {
    public readonly EditLog logTerm;
    public LogToken (EditLog logTerm) : base(logTerm, new LogParser()) {
        this.logTerm = logTerm;
    }
}


////////////////////////////////////////////////////////////////////////
// Derivation block

public class Derivation : Block {

    public Derivation (int modelId=0, ViewBuilder viewBuilder=null) : base(modelId, viewBuilder) {}

    /// <summary>
    /// A supplied view builder takes over frame creation; otherwise a DerivationView with vertical
    /// composition is used.
    /// </summary>
    public override View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        if (viewBuilder == null) {
            return new DerivationView(this, viewModel, Composer.verticalComposer);
        }
        else {
            return viewBuilder.createViewFrame(viewModel, args);
        }
    }

    /// <summary>
    /// These three flags are read from the model's tags.
    /// </summary>
    public bool expandable => hasTag(Tag.tagDerivationExpandable);
    public bool initialShrink => hasTag(Tag.tagDerivationInitialShrink);
    public bool shrinkAll => hasTag(Tag.tagDerivationShrinkAll);

    /// <summary>
    /// Hooks called by the BeginDerivation and EndDerivation commands; they do nothing by default.
    /// </summary>
    protected virtual void onBeginDerivation (CharacterRenderer.Context context) {}
    protected virtual void onEndDerivation (CharacterRenderer.Context context) {}

    public class Command : CharacterCommand {
        protected Command (Character character) : base(character) {}
        public override bool renderable => true;
        /// <summary>
        /// Finds the content pane's view for the context model, but only when that model is a
        /// DerivationBlock. A missing view or a model of another kind fails a debug assertion and
        /// returns null.
        /// </summary>
        public View commandTargetView (CharacterRenderer.Context context) {
            if (contextModel(context) is DerivationBlock dblock) {
                var view = context.contentPane.viewFor(dblock);
                if (view != null) {
                    return view;
                }
                else {
                    Assert.DebugFalse(); return null;
                }
            }
            else {
                Assert.DebugFalse(); return null;
            }
        }
    }

    public class BeginDerivation : Command {
        public BeginDerivation (Character character) : base(character) {}
        /// <summary>
        /// Returns true after running the hook; when the context model is not a Derivation, it logs
        /// an exception and returns false.
        /// </summary>
        public override bool execute (CharacterRenderer.Context context) {
            if (contextModel(context) is Derivation derivation) {
                derivation.onBeginDerivation(context);
            }
            else {
                Logger.exception("BeginDerivation:: error");
                Assert.DebugFalse(); return false;
            }
            return true;
        }
    }

    public class EndDerivation : Command {
        public EndDerivation (Character character) : base(character) {}
        /// <summary>
        /// Like BeginDerivation, but it calls onEndDerivation and logs nothing on failure.
        /// </summary>
        public override bool execute (CharacterRenderer.Context context) {
            if (contextModel(context) is Derivation derivation) {
                derivation.onEndDerivation(context);
            }
            else {
                Assert.DebugFalse(); return false;
            }
            return true;
        }
    }
}

public class DerivationBlock : Derivation {
    public DerivationBlock (int modelId=0, ViewBuilder viewBuilder=null) : base(modelId, viewBuilder) {}
}

public class MultiDerivation : Block {
    public MultiDerivation (int modelId=0) : base(modelId) {}
}


////////////////////////////////////////////////////////////////////////

} // end of namespace FXCore
