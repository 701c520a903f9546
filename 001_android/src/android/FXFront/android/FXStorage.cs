/*
 * Stores settings in the default shared preferences and keeps two usage counters in a separate
 * named preference file that takes part in Android backup. DroidStorage holds typed key-value
 * reads and writes. Its Keychain holds the solved-problem count and the session sequence. On what
 * looks like a new installation, the Keychain asks the backup manager to restore those counters.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.App.Backup;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using System.Text;
using FXCore;


namespace FXFront.Droid
{
	class DroidStorage : IStorage
	{
		public IKeychain keychain { get; private set; }

		Android.Content.ISharedPreferences userDefaults;

		public DroidStorage(Activity activity, String sharedPrefName)
		{
			userDefaults = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(activity);
			keychain = new Keychain(activity, sharedPrefName);
		}

		public void writeBool(bool value, String key)
		{
			var editor = userDefaults.Edit();
			editor.PutBoolean(key, value);
			// Apply updates the in-memory preferences at once and writes to disk in the
			// background.
			editor.Apply();
		}

		public bool readBool(String key)
		{
			// Missing keys read back as false, 0 or an empty string.
			return userDefaults.GetBoolean(key, false);
		}

		public void writeInt(int value, String key)
		{
			var editor = userDefaults.Edit();
			editor.PutInt(key, value);
			editor.Apply();
		}

		public int readInt(String key)
		{
			return userDefaults.GetInt(key, 0);
		}

		public void writeDouble(double value, String key)
		{
			var editor = userDefaults.Edit();
			// Doubles are stored as floats, so some precision is lost. For example, 0.1 reads back
			// as about 0.10000000149.
			editor.PutFloat(key, (float)value);
			editor.Apply();
		}

		public double readDouble(String key)
		{
			return userDefaults.GetFloat(key, 0);
		}

		public void writeString(String value, String key)
		{
			var editor = userDefaults.Edit();
			editor.PutString(key, value);
			editor.Apply();

		}

		public String readString(String key)
		{
			return userDefaults.GetString(key, "");
		}

		public class Keychain : RestoreObserver, IKeychain
		{
			/// <summary>
			/// Only the first Keychain constructed sets itself as instance and opens preferences.
			/// Later ones return early with null fields, so their counters read 0 and their updates
			/// do nothing.
			/// </summary>
			public static Keychain instance;

			public String sharedPrefName { get; private set; }
			private Android.Content.ISharedPreferences sharedPrefs;
			private BackupManager backupManager;

			public Keychain(Android.App.Activity activity, string sharedPrefName)
			{
				if (instance != null) return;

				instance = this;

				this.sharedPrefName = sharedPrefName;

				sharedPrefs = activity.GetSharedPreferences(this.sharedPrefName, FileCreationMode.Private);
				Assert.Debug(sharedPrefs != null);
				backupManager = new BackupManager(activity);
				Assert.Debug(backupManager != null);

				System.Console.WriteLine("Keychain solved problem count: " + solvedProblemCount);
				System.Console.WriteLine("Keychain session sequence: " + sessionSequence);

				// A session sequence of 0 counts as a new installation and triggers a restore
				// request. RequestRestore returns 0 when the request is accepted.
				if (isNewInstallation)
				{
					var res = backupManager.RequestRestore(this);
					if (res == 0)
					{
						System.Console.WriteLine("Backup restoring ...");
					}
					else
					{
						System.Console.WriteLine("Backup restore failed");
					}
				}
			}

			static readonly String keySolvedCount = "key_solved_count";
			static readonly String keySessionSequence = "key_session_sequence";

			/// <summary>
			/// Relies on incrementSessionSequence having run at least once on an existing install.
			/// Otherwise every launch looks new.
			/// </summary>
			public bool isNewInstallation { get { return sessionSequence == 0; } }
			public void resetSolvedProblemCount()
			{
				if (sharedPrefs != null)
				{
					var editor = sharedPrefs.Edit();
					editor.PutInt(keySolvedCount, 0);
					editor.Apply();
					if (backupManager != null)
					{
						// DataChanged asks the backup manager to schedule a backup, so the new
						// counter value is saved.
						backupManager.DataChanged();
					}
				}
			}

			public void incrementSolvedProblemCount()
			{
				if (sharedPrefs != null)
				{
					var editor = sharedPrefs.Edit();
					// Reads the current count and writes it back plus one, so 3 becomes 4. The log
					// line after Apply already shows the new value, because Apply updates memory
					// at once.
					editor.PutInt(keySolvedCount, solvedProblemCount + 1);
					editor.Apply();
					System.Console.WriteLine("incrementSolvedProblemCount: " + solvedProblemCount);
					if (backupManager != null)
					{
						backupManager.DataChanged();
					}
				}
			}

			public int solvedProblemCount
			{
				get
				{
					if (sharedPrefs == null) return 0;
					var count = sharedPrefs.GetInt(keySolvedCount, 0);// should be 0 or above
					return count;
				}
			}


			public void resetSessionSequence()
			{
				if (sharedPrefs != null)
				{
					var editor = sharedPrefs.Edit();
					editor.PutInt(keySessionSequence, 0);
					editor.Apply();
					if (backupManager != null)
					{
						backupManager.DataChanged();
					}
				}
			}

			public void incrementSessionSequence()
			{
				if (sharedPrefs != null)
				{
					var editor = sharedPrefs.Edit();
					editor.PutInt(keySessionSequence, sessionSequence + 1);
					editor.Apply();
					System.Console.WriteLine("incrementSessionSequence: " + sessionSequence);
					if (backupManager != null)
					{
						backupManager.DataChanged();
					}
				}
			}

			public int sessionSequence
			{
				get
				{
					if (sharedPrefs == null) return 0;
					var count = sharedPrefs.GetInt(keySessionSequence, 0);// should be 0 or above
					return count;
				}
			}

			/// <summary>
			/// Restore progress callbacks only log. After a restore finishes, the counters are
			/// simply read again from the preferences.
			/// </summary>
			public override void RestoreStarting(int numPackages)
			{
				System.Console.WriteLine("Keychain:RestoreStarting: numPackages = " + numPackages);
			}
			public override void OnUpdate(int nowBeingRestored, String currentPackage)
			{
				System.Console.WriteLine("Keychain:OnUpdate: nowBeingRestored = " + nowBeingRestored + ", currentPackage = " + currentPackage);
			}
			public override void RestoreFinished(int error)
			{
				System.Console.WriteLine("Keychain:RestoreFinished: error = " + error);
				System.Console.WriteLine("Keychain:RestoreFinished: solved problem count: " + solvedProblemCount);
				System.Console.WriteLine("Keychain:RestoreFinished: session sequence: " + sessionSequence);
			}
		}
	}
}
