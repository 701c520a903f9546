/*
 * Owns the layer stack for one view window. It holds a lazily built list of root containers, one
 * per view pane, and each container carries a Layer whose zposition orders drawing. draw paints
 * the containers at or below the focus layer first, then the displays parked in the deleted list,
 * then the containers above focus, so removed items can stay visible between those bands. The set,
 * reset, show and hide methods pass style and geometry changes on to the target display.
 * Invalid-region tracking depends on bufferedDisplay, and text measuring is left to a subclass
 * override.
 */
using System;
using System.Collections.Generic;

using static FXCore.StyleSpec;
using CSExtension;

namespace FXCore
{
	public class DisplayPane
	{
        public readonly ViewWindow viewWindow;

        public DisplayPane(ViewWindow viewWindow)
        {
            this.viewWindow = viewWindow;
        }

        ~DisplayPane()
        {
        }

		/// <summary>
		/// Holds displays that were taken out of their tree but are still drawn, in insertion
		/// order. addDeletedDisplay does not check for duplicates.
		/// </summary>
		List<Display> __deletedDisplays = new List<Display>();
		List<Rect> __invalidRegion = new List<Rect>();
		/// <summary>
		/// Five units on each side, exposed as invalidRectSides.
		/// </summary>
		readonly Margin __invalidRectSides = new Margin(5,5,5,5);

		/// <summary>
		/// A fixed set of draw layers: the private constructor stops callers from creating new
		/// ones, and layers are compared by reference. ContentMarker and EditorCursor share
		/// zposition 6.
		/// </summary>
		public class Layer
		{
			public readonly int zposition;
            private Layer(int zposition) { this.zposition = zposition; }

			public static readonly Layer ContentFocus = new Layer (1);
			public static readonly Layer ContentDeleted = new Layer (4);
			public static readonly Layer Content = new Layer (5);
			public static readonly Layer ContentMarker = new Layer (6);

			public static readonly Layer EditorCursor = new Layer (6);


			public static readonly Layer Note = new Layer (8);

		}

		/// <summary>
		/// The top of the display tree for one layer; it starts with an empty 0x0 bound at the
		/// origin.
		/// </summary>
		public class RootContainer : ContainerDisplay
		{
			public readonly Layer layer;

            public RootContainer(DisplayPane displayPane, Layer layer) : base(displayPane)
            {
				this.layer = layer;
                setBound(new Rect(0, 0, 0, 0));
            }

			public int zposition { get { return layer.zposition; } }

		}

        bool cleared
        {
            get
            {
                return __cleared;
            }
        }
        bool __cleared = false;

        void clear()
        {
        }

        int __displayIndex = 0;
        /// <summary>
        /// Each read increments the counter before returning it, so successive reads give 1, 2, 3
        /// and so on, and any read, even one made only to inspect the value, uses up a number.
        /// </summary>
        public int displayIndex { get { __displayIndex++; return __displayIndex; } }

        List<RootContainer> __rootContainers = null;
        public List<RootContainer> rootContainers
        {
            get
            {
                // Built once, on first read, from the window's view panes, with one container per
                // pane, and then cached, so later changes to viewPanes are not picked up.
                if (__rootContainers == null)
                {
                    __rootContainers = viewWindow.viewPanes.Map<ViewPane,RootContainer>((vp) => vp.rootView.rootDisplayContainer(this));
                }
                return __rootContainers;
            }
        }

		RootContainer __contentContainer = null;
		public RootContainer contentContainer
		{
			get
			{
				// List.Find returns null when no container is on the Content layer; in that case
				// the search runs again on every read.
				if (__contentContainer == null)
				{
					__contentContainer = rootContainers.Find((rc) => rc.layer == DisplayPane.Layer.Content);
				}
				return __contentContainer;
			}
		}

		List<RootContainer> __rootContainersBelowFocus;
		public List<RootContainer> rootContainersBelowFocus   // not include deleted items
		{
			get
			{
				if (__rootContainersBelowFocus == null)
				{
					// Among the layers defined here, only ContentFocus (1) passes zposition <= 1,
					// so every other layer ends up in rootContainersAboveFocus.
					__rootContainersBelowFocus = rootContainers.Filter((rc) => rc.zposition <= DisplayPane.Layer.ContentFocus.zposition);
					// List.Sort is not stable, so containers with equal zposition, such as
					// ContentMarker and EditorCursor at 6, may draw in either order.
					__rootContainersBelowFocus.Sort((a, b)=> a.zposition.CompareTo (b.zposition));
				}
				return __rootContainersBelowFocus;
			}
		}

		List<RootContainer> __rootContainersAboveFocus;
		public List<RootContainer> rootContainersAboveFocus   // not include deleted items
		{
			get
			{
				if (__rootContainersAboveFocus == null)
				{
					__rootContainersAboveFocus = rootContainers.Filter((rc) => rc.zposition > DisplayPane.Layer.ContentFocus.zposition);
					__rootContainersAboveFocus.Sort((a, b) => a.zposition.CompareTo(b.zposition));
				}
				return __rootContainersAboveFocus;
			}
		}

		public bool isContentDisplay(Display disp)
		{
			// A reference comparison: true only when the display's root is the cached Content
			// container.
			return (contentContainer == disp.root);
		}


		// deleted items

		public List<Display> deletedDisplays { get { return __deletedDisplays; } }
		public void cleareDeleatedDisplays()
		{
			__deletedDisplays.Clear ();
		}

		/// <summary>
		/// The Root form matches only the display itself, while isDeletedDisplay also matches any
		/// display whose root was parked in the deleted list.
		/// </summary>
		public bool isDeletedDisplayRoot(Display disp) { return __deletedDisplays.Contains (disp); }
		public bool isDeletedDisplay(Display disp) { return __deletedDisplays.Contains (disp.root); }

		public bool isActiveDisplay(Display disp)
		{
			// A display under a deleted root passes the TBD assertion and is then counted as
			// active.
			if (isDeletedDisplay (disp)) {
				Assert.TBD (false);
				return true;
			}
			// Otherwise a display is active only if its root is one of this pane's cached root
			// containers; a root of any other type, or a container from another pane, makes it
			// inactive.
			if (disp.root is DisplayPane.RootContainer) {
				DisplayPane.RootContainer root = disp.root as DisplayPane.RootContainer;
				return rootContainers.Contains (root);
			} else {
				return false;
			}
		}
		public bool isInactiveDisplay(Display disp) { return !isActiveDisplay (disp); }

		public void addDeletedDisplay(Display disp)
		{
			__deletedDisplays.Add (disp);
			// The display's position is reset as soon as it is parked here.
			disp.resetPosition ();
		}

		public bool removeDeletedDisplay (Display disp)
		{
			// Removes the first matching entry; a display that is not in the list trips a debug
			// assertion and the method returns false.
			if (__deletedDisplays.Contains (disp)) {
				__deletedDisplays.Remove (disp);
				return true;
			} else {
		        Assert.DebugFalse ();
				return false;
			}
		}



		// display operations
		//   operates on context display

		public Size measureString(Font font, string _string)
		{
			(double width, double height) = measureString (_string, font.style.typeFace, font.style.typeStyle, font.style.typeSize);
			return new Size (width, height);
		}

		/// <summary>
		/// The base version only flags itself as abstract and returns (0,0); a platform subclass
		/// has to override it to get real text metrics.
		/// </summary>
		public virtual (double width, double height) measureString(string _string, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize)
		{
			Assert.AbstractMethod ();
			return (0,0);
		}



		public void setPosition(Display display ,Position position)
		{
			display.setPosition (position);
		}
		public void setSize(Display display ,Size size)
		{
			display.setSize (size);
		}

		public void setBound(Display display, Rect bound) { display.setBound(bound); }

		public void setTextSize(TextDisplay display, int tsize)
		{
			display.setFontSize (tsize);
		}

		public void setTextColor(TextDisplay display, Color color)
		{
			display.setTextColor (color);
		}

		public void setFillColor(ShapeDisplay display, Color color)
		{
			display.fillColor = color;
		}

		public void setFillColor(PathDisplay display, Color color)
		{
			display.setFillColor (color);
		}

		public void setImage(ImageDisplay display, FXCore.Image image)
		{
			display.setImage (image);
		}

		public void setBackground(Display display, BackgroundStyle bg)
		{
			display.setBackgroundStyle (bg);
		}

		/// <summary>
		/// Passing null clears the style on the display; resetForeground and resetBorder below work
		/// the same way.
		/// </summary>
		public void resetBackground(Display display)
		{
			display.setBackgroundStyle(null);
		}

		public void setForeground(Display display, ForegroundStyle fg)
		{
			display.setForegroundStyle (fg);
		}

		public void resetForeground(Display display)
		{
			display.setForegroundStyle (null);
		}

		public void setBorder(Display display, BorderStyle border)
		{
			display.setBorderStyle (border);
		}

		public void resetBorder(Display display)
		{
			display.setBorderStyle (null);
		}

		public void setTransparency(Display display,  double trasparency)
		{
			display.setTransparencyValue (trasparency);
		}

		/// <summary>
		/// show and hide change only the transparency, 1 for fully visible and 0 for invisible; the
		/// display stays in its tree.
		/// </summary>
		public void show(Display display)
		{
			setTransparency (display, 1);
		}
		public void showAndStroke(Display display)
		{
			show (display);
			// A path is also stroked to 100 percent, so one that an animation left partly stroked
			// appears complete.
			if (display is FXCore.PathDisplay) {
				(display as FXCore.PathDisplay).setStrokeAll ();
			}
		}
		public void hide(Display display)
		{
			setTransparency (display, 0);
		}

		public void setStroke(PathDisplay display, double stroke)
		{
			display.setStrokePortionValue (stroke);
		}


		public bool bufferedDisplay { get { return __bufferedDisplay; } }
		bool __bufferedDisplay = false;
		/// <summary>
		/// __bufferedDisplay is private and is never set here, so tracking stays off and the checks
		/// below take their early exits: isInvalid returns true and the add methods record nothing.
		/// </summary>
		public bool trackInvalidRegion { get { return bufferedDisplay; } }


		public void clearInvalidRegion()
		{
			__invalidRegion.Clear ();
		}
		public bool isInvalid(Rect bound)
		{
			if (trackInvalidRegion == false) { return true; }
			Assert.TBD (false);
			return true;
		}

		public bool isInvalid(Display display){
			if (trackInvalidRegion == false) { return true; }
			Assert.TBD (false);
			return true;
		}

		public void addInvalidRect(Rect rect)
		{
			if (trackInvalidRegion) {
				Assert.TBD (false);
			}
		}

		public Sides invalidRectSides { get { return (Sides)__invalidRectSides; } }

		public void addInvalid(Display display)
		{
			if (trackInvalidRegion) {
				Assert.TBD (false);
			}
		}

		public void draw(DrawContext context)
		{
			// The order matters because later draws paint over earlier ones, so deleted displays
			// appear above the focus layer but beneath content, markers, cursor and notes.
			foreach (RootContainer root in rootContainersBelowFocus) {
				root.draw (context);
			}
			foreach (Display disp in deletedDisplays) {
				disp.draw (context);
			}
			foreach (RootContainer root in rootContainersAboveFocus) {
				root.draw (context);
			}
		}


	}
}
