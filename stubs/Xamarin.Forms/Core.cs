// Stand-in for Xamarin.Forms (not served by any registry here): the element tree, bindings,
// navigation, alerts and the Device timers/main-thread queue, only as far as FXFront calls them.
// The host (stubs/Host) drives the queue and the timers when it waits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class BindableProperty
	{
		public string PropertyName { get; }
		public BindableProperty(string name) { PropertyName = name; }
	}

	public class BindingBase { }

	public class Binding : BindingBase
	{
		public string Path { get; set; }
		public Binding(string path) { Path = path; }

		public object evaluate(object context)
		{
			if (context == null) return null;
			// Path is taken as one public property name, so a dotted or indexed path gives null
			// here, unlike Xamarin.Forms, which walks such paths.
			var property = context.GetType().GetProperty(Path, BindingFlags.Public | BindingFlags.Instance);
			return property?.GetValue(context);
		}
	}

	public class BindableObject
	{
		readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
		readonly Dictionary<BindableProperty, Binding> bindings = new Dictionary<BindableProperty, Binding>();
		object bindingContext;

		public object BindingContext
		{
			get { return bindingContext; }
			set { bindingContext = value; applyBindings(); onBindingContextChanged(); }
		}

		protected virtual void onBindingContextChanged() { }

		/// <summary>
		/// Bindings are read only when BindingContext or the binding itself is set, so a source
		/// that raises PropertyChanged later does not update the target, unlike Xamarin.Forms.
		/// </summary>
		void applyBindings()
		{
			foreach (var pair in bindings)
			{
				SetValue(pair.Key, pair.Value.evaluate(bindingContext));
			}
		}

		public void SetBinding(BindableProperty property, BindingBase binding)
		{
			// Any BindingBase other than Binding throws InvalidCastException here, whereas
			// Xamarin.Forms accepts its other binding kinds.
			bindings[property] = (Binding)binding;
			if (bindingContext != null) SetValue(property, ((Binding)binding).evaluate(bindingContext));
		}

		public void SetBinding(BindableProperty property, string path) { SetBinding(property, new Binding(path)); }

		public object GetValue(BindableProperty property) { return values.TryGetValue(property, out var value) ? value : null; }

		public void SetValue(BindableProperty property, object value) { values[property] = value; }
	}

	public class Element : BindableObject
	{
		public Element Parent { get; set; }

		/** The direct children, in tree order (what the host walks). */
		public virtual IEnumerable<Element> logicalChildren { get { yield break; } }

		protected override void onBindingContextChanged()
		{
			foreach (var child in logicalChildren) child.BindingContext = BindingContext;
		}
	}

	public class ResourceDictionary : Dictionary<string, object> { }

	public class VisualElement : Element
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Width { get; private set; } = -1;
		public double Height { get; private set; } = -1;
		double widthRequest = -1, heightRequest = -1;
		public double WidthRequest { get { return widthRequest; } set { widthRequest = value; relayoutParent(); } }
		public double HeightRequest { get { return heightRequest; } set { heightRequest = value; relayoutParent(); } }

		void relayoutParent()
		{
			if (Parent is Layout layout && layout.Width >= 0) layout.relayout();
		}
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public double Opacity { get; set; } = 1;
		public double Scale { get; set; } = 1;
		public Color BackgroundColor { get; set; } = Color.Default;
		public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
		public event EventHandler SizeChanged;

		public Rectangle Bounds { get { return new Rectangle(X, Y, Width, Height); } }

		/** Places the element (the platform's layout pass). */
		public virtual void Layout(Rectangle bounds)
		{
			bool changed = bounds.Width != Width || bounds.Height != Height;
			X = bounds.X; Y = bounds.Y; Width = bounds.Width; Height = bounds.Height;
			if (changed) { OnSizeAllocated(Width, Height); SizeChanged?.Invoke(this, EventArgs.Empty); }
		}

		protected virtual void OnSizeAllocated(double width, double height) { }

		/// <summary>
		/// Completes at once with true and leaves Progress untouched, unlike Xamarin.Forms, where
		/// ProgressTo belongs to ProgressBar and animates Progress over length milliseconds.
		/// </summary>
		public Task<bool> ProgressTo(double value, uint length, Easing easing) { return Task.FromResult(true); }
	}

	public class Easing
	{
		public static readonly Easing Linear = new Easing();
	}

	public class GestureRecognizer : Element { }

	public class TapGestureRecognizer : GestureRecognizer
	{
		public int NumberOfTapsRequired { get; set; } = 1;
		public event EventHandler Tapped;
		public void sendTapped(View view) { Tapped?.Invoke(view, EventArgs.Empty); }
	}

	public class View : VisualElement
	{
		public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
		public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
		public Thickness Margin { get; set; }
		public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
	}

	public abstract class Layout : View
	{
		public Thickness Padding { get; set; }

		protected override void OnSizeAllocated(double width, double height) { LayoutChildren(0, 0, width, height); }

		public void relayout() { LayoutChildren(0, 0, Width, Height); }

		protected virtual void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in logicalChildren)
			{
				if (child is VisualElement v) v.Layout(new Rectangle(0, 0, width, height));
			}
		}
	}

	public class ElementList<T> : ObservableCollection<T> where T : Element
	{
		readonly Element owner;
		public ElementList(Element owner) { this.owner = owner; }
		protected override void InsertItem(int index, T item) { item.Parent = owner; item.BindingContext = owner.BindingContext; base.InsertItem(index, item); relayout(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); relayout(); }
		void relayout() { if (owner is Layout layout && layout.Width >= 0) layout.relayout(); }
	}

	public abstract class Layout<T> : Layout where T : View
	{
		public IList<T> Children { get; }
		protected Layout() { Children = new ElementList<T>(this); }
		public override IEnumerable<Element> logicalChildren { get { foreach (var child in Children) yield return child; } }
	}

	public class ContentView : Layout
	{
		View content;
		public View Content
		{
			get { return content; }
			set { content = value; if (value != null) { value.Parent = this; if (Width >= 0) value.Layout(new Rectangle(0, 0, Width, Height)); } }
		}
		public override IEnumerable<Element> logicalChildren { get { if (content != null) yield return content; } }
	}

	public enum StackOrientation { Vertical, Horizontal }

	public class StackLayout : Layout<View>
	{
		public StackOrientation Orientation { get; set; }
		/// <summary>
		/// Orientation and Spacing are stored but not used: children always stack vertically with
		/// no gap. A child without HeightRequest gets an even share of the leftover height rather
		/// than its measured size as in Xamarin.Forms. For example, height 100 with requests 30,
		/// none and none gives 30, 35 and 35.
		/// </summary>
		public double Spacing { get; set; } = 6;

		/** Children one under another: each takes the height it asks for, the others share what is left. */
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			var shown = new List<View>(Children).FindAll(c => c.IsVisible);
			double asked = 0;
			int free = 0;
			foreach (var child in shown) { if (child.HeightRequest >= 0) asked += child.HeightRequest; else free++; }
			double share = free > 0 ? Math.Max(0, height - asked) / free : 0;
			double offset = 0;
			foreach (var child in shown)
			{
				double h = child.HeightRequest >= 0 ? child.HeightRequest : share;
				child.Layout(new Rectangle(0, offset, width, h));
				offset += h;
			}
		}
	}

	[Flags]
	public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

	public class AbsoluteLayout : Layout<View>
	{
		public static readonly double AutoSize = -1;
		static readonly BindableProperty boundsProperty = new BindableProperty("LayoutBounds");
		static readonly BindableProperty flagsProperty = new BindableProperty("LayoutFlags");

		public static void SetLayoutBounds(BindableObject view, Rectangle bounds) { view.SetValue(boundsProperty, bounds); }
		public static Rectangle GetLayoutBounds(BindableObject view) { return view.GetValue(boundsProperty) is Rectangle r ? r : new Rectangle(0, 0, AutoSize, AutoSize); }
		public static void SetLayoutFlags(BindableObject view, AbsoluteLayoutFlags flags) { view.SetValue(flagsProperty, flags); }
		public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject view) { return view.GetValue(flagsProperty) is AbsoluteLayoutFlags f ? f : AbsoluteLayoutFlags.None; }

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in Children)
			{
				var b = GetLayoutBounds(child);
				var f = GetLayoutFlags(child);
				// An AutoSize side with no request becomes 0 here, where Xamarin.Forms measures
				// the child instead.
				double w = b.Width == AutoSize ? (child.WidthRequest >= 0 ? child.WidthRequest : 0) : (f.HasFlag(AbsoluteLayoutFlags.WidthProportional) ? b.Width * width : b.Width);
				double h = b.Height == AutoSize ? (child.HeightRequest >= 0 ? child.HeightRequest : 0) : (f.HasFlag(AbsoluteLayoutFlags.HeightProportional) ? b.Height * height : b.Height);
				double cx = f.HasFlag(AbsoluteLayoutFlags.XProportional) ? b.X * (width - w) : b.X;
				double cy = f.HasFlag(AbsoluteLayoutFlags.YProportional) ? b.Y * (height - h) : b.Y;
				child.Layout(new Rectangle(cx, cy, w, h));
			}
		}
	}

	public enum ScrollOrientation { Vertical, Horizontal, Both }

	public class ScrollView : Layout
	{
		View content;
		public ScrollOrientation Orientation { get; set; }
		public double ScrollX { get; private set; }
		public double ScrollY { get; private set; }
		public View Content
		{
			get { return content; }
			set { content = value; if (value != null) { value.Parent = this; layoutContent(); } }
		}
		public override IEnumerable<Element> logicalChildren { get { if (content != null) yield return content; } }

		protected override void LayoutChildren(double x, double y, double width, double height) { layoutContent(); }

		void layoutContent()
		{
			if (content == null || Width < 0) return;
			double w = content.WidthRequest >= 0 ? content.WidthRequest : Width;
			double h = content.HeightRequest >= 0 ? content.HeightRequest : Height;
			content.Layout(new Rectangle(0, 0, w, h));
		}

		/** Scrolls as far as the content reaches. */
		public Task ScrollToAsync(double x, double y, bool animated)
		{
			double w = content == null ? 0 : content.Width, h = content == null ? 0 : content.Height;
			ScrollX = Math.Max(0, Math.Min(x, w - Width));
			ScrollY = Math.Max(0, Math.Min(y, h - Height));
			return Task.CompletedTask;
		}
	}
}
