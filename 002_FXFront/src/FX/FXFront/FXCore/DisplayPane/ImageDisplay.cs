/*
 * Draws one image stretched to the display's absolute bound and shifted by the drawable offset; a
 * clone keeps the same image and offset.
 */
using static FXCore.StyleSpec;

namespace FXCore
{
	public class ImageDisplay : DrawableDisplay
	{
		Image __image;
		public Image image { get { return __image; } }
		public void setImage(Image img)
		{
			// Invalidates only when a different image reference is set, so setting the current
			// image again does nothing.
			if (__image != img) {
				__image = img;
				displayPane.addInvalid (this);
			}
		}


		public ImageDisplay (DisplayPane displayPane, Image image, Position offset)
			:base (displayPane, offset)
		{
			this.__image = image;
		}

		protected override void drawSelf(DrawContext context)
		{
			if (absoluteBound != null) {
				Rect rect = (Rect)absoluteBound;
				context.drawImage (rect.x + drawableOffset.x, rect.y + drawableOffset.y, rect.width, rect.height, image);
			} else {
				Assert.DebugFalse ();
			}
		}

		public override Display cloneSelf()
		{
			return initClone(new ImageDisplay (displayPane, image, drawableOffset));
		}

		public override Display initClone(Display clone)
		{
			if (clone is ImageDisplay) {
				base.initClone ((ImageDisplay)clone);
				return clone;
			} else {
				Assert.DebugFalse ();
				return clone;
			}
		}

	}
}
