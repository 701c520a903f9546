/*
 * Forwards drawing, size queries and taps from the platform side to the owning MathView, and
 * passes invalidation requests on to whichever DrawerCanvas is attached. Each call does nothing
 * when its target is null.
 */
using System;

namespace FXFront
{
    using FXCore;
    using Xamarin.Forms;

    public class DrawerView : Xamarin.Forms.View
    {
		MathView mathView;
		DrawerCanvas drawerCanvas;

		public DrawerView(MathView mathView)
        {
			this.mathView = mathView;
			this.drawerCanvas = null;
        }

		public virtual void onDisappearing()
		{
		}

		public void onTap(double x, double y)
		{
			Console.WriteLine ("TapView:onTap: " + x + ", " + y);
			if (mathView != null)
			{
				mathView.dispatchTapEvent (new Position (x, y));
			}
		}

		public FXCore.Size getMeaureSize ()
		{
			if (mathView != null)
			{
				return mathView.measureSize;
			}
			return new FXCore.Size ();
		}

		public void draw(DrawContext context, Rect rect)
		{
			if (mathView != null)
			{
				mathView.draw (context, rect);
			}
		}

		/// <summary>
		/// Only one canvas may be attached at a time. Attaching the same canvas again is allowed,
		/// but attaching a different one trips the debug assertion.
		/// </summary>
		public void attachCanvas(DrawerCanvas drawerCanvas)
		{
			Assert.Debug (this.drawerCanvas == null || this.drawerCanvas == drawerCanvas);
			this.drawerCanvas = drawerCanvas;
		}

		public void detachCanvas()
		{
			// The canvas is told of the detach before the reference is cleared, so detaching twice
			// calls onDetach only once.
			if (this.drawerCanvas != null)
			{
				this.drawerCanvas.onDetach (this);
				this.drawerCanvas = null;
			}
		}

		public void invalidate()
		{
			if (this.drawerCanvas != null)
			{
				this.drawerCanvas.invalidate ();
			}
		}

		public void invalidate(Rect rect)
		{
			if (this.drawerCanvas != null)
			{
				this.drawerCanvas.invalidate (rect);
			}
		}
	}
}
