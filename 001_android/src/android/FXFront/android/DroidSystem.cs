/*
 * Wraps one activity and sets its requested orientation and its Fullscreen window flag, which
 * shows or hides the status bar. MainActivity calls initialize before the app loads, and
 * initialize creates the single instance; instance stays null until then.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;

namespace FXFront.Droid
{
	using FXCore;

	/** Screen orientation and status bar, applied to the activity. */
	public class DroidSystem : ISystem
	{
		public static DroidSystem instance { get; private set; }

		readonly Activity activity;

		DroidSystem(Activity activity)
		{
			this.activity = activity;
		}

		public static void initialize(Activity activity)
		{
			instance = new DroidSystem(activity);
		}

		public void setScreenOrientation(bool portrait)
		{
			activity.RequestedOrientation = portrait ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;
		}

		public bool isScreenOrientationPortrait
		{
			// Unspecified also counts as portrait.
			get { return activity.RequestedOrientation != ScreenOrientation.Landscape; }
		}

		public void showStatusBar()
		{
			activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
		}

		public void hideStatusBar()
		{
			activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
		}
	}
}
