using System;

namespace FXCore {
    /// <summary>
    /// Compute functions assume that the actual angle is unknown, but
    /// that a computable slope is available. The slope is the opp/adj
    /// ratio instead of the angle. This is more efficient when computed
    /// using similar triangles when trying to locate a point on a path.
    /// Store slopes, not angles. 
    /// </summary>
    internal struct Compute {
        /// <summary>
        /// Derived from a right triangle with adjacent side 1 and opposite side equal to the slope.
        /// A slope of 0.75 gives a hypotenuse of 1.25, so sin is 0.6 and cos is 0.8. Cos is never
        /// negative.
        /// </summary>
        public static double Sin(double slope) {
            return slope / Math.Sqrt(1 + slope * slope);
        }

        public static double Cos(double slope) {
            return 1 / Math.Sqrt(1 + slope * slope);
        }
    }
}     
