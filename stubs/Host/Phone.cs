// The host: plays Android and the Xamarin.Forms platform for the real app, and no more. It builds
// the application context (360x640 dp, density 2, a phone), starts the launcher activity, lays the
// pages out on the screen, creates the registered renderer for each view that has one, draws through
// it with a recording Canvas, delivers touches and taps, and runs timers in virtual time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FXFront.Host
{
	public class Phone
	{
		public const int widthDp = 360, heightDp = 640;
		public const float density = 2;

		readonly Assembly appAssembly;
		readonly Dictionary<Type, Type> rendererTypes = new Dictionary<Type, Type>();
		readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
		readonly List<(string label, Action action)> tappables = new List<(string, Action)>();
		/** Where the last screen() drew its paths (shapes), in dp. */
		public readonly List<(double x, double y)> paths = new List<(double, double)>();
		readonly CultureInfo culture = CultureInfo.InvariantCulture;

		public global::Android.App.Activity activity { get; private set; }
		public Application application { get { return FormsAppCompatActivity.application; } }
		public NavigationPage navigation { get { return (NavigationPage)application.MainPage; } }
		public Page currentPage { get { return navigation.CurrentPage; } }

		/** Starts the app as Android does: the application context, then the launcher activity's OnCreate. */
		public Phone(string dataDirectory, Assembly appAssembly = null)
		{
			this.appAssembly = appAssembly ?? typeof(FXFront.Droid.MainActivity).Assembly;
			global::Android.App.Application.dataDirectory = dataDirectory;
			global::Android.Content.Context.resetPreferences();
			var metrics = new global::Android.Util.DisplayMetrics { WidthPixels = (int)(widthDp * density), HeightPixels = (int)(heightDp * density), Density = density };
			global::Android.App.Application.Context = new global::Android.App.Application("com.fxfront.droid", metrics, Path.Combine(AppContext.BaseDirectory, "Assets"));
			Device.Idiom = TargetIdiom.Phone;
			Device.reset();
			Device.frame = drawInvalidated;
			Page.openAlerts.Clear();
			foreach (ExportRendererAttribute export in this.appAssembly.GetCustomAttributes<ExportRendererAttribute>())
			{
				rendererTypes[export.Handler] = export.Target;
			}
			var launcher = this.appAssembly.GetTypes().First(t => t.GetCustomAttribute<global::Android.App.ActivityAttribute>()?.MainLauncher == true);
			activity = (global::Android.App.Activity)Activator.CreateInstance(launcher);
			activity.performCreate(null);
			settle();
			currentPage.sendAppearing();
			settle();
		}

		/** Runs the main-thread queue and whatever timers are due now; turns the screen as the activity asks. */
		public void settle()
		{
			Device.advance(0);
			bool landscape = activity.RequestedOrientation == global::Android.Content.PM.ScreenOrientation.Landscape;
			navigation.Layout(landscape ? new Rectangle(0, 0, heightDp, widthDp) : new Rectangle(0, 0, widthDp, heightDp));
			drawInvalidated();
		}

		/** Moves virtual time on; meanwhile gives network replies a moment of real time to arrive. */
		public void wait(double milliseconds)
		{
			for (int i = 0; i < 30 && !Device.runQueue(); i++) Thread.Sleep(10);
			Device.advance(milliseconds);
			settle();
		}

		IVisualElementRenderer rendererFor(VisualElement element)
		{
			if (!renderers.TryGetValue(element, out var renderer) && rendererTypes.TryGetValue(element.GetType(), out var type))
			{
				renderer = (IVisualElementRenderer)Activator.CreateInstance(type, activity);
				renderer.setElement(element);
				renderers[element] = renderer;
			}
			return renderer;
		}

		/** Where an element is on the screen, in dp: its offset from the page, less the scrolling. */
		static (double x, double y) screenPosition(Element element)
		{
			double x = 0, y = 0;
			for (var e = element; e != null && !(e is Page); e = e.Parent)
			{
				if (e is VisualElement v) { x += v.X; y += v.Y; }
				if (e.Parent is ScrollView s) { x -= s.ScrollX; y -= s.ScrollY; }
			}
			return (x, y);
		}

		/** Sends a touch at (x, y) dp on the page to the topmost TapView there, as its renderer's native view gets it. */
		public bool touch(double x, double y)
		{
			var tapView = elements(currentPage).OfType<TapView>().LastOrDefault(v =>
			{
				var (vx, vy) = screenPosition(v);
				return x >= vx && x < vx + v.Width && y >= vy && y < vy + v.Height;
			});
			if (tapView == null) return false;
			var (tx, ty) = screenPosition(tapView);
			var native = rendererFor(tapView).nativeView;
			float px = (float)((x - tx) * density), py = (float)((y - ty) * density);
			native.DispatchTouchEvent(new global::Android.Views.MotionEvent(global::Android.Views.MotionEventActions.Down, px, py));
			native.DispatchTouchEvent(new global::Android.Views.MotionEvent(global::Android.Views.MotionEventActions.Up, px, py));
			settle();
			return true;
		}

		static IEnumerable<Element> elements(Element root)
		{
			if (root is VisualElement v && !v.IsVisible) yield break;
			yield return root;
			foreach (var child in root.logicalChildren)
				foreach (var e in elements(child)) yield return e;
		}

		public bool tap(int n)
		{
			if (n < 1 || n > tappables.Count) return false;
			tappables[n - 1].action();
			settle();
			return true;
		}

		public bool answerAlert(string button)
		{
			var alert = Page.openAlerts.LastOrDefault();
			if (alert == null || (button != alert.accept && button != alert.cancel)) return false;
			Page.openAlerts.Remove(alert);
			alert.answer.TrySetResult(button == alert.accept);
			settle();
			return true;
		}

		/** Android's back key: an open alert is cancelled, else the top modal page or pushed page is popped. */
		public bool back()
		{
			var alert = Page.openAlerts.LastOrDefault();
			if (alert != null) return answerAlert(alert.cancel);
			if (currentPage.sendBackButtonPressed()) { settle(); return true; }
			if (navigation.ModalStack.Count > 0) navigation.PopModalAsync();
			else if (navigation.NavigationStack.Count > 1) navigation.PopAsync();
			else return false;
			settle();
			return true;
		}

		/** The screen as text; numbers every tappable thing. */
		public string screen()
		{
			tappables.Clear();
			paths.Clear();
			var text = new StringBuilder();
			var page = currentPage;
			text.AppendLine("== " + (page.Title ?? "") + " ==" + (activity.RequestedOrientation == global::Android.Content.PM.ScreenOrientation.Landscape ? " (landscape)" : "")
				+ (activity.Window.flags.HasFlag(global::Android.Views.WindowManagerFlags.Fullscreen) ? " (no status bar)" : ""));
			foreach (var item in page.ToolbarItems)
			{
				var it = item;
				text.AppendLine(number("toolbar " + it.Text + " (" + it.iconName + ")", () => it.activated()));
			}
			foreach (var element in elements(page)) describe(element, text);
			foreach (var alert in Page.openAlerts)
			{
				text.AppendLine("ALERT " + alert.title + ": " + alert.message);
				text.AppendLine("  buttons: " + string.Join(" | ", new[] { alert.accept, alert.cancel }.Where(b => b != null)));
			}
			return text.ToString();
		}

		string number(string label, Action action)
		{
			tappables.Add((label, action));
			return "[" + tappables.Count + "] " + label;
		}

		void describe(Element element, StringBuilder text)
		{
			var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
			switch (element)
			{
				case Label label:
					text.AppendLine(taps.Count > 0 ? number("tap: " + label.Text, () => taps.ForEach(t => t.sendTapped(label))) : "  " + label.Text);
					return;
				case Button button:
					text.AppendLine(number("button " + printable(button.Text), button.sendClicked));
					return;
				case global::Xamarin.Forms.Image image when taps.Count > 0:
					text.AppendLine(number("tap: image " + image.Source?.resourceName, () => taps.ForEach(t => t.sendTapped(image))));
					return;
				case Slider slider:
					text.AppendLine("  slider " + slider.Value.ToString(culture) + " (" + slider.Minimum.ToString(culture) + ".." + slider.Maximum.ToString(culture) + ")");
					return;
				case ActivityIndicator busy:
					if (busy.IsRunning) text.AppendLine("  (busy)");
					return;
				case global::Xamarin.Forms.ListView list:
					foreach (var (cell, item, header) in list.cells())
					{
						var texts = string.Join(" ", elements(cell).OfType<Label>().Select(l => l.Text));
						if (header || !cell.IsEnabled) text.AppendLine("  # " + texts);
						else { var it = item; text.AppendLine(number(texts, () => list.tapItem(null, it))); }
					}
					return;
				case DrawerView drawer:
					draw(drawer, text);
					return;
			}
			if (taps.Count > 0 && element is View view) text.AppendLine(number("tap: " + element.GetType().Name, () => taps.ForEach(t => t.sendTapped(view))));
		}

		/** Icon-font characters (private use) shown as their code. */
		static string printable(string s)
		{
			var b = new StringBuilder();
			foreach (char c in s ?? "") b.Append(c >= 0xE000 && c <= 0xF8FF ? "U+" + ((int)c).ToString("X4") : c.ToString());
			return b.ToString();
		}

		/** A colour other than black, as /rrggbb after the string. */
		static string colour(global::Android.Graphics.Color c)
		{
			return c.R == 0 && c.G == 0 && c.B == 0 ? "" : "/" + c.R.ToString("x2") + c.G.ToString("x2") + c.B.ToString("x2");
		}

		/** Android's next frame: each invalidated view that is on the screen draws itself. */
		void drawInvalidated()
		{
			foreach (var drawer in elements(currentPage).OfType<DrawerView>())
			{
				var native = rendererFor(drawer)?.nativeView;
				if (native != null && native.invalidated) native.Draw(new global::Android.Graphics.Canvas(Math.Max(1, (int)(drawer.Width * density)), Math.Max(1, (int)(drawer.Height * density))));
			}
		}

		/** Draws the view through its renderer onto a recording canvas, and lists the strings drawn. */
		void draw(DrawerView drawer, StringBuilder text)
		{
			var native = rendererFor(drawer)?.nativeView;
			if (native == null) return;
			native.Measure((int)(drawer.Width * density), (int)(drawer.Height * density));
			var canvas = new global::Android.Graphics.Canvas(Math.Max(1, native.MeasuredWidth), Math.Max(1, native.MeasuredHeight));
			native.Draw(canvas);
			var (ox, oy) = screenPosition(drawer);
			var strings = canvas.drawn.Where(d => d.kind == "text" || d.kind == "image")
				.Select(d => d.kind == "image" ? (x: ox + d.x / density, y: oy + (d.y + d.size) / density, text: "[image]", colour: "")
					: (x: ox + d.x / density, y: oy + d.y / density, d.text, colour: colour(d.color)))
				.OrderBy(d => Math.Round(d.y)).ThenBy(d => d.x).ToList();
			text.AppendLine("  (" + canvas.drawn.Count(d => d.kind != "text") + " shapes drawn)");
			paths.AddRange(canvas.drawn.Where(d => d.kind == "path").Select(d => (ox + d.x / density, oy + d.y / density)));
			foreach (var line in strings.GroupBy(d => Math.Round(d.y)))
			{
				text.AppendLine("  y=" + line.Key.ToString(culture) + ": " + string.Join(" ", line.Select(d => "\"" + d.text + "\"@" + Math.Round(d.x).ToString(culture) + d.colour)));
			}
		}
	}
}
