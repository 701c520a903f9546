// Stand-in for the Xamarin.Forms controls, list view and value types that FXFront uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xamarin.Forms
{
	public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
	public enum TextAlignment { Start, Center, End }

	public class Label : View
	{
		public static readonly BindableProperty TextProperty = new BindableProperty("Text");
		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }
		public TextAlignment VerticalTextAlignment { get; set; }
	}

	public class Button : View
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public string FontFamily { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public Thickness Padding { get; set; }
		public event EventHandler Clicked;
		public void sendClicked() { Clicked?.Invoke(this, EventArgs.Empty); }
	}

	public class BoxView : View
	{
		public Color Color { get; set; }
		public CornerRadius CornerRadius { get; set; }
	}

	public class Frame : ContentView
	{
		public float CornerRadius { get; set; }
		public Color BorderColor { get; set; }
	}

	public class Slider : View
	{
		public double Minimum { get; set; }
		public double Maximum { get; set; } = 1;
		/// <summary>
		/// Value is not clamped to Minimum and Maximum here, unlike Xamarin.Forms, which coerces it
		/// into that range.
		/// </summary>
		public double Value { get; set; }
	}

	public class ProgressBar : View
	{
		public Color ProgressColor { get; set; }
		/// <summary>
		/// Progress is stored as given, unlike Xamarin.Forms, which clamps it to the range 0
		/// through 1.
		/// </summary>
		public double Progress { get; set; }
	}

	public class ActivityIndicator : View
	{
		public bool IsRunning { get; set; }
	}

	public enum Aspect { AspectFit, AspectFill, Fill }

	public class ImageSource
	{
		public string resourceName { get; private set; }
		/// <summary>
		/// Only keeps the resource name, unlike Xamarin.Forms, which returns a stream-backed source
		/// that loads the resource from the calling assembly.
		/// </summary>
		public static ImageSource FromResource(string resource) { return new ImageSource { resourceName = resource }; }
	}

	public class Image : View
	{
		public ImageSource Source { get; set; }
		public Aspect Aspect { get; set; }
	}

	public class DataTemplate
	{
		readonly Type type;
		public DataTemplate(Type type) { this.type = type; }
		public Dictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();

		public object CreateContent()
		{
			var content = (BindableObject)Activator.CreateInstance(type);
			foreach (var pair in Bindings) content.SetBinding(pair.Key, pair.Value);
			return content;
		}
	}

	public class Cell : Element
	{
		public double Height { get; set; } = -1;
		public bool IsEnabled { get; set; } = true;
	}

	public class TextCell : Cell
	{
		public static readonly BindableProperty TextProperty = new BindableProperty("Text");
	}

	public class ViewCell : Cell
	{
		View view;
		public View View { get { return view; } set { view = value; value.Parent = this; value.BindingContext = BindingContext; } }
		public override IEnumerable<Element> logicalChildren { get { if (view != null) yield return view; } }
	}

	public class ItemTappedEventArgs : EventArgs
	{
		public object Group { get; }
		public object Item { get; }
		public ItemTappedEventArgs(object group, object item) { Group = group; Item = item; }
	}

	public class ListView : View
	{
		public bool IsGroupingEnabled { get; set; }
		public BindingBase GroupDisplayBinding { get; set; }
		public DataTemplate GroupHeaderTemplate { get; set; }
		public DataTemplate ItemTemplate { get; set; }
		public bool HasUnevenRows { get; set; }
		public IEnumerable ItemsSource { get; set; }
		public object SelectedItem { get; set; }
		public event EventHandler<ItemTappedEventArgs> ItemTapped;

		/** The cells of the list, in order: (group header or item cell, its item, whether it is a header). */
		public IEnumerable<(Cell cell, object item, bool header)> cells()
		{
			if (ItemsSource == null) yield break;
			foreach (var entry in ItemsSource)
			{
				if (IsGroupingEnabled)
				{
					yield return (makeCell(GroupHeaderTemplate, entry), entry, true);
					foreach (var item in (IEnumerable)entry) yield return (makeCell(ItemTemplate, item), item, false);
				}
				else yield return (makeCell(ItemTemplate, entry), entry, false);
			}
		}

		Cell makeCell(DataTemplate template, object item)
		{
			var cell = (Cell)template.CreateContent();
			cell.Parent = this;
			cell.BindingContext = item;
			return cell;
		}

		/** A tap on an item: selects it and raises ItemTapped. */
		public void tapItem(object group, object item)
		{
			SelectedItem = item;
			ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item));
		}
	}

	public struct LayoutOptions
	{
		/// <summary>
		/// All eight values here are the same default struct, so Start equals Fill and none of them
		/// asks to expand, unlike Xamarin.Forms, where each carries its own alignment and expand
		/// flag.
		/// </summary>
		public static readonly LayoutOptions Start = new LayoutOptions(), Center = new LayoutOptions(), End = new LayoutOptions(), Fill = new LayoutOptions(),
			StartAndExpand = new LayoutOptions(), CenterAndExpand = new LayoutOptions(), EndAndExpand = new LayoutOptions(), FillAndExpand = new LayoutOptions();
	}

	public struct Color
	{
		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }
		public Color(double r, double g, double b, double a) { R = r; G = g; B = b; A = a; }
		public Color(double r, double g, double b) : this(r, g, b, 1) { }
		public static readonly Color Default = new Color(-1, -1, -1, -1);
		public static readonly Color Transparent = new Color(1, 1, 1, 0);
		public static readonly Color White = new Color(1, 1, 1);
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color Gray = new Color(0.5, 0.5, 0.5);
		public static readonly Color LightGray = new Color(0.83, 0.83, 0.83);
		public static readonly Color DarkGray = new Color(0.66, 0.66, 0.66);
		public static readonly Color Yellow = new Color(1, 1, 0);
	}

	public struct Thickness
	{
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }
		public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
		public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
		public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public double HorizontalThickness { get { return Left + Right; } }
		public double VerticalThickness { get { return Top + Bottom; } }
		public static implicit operator Thickness(double uniform) { return new Thickness(uniform); }
	}

	public struct CornerRadius
	{
		public double TopLeft { get; }
		/// <summary>
		/// Keeps a single radius as TopLeft, unlike Xamarin.Forms, whose CornerRadius holds all
		/// four corners and sets each of them from the uniform constructor.
		/// </summary>
		public CornerRadius(double uniform) { TopLeft = uniform; }
		public static implicit operator CornerRadius(double uniform) { return new CornerRadius(uniform); }
	}

	public struct Size
	{
		public double Width { get; set; }
		public double Height { get; set; }
		public Size(double width, double height) { Width = width; Height = height; }
	}

	public struct Point
	{
		public double X { get; set; }
		public double Y { get; set; }
		public Point(double x, double y) { X = x; Y = y; }
	}

	public struct Rectangle
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
		public Rectangle(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
		public double Left { get { return X; } }
		public double Top { get { return Y; } }
		public double Right { get { return X + Width; } }
		public double Bottom { get { return Y + Height; } }
		public Point Location { get { return new Point(X, Y); } }
		public Size Size { get { return new Size(Width, Height); } }
		public bool Contains(double x, double y) { return x >= X && x < X + Width && y >= Y && y < Y + Height; }
	}
}

namespace Xamarin.Forms.PlatformConfiguration
{
	public sealed class iOS : IConfigPlatform { }
	public sealed class Android : IConfigPlatform { }
}

namespace Xamarin.Forms
{
	public interface IConfigPlatform { }
	public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
		TElement Element { get; }
	}
	class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
		public TElement Element { get; }
		public PlatformElementConfiguration(TElement element) { Element = element; }
	}
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
	using FormsElement = Xamarin.Forms.Page;

	/// <summary>
	/// SafeAreaInsets gives zero on every side whatever the platform or device, unlike
	/// Xamarin.Forms, which reports the screen's real insets on iOS.
	/// </summary>
	public static class Page
	{
		/** The safe-area insets: none on a phone that is not an iPhone. */
		public static Thickness SafeAreaInsets(this IPlatformElementConfiguration<iOS, FormsElement> config) { return new Thickness(0); }
	}
}

namespace Xamarin.Forms.Xaml
{
	using System.Linq;
	using System.Reflection;
	using System.Xml.Linq;

	public static class Extensions
	{
		/** Loads the resources of the type's embedded XAML: each OnPlatform entry's value for this platform, under its key. */
		public static Application LoadFromXaml(this Application view, Type callingType)
		{
			var assembly = callingType.GetTypeInfo().Assembly;
			string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(callingType.Name + ".xaml"));
			if (name == null) return view;
			using (var stream = assembly.GetManifestResourceStream(name))
			{
				XNamespace x = "http://schemas.microsoft.com/winfx/2009/xaml";
				foreach (var entry in XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "OnPlatform"))
				{
					var on = entry.Elements().FirstOrDefault(e => (string)e.Attribute("Platform") == Device.RuntimePlatform);
					if (on != null) view.Resources[(string)entry.Attribute(x + "Key")] = (string)on.Attribute("Value");
				}
			}
			return view;
		}
	}
}
