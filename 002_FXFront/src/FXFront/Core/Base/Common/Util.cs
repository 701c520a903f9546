/*
 * Small static helpers: one builds a string from characters, one computes a saturating
 * piecewise-linear curve, and two flatten or prepend to lists, returning new lists.
 */
using System;
using System.Collections.Generic;

namespace FXCore
{
    struct Util
    {
        public static string mkString(List<char> chars)
        {
            return new string(chars.ToArray());
        }
        /**
         double linear convergence function
         f(x) = 0.75 txf  (cf. x=0);
         f(x) = m/2 + txf/4  (cf. x=2m/t);
         f(x) = m (cf. x=inf).

                 - like this
              ,'
            ,'
          ,'
        ,'
       '
         */
        public static double linearConvergeValue(double _x, double t, double m)
        {
            Assert.Debug(t > 0 && m > 0);
            var x = Math.Max(0, _x);
            // Negative x counts as 0, and y0 = m/t marks the first bend. The pieces meet at 0.75m
            // when x = y0 and at m when x = 2y0. With t = 2 and m = 4, x = 1 gives 1.5, x = 3
            // gives 3.5 and x = 5 gives 4.
            var y0 = m / t;
            if (x < y0)
            {
                return 0.75 * t * x;
            }
            else if (x < 2 * y0)
            {
                return 0.5 * (m + 0.5 * t * x);
            }
            else
            {
                return m;
            }
        }

        public static List<T> Flatten<T>(List<List<T>> list)
        {
            var result = new List<T>();
            foreach (var l in list)
            {
                result.AddRange(l);
            }
            return result;
        }

        public static List<T> Cons<T>(T head, List<T> tail)
        {
            var f = new List<T> { head };
            f.AddRange(tail);
            return f;
        }
    }
}
