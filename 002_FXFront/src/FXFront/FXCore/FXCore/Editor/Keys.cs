/*
 * Holds the editor's keys as shared static instances. Key collects digit, math, phrase,
 * punctuation and symbol keys, most of them taken from MathKey, PhraseKey and PunctuatioKey, and
 * groups some of them into lists for relations, logarithms and trigonometric functions. TokenKey
 * adds makeTerm, and PrimitiveTermKey implements it through EditKeyTerm. DigitKey, AlphabetKey and
 * SymbolKey carry the digit, character or symbol that a key stands for. AlphabetKey.make returns
 * one cached instance per character, so the same letter always gives the same object.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore {
	public class Key {
		/// <summary>
		/// The digit keys are built directly, so a separate new DigitKey(5) is a different object
		/// from Key.five.
		/// </summary>
		public static readonly DigitKey one = new DigitKey(1);
		public static readonly DigitKey two = new DigitKey(2);
		public static readonly DigitKey three = new DigitKey(3);
		public static readonly DigitKey four = new DigitKey(4);
		public static readonly DigitKey five = new DigitKey(5);
		public static readonly DigitKey six = new DigitKey(6);
		public static readonly DigitKey seven = new DigitKey(7);
		public static readonly DigitKey eight = new DigitKey(8);
		public static readonly DigitKey nine = new DigitKey(9);
		public static readonly DigitKey zero = new DigitKey(0);

		/// <summary>
		/// These fields hold the same references as the MathKey members they are read from, so
		/// Key.plus and MathKey.PlusKey are one object.
		/// </summary>
		public static readonly TokenKey plus = MathKey.PlusKey;
		public static readonly TokenKey minus = MathKey.MinusKey;
		public static readonly TokenKey multiply = MathKey.MultiplyKey;
		public static readonly TokenKey divide = MathKey.DivideKey;
		public static readonly TokenKey fraction = MathKey.FractionKey;
		public static readonly TokenKey sqrt = MathKey.SqrtKey;
		public static readonly TokenKey power = MathKey.PowerKey;

		public static readonly TokenKey equal = MathKey.EqualKey;
		public static readonly TokenKey notEqual = MathKey.NotEqualKey;
		public static readonly TokenKey less = MathKey.LessThanKey;
		public static readonly TokenKey lessEqual = MathKey.LessThanEqualKey;
		public static readonly TokenKey greater = MathKey.GreaterThanKey;
		public static readonly TokenKey greaterEqual = MathKey.GreaterThanEqualKey;
		public static readonly TokenKey approach = MathKey.ApproachKey;
		/// <summary>
		/// Seven keys, in the order written here: equal, notEqual, less, lessEqual, greater,
		/// greaterEqual, approach.
		/// </summary>
		public static readonly List<TokenKey> relationKeys =
			new List<TokenKey>() { equal, notEqual, less, lessEqual, greater, greaterEqual, approach };

		public static readonly TokenKey log = MathKey.LogKey;
		public static readonly TokenKey ln = MathKey.LnKey;
		/// <summary>
		/// Two keys: log and ln.
		/// </summary>
		public static readonly List<TokenKey> logKeys =
			new List<TokenKey>() { log, ln };

		public static readonly TokenKey sin = MathKey.SinKey;
		public static readonly TokenKey cos = MathKey.CosKey;
		public static readonly TokenKey tan = MathKey.TanKey;
		public static readonly TokenKey csc = MathKey.CscKey;
		public static readonly TokenKey sec = MathKey.SecKey;
		public static readonly TokenKey cot = MathKey.CotKey;
		/// <summary>
		/// Six trigonometric keys: sin, cos, tan, csc, sec, cot.
		/// </summary>
		public static readonly List<TokenKey> trigKeys =
			new List<TokenKey> { sin, cos, tan, csc, sec, cot };

		public static readonly TokenKey lim = MathKey.LimKey;
		public static readonly TokenKey differential = MathKey.DifferentialKey;
		public static readonly TokenKey dx = MathKey.DxKey;
		public static readonly TokenKey integral = MathKey.IntegralKey;
		public static readonly TokenKey absLeft = MathKey.AbsLeftKey;
		public static readonly TokenKey absRight = MathKey.AbsRightKey;

		/// <summary>
		/// These are read from PhraseKey rather than MathKey.
		/// </summary>
		public static readonly TokenKey gcf = PhraseKey.GcfKey;
		public static readonly TokenKey lcm = PhraseKey.LcmKey;
		public static readonly TokenKey domain = PhraseKey.DomainKey;
		public static readonly TokenKey range = PhraseKey.RangeKey;
		public static readonly TokenKey det = PhraseKey.DetKey;

		/// <summary>
		/// These are read from PunctuatioKey under that exact name.
		/// </summary>
		public static readonly TokenKey comma = PunctuatioKey.CommaKey;
		public static readonly TokenKey dot = PunctuatioKey.DotKey;
		public static readonly TokenKey cdot = PunctuatioKey.CDotKey;
		public static readonly TokenKey openBullet = PunctuatioKey.OpenBulletKey;

		/// <summary>
		/// Each SymbolKey pairs a font symbol with a name string.
		/// </summary>
		public static SymbolKey prime = new SymbolKey(Font.Symbol.symbolPrime, "prime");
		public static SymbolKey doublePrime = new SymbolKey(Font.Symbol.symbolDoublePrime, "doublePrime");

		public static readonly TokenKey leftParenthesis = PunctuatioKey.LeftParenthesisKey;
		public static readonly TokenKey rightParenthesis = PunctuatioKey.RightParenthesisKey;
		public static readonly TokenKey leftBlockParenthesis = PunctuatioKey.LeftBlockParenthesisKey;
		public static readonly TokenKey rightBlockParenthesis = PunctuatioKey.RightBlockParenthesisKey;

		/// <summary>
		/// Symbol keys for infinity and Greek letters, each built here with its symbol and a
		/// matching name.
		/// </summary>
		public static readonly SymbolKey infinity = new SymbolKey(Font.Symbol.symbolInfinity, "infinity");
		public static readonly SymbolKey alpha = new SymbolKey(Font.Symbol.symbolAlpha, "alpha");
		public static readonly SymbolKey beta = new SymbolKey(Font.Symbol.symbolBeta, "beta");
		public static readonly SymbolKey gamma = new SymbolKey(Font.Symbol.symbolGamma, "gamma");
		public static readonly SymbolKey delta = new SymbolKey(Font.Symbol.symbolDelta, "delta");
		public static readonly SymbolKey epsilon = new SymbolKey(Font.Symbol.symbolEpsilon, "epsilon");
		public static readonly SymbolKey lambda = new SymbolKey(Font.Symbol.symbolLambda, "lambda");
		public static readonly SymbolKey mu = new SymbolKey(Font.Symbol.symbolMu, "mu");
		public static readonly SymbolKey nu = new SymbolKey(Font.Symbol.symbolNu, "nu");
		public static readonly SymbolKey phi = new SymbolKey(Font.Symbol.symbolPhi, "phi");
		public static readonly SymbolKey pi = new SymbolKey(Font.Symbol.symbolPi, "pi");
		public static readonly SymbolKey rho = new SymbolKey(Font.Symbol.symbolRho, "rho");
		public static readonly SymbolKey theta = new SymbolKey(Font.Symbol.symbolTheta, "theta");
		public static readonly SymbolKey omega = new SymbolKey(Font.Symbol.symbolOmega, "omega");
	}

	/// <summary>
	/// makeTerm builds the EditTerm that belongs to this key. The base version asserts and returns
	/// null, so subclasses must override it.
	/// </summary>
	public class TokenKey : Key {
		public virtual EditTerm makeTerm() {
			Assert.AbstractMethod();
			return null;
		}
	}

	/// <summary>
	/// Does not override makeTerm, so calling it reaches the base assertion and returns null.
	/// </summary>
	public class __NoneKey : TokenKey {}


	/* PrimitiveTermKey */
	public class PrimitiveTermKey : TokenKey {
		public override EditTerm makeTerm() {
			// Hands this key to EditKeyTerm.apply, so digit, letter and symbol keys all share one
			// way of building terms.
			return EditKeyTerm.apply(this);
		}
	}

	public class DigitKey : PrimitiveTermKey {
		public readonly Int32 digit;

		public DigitKey(Int32 digit) {
			// The range 0 to 9 is checked only by a debug assertion; other values are still
			// stored.
			Assert.Debug(0 <= digit && digit <= 9);

			this.digit = digit;
		}
	}

	public class AlphabetKey : PrimitiveTermKey {
		public readonly Char char_;
		/// <summary>
		/// A read-only alias for char_.
		/// </summary>
		public Char character => char_;

		public AlphabetKey(Char _char) {
			this.char_ = _char;
		}

		/// <summary>
		/// This cache must stay declared above the letter fields. Static initializers run in the
		/// order they are written, and make would otherwise find a null dictionary.
		/// </summary>
		private static Dictionary<Char, AlphabetKey> __instances = new Dictionary<char, AlphabetKey>();

		/// <summary>
		/// The first call for a character creates the key and stores it; later calls return the
		/// same object. For example, make('x') returns AlphabetKey.x. The constructor is public, so
		/// new AlphabetKey('x') skips the cache.
		/// </summary>
		public static AlphabetKey make(char c) {
			if(__instances.ContainsKey(c)) {
				return __instances[c];
			} else {
				AlphabetKey instance = new AlphabetKey(c);
				__instances[c] = instance;
				return instance;
			}
		}
		
		/// <summary>
		/// 26 lowercase keys, each interned through make.
		/// </summary>
		public static readonly AlphabetKey a = make('a');
		public static readonly AlphabetKey b = make('b');
		public static readonly AlphabetKey c = make('c');
		public static readonly AlphabetKey d = make('d');
		public static readonly AlphabetKey e = make('e');
		public static readonly AlphabetKey f = make('f');
		public static readonly AlphabetKey g = make('g');
		public static readonly AlphabetKey h = make('h');
		public static readonly AlphabetKey i = make('i');
		public static readonly AlphabetKey j = make('j');
		public static readonly AlphabetKey k = make('k');
		public static readonly AlphabetKey l = make('l');
		public static readonly AlphabetKey m = make('m');
		public static readonly AlphabetKey n = make('n');
		public static readonly AlphabetKey o = make('o');
		public static readonly AlphabetKey p = make('p');
		public static readonly AlphabetKey q = make('q');
		public static readonly AlphabetKey r = make('r');
		public static readonly AlphabetKey s = make('s');
		public static readonly AlphabetKey t = make('t');
		public static readonly AlphabetKey u = make('u');
		public static readonly AlphabetKey v = make('v');
		public static readonly AlphabetKey w = make('w');
		public static readonly AlphabetKey x = make('x');
		public static readonly AlphabetKey y = make('y');
		public static readonly AlphabetKey z = make('z');

		/// <summary>
		/// 26 uppercase keys. Upper and lower case are different dictionary keys, so 'a' and 'A'
		/// give different instances.
		/// </summary>
		public static readonly AlphabetKey A = make('A');
		public static readonly AlphabetKey B = make('B');
		public static readonly AlphabetKey C = make('C');
		public static readonly AlphabetKey D = make('D');
		public static readonly AlphabetKey E = make('E');
		public static readonly AlphabetKey F = make('F');
		public static readonly AlphabetKey G = make('G');
		public static readonly AlphabetKey H = make('H');
		public static readonly AlphabetKey I = make('I');
		public static readonly AlphabetKey J = make('J');
		public static readonly AlphabetKey K = make('K');
		public static readonly AlphabetKey L = make('L');
		public static readonly AlphabetKey M = make('M');
		public static readonly AlphabetKey N = make('N');
		public static readonly AlphabetKey O = make('O');
		public static readonly AlphabetKey P = make('P');
		public static readonly AlphabetKey Q = make('Q');
		public static readonly AlphabetKey R = make('R');
		public static readonly AlphabetKey S = make('S');
		public static readonly AlphabetKey T = make('T');
		public static readonly AlphabetKey U = make('U');
		public static readonly AlphabetKey V = make('V');
		public static readonly AlphabetKey W = make('W');
		public static readonly AlphabetKey X = make('X');
		public static readonly AlphabetKey Y = make('Y');
		public static readonly AlphabetKey Z = make('Z');
	}

	public class SymbolKey : PrimitiveTermKey {
		public readonly Font.Symbol symbol;

		public readonly String str;

		/// <summary>
		/// Both the symbol and the name are stored as given; neither is checked.
		/// </summary>
		public SymbolKey(Font.Symbol symbol, String str) {
			this.symbol = symbol;
			this.str = str;
		}

		/// <summary>
		/// Each one-argument constructor fills the missing value, with an empty string or with
		/// symbolNone.
		/// </summary>
		public SymbolKey(Font.Symbol symbol) : this(symbol, "") {}
		public SymbolKey(String str) : this(Font.Symbol.symbolNone, str) {}
	}
}
