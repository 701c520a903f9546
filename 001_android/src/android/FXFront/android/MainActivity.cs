/*
 * Registers the Android renderers for TapView and DrawerView and starts the app from the launcher
 * activity.
 */
using Android.App;
using Android.OS;

using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FXFront.TapView), typeof(FXFront.Droid.TapViewRenderer))]
[assembly: ExportRenderer(typeof(FXFront.DrawerView), typeof(FXFront.Droid.DrawerViewRenderer))]

namespace FXFront.Droid
{
	[Activity(Label = "FXFront", MainLauncher = true)]
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Xamarin.Forms.Forms.Init(this, savedInstanceState);
			// DroidSystem and the platform are set up before LoadApplication, so both exist when
			// App is created.
			DroidSystem.initialize(this);
			FXCore.Platform.initialize(new DroidPlatform(this));
			LoadApplication(new App());
		}
	}
}
