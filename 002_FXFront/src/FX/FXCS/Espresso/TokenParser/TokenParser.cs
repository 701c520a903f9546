/*
 * Token parsers turn a token at a known position into a phrase. They do this either by consuming
 * the elements after it (prefix form) or by binding to the phrase just before it (postfix form).
 * Callers pass the sequence as the elements before, the token's element and the elements after,
 * and get back the rebuilt sequence or null. Each concrete parser has one shared static instance,
 * and its constructor flags say which form it supports. The postfix form delegates the actual
 * phrase building to composePhrase overrides.
 */
using System.Collections.Generic;

using CSExtension;

namespace FXCore {
    public class TokenParser {
        /// <summary>
        /// Set once by subclass constructors; parsePostfix only proceeds when canParsePostfix is
        /// true.
        /// </summary>
        public readonly bool canParsePrefix;
        public readonly bool canParsePostfix;

        static public readonly __DigitParser DigitParser = new __DigitParser();
        static public readonly __AlphabetParser AlphabetParser = new __AlphabetParser();

        static public readonly __SymbolParser SymbolParser = new __SymbolParser();

        static public readonly __PunctuationParser PunctuationParser = new __PunctuationParser();
        static public readonly __PrimeParser PrimeParser = new __PrimeParser();
        static public readonly __WordPhraseParser WordPhraseParser = new __WordPhraseParser();
        static public readonly __WordPhrasePostParser WordPhrasePostParser = new __WordPhrasePostParser();

        static public readonly __MathKeyParser MathKeyParser = new __MathKeyParser();

        static public readonly __TrigParser TrigParser = new __TrigParser();
        static public readonly __LnParser LnParser = new __LnParser();

        protected TokenParser(bool canParsePrefix = false, bool canParsePostfix = false)
        {
            this.canParsePrefix = canParsePrefix;
            this.canParsePostfix = canParsePostfix;
        }

        // parse token into Phrase object

        public virtual List<Parseable> parsePrefix(
            Token token,
            List<Parseable> ps__,
            Parseable p,
            List<Parseable> __ps
        )
        {
            Assert.AbstractMethod(); return null;
        }

        /// <summary>
        /// Binds the token to whatever directly precedes it. With nothing before it, the token
        /// composes with an EmptyPhrase. If the element before is a Phrase, that phrase is removed
        /// and the composed result takes its place. If the element before is anything else, or
        /// composing returns null, the sequence is rebuilt from ps__, p and __ps unchanged.
        /// </summary>
        public virtual List<Parseable> parsePostfix(
            Token token,
            List<Parseable> ps__,
            Parseable p,
            List<Parseable> __ps)
        {
            if (canParsePostfix)
            {
                if (ps__.IsEmpty())
                {
                    if (composePhrase(token, new EmptyPhrase(), p) is List<Parseable> list)
                    {
                        return list.Merge(__ps);
                    }
                    else
                    {
                        return ps__.Merge(__ps.Cons(p));
                    }
                }
                else if (1 <= ps__.Count && ps__.Last() is Phrase phrase)
                {
                    // Drops the last element of ps__ by reversing, taking the tail and reversing
                    // back later. For example, [a, b, P] becomes [a, b], while P is passed to
                    // composePhrase.
                    List<Parseable> ret = ps__.Reversed().Tail();

                    if (composePhrase(token, phrase, p) is List<Parseable> list)
                    {
                        return ret.Reversed().Merge(list).Merge(__ps);
                    }
                    else
                    {
                        return ps__.Merge(__ps.Cons(p));
                    }
                }
                else
                {
                    return ps__.Merge(__ps.Cons(p));
                }
            }
            else
            {
                // Reached only by parsers built without canParsePostfix.
                Assert.DebugFalse();
                return null;
            }
        }

        public virtual List<Parseable> composePhrase(Token _token, Phrase arg, Parseable token)
        {
            Assert.AbstractMethod(); return null;
        }
    }

    /// <summary>
    /// Parsers built with no flags have both forms disabled.
    /// </summary>
    public class __DigitParser : TokenParser { public __DigitParser() : base() { } }
    public class __AlphabetParser : TokenParser { public __AlphabetParser() : base() { } }

    public class __SymbolParser : TokenParser { public __SymbolParser() : base() { } }

    public class __PunctuationParser : TokenParser { public __PunctuationParser() : base() { } }
    public class __PrimeParser : TokenParser
    {
        public __PrimeParser() : base(canParsePostfix: true)
        { }

        /// <summary>
        /// Composes only when p is the very same object as the parser's token, compared by
        /// reference through object, and that token is a PunctuationToken. The result is a single
        /// Prime wrapping the preceding phrase.
        /// </summary>
        public override List<Parseable> composePhrase(Token thisToken, Phrase arg, Parseable token)
        {
            if (token is Token _token && (object)thisToken == _token && thisToken is PunctuationToken pt)
            {
                return new List<Parseable>() { new Phrase.Prime(pt, arg) };
            }
            else { Assert.DebugFalse(); return null; }
        }
    }

    public class __WordPhraseParser : TokenParser { public __WordPhraseParser() : base() { } }
    public class __WordPhrasePostParser : TokenParser
    {
        public __WordPhrasePostParser() : base(canParsePostfix: true) { }

        /// <summary>
        /// Same rule as the prime parser, but it requires a WordPhraseToken and yields a
        /// PhraseExpression.
        /// </summary>
        public override List<Parseable> composePhrase(Token thisToken, Phrase arg, Parseable token)
        {
            if (token is Token _token && (object)thisToken == _token && thisToken is WordPhraseToken wpt)
            {
                return new List<Parseable>() { new Phrase.PhraseExpression(wpt, arg) };
            }
            else { Assert.DebugFalse(); return null; }
        }
    }

    public class __MathKeyParser : TokenParser { public __MathKeyParser() : base() { } }

    public class __TrigParser : TokenParser
    {
        public __TrigParser() : base(canParsePrefix: true) { }

        /// <summary>
        /// The trig expression consumes what follows the token. The new phrase takes the token's
        /// place and the leftover elements follow it. Returns null when the token is not a
        /// MathKeyToken or extraction fails.
        /// </summary>
        public override List<Parseable> parsePrefix(Token token, List<Parseable> ps__, Parseable p, List<Parseable> __ps)
        {
            if (token is MathKeyToken mathKeyToken)
            {
                if (Phrase.TrigExpression.extract(mathKeyToken, __ps) is var (phrase, _ps))
                { return ps__.Merge(_ps.Cons((Parseable)phrase)); }
                else { return null; }
            }
            else { return null; }
        }
    }

    public class __LnParser : TokenParser
    {
        public __LnParser() : base(canParsePrefix: true) { }

        /// <summary>
        /// Same as the trig parser, but it extracts a Log phrase instead.
        /// </summary>
        public override List<Parseable> parsePrefix(Token token, List<Parseable> ps__, Parseable p, List<Parseable> __ps)
        {
            if (token is MathKeyToken mathKeyToken)
            {
                if (Phrase.Log.extract(mathKeyToken, __ps) is var (phrase, _ps))
                { return ps__.Merge(_ps.Cons((Parseable)phrase)); }
                else { return null; }
            }
            else { return null; }
        }
    }
}
