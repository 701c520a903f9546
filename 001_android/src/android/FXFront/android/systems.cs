/*
 * Reports the device's screen size in density-independent units and whether it is a phone, and
 * provides one shared persistent-storage object.
 */
using Android.App;
using Android.Net;
using Android.Content;
using Android.OS;
using Android.Preferences;

using Xamarin.Forms;

namespace FXFront.Droid
{
	using FXCore;

	class DroidFormFactor
	{
		public static FormFactor instance { get; }

		static DroidFormFactor()
		{
			Context context = Android.App.Application.Context;
			var metrics = context.Resources.DisplayMetrics;
			float widthInDp = ((float)metrics.WidthPixels) / metrics.Density;
			float heightInDp = ((float)metrics.HeightPixels) / metrics.Density;
			// Screen sides are stored as shorter and longer rather than width and height, so
			// rotation does not change them. For example, 1080 × 1920 pixels at density 3 gives
			// 360 and 640.
			instance = new FormFactor((int)System.Math.Min(widthInDp, heightInDp), (int)System.Math.Max(widthInDp, heightInDp), metrics.Density, Xamarin.Forms.Device.Idiom == TargetIdiom.Phone);
		}
	}

	public class DroidPersistentStorage : IPersistentStorage
	{
		public static DroidPersistentStorage instance { get; }

		static DroidPersistentStorage()
		{
			// The single instance is created in the static constructor the first time the class is
			// used.
			instance = new DroidPersistentStorage();
		}

		private DroidPersistentStorage()
		{
		}
		public int solvedProblemCount
		{
			get
			{
				return 0;
			}
		}

		public void incrementSolvedProblemCount()
		{
		}

		public int sessionSequence
		{
			get
			{
				return 0;
			}
		}

		public void incrementSessionSequence()
		{
		}
	}
}
