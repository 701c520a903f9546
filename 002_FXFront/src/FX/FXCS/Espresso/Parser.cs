/*
 * Static helpers that search a sequence of parseables, where tokens and already-built phrases are
 * mixed, for tokens by key or by predicate, and cut the sequence around the hit. Lookups go
 * through getTokens and then findKey or findToken. The index variants add the hit's position, and
 * the split variants turn that position into a prefix, the hit and a suffix. findKeyPairSplit
 * builds on findKeySplit to locate the innermost leftmost bracket pair, and parsePairWrapperPhrase
 * repeats it to fold matched pairs into caller-built phrases, then marks leftover bracket tokens
 * as unmatched.
 */
using System;
using System.Collections.Generic;

using CSExtension;

namespace FXCore {
    struct Parser {
        // util

        public static List<Parseable> mapToParseables(List<Token> tokens) => tokens.Map(p => (Parseable)p);

        /// <summary>
        /// Keys come only from elements that are Tokens; phrases are skipped, and each key appears
        /// once in the result.
        /// </summary>
        public static List<TokenKey> getKeys(List<Parseable> parseables) =>
            getTokens(parseables).Map(t => t.key).FilterUnique();

        public static List<TokenKey> getKeys(List<Token> tokens) =>
            tokens.Map(t => t.key).FilterUnique();

        /// <summary>
        /// Keeps only the elements that are Token instances, in their original order.
        /// </summary>
        public static List<Token> getTokens(List<Parseable> parseables) => parseables.FilterType<Parseable, Token>();

        public static List<Token> getTokens(List<Token> tokens) => tokens;

        public static List<RunGroupToken> getGroupTokens(List<Parseable> parseables) => getTokens(parseables).FilterType<Token, RunGroupToken>();

        public static List<RunGroupToken> getGroupTokens(List<Token> tokens) => tokens.FilterType<Token, RunGroupToken>();

        public static Token findKey(List<Parseable> parseables, params TokenKey[] keys) =>
            findKey(parseables, new List<TokenKey>(keys));

        public static Token findKey(List<Parseable> parseables, List<TokenKey> keys) =>
            findKey(getTokens(parseables), keys);

        public static Token findKey(List<Token> tokens, params TokenKey[] keys) =>
            findKey(tokens, new List<TokenKey>(keys));

        /// <summary>
        /// Returns the first token whose key is in keys, or null when none matches.
        /// </summary>
        public static Token findKey(List<Token> tokens, List<TokenKey> keys) =>
            tokens.Find(t => t.isKeyTokenOf(keys));

        public static Token findToken(List<Parseable> parseables, Func<Token, bool> matcher) =>
            parseables.FilterType<Parseable, Token>().Find(t => matcher(t));

        public static Token findToken(List<Token> tokens, Func<Token, bool> matcher) =>
            tokens.Find(t => matcher(t));

        public static (Token, int)? findKeyIndex(List<Parseable> parseables, params TokenKey[] keys) =>
            findKeyIndex(parseables, new List<TokenKey>(keys));

        /// <summary>
        /// The index is looked up in the full parseable list, not in the token-only list that
        /// findKey searched. It therefore points at the right slot for splitting even when phrases
        /// come before the token.
        /// </summary>
        public static (Token, int)? findKeyIndex(List<Parseable> parseables, List<TokenKey> keys)
        {
            Token key = findKey(parseables, keys);
            if (key != null)
            {
                return (key, parseables.IndexOf(key));
            }
            else
            {
                return null;
            }
        }

        public static (Token, int)? findKeyIndex(List<Token> tokens, params TokenKey[] keys) =>
            findKeyIndex(tokens, new List<TokenKey>(keys));

        public static (Token, int)? findKeyIndex(List<Token> tokens, List<TokenKey> keys)
        {
            Token key = findKey(tokens, keys);
            if (key != null)
            {
                return (key, tokens.IndexOf(key));
            }
            else
            {
                return null;
            }
        }

        public static (Token, int)? findTokenIndex(List<Parseable> parseables, Func<Token, bool> matcher)
        {
            Token token = findToken(parseables, matcher);
            if (token != null)
            {
                return (token, parseables.IndexOf(token));
            }
            else
            {
                return null;
            }
        }

        public static (Token, int)? findTokenIndex(List<Token> tokens, Func<Token, bool> matcher)
        {
            Token token = findToken(tokens, matcher);
            if (token != null)
            {
                return (token, tokens.IndexOf(token));
            }
            else
            {
                return null;
            }
        }

        public static
        (List<Parseable> _tks__, Token _key, List<Parseable> tks)?
        findKeySplit(
            List<Parseable> tokens,
            params TokenKey[] keys
        )
        { return findKeySplit(tokens, new List<TokenKey>(keys)); }

        /// <summary>
        /// Splits at the first matching key. With five elements and the key at index 2,
        /// DropRight(3) keeps elements 0 and 1 and Drop(3) keeps elements 3 and 4, so the key
        /// itself is in neither part. Returns null when no key matches.
        /// </summary>
        public static
            (List<Parseable> _tks__, Token _key, List<Parseable> tks)?
        findKeySplit(
            List<Parseable> tokens,
            List<TokenKey> keys
        )
        {
            var result = findKeyIndex(tokens, keys);
            if (result is var (key, index))
            {
                Assert.Debug(0 <= index);

                return (tokens.DropRight(tokens.Count - index), key, tokens.Drop(index + 1));
            }
            else
            { return null; }
        }

        public static
        (List<Parseable> _tks__, Token _key, List<Parseable> tks)?
        findKeySplitReverse(
            List<Parseable> tokens,
            params TokenKey[] keys
        )
        { return findKeySplitReverse(tokens, new List<TokenKey>(keys)); }

        /// <summary>
        /// Finds the last matching key by splitting the reversed list. The two halves come back
        /// swapped and reversed, so they are swapped and reversed again: the prefix stays before
        /// and the suffix after that key, in the original order.
        /// </summary>
        public static
            (List<Parseable> _tks__, Token _key, List<Parseable> tks)?
        findKeySplitReverse(
            List<Parseable> tokens,
            List<TokenKey> keys
        )
        {
            if (findKeySplit(tokens.Reversed(), keys) is var (_tks__, key, tks))
            {
                return (tks.Reversed(), key, _tks__.Reversed());
            }
            else
            { return null; }
        }

        /// <summary>
        /// Finds the innermost leftmost key1…key2 pair. After the first key1 it searches the rest
        /// for either key. A key2 closes the pair directly. Another key1 means a nested opening, so
        /// the search restarts from that key1 and the skipped outer part joins the prefix. For ( a
        /// ( b ) c ) the result is prefix "( a", inner "b", suffix "c )". Returns null when there
        /// is no key1, or no key2 after the first key1.
        /// </summary>
        public static
        (List<Parseable> _tks__, Token _key1, List<Parseable> tks, Token _key2, List<Parseable> _tks_)?
        findKeyPairSplit(
            List<Parseable> tokens,
            TokenKey key1,
            TokenKey key2
        )
        {
            (List<Parseable> _tks__, Token _key1, List<Parseable> tks, Token _key2, List<Parseable> _tks_)?
                result = null;

            if (findKeySplit(tokens, key1) is var (_tks__, firstKey, tks1))
            {
                if (findKeySplit(tks1, key1, key2) is var (tks2, nextKey, _tks_))
                {
                    if (nextKey.isKeyTokenOf(key2))
                    {
                        result = (_tks__, firstKey, tks2, nextKey, _tks_);
                    }
                    else
                    {
                        // Puts the nested key1 back at the front so that the recursive call starts
                        // its search from it.
                        _tks_.Insert(0, nextKey);
                        if (findKeyPairSplit(_tks_, key1, key2) is var (tks3, innerKey1, innerTks, innerKey2, restTks))
                        {
                            // The prefix becomes everything before the nested pair: the outer
                            // prefix, the outer key1, the elements between the two key1s and the
                            // recursive call's own prefix.
                            _tks__.Add(firstKey);
                            _tks__.AddRange(tks2);
                            _tks__.AddRange(tks3);

                            result = (_tks__, innerKey1, innerTks, innerKey2, restTks);
                        }
                    }
                }
            }

            return result;
        }

        public static
        (List<Parseable> _tks__, Token _token, List<Parseable> tks)?
        findTokenSplit(
            List<Parseable> tokens,
            Func<Token, bool> matcher
        )
        {
            // Same cut as findKeySplit, but the caller supplies the matcher instead of a key set;
            // non-token elements are never tested.
            if (findTokenIndex(tokens, t => matcher(t)) is var (token, index))
            {
                Assert.Debug(0 <= index);

                return (tokens.DropRight(tokens.Count - index), token, tokens.Drop(index + 1));
            }
            else
            { return null; }
        }

        /// <summary>
        /// Finds the first matching token, then extends the run with directly following elements
        /// while each is a Token that also matches. The run always holds the first hit, which is
        /// inserted at the front at the end. The third part is whatever follows the run.
        /// </summary>
        public static
        (List<Parseable> _tks__, List<Token> tks, List<Parseable> _tks_)?
        findTokenRun(
            List<Parseable> tokens,
            Func<Token, bool> matcher
        )
        {
            if (findTokenSplit(tokens, t => matcher(t)) is var (prev, token, list))
            {
                List<Token> tks = new List<Token>();

                bool cont = true;
                while (cont)
                {
                    // Stops on an empty remainder or on a non-Token element, so a run never
                    // crosses a phrase.
                    if (1 <= list.Count && list[0] is Token t)
                    {
                        var tail = list.Tail();

                        if (matcher(t))
                        {
                            list = tail;

                            tks.Add(t);
                            cont = true;
                        }
                        else
                        { cont = false; }
                    }
                    else
                    { cont = false; }
                }

                tks.Insert(0, token);
                return (prev, tks, list);
            }
            else
            { return null; }
        }

        public static
        List<Parseable>
        parsePairWrapperPhrase(
            List<Parseable> tokens,
            TokenKey lpk,
            TokenKey rpk,
            Func<Token, List<Parseable>, Token, Phrase> makePharse
        )
        {
            // Wraps every token still carrying either bracket key in UnmatchedToken; all other
            // elements pass through unchanged.
            List<Parseable> markUnmatched(List<Parseable> _tks)
            {
                List<Parseable> markedtokens = new List<Parseable>();

                foreach (Parseable token in _tks)
                {
                    if (token.isKeyTokenOf(lpk, rpk))
                    {
                        /* HAS TO BE */Assert.Debug(token is Token);

                        markedtokens.Add(new UnmatchedToken(token as Token));
                    }
                    else
                    { markedtokens.Add(token); }
                }
                return markedtokens;
            }

            var tks = tokens;
            List<TokenKey> keys = getTokens(tokens).Map(t => t.key).FilterUnique();

            // The folding loop runs only when both keys occur in the input; otherwise the sequence
            // goes straight to marking.
            if (keys.Contains(lpk) && keys.Contains(rpk))
            {
                bool cont = true;
                while (cont)
                {
                    // Each pass replaces the innermost leftmost pair, together with what it
                    // encloses, by one phrase, so nested pairs fold from the inside out. For "( (
                    // a ) b" the first pass yields "( P b". The second pass finds no closing key
                    // and ends the loop, and the remaining "(" is then marked unmatched.
                    if (findKeyPairSplit(tks, lpk, rpk) is var (tokens__, lpt, tokens_, rpt, tokens___))
                    {
                        Assert.Debug(lpt.isKeyTokenOf(lpk) && rpt.isKeyTokenOf(rpk));
                        // The three parts plus the two keys must account for every element of the
                        // current sequence.
                        Assert.Debug(tks.Count == 2 + tokens__.Count + tokens_.Count + tokens___.Count);

                        tks = tokens__;
                        tks.Add(makePharse(lpt, tokens_, rpt));
                        tks.AddRange(tokens___);
                    }
                    else { cont = false; }
                }
            }

            return markUnmatched(tks);
        }

        // Result

        private class Result
        { }

        /// <summary>
        /// Result kinds: Done holds built phrases, Error holds collected error sources, and
        /// ErrorFatal carries no data.
        /// </summary>
        private class Done : Result
        {
            public readonly List<Phrase> tokens;
            private Done(List<Phrase> tokens) => this.tokens = tokens;
        }

        private class Error : Result
        {
            public readonly List<ErrorSource> errors;
            private Error(List<ErrorSource> errors) => this.errors = errors;
        }

        private class ErrorFatal : Result
        { }

        // Error

        private class ErrorSource
        { }

        /// <summary>
        /// MissingPart records a term together with its absent part; ErrorUnknown records only the
        /// term.
        /// </summary>
        private class MissingPart : ErrorSource
        {
            public readonly EditTerm containerTerm; public readonly EditTerm part;
            private MissingPart(EditTerm containerTerm, EditTerm part) { this.containerTerm = containerTerm; this.part = part; }
        }

        private class ErrorUnknown : ErrorSource
        {
            public readonly EditTerm source;
            private ErrorUnknown(EditTerm source) { this.source = source; }
        }
    }
}
