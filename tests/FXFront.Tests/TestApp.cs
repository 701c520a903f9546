using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;

namespace FXFront.Tests
{
	/**
	 The app started through its MainActivity in the host, in an assembly load context of its own, so
	 that each start is a new app process (its own statics) over the data folder it is given.
	 */
	public class TestApp
	{
		static readonly string[] ownAssemblies = { "Host", "FXFront", "FXFront.Android", "Mono.Android", "Xamarin.Forms", "Xamarin.Forms.Platform.Android", "Billing" };

		class Process : AssemblyLoadContext
		{
			public Process() : base(isCollectible: true) { }
			protected override Assembly Load(AssemblyName name)
			{
				return ownAssemblies.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
			}
		}

		readonly Process process = new Process();
		readonly dynamic phone;
		public readonly string data;

		public TestApp(string data = null)
		{
			// The app's main thread has no synchronization context (as in the host): continuations run inline,
			// and an alert left open does not hold the test runner, which waits for async void work.
			System.Threading.SynchronizationContext.SetSynchronizationContext(null);
			this.data = data ?? Path.Combine(Path.GetTempPath(), "fxfront-test-" + Guid.NewGuid().ToString("N"));
			var host = process.LoadFromAssemblyName(new AssemblyName("Host"));
			phone = Activator.CreateInstance(host.GetType("FXFront.Host.Phone"), this.data, null);
		}

		/** The test's own call to the billing stand-in of this app: marks the product purchased. */
		public void markPurchased(string productId)
		{
			process.LoadFromAssemblyName(new AssemblyName("Billing")).GetType("Billing.BillingService").GetMethod("markPurchased").Invoke(null, new object[] { productId });
		}

		/** A static property of the app's own code, read in the app's process. */
		public object appStatic(string type, string property)
		{
			return process.LoadFromAssemblyName(new AssemblyName("FXFront")).GetType(type).GetProperty(property).GetValue(null);
		}

		/** Taps the key (or other tappable) whose label is exactly the text. */
		public bool key(string text) { return tapMatching(@"^\[\d+\] tap: " + Regex.Escape(text) + "$"); }

		public bool keys(params string[] texts) { return texts.All(key); }

		public string screen() { return phone.screen(); }
		public bool tap(int n) { return phone.tap(n); }
		public bool touch(double x, double y) { return phone.touch(x, y); }
		public bool alert(string button) { return phone.answerAlert(button); }
		public bool back() { return phone.back(); }
		public void wait(double ms) { phone.wait(ms); }
		public dynamic currentPage { get { return phone.currentPage; } }
		/** Where the screen's paths (shapes) are drawn, in dp. */
		public List<(double x, double y)> paths() { screen(); return phone.paths; }

		/** Taps the numbered thing whose label contains the text. */
		public bool tap(string label) { return tapMatching(@"^\[\d+\] .*" + Regex.Escape(label)); }

		/** Taps the first numbered line of the screen that the pattern matches. */
		bool tapMatching(string pattern)
		{
			var line = screen().Split('\n').FirstOrDefault(l => Regex.IsMatch(l, pattern));
			return line != null && tap(int.Parse(line.Substring(1, line.IndexOf(']') - 1)));
		}

		/** Waits, a quarter second at a time, until done or the time is up. */
		public bool waitFor(Func<bool> done, int ms = 5000)
		{
			for (int t = 0; t < ms && !done(); t += 250) wait(250);
			return done();
		}

		/** The drawn lines of the screen, each as its strings run together. */
		public List<string> drawn()
		{
			return screen().Split('\n').Where(l => l.StartsWith("  y="))
				.Select(l => string.Concat(Regex.Matches(l, "\"([^\"]*)\"@").Select(m => m.Groups[1].Value))).ToList();
		}

		/** Opens the first problem of a section (the focused one at start). */
		public static TestApp openProblem(string section = "Linear equations")
		{
			var app = new TestApp();
			app.tap(section);
			app.touch(100, 22);
			return app;
		}
	}
}
