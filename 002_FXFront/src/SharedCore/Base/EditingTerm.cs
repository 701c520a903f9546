/*
 * Leaf key terms for punctuation, word phrases and single math keys, each pairing its key with a
 * token and choosing the view that draws it. Punctuation and phrase terms create their token in
 * the constructor, while math terms create theirs on first read. Each createView picks a view from
 * the key's value. For listed keys it does not expect, it asserts in debug and falls back to the
 * base view.
 */
namespace FXCore
{
// MARK: - EditPunctuationTerm

public class EditPunctuationTerm : EditKeyTerm
{
    public readonly PunctuatioKey punctuationKey;

    public EditPunctuationTerm(PunctuatioKey punctuationKey) : base(punctuationKey)
	{
        this.punctuationKey = punctuationKey;
        __token = new PunctuationToken(this);
	}

    public override Token token
    {
        get { return __token; }
    }

    private PunctuationToken __token;

    /// <summary>
    /// Comma and open bullet use font symbols, dot and cdot use operator views, and round
    /// parentheses use bracket views on the view model's pane. Block parentheses and any other key
    /// get the base view after a debug assert.
    /// </summary>
    protected override View createView(ViewModel vmodel)
    {
        View view = null;
        if (punctuationKey == PunctuatioKey.CommaKey)
        {
            view = new SymbolView(vmodel, Font.Symbol.symbolComma, null, null);
        }
        else if (punctuationKey == PunctuatioKey.DotKey)
        {
            view = OperatorView.dot(vmodel);
        }
        else if (punctuationKey == PunctuatioKey.CDotKey)
        {
            view = OperatorView.cdot(vmodel);
        }
        else if (punctuationKey == PunctuatioKey.OpenBulletKey)
        {
            view = new SymbolView(vmodel, Font.Symbol.symbolOpenBullet, null, null);
        }
        else if (punctuationKey == PunctuatioKey.LeftParenthesisKey)
        {
            view = new BracketView(vmodel.viewPane, BracketView.ParenthesisLeft);
        }
        else if (punctuationKey == PunctuatioKey.RightParenthesisKey)
        {
            view = new BracketView(vmodel.viewPane, BracketView.ParenthesisRight);
        }
        else if (punctuationKey == PunctuatioKey.LeftBlockParenthesisKey)
        {
            Assert.DebugFalse();
            view = base.createView(vmodel);
        }
        else if (punctuationKey == PunctuatioKey.RightBlockParenthesisKey)
        {
            Assert.DebugFalse();
            view = base.createView(vmodel);
        }
        else
        {
            Assert.DebugFalse();
            view = base.createView(vmodel);
        }
        return view;
    }
}

// MARK: - EditPhraseTerm

public class EditPhraseTerm : EditKeyTerm
{
    public readonly PhraseKey phraseKey;

    public EditPhraseTerm(PhraseKey phraseKey) : base(phraseKey)
	{
        this.phraseKey = phraseKey;
        __token = new WordPhraseToken(this);
	}

    public override Token token
    {
        get { return __token; }
    }

    private WordPhraseToken __token;

    /// <summary>
    /// Draws the phrase's text in the theme color with em-based padding and margins of 0.15 and 0.2
    /// on the left and right.
    /// </summary>
    protected override View createView(ViewModel vmodel)
    {
        return new TextView(vmodel, phraseKey.phrase, null, null, false)
        {
            textColor = StyleSpec.Color.themeColor,
            measureSpec =
            {
                padding = Padding.Spec.em(0, 0, 0.2, 0),
                margin = ExpressionView.EMargin.leftRight(0.15, 0.2),
            }
        };
    }
}

// MARK: - EditMathTerm

public class EditMathTerm : EditKeyTerm
{
    public readonly MathKey mathKey;

    // __token is created lazily on first access
	public EditMathTerm(MathKey mathKey) : base(mathKey)
	{
        this.mathKey = mathKey;
    }

    public override Token token
    {
        get
        {
            if (__token == null) { return __token = MathKeyToken.apply(this); }
            return __token;
        }
    }

    /// <summary>
    /// Cache filled by the token getter on first read and reused afterwards.
    /// </summary>
    private MathKeyToken __token;

    /// <summary>
    /// Chooses by the first key property that is present: a unicode operator or relation, then a
    /// non-empty name string, then an image id. A key with none of these returns null. Values not
    /// listed in a switch also return null, whereas the listed unexpected ones fall back to the
    /// base view.
    /// </summary>
    protected override View createView(ViewModel vmodel)
    {
        View view = null;
        if (mathKey.unicode is Unicode unicode)
        {
            switch (mathKey.unicode)
            {
            case Unicode.plus: view = OperatorView.plus(vmodel); break;
            case Unicode.minus: view = OperatorView.minus(vmodel); break;
            case Unicode.multiply: view = OperatorView.multiply(vmodel); break;
            case Unicode.divide: view = OperatorView.divide(vmodel); break;
            case Unicode.equal: view = new SymbolView(vmodel, Font.Symbol.symbolEqual, null, null); break;
            case Unicode.not_equal: view = new SymbolView(vmodel, Font.Symbol.symbolNotEqual, null, null); break;
            case Unicode.less: view = new SymbolView(vmodel, Font.Symbol.symbolLess, null, null); break;
            case Unicode.less_equal: view = new SymbolView(vmodel, Font.Symbol.symbolLessEqual, null, null); break;
            case Unicode.greater: view = new SymbolView(vmodel, Font.Symbol.symbolGreater, null, null); break;
            case Unicode.greater_equal: view = new SymbolView(vmodel, Font.Symbol.symbolGreaterEqual, null, null); break;
            case Unicode.arrow_right: view = new SymbolView(vmodel, Font.Symbol.symbolApproach, null, null); break;
            case Unicode.approximate_equal: Assert.DebugFalse(); view = base.createView(vmodel); break;
            // The cdot code point is drawn with the open-bullet symbol, the same glyph
            // EditPunctuationTerm uses for OpenBulletKey.
            case Unicode.cdot: view = new SymbolView(vmodel, Font.Symbol.symbolOpenBullet, null, null); break;
            // fatal cases that must not happen
            default: Assert.DebugFalse(); break;
            }
        }
        else if (mathKey.str.Length > 0)
        {
            switch (mathKey.str)
            {
            // The six trig names and ln are drawn as function names from the key's own string.
            case "sin": case "cos": case "tan": case "csc": case "sec": case "cot":
                view = ExpressionView.functionName(vmodel, mathKey.str, null, null, false);
                break;
            case "log":
                Assert.DebugFalse();
                view = base.createView(vmodel); // should be updated by EditLog
                break;
            case "ln":
                view = ExpressionView.functionName(vmodel, "ln", null, null, false);
                break;
            case "lim":
                Assert.DebugFalse();
                view = base.createView(vmodel); // should be updated by EditLim
                break;
            default: Assert.DebugFalse(); break;
            }
        }
        else if (mathKey.imageId is Image.Id imageId)
        {
            switch (imageId)
            {
            // These structural keys are not expected as plain terms here, so they assert in debug
            // and use the base view.
            case Image.Id.buttonDiv:
            case Image.Id.buttonPower:
            case Image.Id.buttonSqrt:
                Assert.DebugFalse();
                view = base.createView(vmodel);
                break;
            case Image.Id.buttonDx:
            case Image.Id.buttonDDx:
            case Image.Id.buttonIntegral:
                Assert.DebugFalse();
                view = base.createView(vmodel);
                break;
            // Absolute-value keys become left and right bar brackets.
            case Image.Id.buttonAbsLeft:
                view = new BracketView(vmodel.viewPane, BracketView.BarLeft);
                break;
            case Image.Id.buttonAbsRight:
                view = new BracketView(vmodel.viewPane, BracketView.BarRight);
                break;
            // Matrix keys are likewise not expected as plain terms and get the base view after a
            // debug assert.
            case Image.Id.buttonMatrix1x2:
            case Image.Id.buttonMatrix1x3:
            case Image.Id.buttonMatrix2x1:
            case Image.Id.buttonMatrix2x2:
            case Image.Id.buttonMatrix2x3:
            case Image.Id.buttonMatrix3x1:
            case Image.Id.buttonMatrix3x2:
            case Image.Id.buttonMatrix3x3:
                Assert.DebugFalse();
                view = base.createView(vmodel);
                break;
            // fatal cases that must not happen
            default: Assert.DebugFalse(); break;
            }
        }
        else
        {
            Assert.DebugFalse();
        }
        return view;
    }
}

} // namespace FXCore
