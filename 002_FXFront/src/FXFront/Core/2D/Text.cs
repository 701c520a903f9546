/*
 * Normalizes whitespace in strings. Newline and carriage-return characters, and tabs unless told
 * otherwise, become spaces, and each run of spaces is then collapsed to one.
 */
using System;

namespace FXCore
{
    public struct Text
    {
        public static string trimNewLine(string str, bool trimTab = true)
        {
            Func<string, string> __trim = default(Func<string, string>);
            // Rebuilds the string one character at a time by recursing on the remainder. For
            // example, a CR, LF and tab between a and b give three spaces here, which
            // trimConsecutiveSpace then reduces to one.
            __trim = (_str) =>
            {
                if (_str.Length > 0)
                {
                    switch (_str[0])
                    {
                        case '\n': case '\r': return " " + __trim(_str.Substring(1));
                        default: if (_str[0] == '\t' && trimTab) return " " + __trim(_str.Substring(1));
                            return _str.Substring(0, 1) + __trim(_str.Substring(1));
                    }
                }
                return "";
            };
            return trimConsecutiveSpace(__trim(str));
        }

        /** "a b" -> "a b", "a  b" -> "a b" */
        public static string trimConsecutiveSpace(string str)
        {
            Func<string, string> __trim = default(Func<string, string>);
            __trim = (s) =>
            {
                // A space is dropped whenever another space follows it, so a run keeps only its
                // last space. Only ' ' counts here.
                if (s.Length >= 2 && s[0] == ' ' && s[1] == ' ') return __trim(s.Substring(1));
                else if (s.Length >= 1) return s.Substring(0, 1) + __trim(s.Substring(1));
                else return "";
            };
            return __trim(str);
        }
    }
}
