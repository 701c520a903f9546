// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the activity that loads the application,
// renderers and their registration. The host (stubs/Host) plays the platform's part: it creates the
// registered renderer for each view it meets and hands the view to it.
using System;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }
		public static Android.Content.Context Context { get; private set; }

		public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
		{
			Context = activity;
			Device.RuntimePlatform = Device.Android;
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : Attribute
	{
		public Type Handler { get; }
		public Type Target { get; }
		public ExportRendererAttribute(Type handler, Type target) { Handler = handler; Target = target; }
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public TElement OldElement { get; }
		public TElement NewElement { get; }
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
	}

	/** What the host holds of a renderer: its element and its native view. */
	public interface IVisualElementRenderer
	{
		VisualElement element { get; }
		global::Android.Views.View nativeView { get; }
		void setElement(VisualElement element);
	}

	public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
		where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(global::Android.Content.Context context) : base(context) { }

		public TView Element { get; private set; }
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control) { Control = control; }
		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

		public VisualElement element { get { return Element; } }
		public global::Android.Views.View nativeView { get { return Control; } }

		public void setElement(VisualElement element)
		{
			var old = Element;
			Element = (TView)element;
			OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
		}
	}

	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		/** The application that the activity shows (the host reads it). */
		public static Application application { get; private set; }

		protected void LoadApplication(Application app)
		{
			application = app;
			app.sendStart();
		}
	}
}
