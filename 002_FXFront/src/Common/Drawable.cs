/*
 * Two Drawable subclasses that keep a display in step with its view after the shared Displayer
 * update has run. TextDrawable builds a TextDisplay from the subclass's text and the view's font,
 * color and offset. On each update it resends size and color only when they differ from the
 * display. ShapeDrawable does the same for fill color.
 */
using Xamarin.Forms;

using CSExtension;

namespace FXCore {
	public abstract class TextDrawable : Drawable {

        public abstract string drawableText(Displayable target);

        public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target) {
            View view = target.displayableView;
            return new TextDisplay(dcontext.displayPane, drawableText(target), view.fontValue, view.textColor, view.contentOffset);
        }

		public override void updateDisplay(Display.Context dcontext, Displayable target) {
			base.updateDisplay(dcontext, target);
            View view = target.displayableView;
            if (target.display is TextDisplay display) {
                if (view.font is Font font) {
                    if (font.typeSize != display.fontSize) {
                        dcontext.setTextSize(display, font.typeSize);
                    }
                }
                if (display.color != view.textColor) {
                    dcontext.setTextColor(display, view.textColor);
                }
            } else {
                Assert.DebugFalse();
            }
        }
    }

    public class ShapeDrawable : Drawable {

        public override void updateDisplay(Display.Context dcontext, Displayable target) {
            base.updateDisplay(dcontext, target);
            if (target is View view) {
                if (target.display is ShapeDisplay display) { 
                    // A display with no fill counts as None, so a view whose fill is None causes
                    // no resend.
                    if (view.fillColor != (display.fillColor ?? StyleSpec.Color.None)) {
                        dcontext.setFillColor(display, view.fillColor);
                    }
                } else {
                    Assert.DebugFalse();
                }
            }
        }

    }

}
