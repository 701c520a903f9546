/*
 * Android platform object that hands the shared core Android versions of storage, resources,
 * system services and form factor.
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

	public abstract class AndroidPlatform : FXFront.Platform.Platform
	{
		readonly DroidStorage __storage;

		protected AndroidPlatform(Android.App.Activity activity)
		{
			// Storage is created once per platform object, from the activity and the
			// shared-preference name.
			__storage = new DroidStorage(activity, sharedPrefName);
		}

		public override bool isIOS { get { return false; } }

		public override bool isAndroid { get { return true; } }

		public override ISystem system
		{
			get { return DroidSystem.instance; }
		}

		public override IStorage storage
		{
			get { return __storage; }
		}

		public override IPersistentStorage persistentStorage
		{
			get { return DroidPersistentStorage.instance; }
		}

		public override IResources resources
		{
			// The resources singleton keeps whichever platform asked for it first.
			get { return DroidResources.instance(this as IPlatform); }
		}

		public override FormFactor formFactor
		{
			get
			{
				return DroidFormFactor.instance;
			}
		}

		public override void showDialog(string title, string message)
		{
			System.Console.WriteLine("TBD: showDialog temporary!!!");
			// The alert is started without waiting for it, so this method returns before the user
			// dismisses the dialog.
			Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, "OK");

		}
	}
}
