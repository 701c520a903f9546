/*
 * Defines a base math view that stacks a DrawerView for painting and a TapView for touch over the
 * same full-size area. A model-backed subclass renders through a lazily created ModelWindow.
 * Drawing goes DrawerView.draw, then MathView.draw, then onDraw. Sizing goes measureSize, then
 * refreshFrameRect, which sets WidthRequest and HeightRequest for the parent, and redraw combines
 * resizing with invalidation. The scroll helpers act only when the direct parent is a ScrollView.
 */
using Xamarin.Forms;

namespace FXFront
{
    using FXCore;

	public abstract class MathView : ContentView
    {
		protected abstract void onDraw(DrawContext context, Rect rect);

		public DrawerView drawerView { get; private set; }

		public double widthBound { get; private set; }
		public Padding padding { get; set; }

		/** コンストラクタ */
        protected MathView(double? widthBound = null, Padding? padding = null)
		{
			// Default padding is 10dp left and right and 5dp top and bottom, converted to pixels.
			// The width bound then defaults to the screen width minus the horizontal padding.
			this.padding = padding ?? new Padding (Platform.device.dpToPixel (10), Platform.device.dpToPixel (5), Platform.device.dpToPixel (10), Platform.device.dpToPixel (5));
			this.widthBound = widthBound ?? (Platform.device.screenWidth - this.padding.leftRight);

			var absoluteLayout = new AbsoluteLayout();
			this.drawerView = new DrawerView(this);
			// Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All make both children fill
			// the layout. TapView is added last, so it sits above the drawer.
			AbsoluteLayout.SetLayoutBounds(this.drawerView, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(this.drawerView, AbsoluteLayoutFlags.All);
			absoluteLayout.Children.Add(this.drawerView);

			TapView tapView = new TapView(this);
			AbsoluteLayout.SetLayoutBounds(tapView, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(tapView, AbsoluteLayoutFlags.All);
			absoluteLayout.Children.Add(tapView);

			base.Content = absoluteLayout;
        }

		public virtual void OnDisappearing()
		{
			if (this.drawerView != null)
			{
				this.drawerView.onDisappearing();
			}
		}

		public void draw(DrawContext context, Rect rect)
		{
			this.onDraw(context, rect);
		}

		ScrollView scrollView
		{
			get
			{
				return this.Parent as ScrollView;
			}
		}

		public Rect scrollViewPort 
		{ 
			get
			{
				var scrollView = this.scrollView;
				if (scrollView != null)
				{
					// The viewport is the scroll offset plus the ScrollView's own size. Without a
					// ScrollView parent an empty Rect is returned.
					return new Rect (new Position(scrollView.ScrollX, scrollView.ScrollY), new Size (scrollView.Width, scrollView.Height));
				}
				return new Rect ();
			}

			set
			{
				var scrollView = this.scrollView;
				if (scrollView != null)
				{
					// Only the origin is used, scrolling is always animated, and the ScrollToAsync
					// task is not awaited.
					scrollView.ScrollToAsync (value.left, value.top, true);
				}
			}
		}

		public void setScrollViewPort(Rect vport, bool animated = false)
		{
			var scrollView = this.scrollView;
			if (scrollView == null)
			{
				return;
			}
			Rect orgRect = this.scrollViewPort;
			// Scrolls only when vport is not already fully inside the current viewport, shifting
			// the viewport with makeFitRectLeftBottom.
			if (!orgRect.contains (vport))
			{
				Rect newOrgRect = orgRect.makeFitRectLeftBottom (vport);
				scrollView.ScrollToAsync (newOrgRect.left, newOrgRect.top, animated);
			}
		}

		public virtual Size measureSize
		{
			get
			{
				// Subclasses are expected to override this; the base version returns an empty size
				// after a debug assertion.
				Assert.DebugFalse();
				return new Size ();
			}
		}

		// redraw
		public void redraw()
		{
			// The size is refreshed before invalidating, so the next paint uses the new frame.
			this.refreshFrameRect ();
			if (this.drawerView != null)
			{
				this.drawerView.invalidate ();
			}
		}

		// Modelを作り直すときなどに呼ぶ (要求された成分サイズよりも大きい矩形を、frameに入れておく)
		public virtual Size refreshFrameRect()
		{
			Size contentSize = this.measureSize;
			Size frameSize = contentSize;
			var scrollView = this.scrollView;
			if (scrollView != null)
			{
				// Width is widened to at least the ScrollView's width, but height stays the
				// content height. For example, 200×80 content in a 320-wide ScrollView requests
				// 320×80.
				frameSize.width = System.Math.Max(scrollView.Width, frameSize.width);
			}
			// Viewのサイズを決める
			// WidthRequestとHeightRequestは、親コンテナに判定材料を与えるだけで、HTMLのwidthやheightのように、このサイズを表示させる訳ではない
			this.WidthRequest = frameSize.width;
			this.HeightRequest = frameSize.height;
			this.resetFrameSize(contentSize);
			return contentSize;
		}

		public void resetFrameSize(Size size)
		{
		}

        public virtual void invalidate()
		{
            if (this.drawerView != null)
			{
				this.drawerView.invalidate ();
			}
		}

        public virtual void dispatchTapEvent(Position _position)
		{
		}
	}


	/** モデルを表示するViewクラス */
	public class MathModelView : MathView
	{
		/** モデル (readonlyの方がconst的な扱いがなされて良さそうなのだが・・) */
		public Model model { get; private set; }

		/** デフォルトのフォントサイズ */
		public FXCore.Font.Style defaultFontStyle { get; private set; }
		/** 描画する色 */
		public StyleSpec.Color forgroundColor { get; private set; }

		/** コンストラクタ */
		public MathModelView(Model model, FXCore.Font.Style? fontStyle = null, StyleSpec.Color? forgroundColor = null, double? widthBound = -1, Padding? padding = null)
			: base(widthBound, padding)
		{
			Assert.Debug (model != null);
			this.model = model;
			// The default style is normal serif text at the device's normal font size, truncated
			// to an int.
			this.defaultFontStyle = fontStyle ?? new FXCore.Font.Style(FXCore.Font.TypeFace.textWithSerif, FXCore.Font.TypeStyle.normal, (int)Platform.device.normalFontSize);
			this.forgroundColor = forgroundColor ?? StyleSpec.Color.Black;
		}

		public class __ModelWindow : ModelWindow
		{
			public MathModelView contentViewer { get; private set; }

			public __ModelWindow (MathModelView contentViewer, Model model) : base(model)
			{
				this.contentViewer = contentViewer;
			}

			/// <summary>
			/// The window reads width, font and colour from the owning view on every access instead
			/// of keeping copies.
			/// </summary>
			public override double widthBound { get { return this.contentViewer.widthBound; } }
			public override FXCore.Font.Style defaultFontStyle { get { return this.contentViewer.defaultFontStyle; } }
			public override StyleSpec.Color forgroundColor { get { return this.contentViewer.forgroundColor; } }

			ContentViewPane __contentPane;
			public override ContentViewPane contentPane
			{
				get
				{
					if (__contentPane == null)
					{
						__contentPane = new ContentViewPane(this);
					}
					return __contentPane;
				}
			}
		}

		ModelWindow __contentWindow;
		public virtual ModelWindow contentWindow
		{ 
			get 
			{
				if (__contentWindow == null)
				{
					// Created on first access through the virtual factory, so a subclass can
					// supply its own ModelWindow.
					__contentWindow = createContentWindow ();
				}
				return __contentWindow;
			} 
		}
			
		protected virtual ModelWindow createContentWindow()
		{
			return new __ModelWindow(this, this.model);
		}

		public override Size measureSize
		{
			get
			{
				Size size = this.contentWindow.measureSize;
				// Width is at least widthBound, and height is the content height plus vertical
				// padding. For example, 150×40 content with padding 20/10 and widthBound 300 gives
				// 300×50.
				return new Size(System.Math.Max(this.widthBound, size.width + this.padding.leftRight), size.height + this.padding.topBottom);
			}
		}

		protected override void onDraw(DrawContext context, Rect rect)
		{
			Size size = this.measureSize;
			this.contentWindow.render (context);
		}
	}
}
