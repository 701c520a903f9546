// Stand-in for Xamarin.Forms pages, navigation, alerts, the application and Device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class Alert
	{
		public string title, message, accept, cancel;
		public TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>();
		public Page page;
	}

	public enum ToolbarItemOrder { Default, Primary, Secondary }

	public class ToolbarItem : Element
	{
		public string Text { get; set; }
		public string iconName { get; }
		public Action activated { get; }
		/// <summary>
		/// order and priority are dropped, unlike Xamarin.Forms, which keeps them as Order and
		/// Priority.
		/// </summary>
		public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
		{
			Text = name; iconName = icon; this.activated = activated;
		}
	}

	public class Page : VisualElement
	{
		/** The alerts that are open, oldest first (the host shows and answers them). */
		public static readonly List<Alert> openAlerts = new List<Alert>();

		public string Title { get; set; }
		public Thickness Padding { get; set; }
		public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
		/// <summary>
		/// Every page shares the navigation of Application.Current's MainPage, cast to INavigation,
		/// rather than having its own as in Xamarin.Forms, so a MainPage that is not a
		/// NavigationPage throws InvalidCastException.
		/// </summary>
		public INavigation Navigation { get { return Application.Current.navigation; } }

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }
		protected virtual bool OnBackButtonPressed() { return false; }
		public void sendAppearing() { OnAppearing(); }
		public void sendDisappearing() { OnDisappearing(); }
		public bool sendBackButtonPressed() { return OnBackButtonPressed(); }

		public Task DisplayAlert(string title, string message, string cancel) { return DisplayAlert(title, message, null, cancel); }

		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			var alert = new Alert { title = title, message = message, accept = accept, cancel = cancel, page = this };
			openAlerts.Add(alert);
			return alert.answer.Task;
		}

		public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
		{
			return new PlatformElementConfiguration<T, Page>(this);
		}
	}

	public class ContentPage : Page
	{
		View content;
		public View Content
		{
			get { return content; }
			set { content = value; if (value != null) { value.Parent = this; if (Width >= 0) value.Layout(new Rectangle(0, 0, Width, Height)); } }
		}
		public override IEnumerable<Element> logicalChildren { get { if (content != null) yield return content; } }

		protected override void OnSizeAllocated(double width, double height) { content?.Layout(new Rectangle(0, 0, width, height)); }
	}

	public interface INavigation
	{
		IReadOnlyList<Page> NavigationStack { get; }
		IReadOnlyList<Page> ModalStack { get; }
		Task PushAsync(Page page);
		Task PushAsync(Page page, bool animated);
		Task<Page> PopAsync();
		Task PushModalAsync(Page page, bool animated = true);
		Task<Page> PopModalAsync();
		void RemovePage(Page page);
	}

	public class NavigationPage : Page, INavigation
	{
		readonly List<Page> stack = new List<Page>();
		readonly List<Page> modals = new List<Page>();

		public Color BarBackgroundColor { get; set; }
		public Color BarTextColor { get; set; }
		public IReadOnlyList<Page> NavigationStack { get { return stack; } }
		public IReadOnlyList<Page> ModalStack { get { return modals; } }

		/** What the screen shows: the top modal page, else the top page of the stack. */
		public Page CurrentPage { get { return modals.Count > 0 ? modals[modals.Count - 1] : stack[stack.Count - 1]; } }

		public NavigationPage(Page root) { stack.Add(root); root.Parent = this; }

		void show(Page page)
		{
			page.Parent = this;
			if (Width >= 0) page.Layout(new Rectangle(0, 0, Width, Height));
			page.sendAppearing();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			foreach (var page in stack) page.Layout(new Rectangle(0, 0, width, height));
			foreach (var page in modals) page.Layout(new Rectangle(0, 0, width, height));
		}

		public Task PushAsync(Page page) { return PushAsync(page, true); }

		public Task PushAsync(Page page, bool animated) { return push(stack, page); }
		public Task<Page> PopAsync() { return pop(stack); }
		public Task PushModalAsync(Page page, bool animated = true) { return push(modals, page); }
		public Task<Page> PopModalAsync() { return pop(modals); }

		Task push(List<Page> pages, Page page)
		{
			CurrentPage.sendDisappearing();
			pages.Add(page);
			show(page);
			return Task.CompletedTask;
		}

		Task<Page> pop(List<Page> pages)
		{
			var page = pages[pages.Count - 1];
			page.sendDisappearing();
			pages.RemoveAt(pages.Count - 1);
			CurrentPage.sendAppearing();
			return Task.FromResult(page);
		}

		public void RemovePage(Page page) { stack.Remove(page); }
	}

	public class Application : Element
	{
		public static Application Current { get; set; }
		public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
		Page mainPage;

		public Application() { Current = this; }

		public Page MainPage
		{
			get { return mainPage; }
			set { mainPage = value; value.Parent = this; }
		}

		public INavigation navigation { get { return (INavigation)mainPage; } }

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }
		public void sendStart() { OnStart(); }
	}

	public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop }

	/** Device: the main-thread queue and the timers, run by the host when it waits. */
	public static class Device
	{
		public const string Android = "Android";
		public const string iOS = "iOS";
		/// <summary>
		/// Settable here and Android by default, unlike Xamarin.Forms, where it is read-only and
		/// reports the platform the app runs on.
		/// </summary>
		public static string RuntimePlatform { get; set; } = Android;
		public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

		class Timer { public double due; public TimeSpan interval; public Func<bool> callback; }

		static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static readonly List<Timer> timers = new List<Timer>();

		/** What the platform does between two timer ticks: draws the invalidated views (set by the host). */
		public static Action frame;

		/**
		 Time in milliseconds. It moves only when the host waits, and then no faster than the wall clock,
		 since the app's animation measures its frames with the wall clock.
		 */
		public static double now { get; private set; }
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		static double clockBase;

		/// <summary>
		/// The action waits in the queue until the host calls runQueue or advance, instead of being
		/// posted to a real UI thread.
		/// </summary>
		public static void BeginInvokeOnMainThread(Action action)
		{
			lock (gate) { queue.Enqueue(action); }
		}

		/// <summary>
		/// Due times follow the stub's own clock now, which moves only inside advance, so a timer
		/// never fires while the host is not waiting.
		/// </summary>
		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			lock (gate) { timers.Add(new Timer { due = now + interval.TotalMilliseconds, interval = interval, callback = callback }); }
		}

		/** Forgets the queue and the timers (a new start of the app process). */
		public static void reset()
		{
			lock (gate) { queue.Clear(); timers.Clear(); }
		}

		/** Runs what the main-thread queue holds now; true when anything ran. */
		public static bool runQueue()
		{
			bool ran = false;
			while (true)
			{
				Action action;
				lock (gate) { if (queue.Count == 0) return ran; action = queue.Dequeue(); }
				action();
				ran = true;
			}
		}

		/** Moves time on by the given milliseconds, firing the timers that fall due. */
		public static void advance(double milliseconds)
		{
			double end = now + milliseconds;
			clockBase = clock.Elapsed.TotalMilliseconds - now;
			runQueue();
			while (true)
			{
				Timer next = null;
				lock (gate)
				{
					foreach (var timer in timers)
					{
						if (timer.due <= end && (next == null || timer.due < next.due)) next = timer;
					}
					if (next == null) break;
					timers.Remove(next);
				}
				now = Math.Max(now, next.due);
				int ahead = (int)(now - (clock.Elapsed.TotalMilliseconds - clockBase));
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
				if (next.callback())
				{
					next.due = now + Math.Max(1, next.interval.TotalMilliseconds);
					lock (gate) { timers.Add(next); }
				}
				runQueue();
				frame?.Invoke();
			}
			now = end;
			clockBase = clock.Elapsed.TotalMilliseconds - now;
			runQueue();
		}
	}
}
