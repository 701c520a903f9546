/*
 * Hosts a shared-core DrawerView inside an Android view. Drawing, measuring, invalidation and
 * single taps are forwarded between the Android view and the DrawerView. The renderer makes one
 * CanvasView per element. When the element is replaced, the old view is detached, so it stops
 * forwarding calls.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using FXCore;
using Rect = FXCore.Rect;
using Canvas = Android.Graphics.Canvas;

namespace FXFront.Droid
{
	public class DrawerViewRenderer : ViewRenderer<DrawerView, Android.Views.View>
	{
		CanvasView view;

		public DrawerViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<DrawerView> e)
		{

			base.OnElementChanged(e);
			// The old element's view is detached before the new one is created, so the old view no
			// longer reaches that DrawerView.
			if (e.OldElement != null)
			{
				if (view != null)
				{
					view.onDetach(e.OldElement);
				}
				view = null;
			}
			if (e.NewElement != null)
			{
				var drawerView = e.NewElement;
				if (view == null)
				{
					Assert.Debug(view == null);
					view = new CanvasView(drawerView);
					SetNativeControl(view);
				} 
			}
		}
	}

	class CanvasView : Android.Views.View, DrawerCanvas
	{
		DrawerView drawerView;
		private readonly GestureDetector gestureDetector;

		public CanvasView(DrawerView drawerView) : base(Android.App.Application.Context)
		{
			this.drawerView = drawerView;

			gestureDetector = new GestureDetector(Android.App.Application.Context, new TapGestureListener(this));
			// Touch and generic-motion events both go to the gesture detector. Its result marks
			// the event as handled, which decides whether the view keeps getting the rest of the
			// gesture.
			Touch += (s, evt) =>
			{
				Console.WriteLine("OnTouch: " + evt.Event.GetX() + ", " + evt.Event.GetY());
				evt.Handled = gestureDetector.OnTouchEvent(evt.Event);
			};
			GenericMotion += (s, evt) =>
			{
				Console.WriteLine("OnGenericMotion: " + evt.Event.GetX() + ", " + evt.Event.GetY());
				evt.Handled = gestureDetector.OnTouchEvent(evt.Event);
			};

			drawerView.attachCanvas(this);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			Console.WriteLine("MathContentViewer::onMeasure");
			var size = drawerView.getMeaureSize();
			// The DrawerView reports its size in logical units, which are scaled to pixels before
			// the measure spec constraints are applied.
			int width = ResolveSizeAndState((int)DrawContext.scale(size.width), widthMeasureSpec, 0);
			int height = ResolveSizeAndState((int)DrawContext.scale(size.height), heightMeasureSpec, 0);
			SetMeasuredDimension(width, height);
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			if (drawerView != null)
			{
				var clipBound = canvas.ClipBounds;
				var rect = new FXCore.Rect(clipBound.Left, clipBound.Top, clipBound.Right, clipBound.Bottom);
				// Each draw builds a fresh DrawContext from the canvas's current pixel clip
				// bounds. The same rectangle is handed to the DrawerView.
				var context = new DrawContext(canvas, rect);
				drawerView.draw(context, rect);
			}
		}

		public void onTap(double x, double y)
		{
			if (drawerView != null)
			{
				drawerView.onTap(x, y);
			}
		}

		public void invalidate()
		{
			if (drawerView != null)
			{
				this.Invalidate();
			}
		}

		public void invalidate(Rect rect)
		{
			if (drawerView != null)
			{
				// The rectangle's edges are truncated to integers and passed straight to
				// Invalidate without density scaling.
				Invalidate((int)rect.left, (int)rect.top, (int)rect.right, (int)rect.bottom);
			}
		}


		/// <summary>
		/// Once the DrawerView is cleared, drawing, taps and invalidation in this view do nothing.
		/// </summary>
		public void onDetach(DrawerView view)
		{
			if (drawerView != null)
			{
				Assert.Debug(drawerView == view);
				drawerView = null;
			}
		}

		class TapGestureListener : GestureDetector.SimpleOnGestureListener
		{
			CanvasView canvasView;

			public TapGestureListener(CanvasView canvasView)
			{
				this.canvasView = canvasView;
			}

			public override bool OnDown(MotionEvent e)
			{
				Console.WriteLine("OnDown");
				// Returning true on the down event lets the detector go on to recognise the tap.
				return true;
			}

			public override bool OnSingleTapConfirmed(MotionEvent e)
			{
				// Touch coordinates arrive in pixels and are divided by density to give logical
				// units.
				double x = e.GetX() / DrawContext.pixelDensity;
				double y = e.GetY() / DrawContext.pixelDensity;
				Console.WriteLine("OnSingleTapConfirmed: " + x + ", " + y);
				canvasView.onTap(x, y);
				return true;
			}
		};
	}
}
