// Stand-in for Mono.Android (Android.App, Android.Content, Android.Preferences, Android.Util, Android.OS):
// only the members FXFront calls. Shared preferences really persist: one file per preference name
// in the data folder (Application.dataDirectory); assets open the files of the assets folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Util
{
	public class DisplayMetrics
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
	}
}

namespace Android.OS
{
	public class Bundle { }
}

namespace Android.Content.Res
{
	public class Resources
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; }
		public Resources(Android.Util.DisplayMetrics metrics) { DisplayMetrics = metrics; }
	}

	public class AssetManager
	{
		readonly string folder;
		public AssetManager(string folder) { this.folder = folder; }
		public Stream Open(string fileName) { return File.OpenRead(Path.Combine(folder, fileName)); }
	}
}

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutString(string key, string value);
		void Apply();
	}

	public interface ISharedPreferences
	{
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		float GetFloat(string key, float defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	/** Preferences kept in a file of key=value lines; Apply writes the file. */
	class FilePreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string path;
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public FilePreferences(string path)
		{
			this.path = path;
			if (File.Exists(path))
			{
				foreach (var line in File.ReadAllLines(path))
				{
					int i = line.IndexOf('=');
					if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
				}
			}
		}

		string get(string key) { return values.TryGetValue(key, out var v) ? v : null; }
		public bool GetBoolean(string key, bool defValue) { return get(key) is string v ? bool.Parse(v) : defValue; }
		public int GetInt(string key, int defValue) { return get(key) is string v ? int.Parse(v) : defValue; }
		public float GetFloat(string key, float defValue) { return get(key) is string v ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defValue; }
		public string GetString(string key, string defValue) { return get(key) ?? defValue; }
		/// <summary>
		/// Edit hands back the preferences object itself, so Put calls show in Get at once, before
		/// Apply; on Android the editor is separate and changes appear only after apply or commit.
		/// </summary>
		public ISharedPreferencesEditor Edit() { return this; }

		public ISharedPreferencesEditor PutBoolean(string key, bool value) { values[key] = value.ToString(); return this; }
		public ISharedPreferencesEditor PutInt(string key, int value) { values[key] = value.ToString(); return this; }
		public ISharedPreferencesEditor PutFloat(string key, float value) { values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); return this; }
		/// <summary>
		/// Newlines become spaces so each value stays on one line of the file; Android stores the
		/// string unchanged.
		/// </summary>
		public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value.Replace("\n", " "); return this; }

		/// <summary>
		/// The whole file is written at once, synchronously; Android's apply updates memory at once
		/// and writes to disk in the background.
		/// </summary>
		public void Apply()
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public class Context
	{
		static readonly Dictionary<string, FilePreferences> preferences = new Dictionary<string, FilePreferences>();

		public virtual Android.Content.Res.Resources Resources { get { return Android.App.Application.Context.Resources; } }
		public virtual Android.Content.Res.AssetManager Assets { get { return Android.App.Application.Context.Assets; } }
		public virtual string PackageName { get { return Android.App.Application.Context.PackageName; } }

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			if (!preferences.TryGetValue(name, out var prefs))
			{
				prefs = new FilePreferences(System.IO.Path.Combine(Android.App.Application.dataDirectory, name + ".prefs"));
				preferences[name] = prefs;
			}
			return prefs;
		}

		/** Forgets the loaded preferences (a new start of the app process reads the files again). */
		public static void resetPreferences() { preferences.Clear(); }
	}
}

namespace Android.Preferences
{
	using Android.Content;

	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags { Fullscreen = 1024 }

	public class Window
	{
		public WindowManagerFlags flags { get; private set; }
		public void AddFlags(WindowManagerFlags f) { flags |= f; }
		public void ClearFlags(WindowManagerFlags f) { flags &= ~f; }
	}
}

namespace Android.App
{
	using Android.Content;

	/** The application context: the display, the assets and the data folder, set up by the host. */
	public class Application : Context
	{
		public static Context Context { get; set; }
		public static string dataDirectory { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fxfront-data");

		readonly Android.Content.Res.Resources resources;
		readonly Android.Content.Res.AssetManager assets;
		readonly string packageName;

		public Application(string packageName, Android.Util.DisplayMetrics metrics, string assetFolder)
		{
			this.packageName = packageName;
			resources = new Android.Content.Res.Resources(metrics);
			assets = new Android.Content.Res.AssetManager(assetFolder);
		}

		public override Android.Content.Res.Resources Resources { get { return resources; } }
		public override Android.Content.Res.AssetManager Assets { get { return assets; } }
		public override string PackageName { get { return packageName; } }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
	}

	public class Activity : Context
	{
		public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;
		public Android.Views.Window Window { get; } = new Android.Views.Window();
		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
		/** What Android does when it starts the activity. */
		public void performCreate(Android.OS.Bundle savedInstanceState) { OnCreate(savedInstanceState); }
	}
}

namespace Android.App.Backup
{
	using Android.Content;

	public abstract class RestoreObserver
	{
		public virtual void RestoreStarting(int numPackages) { }
		public virtual void OnUpdate(int nowBeingRestored, string currentPackage) { }
		public virtual void RestoreFinished(int error) { }
	}

	/** No backup transport on this machine: a restore request is refused (non-zero), as Android does without one. */
	public class BackupManager
	{
		public BackupManager(Context context) { }
		public int RequestRestore(RestoreObserver observer) { return -1; }
		public void DataChanged() { }
	}
}
