/*
 * Image names one picture by an Id, and two views show such pictures through private composer and
 * drawable classes shared by all their instances. ImageView keeps one fixed Image. TintedImageView
 * holds text-color and image-id pairs and picks, on each read, the image matching its current text
 * color. Neither view measures itself: both composers only assert that a size was already set. On
 * update, the tinted view's drawable swaps the displayed image when it differs from the one for
 * the current color.
 */
using System.Collections.Generic;

using CSExtension;
using Xamarin.Forms;

namespace FXCore {
    public class Image {

        /// <summary>
        /// The first nine members are pinned to 0 through 8, and the rest count up from buttonSqrt.
        /// </summary>
        public enum Id {
            clearLine = 0,
            integralSymbol = 1,
            integralSymbolWhite = 2,
            buttonAbsLeft = 3,
            buttonAbsRight = 4,
            buttonDelete = 5,
            buttonDiv = 6,
            buttonPower = 7,
            buttonSqrt = 8,
            buttonDx,
            buttonDDx,
            buttonIntegral,
            buttonMatrix1x2,
            buttonMatrix1x3,
            buttonMatrix2x1,
            buttonMatrix2x2,
            buttonMatrix2x3,
            buttonMatrix3x1,
            buttonMatrix3x2,
            buttonMatrix3x3,
            buttonNewLine,
            buttonKeyboard,
            mkin_sigma, mkin_integral
        }

        public readonly Id id;

        public Image(Id id) {
            this.id = id;
        }

        /// <summary>
        /// An untyped slot that Image itself never reads; it starts as null.
        /// </summary>
        public object userData { get; set; } = null;

        public static Id clearLine { get { return Id.clearLine; } }

    }

    public class ImageView : View {
        public readonly Image image;

        private static readonly Composer __composer = new __Composer();
        private static readonly FXCore.Drawable __drawable = new __Drawable();

        /// <summary>
        /// A caller's composer replaces the shared size-asserting one, but the drawable is always
        /// the shared one that builds an ImageDisplay.
        /// </summary>
        public ImageView(ViewPane vpane, Image image, Composer composer = null, ViewTouchControl viewControl = null) : base(vpane, composer: composer ?? __composer, displayer: __drawable, viewControl: viewControl) {
            this.image = image;
        }

        private class __Composer : Composer {

            /// <summary>
            /// Computes no size; the view must have been given one beforehand.
            /// </summary>
            public override void measureAutoSize(Layout.Context context, Layoutable target) {
                Assert.Debug(target.getSize().HasValue);
            }
        }

        private class __Drawable : FXCore.Drawable {

            public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target) {
                if (target is ImageView imageView) {
                    return new ImageDisplay(dcontext.displayPane, imageView.image, imageView.contentOffset);
                } else {
                    Assert.DebugFalse();
                    return base.createDrawableDisplay(dcontext, target);
                }
            }
        }
    }

    public class TintedImageView : View {

        private readonly List<(StyleSpec.Color, Image.Id)> tintImages;

        private readonly Image __defaultImage;
        public Image defaultImage { get { return __defaultImage; } }

        public Image image {
            get {
                var tcolor = textColor;
                // Find returns a default tuple on a miss, so the color test tells a hit from a
                // miss. On a miss, the first pair's image is used. Each read builds a new Image.
                var tintImage = tintImages.Find(ii => ii.Item1 == tcolor);
                if (tintImage.Item1 == tcolor) { return new Image(tintImage.Item2);  } else { Assert.DebugFalse(); return defaultImage; }
            }
        }

        private static readonly Composer __composer = new __Composer();
        private static readonly FXCore.Drawable __drawable = new __Drawable();

        public TintedImageView(ViewPane vpane, Composer composer = null, ViewTouchControl viewControl = null, List<(StyleSpec.Color, Image.Id)> tintImages = null) : base(vpane, composer: composer ?? __composer, displayer: __drawable, viewControl: viewControl) {
            Assert.Debug(tintImages != null);
            // The list is copied, so later changes to the caller's list do not affect this view.
            // It must hold at least one pair.
            this.tintImages = new List<(StyleSpec.Color, Image.Id)>(tintImages);
            Assert.Debug(this.tintImages.NonEmpty());
            var defaultImageId = this.tintImages[0].Item2;
            __defaultImage = new Image(defaultImageId);
        }

        private class __Composer : Composer {

            public override void measureAutoSize(Layout.Context context, Layoutable target) {
                Assert.Debug(target.getSize().HasValue);
            }
        }

        private class __Drawable : FXCore.Drawable {

            public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target) {
                if (target is TintedImageView tintedImageView) {
                    return new ImageDisplay(dcontext.displayPane, tintedImageView.image, tintedImageView.contentOffset);
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            }

            public override void updateDisplay(Display.Context dcontext, Displayable target) {
                base.updateDisplay(dcontext, target);
                Assert.Debug(target is TintedImageView);
                TintedImageView tintedImageView = target as TintedImageView;
                Assert.Debug(target.display is ImageDisplay);
                ImageDisplay display = target.display as ImageDisplay;
                Image image = tintedImageView.image;
                // setImage is called only when the displayed image differs from the one just
                // chosen for the current text color.
                if (display.image != image) { dcontext.setImage(display, image); }
            }




        }

    }
}
