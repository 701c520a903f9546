/*
 * Converts between logical and device pixels and precomputes font sizes for the current screen,
 * reading the form factor from Platform once in the constructor. The ratio is the screen width
 * divided by a logical width of 768 on tablets or 320 otherwise. Every scaled font size is a
 * Product reference size times that ratio. Timers come through the protected timer__ hook, and
 * string measurement is forwarded to Platform.
 */
using CSExtension;

namespace FXCore {
    /// <summary>
    /// The Device maps logical pixels to device pixels using a
    /// logical-to-device ratio: the screen width divided by a logical
    /// width of 768 for tablets and 320 otherwise.
    ///
    /// Font sizes are the product's reference sizes scaled by the
    /// same ratio.
    /// </summary>
    public class Device {
        /// <summary>
        /// Decides on device-pixel width alone: 600 gives normal and 601 gives wide. This method
        /// never returns narrow or desktop.
        /// </summary>
        static Width applyWidth(int w) {
            if (w > 600)
                return Width.wide;
            else
                return Width.normal;
        }

        public Device() {
            screenWidth = Platform.formFactor.width;
            screenHeight = Platform.formFactor.height;
            // For example, a tablet 1536 pixels wide gets a ratio of 1536 / 768 = 2.0, so a
            // reference font size of 14 becomes 28.
            screenLogicalWidth = Platform.formFactor.isTablet ? 768 : 320;
            logicalToDeviceRatio = (double) screenWidth / (double) screenLogicalWidth;
            normalFontSize = Product.normalFontSizeR * logicalToDeviceRatio;
            problemSetFontSize = Product.problemSetFontSizeR * logicalToDeviceRatio;
            solutionViewFontSize = Product.solutionViewFontSizeR * logicalToDeviceRatio;
            solutionViewLargeFontSize = Product.solutionViewLargeFontSizeR * logicalToDeviceRatio;
            solutionPlayFontSize = Product.solutionPlayFontSizeR * logicalToDeviceRatio;
            solutionPlayLargeFontSize = Product.solutionPlayLargeFontSizeR * logicalToDeviceRatio;
            solutionPlayXLargeFontSize = Product.solutionPlayXLargeFontSizeR * logicalToDeviceRatio;
            editorFontSize = Product.editorFontSizeR * logicalToDeviceRatio;
            templateViewFontSize = Product.templateViewFontSizeR * logicalToDeviceRatio;
            // Kept as the unscaled reference size, unlike the sizes above.
            normalFontSizeLogical = Product.normalFontSizeR;
        }

        // Timers
        public Timer timer(TTimerHandler hanlder, int delayMsec) {
            // Public entry point that delegates to the overridable timer__.
            return timer__(hanlder, delayMsec);
        }

        /// <summary>
        /// The base version only records an assert failure and returns null; a timer is produced
        /// only when a subclass overrides this.
        /// </summary>
        protected virtual Timer timer__(TTimerHandler hanlder, int delayMsec) {
            Assert.AbstractMethod();
            return null;
        }

        // Screen Size
        public (int, int) screenSize => (screenWidth, screenHeight);
        public int screenWidth { get; }
        public int screenHeight { get; }
        /// <summary>
        /// Settable, but the ratio is computed from it once in the constructor, so later changes do
        /// not alter any conversion.
        /// </summary>
        public int screenLogicalWidth { get; set; }

        public struct FontSpec {
            public double normalFontSize;
            public double problemSetFontSize;
            public double solutionViewFontSize;
            public double solutionViewLargeFontSize;
            public double solutionPlayFontSize;
            public double solutionPlayLargeFontSize;
            public double solutionPlayXLargeFontSize;
            public double editorFontSize;
            public double templateViewFontSize;
        }

        /// <summary>
        /// Performs the same multiplication as logicalToDevicePixel.
        /// </summary>
        public double dpToPixel(double dp) {
            return dp * logicalToDeviceRatio;
        }

        // Pixels
        public double logicalToDeviceRatio {
            get;
        }

        public double logicalToDevicePixel(double dp) {
            return dp * logicalToDeviceRatio;
        }

        /// <summary>
        /// Inverse of logicalToDevicePixel: 320 device pixels at a ratio of 2 give 160 logical
        /// pixels.
        /// </summary>
        public double deviceToLogicalPixel(double dp) {
            return dp / logicalToDeviceRatio;
        }

        public enum Width {narrow, normal, wide, desktop};

        public Width widthType {
            get {return applyWidth(screenWidth);}
        }

        // Fonts
        public double normalFontSize {
            get;
        }

        public double normalFontSizeLogical {
            get;
        }

        public double problemSetFontSize {
            get;
        }

        public double solutionViewFontSize {
            get;
        }

        public double solutionViewLargeFontSize {
            get;
        }

        public double solutionPlayFontSize {
            get;
        }

        public double solutionPlayLargeFontSize {
            get;
        }

        public double solutionPlayXLargeFontSize {
            get;
        }

        public double editorFontSize {
            get;
        }

        public double templateViewFontSize {
            get;
        }

        public (double, double) measureString(string _string, Font.TypeFace typeFace, Font.TypeStyle typeStyle,  int fsize) {
            return Platform.measureString(_string, typeFace, typeStyle, fsize);
        }

        // Convenience
        public static bool isPhone {
            get {
                return Platform.formFactor.isPhone;
            }
        }

        /// <summary>
        /// These static helpers read Platform directly and need no Device instance. portraitSize
        /// uses the form factor's width and height as given.
        /// </summary>
        public static Size portraitSize {
            get {
                return new Size(Platform.formFactor.width, Platform.formFactor.height);
            }
        }
    }
}
