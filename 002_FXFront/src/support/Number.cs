/*
 * Turns long integers into decimal digit lists and strings, optionally with a fixed number of
 * fractional digits for fixed-point values. digitsForNumber recursively splits off the last digit,
 * and digitFractionsForNumber pads that list with leading zeros. makeString(long) maps the digits
 * to characters through charForDigit, while the fixed-point makeString works on the ToString text
 * instead.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore {
    public struct Number {
        /// <summary>
        /// digitsForNumber
        /// </summary>
        /// <returns>List of digits</returns>
        /// <param name="l">The number as a long</param>
        public static List<int> digitsForNumber(long l) {
            // Drops the sign and recurses on n / 10 before appending the last digit, so 305 gives
            // [3, 0, 5] and 0 gives [0].
            long n = Math.Abs(l);
            if (n >= 10) {
                List<int> l2 = digitsForNumber(n / 10);
                l2.Add((int) (n % 10));
                return l2;
            }
            else
                return new List<int> {(int) (n % 10)};
        }

        /// <param name="n">The number as a long</param>
        /// <param name="f">The number of fractional digits</param>
        public static List<int> digitFractionsForNumber(long n, int f) {
            List<int> digits = digitsForNumber(n);
            // Pads so that at least one digit sits before the f fractional ones. For 42 with f =
            // 3, the digits are [4, 2] and pad is 3 - 2 + 1 = 2, giving [0, 0, 4, 2], read as
            // 0.042.
            if (f >= digits.Count) {              // 0.05
                int pad = f-digits.Count + 1;     // 2 - 2 + 1 = 1
                for (int i = 0; i < pad; i++)
                    digits.Insert(0, 0);
            }
            return digits;
        }

        /// <summary>
        /// Make integer string
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="n">Long integer</param>
        public static string makeString(long n) {
            // A negative input gets the sign prefixed to the digits of its absolute value, so -47
            // gives "-47".
            if (n == 0)
                return "0";
            List<char> digits = digitsForNumber(n).Map(d => charForDigit(d));
            if (n > 0)
                return Util.mkString(digits);
            else
                return "-" + Util.mkString(digits);
        }

        public static char charForDigit(int d) {
            switch (d) {
                case 0: return '0';
                case 1: return '1';
                case 2: return '2';
                case 3: return '3';
                case 4: return '4';
                case 5: return '5';
                case 6: return '6';
                case 7: return '7';
                case 8: return '8';
                case 9: return '9';
                // Any input outside 0 to 9 records an assert failure and yields a space.
                default:
                    Assert.False();
                    return ' ';
            }
        }

        /// <summary>
        /// makeString with fractional points
        /// </summary>
        /// <returns>The string with points</returns>
        /// <param name="l">Long value</param>
        /// <param name="f">The number of fractional digit positions, not including ".".</param>
        public static string makeString(long l, int f) {
            // Zero returns "0" without fractional zeros, whatever f is.
            if (l == 0)
                return "0";
            Assert.Debug(f >= 0);
            string s = Math.Abs(l).ToString();
            string result = "";                     // 123456
            if (f == 0)
                result = s;
            else if (f < s.Length) {
                int i = s.Length-f;
                result = s.Substring(0, i) + "."
                                + s.Substring(i);   // 12.3456
            }
            else {
                // Left-pads so that one zero stands before the point. For -5 with f = 3, s = "5",
                // pad is 3, s2 = "0005" and i = 1, giving "-0.005".
                int pad = f+1 - s.Length;
                string s2 = new string('0', pad) + s;
                int i = s2.Length-f;
                result = s2.Substring(0, i) + "."
                                 + s2.Substring(i);
            }
            if (l < 0)
                return "-" + result;
            else
                return result;
        }
    }
}
