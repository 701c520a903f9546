/*
 * Builds a tree of math phrases from parsed tokens and encodes each tree as a prefix string. Every
 * node is a Phrase subclass whose selfLevel gives it a fixed rank; the level property caches the
 * highest rank found in the node and its subtree. Static extract and apply helpers turn token runs
 * and functor tokens into nodes. Functors such as trig, log, lim, differential and word phrases
 * absorb the phrases that follow them while those rank below the functor's own level. encodeString
 * then walks the finished tree to produce forms like "(sum 1 x)", and clear tears a tree down
 * once, recursively.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{

    public partial class Phrase: Tree<Phrase, Phrase.Tag>, Parseable
    {
        public enum Tag { }

        // ========================
        bool __cleared = false;

        protected Phrase()
        {
        }

        public bool cleared
        {
            get
            {
                return __cleared;
            }
        }

        /// <summary>
        /// Clears each child's subtree first, then detaches all children from this node. A null
        /// child is not recursed into; it hits the debug assertion instead.
        /// </summary>
        public void clear() 
        {
            if (!__cleared)
            {
                foreach (Phrase c in children)
                {
                    if (c != null)
                    {
                        c.clear();
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }
                // Detaching comes after the loop so that every child is still reachable while it
                // is being cleared.
                clearChildren();
                __cleared = true;
            }
        }
        public Phrase parentDisplay
        {
            get
            {
                return parent;
            }
        }

        // Parseable Implementation
        public Parseable thisParseable { get { return this; } }
        /// <summary>
        /// A phrase is already parsed, so it answers false to every key-token query, whatever keys
        /// are passed.
        /// </summary>
        public bool isKeyTokenOf(TokenKey key) { return false; }
        public bool isKeyTokenOf(TokenKey key1, TokenKey key2) { return false; }
        public bool isKeyTokenOf(TokenKey key1, TokenKey key2, TokenKey key3) { return false; }
        public bool isKeyTokenOf(TokenKey key1, TokenKey key2, TokenKey key3, TokenKey key4) { return false; }
        public bool isKeyTokenOf(List<Key> keys) { return false; }
        // Parseable Implementation ======

        // levels
        public struct Level
        {
            /// <summary>
            /// Rank of a phrase kind. getLevel takes maxima of these values and
            /// filterHeadPhrasesBelowLevel compares them with a strict less-than, so only the order
            /// of the numbers matters.
            /// </summary>
            public readonly int value;
            public Level(int value) { this.value = value; }
            static public Level Explicit(int v) { return new Level(v); }
            static public readonly Level None = new Level(0); // a bottomn default, which must not be matched by any phrase level
            static public readonly Level Trivial = new Level(2);
            static public readonly Level Integer = new Level(3);
            static public readonly Level Real = new Level(4);
            static public readonly Level Variable = new Level(5);
            static public readonly Level Power = new Level(7);
            static public readonly Level NumberExpression = new Level(9);
            static public readonly Level AlgebraOp = new Level(10);

            static public readonly Level TrigFunct = new Level(13);
            static public readonly Level LogFunct = new Level(15);
            static public readonly Level LimFunct = new Level(17);
            static public readonly Level DifferentialFunct = new Level(20);
            static public readonly Level IntegralFunct = new Level(25);
            static public readonly Level HighNumberFunct = new Level(50);

            static public readonly Level MatrixExpression = new Level(200);
            static public readonly Level MatrixOp = new Level(250);

            static public readonly Level ReleationExpression = new Level(500); // == < > etc.
            static public readonly Level ReleationOp = new Level(550);

            static public readonly Level ExpressionList = new Level(800); // (a, b, c)

            static public readonly Level VeryHigh = new Level(1000); // used by error types

            static public readonly Level VeryVeryHigh = new Level(10000); // used by error types

        }
        /// <summary>
        /// Null until level is first read; after that the cached value is returned and children
        /// added later do not change it.
        /// </summary>
        private Level? __level;
        public Level level
        {
            get
            {
                if (!__level.HasValue)
                {
                    __level = getLevel();
                }
                return __level.Value;
            }
        }
        /// <summary>
        /// Returns selfLevel unless some child, through its own cached level, ranks higher.
        /// Example: a Sum (9) with children Integer (3) and a TrigExpression (13) yields
        /// Explicit(13), while a Sum over two Integers keeps Level.NumberExpression.
        /// </summary>
        Level getLevel()
        {
            if (childNonEmpty)
            {
                int selfLevelValue = selfLevel.value;
                int levelValue = selfLevelValue;
                foreach (Phrase child in childList)
                {
                    levelValue = Math.Max(levelValue, child.level.value);
                }
                if (levelValue > selfLevelValue)
                {
                    return Level.Explicit(levelValue);
                }
                else
                {
                    return selfLevel;
                }
            }
            return selfLevel;
        }

        /// <summary>
        /// Each concrete subclass overrides this; the base getter hits the abstract-method
        /// assertion and returns None (0).
        /// </summary>
        public virtual Level selfLevel 
        {
            get
            {
                Assert.AbstractMethod();
                return Level.None;
            }

        }

        /// <summary>
        /// Defaults to the plain child list; Power and Fraction override it to return an empty list
        /// while keeping their real children.
        /// </summary>
        public virtual List<Phrase> runChildren()
        {
            return childList;
        }

        /// <summary>
        /// Keeps only the descendants that are PhraseError instances, cast to that type.
        /// </summary>
        public List<PhraseError> errorPhrases { get { return descendents.Filter(d => d is PhraseError).Map(d => d as PhraseError); } }

        /// <summary>
        /// Overridden by every encodable subclass; the base version asserts and yields an empty
        /// string.
        /// </summary>
        public virtual string encodeString()
        {
            Assert.AbstractMethod();
            return "";
        }

        /// <summary>
        /// Splits the list at the first phrase the matcher rejects, even if later phrases would
        /// match. Example: levels [3, 5, 13, 3] with a matcher of "below 13" give ([3, 5], [13,
        /// 3]). An empty input gives two empty lists.
        /// </summary>
        public static (List<Phrase>, List<Phrase>) filterHeadPhrases(List<Phrase> phrases, Func<Phrase, bool> matcher)
        {
            var headPhrases = new List<Phrase>();
            foreach (Phrase d in phrases)
            {
                if (!matcher(d))
                {
                    break;
                }
                headPhrases.Add(d);
            }
            // The tail is everything after the accepted prefix, so the two lists together hold
            // every input phrase once, in order.
            return (headPhrases, phrases.Drop(headPhrases.Count));
        }

        /// <summary>
        /// The comparison is strict, so a phrase at exactly levelValue stops the head. A second
        /// functor of the same kind is therefore never absorbed into the argument of the first.
        /// </summary>
        public static (List<Phrase>, List<Phrase>) filterHeadPhrasesBelowLevel(List<Phrase> phrases, int levelValue)
        {
            return filterHeadPhrases(phrases, p => p.level.value < levelValue);
        }

        /// <summary>
        /// termTokens is never null; a missing list is replaced by a new empty one.
        /// </summary>
        public class Expression: Phrase
        {
            public readonly List<Token> termTokens;
            protected Expression(List<Token> termTokens = null)
            {
                this.termTokens = termTokens == null ? new List<Token>() : termTokens;
            }

        }

        public class Number: Expression
        {
            /// <summary>
            /// Each read builds a new MinusOne, so flipping the sign of one instance leaves the
            /// others unchanged.
            /// </summary>
            public static MinusOne minusOne { get { return new MinusOne(); } }
            /// <summary>
            /// Repeatedly finds a run of digit and dot tokens and replaces it with a single number
            /// phrase. The loop stops when findTokenRun reports no run. The returned list keeps the
            /// other parseables in their positions.
            /// </summary>
            public static List<Parseable> extract(List<Parseable> parseables)
            {
                // Works on a copy, so the caller's list is not changed.
                List<Parseable> g = new List<Parseable>(parseables);
                bool b = true;
                while (b)
                {
                    // The run predicate accepts DigitToken, or a PunctuationToken whose key is the
                    // exact DotKey instance.
                    var tokenRun = Parser.findTokenRun(g, token => token is DigitToken || (token is PunctuationToken punctuationToken && ReferenceEquals(punctuationToken.punctuationKey, PunctuatioKey.DotKey)));
                    if (tokenRun.HasValue)
                    {
                        // h holds the parseables before the run, t the run itself and k those
                        // after it; g is rebuilt as h, then the new number, then k.
                        var (h, t, k) = tokenRun.Value;
                        g = h;
                        // Splits the run at a dot: h1 holds the digits before it, v the dot token
                        // and k1 the parseables after it.
                        var keySplit = Parser.findKeySplit(Parser.mapToParseables(t), new TokenKey[] { PunctuatioKey.DotKey });
                        if (keySplit.HasValue)
                        {
                            var (h1, v, k1) = keySplit.Value;
                            // A second dot after the first makes the run a MultipleDotNumber
                            // holding both dot tokens. For example "1.2.3" carries the dots at
                            // both positions.
                            Token f = Parser.findKey(k1, new TokenKey[] { PunctuatioKey.DotKey });
                            if (f != null)
                            {
                                g.Add(new MultipleDotNumber(new Token[] { v, f }));
                            }
                            else
                            {
                                Assert.Debug(h1.ForAll(p => p is DigitToken));
                                Assert.Debug(k1.ForAll(p => p is DigitToken));
                                Number number = null;
                                // Example: "3.14" gives Real([3], [1, 4]). ".5" gives Real([],
                                // [5]), which encodes as "0.5". "12." has no fraction digits and
                                // becomes Integer([1, 2]).
                                if (k1.NonEmpty())
                                {
                                    number = new Real(h1.CastType<Parseable, DigitToken>(), k1.CastType<Parseable, DigitToken>());
                                }
                                else
                                {
                                    number = new Integer(h1.CastType<Parseable, DigitToken>());
                                }
                                g.Add(number);
                            }
                        }
                        else
                        {
                            // No dot in the run, so every token is a digit and the whole run is
                            // one Integer.
                            Assert.Debug(t.ForAll(p => p is DigitToken));
                            g.Add(new Integer(t.CastType<Token, DigitToken>()));
                        }
                        // The tokens after the run are appended again, so the next pass can find
                        // further runs in them. The number just added is a phrase, not a token.
                        g.AddRange(k);
                    }
                    else
                    {
                        b = false;
                    }
                }
                return g;
            }
            public Number() : base(null)
            {
            }

            /// <summary>
            /// Flipped in place by Product.negate; only prefixNegative reads it.
            /// </summary>
            public bool negative { get; set; }
            public string prefixNegative(string str)
            {
                if (!negative) { return str; }
                return "-" + str;
            }
            /// <summary>
            /// Concatenates the digit values in order, e.g. [0, 4, 2] gives "042"; an empty list
            /// gives "".
            /// </summary>
            public string stringForDigits(List<DigitToken> digits)
            {
                string str = "";
                foreach (DigitToken d in digits)
                {
                    str += string.Format("{0}", d.digit);
                }
                return str;
            }
            /// <summary>
            /// Drops leading zero digits only. [0, 0, 7, 0] gives [7, 0]; all zeros give an empty
            /// list.
            /// </summary>
            public List<DigitToken> trimHeadZeros(List<DigitToken> digits)
            {
                int count = 0;
                foreach (DigitToken d in digits)
                {
                    if (d.digit != 0) { break; }
                    count += 1;
                }
                return digits.Drop(count);
            }
            /// <summary>
            /// Scans from the end for the last non-zero digit and drops everything after it. [5, 0,
            /// 0] gives [5]; all zeros or an empty list give an empty list.
            /// </summary>
            public List<DigitToken> trimTailZeros(List<DigitToken> digits)
            {
                int i = 0;
                while (i < digits.Count)
                {
                    if (digits[digits.Count - 1 - i].digit != 0)
                    {
                        return digits.DropRight(i);
                    }
                    i += 1;
                }
                return new List<DigitToken>();

            }
        }

        public class Integer: Number
        {
            /// <summary>
            /// Digits as written, including leading zeros; encodeString trims them.
            /// </summary>
            public readonly List<DigitToken> ints;
            public Integer(List<DigitToken> ints)
            {
                this.ints = ints;
                Assert.Debug(ints.NonEmpty());
            }
            /// <summary>
            /// Builds an Integer with no digits, used by MinusOne, which supplies its own encoding.
            /// </summary>
            public Integer(bool mone)
            {
                ints = new List<DigitToken>();
            }

            public override Level selfLevel { get { return Level.Integer; } }

            /// <summary>
            /// Example: [0, 0, 4] gives "4", [0, 0] gives "0", and with negative set [4] gives
            /// "-4".
            /// </summary>
            public override string encodeString()
            {
                List<DigitToken> unpaddedInts = trimHeadZeros(ints);
                return prefixNegative(unpaddedInts.NonEmpty() ? stringForDigits(unpaddedInts) : "0");
            }
        }
        /// <summary>
        /// Always encodes the digit 1 and starts out negative, so it gives "-1" unless negate later
        /// flips it back to "1".
        /// </summary>
        public class MinusOne: Integer
        {
            public MinusOne() : base(true)
            {
                negative = true;
            }
            public override string encodeString()
            {
                return prefixNegative("1");
            }
        }


        /// <summary>
        /// Holds integer-part and fraction-part digits from a dotted run. Either list may be empty.
        /// </summary>
        public class Real: Number
        {
            public readonly List<DigitToken> ints;
            public readonly List<DigitToken> fracts;
            public Real(List<DigitToken> ints, List<DigitToken> fracts)
            {
                this.ints = ints;
                this.fracts = fracts;
            }
            public override Level selfLevel { get { return Level.Real; } }

            /// <summary>
            /// Trims leading zeros from the integer part and trailing zeros from the fraction part,
            /// and writes "0" for any part left empty. Example: ints [0, 3] and fracts [5, 0] give
            /// "3.5"; ints [] and fracts [0] give "0.0".
            /// </summary>
            public override string encodeString()
            {
                List<DigitToken> unpaddedInts = trimHeadZeros(ints);
                string intStr = unpaddedInts.NonEmpty() ? stringForDigits(unpaddedInts) : "0";
                List<DigitToken> unpaddedFracts = trimTailZeros(fracts);
                string fractString = unpaddedFracts.NonEmpty() ? stringForDigits(unpaddedFracts) : "0";
                return prefixNegative(intStr + "." + fractString);
            }
        }

        public class Variable: Expression
        {
            /// <summary>
            /// Maps one-to-one and keeps the order: an AlphabetToken becomes a CharVariable of its
            /// key character, a SymbolToken becomes a SymbolVariable, and anything else passes
            /// through unchanged.
            /// </summary>
            public static List<Parseable> extract(List<Parseable> parseables)
            {
                List<Parseable> g = new List<Parseable>();
                foreach (Parseable p in parseables)
                {
                    if (p is AlphabetToken alphabetToken)
                    {
                        g.Add(new CharVariable(alphabetToken.alphabetTerm.alphabetKey.character));
                    }
                    else if (p is SymbolToken symbolToken)
                    {
                        g.Add(new SymbolVariable(symbolToken.symbolTerm));
                    }
                    else
                    {
                        g.Add(p);
                    }
                }
                return g;
            }
            protected Variable() : base(null)
            {
            }
            public override Level selfLevel { get { return Level.Variable; } }
        }

        public class CharVariable: Variable
        {
            public readonly char character;
            public CharVariable(char character)
            {
                this.character = character;
            }
            public override string encodeString()
            {
                return character.ToString();
            }
        }
        public class SymbolVariable: Variable
        {
            public readonly EditSymbolTerm symbolTerm;
            public SymbolVariable(EditSymbolTerm symbolTerm)
            {
                this.symbolTerm = symbolTerm;
            }
            public override string encodeString()
            {
                return symbolTerm.symbolKey.str;
            }
        }

        /// <summary>
        /// Encodes as a parenthesised prefix form: the function name, then each argument preceded
        /// by a space. A Sum over 1 and x gives "(sum 1 x)".
        /// </summary>
        public class Functional: Expression
        {
            protected Functional(List<Token> termTokens = null) : base(termTokens == null ? new List<Token>() : termTokens)
            {
            }

            /// <summary>
            /// Defaults to the children in insertion order; subclasses override it when encoding
            /// should use a different order or subset.
            /// </summary>
            public virtual List<Phrase> arguments { get { return childList; } }

            public override string encodeString()
            {
                return "(" + encodeFunctionName + encodeArguments + ")";
            }

            /// <summary>
            /// Must be overridden; the base getter asserts and returns "".
            /// </summary>
            protected virtual string encodeFunctionName
            {
                get
                {
                    Assert.AbstractMethod();
                    return "";
                }
            }
            /// <summary>
            /// Builds " a1 a2 ..." with a leading space before each argument, so no arguments gives
            /// "".
            /// </summary>
            protected virtual string encodeArguments
            {
                get
                {
                    string str = "";
                    foreach (Phrase p in arguments)
                    {
                        str += " " + p.encodeString();
                    }
                    return str;
                }
            }

        }

        public class Sum: Functional
        {
            public readonly List<Phrase> terms;
            /// <summary>
            /// A single term is returned unwrapped rather than as a one-term Sum; an empty list
            /// fails the debug assertion and yields an EmptyPhrase.
            /// </summary>
            public static Phrase apply(List<Phrase> terms)
            {
                if (terms.IsEmpty())
                {
                    Assert.DebugFalse();
                    return new EmptyPhrase();
                }
                else if (terms.Count == 1)
                {
                    return terms[0];
                }
                return new Sum(terms);
            }
            /// <summary>
            /// Private, and only apply calls it, so every Sum has at least two terms. The terms
            /// also become children, so level and encoding see them.
            /// </summary>
            private Sum(List<Phrase> terms) : base(null)
            {
                this.terms = terms;
                addChilds(terms);
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "sum"; } }
        }


        public class Product: Functional
        {
            public readonly List<Phrase> factors;
            private Product(List<Phrase> factors) : base(null)
            {
                this.factors = factors;
                addChilds(factors);
            }
            /// <summary>
            /// Same shape as Sum.apply: one factor comes back unwrapped, two or more make a
            /// Product, and an empty list asserts and returns a bare Phrase.
            /// </summary>
            public static Phrase apply(List<Phrase> factors)
            {
                if (factors.IsEmpty())
                {
                    Assert.DebugFalse();
                    return new Phrase();
                }
                else if (factors.Count == 1)
                {
                    return factors[0];
                }
                return new Product(factors);
            }
            /// <summary>
            /// For a Product this returns its own factors list, not a copy; any other phrase is
            /// wrapped as a one-element list.
            /// </summary>
            public static List<Phrase> factorsFor(Phrase phrase)
            {
                if (phrase is Product product)
                {
                    return product.factors;
                }
                else
                {
                    return new List<Phrase> { phrase };
                }
            }
            /// <summary>
            /// Negates in place where it can. A leading PhraseError leaves the phrase unchanged. A
            /// leading Number has its sign flipped, so 2·x becomes -2·x. A single non-number factor
            /// is wrapped with -1. A longer product gets -1 pushed in front of its children.
            /// </summary>
            public static Phrase negate(Phrase phrase)
            {
                List<Phrase> factors = factorsFor(phrase);
                if (factors.IsEmpty())
                {
                    Assert.DebugFalse();
                    return new EmptyPhrase();
                }
                else if (factors.Head() is PhraseError)
                {
                    return phrase;
                }
                else if (factors.Count >= 1)
                {
                    // Reached for every non-empty list, because the empty case has already
                    // returned.
                    if (factors[0] is Number num)
                    {
                        num.negative = !num.negative;
                        return phrase;
                    }
                }
                if (factors.Count == 1)  // note we already check for head is error
                {
                    // Example: negating x, a CharVariable, gives Product[-1, x], which encodes as
                    // "(product -1 x)".
                    return apply(new List<Phrase> { Number.minusOne, factors[0] });
                }
                else if (factors.Count >= 1)
                {
                    // Two or more factors only come from a Product, so the -1 is added to that
                    // same node and the node itself is returned.
                    phrase.addChildFront(Number.minusOne);
                    return phrase;
                }
                Assert.DebugFalse();
                return new EmptyPhrase();
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "product"; } }
        }

        /// <summary>
        /// Multiply, Divide and FunctionCompose share one pattern. The token-taking constructor
        /// attaches the operator token to whichever operand is an EmptyPhrase, and then children
        /// are added left then right.
        /// </summary>
        public class Multiply: Functional
        {
            public readonly Phrase leftArg;
            public readonly Phrase rightArg;
            public Multiply(Phrase leftArg, Phrase rightArg) : base(null)
            {
                this.leftArg = leftArg;
                this.rightArg = rightArg;
                addChild(new Phrase[] { leftArg, rightArg });
            }
            /// <summary>
            /// Both checks are independent, so when both operands are empty each one receives the
            /// same token.
            /// </summary>
            public Multiply(Token token, Phrase leftArg, Phrase rightArg) : base(null)
            {
                if (leftArg is EmptyPhrase le)
                {
                    le.addTermToken(token);
                }
                if (rightArg is EmptyPhrase re)
                {
                    re.addTermToken(token);
                }
                this.leftArg = leftArg;
                this.rightArg = rightArg;
                addChild(new Phrase[] { leftArg, rightArg });
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "multiply"; } }
        }

        public class Divide: Functional
        {
            public readonly Phrase leftArg;
            public readonly Phrase rightArg;
            public Divide(Phrase leftArg, Phrase rightArg) : base(null)
            {
                this.leftArg = leftArg;
                this.rightArg = rightArg;
                addChild(new Phrase[] { leftArg, rightArg });
            }
            public Divide(Token token, Phrase leftArg, Phrase rightArg) : base(null)
            {
                if (leftArg is EmptyPhrase le)
                {
                    le.addTermToken(token);
                }
                if (rightArg is EmptyPhrase re)
                {
                    re.addTermToken(token);
                }
                this.leftArg = leftArg;
                this.rightArg = rightArg;
                addChild(new Phrase[] { leftArg, rightArg });
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "divide"; } }
        }

        /// <summary>
        /// Ranks at Level.Power (7). Its encodeFunctionName asserts, so encoding a Prime through
        /// Functional.encodeString yields "( x)" with an empty name.
        /// </summary>
        public class Prime: Functional
        {
            public readonly PunctuationToken token;
            public readonly Phrase arg;
            public Prime(PunctuationToken token, Phrase arg) : base(null)
            {
                this.token = token;
                this.arg = arg;
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.Power; } }
            protected override string encodeFunctionName { get { Assert.DebugFalse(); return ""; } }
        }

        /// <summary>
        /// Children are added left then right, so the encoded form is "(functionCompose left
        /// right)".
        /// </summary>
        public class FunctionCompose: Functional
        {
            public readonly Phrase leftArg;
            public readonly Phrase rightArg;
            public FunctionCompose(Phrase leftArg, Phrase rightArg) : base(null)
            {
                this.leftArg = leftArg;
                this.rightArg = rightArg;
                addChild(new Phrase[] { leftArg, rightArg });
            }
            public FunctionCompose(Token token, Phrase leftArg, Phrase rightArg) : base(null)
            {
                if (leftArg is EmptyPhrase le)
                {
                    le.addTermToken(token);
                }
                if (rightArg is EmptyPhrase re)
                {
                    re.addTermToken(token);
                }
                this.leftArg = leftArg;
                this.rightArg = rightArg;
                addChild(new Phrase[] { leftArg, rightArg });
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "functionCompose"; } }
        }

        public class TrigExpression: Functional
        {
            public readonly MathKeyToken functor; // trig function
            public readonly Phrase arg;
            /// <summary>
            /// Returns null when the first parseable is not a phrase, or when any later parseable
            /// is not a phrase. Otherwise the first phrase is always taken as the argument,
            /// whatever its level. The following phrases ranked below TrigFunct (13) are multiplied
            /// into it, and the rest come back as the remainder.
            /// </summary>
            public static (TrigExpression, List<Parseable>)? extract(MathKeyToken functor, List<Parseable> ps)
            {
                if (ps.IsEmpty())
                {
                    return (new TrigExpression(functor, new EmptyPhrase()), new List<Parseable>());
                }
                else if (ps.Count >= 1)
                {
                    // Example: for sin followed by [x (5), y (5), cos z (13)], s1 becomes [x, y]
                    // and the result is sin of Product[x, y] with remainder [cos z].
                    if (ps.Head() is Phrase arg)
                    {
                        List<Parseable> tail = ps.Tail();
                        if (tail.IsEmpty())
                        {
                            return (new TrigExpression(functor, arg), new List<Parseable>());
                        }
                        else if (tail.ForAll(p => p is Phrase))
                        {
                            // The threshold is TrigFunct, so a following sin, log (15) or lim (17)
                            // stays outside this argument.
                            var (s1, s2) = filterHeadPhrasesBelowLevel(tail.Map(p => p as Phrase), Level.TrigFunct.value);
                            s1.Insert(0, arg);
                            // Product.apply unwraps a single phrase, so "sin x" alone gets x
                            // itself, not a one-factor product.
                            return (new TrigExpression(functor, Product.apply(s1)), s2.Map<Phrase, Parseable>(p => p));
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// An empty argument takes the functor token.
            /// </summary>
            private TrigExpression(MathKeyToken functor, Phrase arg) : base(null)
            {
                if (arg is EmptyPhrase emptyPhrase)
                {
                    emptyPhrase.addTermToken(functor);
                }
                this.functor = functor;
                this.arg = arg;
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.TrigFunct; } }
            protected override string encodeFunctionName
            {
                get
                {
                    // Passes through only the six listed names; any other key string hits the
                    // debug assertion and encodes as an empty name.
                    switch (functor.mathKey.str)
                    {
                    case "sin":
                        return "sin";
                    case "cos":
                        return "cos";
                    case "tan":
                        return "tan";
                    case "csc":
                        return "csc";
                    case "sec":
                        return "sec";
                    case "cot":
                        return "cot";
                    default:
                        Assert.DebugFalse();
                        return "";
                    }
                }
            }
        }

        // also covers ln
        public class Log: Functional
        {
            public readonly LogToken functor;
            public readonly Phrase n; // base
            public readonly Phrase arg;

            /// <summary>
            /// A MathKeyToken is accepted only when its key is the exact LnKey instance, and it
            /// builds an Ln. A LogToken builds a Log whose base is its single child phrase, or no
            /// base when that child is a PhraseError. Every other case asserts and yields an
            /// EmptyPhrase.
            /// </summary>
            public static Phrase apply(Token functor, Phrase arg)
            {
                if (functor is MathKeyToken mathKeyToken)
                {
                    if (ReferenceEquals(mathKeyToken.mathKey, MathKey.LnKey))
                    {
                        return new Ln(mathKeyToken, arg);
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return new EmptyPhrase();
                    }
                }
                else if (functor is LogToken logToken)
                {
                    if (arg is EmptyPhrase emptyPhrase)
                    {
                        emptyPhrase.addTermToken(functor);
                    }
                    // The base is read from the token's own child phrases; exactly one child is
                    // expected.
                    List<Phrase> ps = logToken.childPhrases;
                    if (ps.Count == 1)
                    {
                        Phrase n = ps[0];
                        // An erroneous base is dropped here (n = null), so the node encodes as
                        // plain "log". logBase still returns the error child from the token.
                        if (n is PhraseError)
                        {
                            return new Log(logToken, null, arg);
                        }
                        else
                        {
                            return new Log(logToken, n, arg);
                        }
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return new EmptyPhrase();
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return new EmptyPhrase();
                }
            }
            /// <summary>
            /// Follows the same absorb-and-remainder rule as TrigExpression.extract, with the
            /// threshold at LogFunct (15) and construction routed through apply.
            /// </summary>
            public static (Phrase, List<Parseable>)? extract(Token functor, List<Parseable> ps)
            {
                if (ps.IsEmpty())
                {
                    return (apply(functor, new EmptyPhrase()), new List<Parseable>());
                }
                else if (ps.Count >= 1)
                {
                    if (ps[0] is Phrase arg)
                    {
                        List<Parseable> tail = ps.Tail();
                        if (tail.IsEmpty())
                        {
                            return (apply(functor, arg), new List<Parseable>());
                        }
                        else if (tail.ForAll(p => p is Phrase))
                        {
                            var (s1, s2) = filterHeadPhrasesBelowLevel(tail.Map(p => p as Phrase), Level.LogFunct.value);
                            s1.Insert(0, arg);
                            return (apply(functor, Product.apply(s1)), s2.Map<Phrase, Parseable>(p => p));
                        }
                    }
                }
                return null;

            }
            // base = exp
            public Log(LogToken functor, Phrase n, Phrase arg) : base(null)
            {
                // When present, the base is added as a child before arg, so the child order
                // matches the arguments order [n, arg].
                this.functor = functor;
                this.n = n;
                this.arg = arg;
                if (n != null)
                {
                    addChild(new Phrase[] { n });
                }
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.LogFunct; } }
            /// <summary>
            /// Reads the base straight from the functor token, so it may be a PhraseError even when
            /// n is null.
            /// </summary>
            public Phrase logBase
            {
                get
                {
                    List<Phrase> childs = functor.childPhrases;
                    if (childs.Count == 1)
                    {
                        return childs[0]; //can be PhraseError
                    }
                    Assert.DebugFalse();
                    return null;
                }
            }

            /// <summary>
            /// Example: log base 2 of x encodes as "(logn 2 x)", and log without a usable base
            /// encodes as "(log x)".
            /// </summary>
            public override List<Phrase> arguments
            {
                get
                {
                    if (n == null)
                    {
                        return new List<Phrase> { arg };
                    }
                    else
                    {
                        return new List<Phrase> { n, arg };
                    }
                }
            }
            protected override string encodeFunctionName { get { return n == null ? "log" : "logn"; } }
        }


        /// <summary>
        /// Ranks at the same LogFunct level as Log and encodes as "(ln x)".
        /// </summary>
        public class Ln: Functional
        {
            public readonly MathKeyToken functor;
            public readonly Phrase arg;
            public Ln(MathKeyToken functor, Phrase arg) : base(null)
            {
                if (arg is EmptyPhrase emptyPhrase)
                {
                    emptyPhrase.addTermToken(functor);
                }
                this.functor = functor;
                this.arg = arg;
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.LogFunct; } }
            protected override string encodeFunctionName { get { return "ln"; } }
        }

        /// <summary>
        /// Only the argument is a child; the bar tokens are kept for reference. Encodes as "(abs
        /// x)".
        /// </summary>
        public class AbsoluteExpression: Functional
        {
            public readonly Token absLeft;
            public readonly Token absRight;
            public readonly Phrase arg;
            public AbsoluteExpression(Token absLeft, Token absRight, Phrase arg) : base(null)
            {
                this.absLeft = absLeft;
                this.absRight = absRight;
                this.arg = arg;
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "abs"; } }
        }


        /// <summary>
        /// value is not added as a child, so getLevel never looks past Trivial (2) for this node.
        /// </summary>
        public class ApproximateValue: Expression
        {
            public readonly Phrase value;
            public readonly bool greater;
            /// <summary>
            /// greater picks which of the two encodings is produced.
            /// </summary>
            public ApproximateValue(Phrase value, bool greater) : base(null)
            {
                this.value = value;
                this.greater = greater;
            }
            public override Level selfLevel { get { return Level.Trivial; } }
            public override string encodeString()
            {
                if (greater)
                {
                    return "(approximateValueGreater " + value.encodeString() + ")";
                }
                else
                {
                    return "(approximateValueLesser " + value.encodeString() + ")";
                }

            }
        }

        /// <summary>
        /// Encodes the body alone, so "(x)" and "x" produce the same string.
        /// </summary>
        public class ParenthesisBlock: Expression
        {
            public readonly PunctuationToken leftParenthesis;
            public readonly PunctuationToken rightParenthesis;
            public readonly Phrase body;
            public ParenthesisBlock(PunctuationToken leftParenthesis, PunctuationToken rightParenthesis, Phrase body) : base(null)
            {
                this.leftParenthesis = leftParenthesis;
                this.rightParenthesis = rightParenthesis;
                this.body = body;
                addChild(new Phrase[] { body });
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            public override string encodeString()
            {
                return body.encodeString();
            }
        }

        /// <summary>
        /// Encodes as "(list a b c)". An empty list asserts and yields "".
        /// </summary>
        public class ExpressionList: Expression
        {
            public readonly List<Phrase> expressions;
            public ExpressionList(List<Phrase> expressions) : base(null)
            {
                this.expressions = expressions;
                addChilds(expressions);
            }
            public override Level selfLevel { get { return Level.ExpressionList; } }
            public override string encodeString()
            {
                if (expressions.NonEmpty())
                {
                    string str = "(list";
                    foreach (Phrase expression in expressions)
                    {
                        str += " " + expression.encodeString();
                    }
                    str += ")";
                    return str;
                }
                Assert.DebugFalse();
                return "";
            }
        }

        /// <summary>
        /// A word-phrase functor with the widest absorb range: its argument soaks up following
        /// phrases ranked below HighNumberFunct (50).
        /// </summary>
        public class PhraseExpression: Functional
        {
            public readonly WordPhraseToken wordPhrase;
            public readonly Phrase arg;
            public static (Phrase, List<Parseable>)? extract(WordPhraseToken wphrase, List<Parseable> ps)
            {
                if (ps.IsEmpty())
                {
                    return (new PhraseExpression(wphrase, new EmptyPhrase()), new List<Parseable>());
                }
                else if (ps.Count >= 1)
                {
                    if (ps[0] is Phrase arg)
                    {
                        List<Parseable> tail = ps.Tail();
                        if (tail.IsEmpty())
                        {
                            return (new PhraseExpression(wphrase, arg), new List<Parseable>());
                        }
                        else if (tail.ForAll(p => p is Phrase))
                        {
                            // With threshold 50, trig, log, lim, differential and integral phrases
                            // after the first argument are all multiplied into it.
                            var (s1, s2) = filterHeadPhrasesBelowLevel(tail.Map(p => p as Phrase), Level.HighNumberFunct.value);
                            s1.Insert(0, arg);
                            return (new PhraseExpression(wphrase, Product.apply(s1)), s2.Map<Phrase, Parseable>(p => p));
                        }
                    }
                }
                return null;
            }

            public PhraseExpression(WordPhraseToken wordPhrase, Phrase arg) : base(null)
            {
                if (arg is EmptyPhrase emptyPhrase)
                {
                    emptyPhrase.addTermToken(wordPhrase);
                }
                this.wordPhrase = wordPhrase;
                this.arg = arg;
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.HighNumberFunct; } }
            /// <summary>
            /// Written without surrounding parentheses: the key's encode string followed by " arg".
            /// </summary>
            public override string encodeString()
            {
                return encodeFunctionName + encodeArguments; // when wordphrase is (), it encode like ln will cause wrong unification association
            }
            protected override string encodeFunctionName
            {
                get
                {
                    return wordPhrase.phraseKey.getEncodeString;
                }
            }
        }

        public class Relational: Functional
        {
            public readonly MathKeyToken relator;

            public readonly List<Phrase> args;
            public Relational(MathKeyToken relator, List<Phrase> args) : base(null)
            {
                this.relator = relator;
                this.args = args;
                addChilds(args);
            }
            /// <summary>
            /// Requires exactly two operands. Any EmptyPhrase operand takes the relator token.
            /// Another count asserts and yields PhraseErrorFatal.
            /// </summary>
            public static Phrase apply(MathKeyToken relator, List<Phrase> args)
            {
                if (args.Count == 2)
                {
                    Phrase n1 = args[0];
                    Phrase n2 = args[1];
                    if (n1 is EmptyPhrase emptyPhrase1)
                    {
                        emptyPhrase1.addTermToken(relator);
                    }
                    if (n2 is EmptyPhrase emptyPhrase2)
                    {
                        emptyPhrase2.addTermToken(relator);
                    }
                    return new Relational(relator, args);
                }
                else
                {
                    Assert.DebugFalse();
                    return new PhraseErrorFatal();
                }
            }
            public override Level selfLevel { get { return Level.ReleationExpression; } }
            /// <summary>
            /// The name comes from the key's Unicode value. A key with no Unicode value, or one not
            /// listed, asserts and encodes as "". Example: x = 1 gives "(equal x 1)".
            /// </summary>
            protected override string encodeFunctionName
            {
                get
                {
                    Unicode? unicode = relator.mathKey.unicode;
                    if (unicode.HasValue)
                    {
                        switch (unicode.Value)
                        {
                            case Unicode.equal: return "equal";
                            case Unicode.not_equal: return "ne";
                            case Unicode.less: return "less";
                            case Unicode.less_equal: return "le";
                            case Unicode.greater: return "greater";
                            case Unicode.greater_equal: return "ge";
                            case Unicode.arrow_right: return "approach";
                            case Unicode.approximate_equal: return "aprx"; // approximately equal
                        }
                    }
                    Assert.DebugFalse();
                    return "";
                }
            }
        }


        /// <summary>
        /// m and n are encoded before the children. Example: m = 2, n = 3 with six entries gives
        /// "(matrixComposer 2 3 e1 ... e6)".
        /// </summary>
        public class Matrix: Functional
        {
            public readonly RunGroupTokenT<EditMatrix> matrix;
            public readonly int m;
            public readonly int n;
            public Matrix(RunGroupTokenT<EditMatrix> matrix, int m, int n, List<Phrase> args) : base(null)
            {
                this.matrix = matrix;
                this.m = m;
                this.n = n;
                addChilds(args);
            }
            public override Level selfLevel { get { return Level.MatrixExpression; } }
            protected override string encodeFunctionName { get { return string.Format("matrixComposer {0} {1}", m, n); } }
        }


        /// <summary>
        /// __base and power are both children, so they count for level and encoding. runChildren
        /// still reports none. Encodes as "(power base exponent)".
        /// </summary>
        public class Power: Functional
        {
            public readonly Phrase __base;
            public readonly Phrase power;
            public Power(Phrase _base, Phrase power) : base(null)
            {
                __base = _base;
                this.power = power;
                addChild(new Phrase[] { _base, power });
            }
            public override List<Phrase> runChildren()
            {
                return new List<Phrase>();
            }
            public override Level selfLevel { get { return Level.Power; } }
            protected override string encodeFunctionName { get { return "power"; } }
        }

        /// <summary>
        /// Same arrangement as Power: numerator and denominator are children for level and
        /// encoding, but runChildren returns an empty list.
        /// </summary>
        public class Fraction: Functional
        {
            public readonly Phrase numerator;
            public readonly Phrase denominator;
            public Fraction(Phrase numerator, Phrase denominator) : base(null)
            {
                this.numerator = numerator;
                this.denominator = denominator;
                addChild(new Phrase[] { numerator, denominator });
            }
            public override List<Phrase> runChildren()
            {
                return new List<Phrase>();
            }
            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName { get { return "fraction"; } }
        }

        /// <summary>
        /// Encodes as "(sqrt x)" when the index n is an EmptyPhrase and as "(root n x)" otherwise;
        /// the encoding name is chosen from the argument count.
        /// </summary>
        public class Root: Functional
        {
            public readonly Phrase n;
            public readonly Phrase arg;

            public Root(Phrase n, Phrase arg) : base(null)
            {
                this.n = n;
                this.arg = arg;
                // An empty index is left out of the children, so arguments has one entry and the
                // name becomes "sqrt".
                if (n is EmptyPhrase)
                {
                    addChild(new Phrase[] { arg });
                }
                else
                {
                    addChild(new Phrase[] { n, arg });
                }
            }

            public override Level selfLevel { get { return Level.NumberExpression; } }
            protected override string encodeFunctionName
            {
                get
                {
                    List<Phrase> arguments = this.arguments;
                    if (arguments.Count == 1)
                    {
                        return "sqrt";
                    }
                    else if (arguments.Count == 2)
                    {
                        return "root";
                    }
                    Assert.DebugFalse();
                    return "";
                }
            }
        }


        public class Lim: Functional
        {
            public readonly RunGroupTokenT<EditLim> functor;
            public readonly Phrase xn;
            public readonly Phrase arg;
            /// <summary>
            /// The lim token must carry exactly one child phrase, which becomes xn. An EmptyPhrase
            /// child is kept and tagged with the token. A two-operand Relational using the approach
            /// key is kept only when its left side is a Variable. Anything else is replaced by a
            /// PhraseErrorFatal.
            /// </summary>
            public static Phrase apply(RunGroupTokenT<EditLim> functor, Phrase arg)
            {
                if (arg is EmptyPhrase emptyPhrase)
                {
                    emptyPhrase.addTermToken(functor);
                }
                List<Phrase> ps = functor.childPhrases;
                if (ps.Count == 1)
                {
                    Phrase p = ps[0];
                    if (p is EmptyPhrase ep)
                    {
                        ep.addTermToken(functor);
                        return new Lim(functor, ep, arg);
                    }
                    else if (p is Relational relational && relational.args.Count == 2 && ReferenceEquals(relational.relator.mathKey, Key.approach))
                    {
                        // Example: lim x→0 keeps the relational, so the result encodes as "(lim
                        // (approach x 0) arg)". With 1→0 the xn becomes a fatal error phrase.
                        if (relational.args[0] is Variable)
                        {
                            return new Lim(functor, relational, arg);
                        }
                        else
                        {
                            return new Lim(functor, new PhraseErrorFatal(functor), arg);
                        }
                    }
                    else
                    {
                        return new Lim(functor, new PhraseErrorFatal(functor), arg);
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return new PhraseErrorFatal(functor);
                }
            }
            /// <summary>
            /// Follows the same absorb-and-remainder rule as TrigExpression.extract, with the
            /// threshold at LimFunct (17) and construction routed through apply.
            /// </summary>
            public static (Phrase, List<Parseable>)? extract(RunGroupTokenT<EditLim> functor, List<Parseable> ps)
            {
                if (ps.IsEmpty())
                {
                    return (apply(functor, new EmptyPhrase()), new List<Parseable>());
                }
                else if (ps.Count >= 1)
                {
                    if (ps[0] is Phrase arg)
                    {
                        List<Parseable> tail = ps.Tail();
                        if (tail.IsEmpty())
                        {
                            return (apply(functor, arg), new List<Parseable>());
                        }
                        else if (tail.ForAll(p => p is Phrase))
                        {
                            var (s1, s2) = filterHeadPhrasesBelowLevel(tail.Map(p => p as Phrase), Level.LimFunct.value);
                            s1.Insert(0, arg);
                            return (apply(functor, Product.apply(s1)), s2.Map<Phrase, Parseable>(p => p));
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// xn is added before arg, so both children and the encoding follow the order "(lim xn
            /// arg)".
            /// </summary>
            public Lim(RunGroupTokenT<EditLim> functor, Phrase xn, Phrase arg) : base(null)
            {
                this.functor = functor;
                this.xn = xn;
                this.arg = arg;
                addChild(new Phrase[] { xn });
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.LimFunct; } }
            protected override string encodeFunctionName { get { return "lim"; } }
        }

        public class Dx: Functional
        {
            public readonly Phrase x;
            public Dx(Phrase x) : base(null)
            {
                this.x = x;
                addChild(new Phrase[] { x });
            }
            /// <summary>
            /// The variable is the token's single child phrase; any other child count gives an
            /// EmptyPhrase.
            /// </summary>
            public Dx(RunGroupTokenT<EditDx> functor) : base(null)
            {
                List<Phrase> childs = functor.childPhrases;
                this.x = childs.Count == 1 ? childs[0] : new EmptyPhrase();
                addChild(new Phrase[] { x });

            }
            /// <summary>
            /// Ranks at 24, one below IntegralFunct (25), so a Dx never lifts an integral above its
            /// own level.
            /// </summary>
            public override Level selfLevel { get { return Level.Explicit(Level.IntegralFunct.value - 1); } }
            protected override string encodeFunctionName
            {
                get
                {
                    return "delta";
                }
            }
        }

        public class Differential: Functional
        {
            public readonly RunGroupTokenT<EditDifferential> functor;
            public readonly Phrase dx;
            public readonly Phrase arg;
            /// <summary>
            /// Exactly one child phrase on the token is required, and it becomes dx. Another count
            /// asserts and yields an EmptyPhrase. Example: d/dx of f encodes as "(differentiate x
            /// f)".
            /// </summary>
            public static Phrase apply(RunGroupTokenT<EditDifferential> functor, Phrase arg)
            {
                List<Phrase> ps = functor.childPhrases;
                if (ps.Count == 1)
                {
                    Phrase p1 = ps[0];
                    if (arg is EmptyPhrase emptyPhrase)
                    {
                        emptyPhrase.addTermToken(functor);
                    }
                    return new Differential(functor, p1, arg);
                }
                else
                {
                    Assert.DebugFalse();
                    return new EmptyPhrase();
                }
            }
            /// <summary>
            /// Follows the same absorb-and-remainder rule as TrigExpression.extract, with the
            /// threshold at DifferentialFunct (20) and construction routed through apply.
            /// </summary>
            public static (Phrase, List<Parseable>)? extract(RunGroupTokenT<EditDifferential> functor, List<Parseable> ps)
            {
                if (ps.IsEmpty())
                {
                    return (apply(functor, new EmptyPhrase()), new List<Parseable>());
                }
                else if (ps.Count >= 1)
                {
                    if (ps[0] is Phrase arg)
                    {
                        List<Parseable> tail = ps.Tail();
                        if (tail.IsEmpty())
                        {
                            return (apply(functor, arg), new List<Parseable>());
                        }
                        else if (tail.ForAll(p => p is Phrase))
                        {
                            var (s1, s2) = filterHeadPhrasesBelowLevel(tail.Map(p => p as Phrase), Level.DifferentialFunct.value);
                            s1.Insert(0, arg);
                            return (apply(functor, Product.apply(s1)), s2.Map<Phrase, Parseable>(p => p));
                        }
                    }
                }
                return null;
            }
            public Differential(RunGroupTokenT<EditDifferential> functor, Phrase dx, Phrase arg) : base(null)
            {
                this.functor = functor;
                this.dx = dx;
                this.arg = arg;
                addChild(new Phrase[] { dx });
                addChild(new Phrase[] { arg });
            }
            public override Level selfLevel { get { return Level.DifferentialFunct; } }
            /// <summary>
            /// Matches the child order dx then arg.
            /// </summary>
            public override List<Phrase> arguments { get { return new List<Phrase> { dx, arg }; } }
            protected override string encodeFunctionName { get { return "differentiate"; } }
        }



        public class IntegralExpression: Functional
        {
            public readonly RunGroupTokenT<EditIntegral> integral;
            public readonly Phrase a;
            public readonly Phrase b;
            public readonly Phrase arg;
            public readonly Dx dx;
            /// <summary>
            /// The integral token's two child phrases are the bounds. Both empty gives an
            /// indefinite integral with a and b null. Both present gives a definite one. One empty
            /// and one present, or a child count other than two, asserts and yields an EmptyPhrase.
            /// </summary>
            public static Phrase apply(RunGroupTokenT<EditIntegral> integral, Phrase arg, RunGroupTokenT<EditDx> dx)
            {
                List<Phrase> ps = integral.childPhrases;
                if (ps.Count == 2)
                {
                    Phrase p1 = ps[0];
                    Phrase p2 = ps[1];
                    if (p1 is EmptyPhrase && p2 is EmptyPhrase)
                    {
                        return new IntegralExpression(integral, null, null, arg, new Dx(dx));
                    }
                    else if (!(p1 is EmptyPhrase) && !(p2 is EmptyPhrase))
                    {
                        return new IntegralExpression(integral, p1, p2, arg, new Dx(dx));
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return new EmptyPhrase();
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return new EmptyPhrase();
                }
            }
            /// <summary>
            /// The bounds are added only when a is non-null, and the constructor asserts that b is
            /// then non-null too. The children go in the order a, b, arg, dx, matching arguments.
            /// </summary>
            public IntegralExpression(RunGroupTokenT<EditIntegral> integral, Phrase a, Phrase b, Phrase arg, Dx dx) : base(null)
            {
                this.integral = integral;
                this.a = a;
                this.b = b;
                this.arg = arg;
                this.dx = dx;
                if (a != null)
                {
                    Assert.Debug(b != null);
                    addChild(new Phrase[] { a });
                    addChild(new Phrase[] { b });
                }
                addChild(new Phrase[] { arg });
                addChild(new Phrase[] { dx });
            }
            public override Level selfLevel { get { return Level.IntegralFunct; } }
            /// <summary>
            /// Example: an indefinite integral of f dx encodes as "(integrate f (delta x))", and
            /// one from 0 to 1 as "(dintegrate 0 1 f (delta x))".
            /// </summary>
            public override List<Phrase> arguments { get { return a == null ? new List<Phrase> { arg, dx } : new List<Phrase> { a, b, arg, dx }; } }
            protected override string encodeFunctionName { get { return a == null ? "integrate" : "dintegrate"; } }
        }
    }
}
