/*
 * Defines the key objects of a math-input keyboard: phrase keys, punctuation keys, math keys and
 * control keys. Each key is carried by exactly one of a code point, a text label or an image id.
 * Most keys exist as shared static instances, and some code compares keys by reference, so these
 * instances act as identities. PhraseKey.apply maps a phrase string to one of the predefined
 * instances, or to a CustomPhraseKey cached per phrase, so equal phrases always yield the same
 * object. Math keys split into primitive keys, whose makeTerm wraps the key as a single
 * EditKeyTerm, and composite keys, whose makeTerm builds a structured edit term with empty runs or
 * a preset x to fill.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace FXCore
{
    public class PhraseKey : PrimitiveTermKey
    {
        /// <summary>
        /// The word the key stands for; apply matches it exactly and case-sensitively.
        /// </summary>
        public readonly string phrase;
        /// <summary>
        /// Optional alternate text for encoding; the empty string means none, and among the
        /// predefined keys only DetKey sets it.
        /// </summary>
        public readonly string encodeString;

        public PhraseKey(string phrase, string encodeString = "") {
            this.phrase = phrase;
            this.encodeString = encodeString;
        }
        /// <summary>
        /// Falls back to phrase when encodeString is empty, e.g. DetKey gives "determinant" and
        /// ComputeKey gives "compute". Passing "" to the constructor is the same as omitting it.
        /// </summary>
        public string getEncodeString { get { return encodeString != "" ? encodeString : phrase; } }

        /// <summary>
        /// Several aliases, including non-ASCII ones, return the same shared instance; "det", "Det"
        /// and "determinant" all give DetKey. The match is case-sensitive, so "Compute" is not
        /// ComputeKey and goes to the custom path.
        /// </summary>
        public static PhraseKey apply(string phrase) {
            switch (phrase) {
                case "compute": return ComputeKey;
                case "calculate": return CalculateKey;
                case "evaluate": return EvaluateKey;
                case "simplify": return SimplifyKey;
                case "derive": return DeriveKey;
                case "グラフ":
                case "graph": return GraphKey;
                case "因数分解":
                case "factorize": return FactorizeKey;
                case "展開":
                case "expand": return ExpandKey;
                case "GCF": return GcfKey;
                case "LCM": return LcmKey;
                case "定義域":
                case "domain": return DomainKey;
                case "値域":
                case "range": return RangeKey;
                case "行列式":
                case "determinant":
                case "det":
                case "Det": return DetKey;
            }
            // Any unmatched phrase becomes a cached custom key, so repeated calls with the same
            // string return one object.
            return CustomPhraseKey.make(phrase);
        }

        public static readonly PhraseKey ComputeKey = new PhraseKey("compute");
        public static readonly PhraseKey CalculateKey = new PhraseKey("calculate");
        public static readonly PhraseKey EvaluateKey = new PhraseKey("evaluate");
        public static readonly PhraseKey SimplifyKey = new PhraseKey("simplify");
        public static readonly PhraseKey DeriveKey = new PhraseKey("derive");
        public static readonly PhraseKey GraphKey = new PhraseKey("graph");
        public static readonly PhraseKey FactorizeKey = new PhraseKey("factorize");
        public static readonly PhraseKey ExpandKey = new PhraseKey("expand");
        public static readonly PhraseKey GcfKey = new PhraseKey("GCF");
        public static readonly PhraseKey LcmKey = new PhraseKey("LCM");
        public static readonly PhraseKey DomainKey = new PhraseKey("domain");
        public static readonly PhraseKey RangeKey = new PhraseKey("range");
        /// <summary>
        /// Matched and displayed as "det" but encoded as "determinant" through getEncodeString.
        /// </summary>
        public static readonly PhraseKey DetKey = new PhraseKey("det", "determinant");
    }

    public class CustomPhraseKey : PhraseKey
    {
        /// <summary>
        /// One instance per distinct phrase string, held in a static map for the life of the
        /// process.
        /// </summary>
        private static Dictionary<string, CustomPhraseKey> __instances = new Dictionary<string, CustomPhraseKey>();

        public CustomPhraseKey(string ___phrase) : base(___phrase) { }

        /// <summary>
        /// Returns the cached instance if the phrase was seen before, else creates and stores one.
        /// A null phrase makes the Dictionary lookup throw ArgumentNullException.
        /// </summary>
        public static CustomPhraseKey make(string phrase) {
            if (__instances.ContainsKey(phrase)) return __instances[phrase];

            var instance = new CustomPhraseKey(phrase);
            __instances[phrase] = instance;
            return instance;
        }
    }

    public class PunctuatioKey : PrimitiveTermKey
    {
        /// <summary>
        /// Holds a character code; the char literals below widen to int implicitly.
        /// </summary>
        public readonly int code;
        public PunctuatioKey(int __code) { code = __code; }

        public static readonly PunctuatioKey CommaKey = new PunctuatioKey(',');
        public static readonly PunctuatioKey DotKey = new PunctuatioKey('.');
        public static readonly PunctuatioKey CDotKey = new PunctuatioKey('\u00B7');
        public static readonly PunctuatioKey OpenBulletKey = new PunctuatioKey('\u2218');
        public static readonly PunctuatioKey LeftParenthesisKey = new PunctuatioKey('(');
        public static readonly PunctuatioKey RightParenthesisKey = new PunctuatioKey(')');
        public static readonly PunctuatioKey LeftBlockParenthesisKey = new PunctuatioKey('[');
        public static readonly PunctuatioKey RightBlockParenthesisKey = new PunctuatioKey(']');
    }

    public class MathKey : TokenKey
    {
        /// <summary>
        /// Each predefined instance sets exactly one of unicode, str or imageId; the others keep
        /// their defaults of null, "" and null.
        /// </summary>
        public readonly Unicode? unicode;
        public readonly string str;
        public readonly Image.Id? imageId;

        public MathKey(Unicode? unicode = null, string str = "", Image.Id? imageId = null) {
            this.unicode = unicode;
            this.str = str;
            this.imageId = imageId;
        }

        /// <summary>
        /// Declared as MathKey but built as a primitive or composite subclass; that subclass
        /// decides what makeTerm produces.
        /// </summary>
        public static readonly MathKey PlusKey = new PrimitiveMathKey(Unicode.plus);
        public static readonly MathKey MinusKey = new PrimitiveMathKey(Unicode.minus);
        public static readonly MathKey MultiplyKey = new PrimitiveMathKey(Unicode.multiply);
        public static readonly MathKey DivideKey = new PrimitiveMathKey(Unicode.divide);
        public static readonly MathKey FractionKey = new CompositeMathKey(imageId: Image.Id.buttonDiv);
        public static readonly MathKey PowerKey = new CompositeMathKey(imageId: Image.Id.buttonPower);
        public static readonly MathKey SqrtKey = new CompositeMathKey(imageId: Image.Id.buttonSqrt);
        public static readonly MathKey EqualKey = new PrimitiveMathKey(Unicode.equal);
        public static readonly MathKey NotEqualKey = new PrimitiveMathKey(Unicode.not_equal);
        public static readonly MathKey LessThanKey = new PrimitiveMathKey(Unicode.less);
        public static readonly MathKey LessThanEqualKey = new PrimitiveMathKey(Unicode.less_equal);
        public static readonly MathKey GreaterThanKey = new PrimitiveMathKey(Unicode.greater);
        public static readonly MathKey GreaterThanEqualKey = new PrimitiveMathKey(Unicode.greater_equal);
        public static readonly MathKey ApproachKey = new PrimitiveMathKey(Unicode.arrow_right);
        public static readonly MathKey ApproximateKey = new PrimitiveMathKey(Unicode.approximate_equal);
        public static readonly MathKey SinKey = new PrimitiveMathKey(str: "sin");
        public static readonly MathKey CosKey = new PrimitiveMathKey(str: "cos");
        public static readonly MathKey TanKey = new PrimitiveMathKey(str: "tan");
        public static readonly MathKey CscKey = new PrimitiveMathKey(str: "csc");
        public static readonly MathKey SecKey = new PrimitiveMathKey(str: "sec");
        public static readonly MathKey CotKey = new PrimitiveMathKey(str: "cot");
        /// <summary>
        /// Log and lim are composite keys identified by text rather than by image, so
        /// CompositeMathKey.makeTerm recognizes them by reference.
        /// </summary>
        public static readonly MathKey LogKey = new CompositeMathKey(str: "log");
        public static readonly MathKey LnKey = new PrimitiveMathKey(str: "ln");
        public static readonly MathKey LimKey = new CompositeMathKey(str: "lim");
        public static readonly MathKey DifferentialKey = new CompositeMathKey(imageId: Image.Id.buttonDDx);
        public static readonly MathKey DxKey = new CompositeMathKey(imageId: Image.Id.buttonDx);
        public static readonly MathKey IntegralKey = new CompositeMathKey(imageId: Image.Id.buttonIntegral);

        /// <summary>
        /// The two absolute-value bars are separate primitive keys, so each inserts a single token
        /// rather than a paired structure.
        /// </summary>
        public static readonly MathKey AbsLeftKey = new PrimitiveMathKey(imageId:Image.Id.buttonAbsLeft);
        public static readonly MathKey AbsRightKey = new PrimitiveMathKey(imageId:Image.Id.buttonAbsRight);

        public static readonly MathKey FunctionComposeKey = new PrimitiveMathKey(Unicode.cdot);

        public static readonly MathKey Matrix1x2Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix1x2);
        public static readonly MathKey Matrix1x3Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix1x3);
        public static readonly MathKey Matrix2x1Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix2x1);
        public static readonly MathKey Matrix2x2Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix2x2);
        public static readonly MathKey Matrix2x3Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix2x3);
        public static readonly MathKey Matrix3x1Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix3x1);
        public static readonly MathKey Matrix3x2Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix3x2);
        public static readonly MathKey Matrix3x3Key = new CompositeMathKey(imageId: Image.Id.buttonMatrix3x3);
    }

    public class PrimitiveMathKey : MathKey
    {
        public PrimitiveMathKey(Unicode? unicode = null, string str = "", Image.Id? imageId = null) : base(unicode, str, imageId) {}
        /// <summary>
        /// Every primitive key yields a single key term wrapping this key.
        /// </summary>
        public override EditTerm makeTerm() { return EditKeyTerm.apply(this); }
    }

    public class CompositeMathKey : MathKey
    {
        public CompositeMathKey(Unicode? unicode = null, string str = "", Image.Id? imageId = null) : base(unicode, str, imageId) { }

        /// <summary>
        /// Dispatches first on imageId, then by reference on LogKey and LimKey. Any other composite
        /// key falls through to the debug assertion and returns null, so callers receive null.
        /// </summary>
        public override EditTerm makeTerm() {
            if (imageId != null) {
                switch (imageId.Value) {
                    // Fraction, root and integral each start with two new empty runs for the user
                    // to fill.
                    case Image.Id.buttonDiv: return new EditFraction(new EditTermRun(), new EditTermRun());
                    // The power term starts with one empty run.
                    case Image.Id.buttonPower: return new EditPower(new EditTermRun());
                    case Image.Id.buttonSqrt: return new EditRoot(new EditTermRun(), new EditTermRun());

                    // Differential and dx terms come pre-filled with the variable x instead of an
                    // empty run.
                    case Image.Id.buttonDDx: return new EditDifferential(EditKeyTerm.apply(AlphabetKey.x));
                    case Image.Id.buttonDx: return new EditDx(EditKeyTerm.apply(AlphabetKey.x));
                    case Image.Id.buttonIntegral: return new EditIntegral(new EditTermRun(), new EditTermRun());

                    // The row and column arguments follow the digits in the key's name, e.g.
                    // Matrix2x3 gives make(2, 3).
                    case Image.Id.buttonMatrix1x2: return EditMatrix.make(1, 2);
                    case Image.Id.buttonMatrix1x3: return EditMatrix.make(1, 3);
                    case Image.Id.buttonMatrix2x1: return EditMatrix.make(2, 1);
                    case Image.Id.buttonMatrix2x2: return EditMatrix.make(2, 2);
                    case Image.Id.buttonMatrix2x3: return EditMatrix.make(2, 3);
                    case Image.Id.buttonMatrix3x1: return EditMatrix.make(3, 1);
                    case Image.Id.buttonMatrix3x2: return EditMatrix.make(3, 2);
                    case Image.Id.buttonMatrix3x3: return EditMatrix.make(3, 3);
                }
            }
            // Reference comparison only works because LogKey and LimKey are single static
            // instances; a separately built CompositeMathKey with str "log" would not match and
            // would reach the assertion.
            if (this == MathKey.LogKey) return new EditLog();
            if (this == MathKey.LimKey) return new EditLim(new EditTermRun());

            // Reached, for example, by a composite key with neither a known image id nor one of
            // the two shared identities.
            Assert.DebugFalse();
            return null;
        }
    }

    public class ControlKey : Key
    {
        /// <summary>
        /// Unlike MathKey, the code point here is a plain nullable int rather than the Unicode
        /// type.
        /// </summary>
        public readonly int? unicode;
        public readonly string str;
        public readonly Image.Id? imageId;

        public ControlKey(int? unicode = null, string str = "", Image.Id? imageId = null) {
            this.unicode = unicode;
            this.str = str;
            this.imageId = imageId;
        }

        /// <summary>
        /// Both shift keys are given as raw numeric code points.
        /// </summary>
        public static readonly ControlKey ShiftLeftKey = new ControlKey(unicode:10235);
        public static readonly ControlKey ShiftRightKey = new ControlKey(unicode:10236);
        public static readonly ControlKey NewLineKey = new ControlKey(imageId:Image.Id.buttonNewLine);
        /// <summary>
        /// Carries no code point, label or image, so it can be told apart only by reference.
        /// </summary>
        public static readonly ControlKey DeleteLineKey = new ControlKey();
        public static readonly ControlKey BackspaceKey = new ControlKey(imageId:Image.Id.buttonDelete);

        /// <summary>
        /// Localization.str is called once, when the static fields are initialized, so each label
        /// is fixed to the text returned at that moment.
        /// </summary>
        public static readonly ControlKey UndoKey = new ControlKey(str:Localization.str("UNDO"));
        public static readonly ControlKey RedoKey = new ControlKey(str:Localization.str("REDO"));
        public static readonly ControlKey RequestSolveKey = new ControlKey(str:Localization.str("SOLVE"));

        public static readonly ControlKey SwitchKeyPane_abc = new ControlKey(str: Localization.str("abc"));
        public static readonly ControlKey SwitchKeyPane_ABC = new ControlKey(str: Localization.str("ABC"));
        public static readonly ControlKey SwitchKeyPane_symbols= new ControlKey(str: Localization.str("abc"));
        public static readonly ControlKey SwitchKeyPane_functions = new ControlKey(str: Localization.str("func"));
        public static readonly ControlKey SwitchKeyPane_main = new ControlKey(str: Localization.str("1+a"));

        /// <summary>
        /// Image-only key, with no code point or text label.
        /// </summary>
        public static readonly ControlKey RequestAuxKeyboardKey = new ControlKey(imageId: Image.Id.buttonKeyboard);
    }
}
