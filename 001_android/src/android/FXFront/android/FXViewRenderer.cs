/*
 * Turns single taps on a plain Android view into logical-unit taps on a shared-core TapView. One
 * native view is created for the renderer. Each new element gets a fresh gesture detector and
 * touch handlers that feed it.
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

namespace FXFront.Droid
{
	public class TapViewRenderer : ViewRenderer<TapView, Android.Views.View>
	{
		Android.Views.View view;
		GestureDetector gestureDetector;

		public TapViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<TapView> e)
		{
			base.OnElementChanged(e);
			// The native view is made only once and reused when the element changes.
			if (Control == null)
			{
				view = new Android.Views.View(Android.App.Application.Context);
				SetNativeControl(view);
			}

			if (e.OldElement != null)
			{
				view.SetOnTouchListener(null);
				gestureDetector = null;
			}
			if (e.NewElement != null)
			{
				var tapView = e.NewElement;
				// The handlers below read the gestureDetector field when an event arrives, so they
				// use whichever detector was created most recently.
				gestureDetector = new GestureDetector(Android.App.Application.Context, new TapGestureListener(tapView));

				view.Touch += (s, evt) =>
				{
					Console.WriteLine("OnTouch: " + evt.Event.GetX() + ", " + evt.Event.GetY());
					evt.Handled = gestureDetector.OnTouchEvent(evt.Event);
				};
				view.GenericMotion += (s, evt) =>
				{
					Console.WriteLine("OnGenericMotion: " + evt.Event.GetX() + ", " + evt.Event.GetY());
					evt.Handled = gestureDetector.OnTouchEvent(evt.Event);
				};
			}
		}

		class TapGestureListener : GestureDetector.SimpleOnGestureListener
		{
			TapView tapView;
			double pixelDensity;

			public TapGestureListener(TapView tapView)
			{
				this.tapView = tapView;
				// Density is read once from the core form factor when the listener is created, and
				// used to turn pixel taps into logical units.
				pixelDensity = FXCore.Platform.formFactor.pixelDesity;
			}

			public override bool OnDown(MotionEvent e)
			{
				Console.WriteLine("OnDown");
				return true;
			}

			public override bool OnSingleTapConfirmed(MotionEvent e)
			{
				// Dividing by density turns pixels into logical units. For example, a tap at 300
				// pixels with density 3 becomes 100.
				double x = e.GetX() / pixelDensity;
				double y = e.GetY() / pixelDensity;
				Console.WriteLine("OnSingleTapConfirmed: " + x + ", " + y);
				tapView.onTap(x, y);
				return true;
			}
		};
	}
}
