using System;

namespace FXCore {
    /// <summary>
    /// Asserts are used to detect programming errors during Beta
    /// and Development phases.
    ///
    /// Asserts are NEVER used to detect run-time states (e.g.
    /// network conditions, missing resources, permissions, etc.).
    /// Run-time states that can impact behavior should use returned
    /// values and standard structural control flow.
    ///
    /// ***When asserts fail, IT'S A PROGRAMMING ERROR.
    /// ***Normal operation is unaffected.
    /// </summary>
    public class Assert {
        /// <summary>
        /// Counts failed conditions. A failure never throws, so execution always continues past a
        /// failed assert.
        /// </summary>
        static int x;
        
        public static void apply(bool cond) {
            if (!cond)
                x++;
        }

        // Statement

        public static void False() {
            apply(false);
        }

        public static void DebugFalse() {
            False();
        }

        /// <summary>
        /// Applies a true condition, so it never counts a failure.
        /// </summary>
        public static void Break() {
            apply(true);
        }

        public static void Debug(bool cond) {
            apply(cond);
        }
        
        /// <summary>
        /// Always returns true so that it can sit inside a boolean expression.
        /// </summary>
        public static bool DebugOnly(bool cond) {
            apply(cond);
            return true;
        }

        /// <summary>
        /// With _continue set to true, the call only logs and counts nothing.
        /// </summary>
        public static void TBD(bool _continue = false) {
            if (!_continue)
                False();
            else
                Logger.print("Assert.TBD(true) called ...");
        }

        public static void AbstractMethod() {
            False();
        }

        public static void Obsolete() {
            False();
        }
    }
}
