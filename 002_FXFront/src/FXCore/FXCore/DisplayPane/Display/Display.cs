/*
 * Models one node of a pane's display tree. Each node keeps an optional position relative to its
 * parent, a size, optional background, foreground and border styles, a 0..255 transparency and the
 * rectangle it was last drawn in. Its absolute position is worked out lazily from the parent chain
 * and cached, and a change of position clears that cache down the subtree. Drawing clips to the
 * absolute bound, paints background, content, then border or foreground, and while updates are
 * locked it may reuse an offscreen bitmap. The nested Context types accept bound, text, colour and
 * image changes only between beginRender and endRender: RenderContext applies them straight to the
 * pane, while PlayContext turns them into per-display animators that are combined and scheduled
 * after rendering.
 */
using System;
using System.Collections.Generic;
using CSExtension;

using Command = System.String;

using Font = FXCore.Font;
using LineStyle = FXCore.StyleSpec.LineStyle;

namespace FXCore
{
	////////////////////////////////////////////////////////////////
	//
	//	Display
	//
	public partial class Display : Tree<Display, int>
	{
		public readonly DisplayPane displayPane ;
		public readonly int index;

		bool           __cleared = false;

		///////////////////
		//	Display
		//
		public Display(DisplayPane displayPane)
		{
			this.displayPane = displayPane;
			// Taken from the pane's displayIndex at construction; nothing here changes it
			// afterwards.
			this.index = displayPane.displayIndex;
			this.hidden = false;
		}
		~Display()
		{
			clear();
		}
		bool cleared { get { return __cleared ; } }

		void clear()
		{
		}

		////////////////////
		//
				View			__view	=	null ;
		/// <summary>
		/// Assigning a view tagged lockPlayerDisplay turns update locking on; clearing or replacing
		/// the view leaves it on, and only unlockUpdate turns it off.
		/// </summary>
		public	View	view { get { return __view ; } set { __view = value ; if (__view != null && __view.hasTag(View.Tag.lockPlayerDisplay)) { __updateLocked = true ; } } }

		public Display parentDisplay  { get  { return this.parent ; } }

		bool __isDeleted = false ;

		protected override void attachParent(Display _parent)
		{
			// A display that is a root of the pane's deleted set leaves that set when it gets a
			// parent again.
			if (displayPane.isDeletedDisplayRoot(this))	{ displayPane.removeDeletedDisplay(this) ; }

			base.attachParent(_parent);
			// The parent chain has changed, so any cached absolute position for this subtree is
			// stale.
			invalidateAbsolutePosition() ;

			if (displayPane.isActiveDisplay(this)) { updatePositionOnActive() ; }
		}

		protected override void detachParent()
		{
			base.detachParent();
		}

		/////////////////////
		//
		public void updatePositionOnActive()
		{
			// A display with no relative position takes one from the rectangle it was last drawn
			// in. Children are visited only if a position now exists, so a subtree under an
			// unplaced, undrawn node is left as it is.
			if (!position.HasValue)
			{
				if(drawnRect.HasValue) { setAbsoluteBound(drawnRect.Value) ; }
			}
			if (position.HasValue)
			{
				foreach (Display d in childList) { d.updatePositionOnActive() ; }
			}
		}

		//////////////////////////
		//
		public bool isDeleted => __isDeleted ;
		/// <summary>
		/// Marks the whole subtree as deleted and releases each node's offscreen bitmap; calling it
		/// a second time on the same node trips the debug assertion.
		/// </summary>
		public void deleted()
		{
			Assert.Debug(!__isDeleted) ;
			__isDeleted = true ;

			if (__offscreenBitmap != null) { __offscreenBitmap.deleted() ; __offscreenBitmap = null ; }

			foreach (Display d in childList) { d.deleted() ; }
		}


		///////////////
		//
		bool __animationActive = false ;

		public bool animationActive => __animationActive ;
		/// <summary>
		/// The flag only records that an animator holds this display; each start must be paired
		/// with one end or one cancel, as the assertions check.
		/// </summary>
		public void startAnimation(DisplayAnimator animator)
		{
			Assert.Debug(!__animationActive) ;
			__animationActive = true ;
		}
		public void endAnimation(DisplayAnimator animator)
		{
			Assert.Debug(__animationActive) ;
			__animationActive = false ;
		}
		public void cancelAnimation(DisplayAnimator animator)
		{
			Assert.Debug(__animationActive) ;
			__animationActive = false ;
		}
		/// <summary>
		/// True when this node or any descendant is animating; drawThis checks it before building a
		/// cached bitmap.
		/// </summary>
		public bool animationActiveTree
		{
			get
			{
				if (animationActive) { return true ; }
				foreach (Display c in childList) { if (c.animationActiveTree) { return true ; } }
				return false ;
			}
		}

		/////////////////
		//
		bool		__updateLocked	=	false ;
		public bool updateLocked => __updateLocked ;
		public void lockUpdate() { __updateLocked = true ; }
		/// <summary>
		/// Dropping the bitmap reference makes the next draw paint the subtree directly again.
		/// </summary>
		public void unlockUpdate() { __updateLocked = false ; __offscreenBitmap = null ; }

		/////////////
		//
		Position? __position = null ;
		public Position? position { get { return __position ; } }
		public bool invalidPosition => !__position.HasValue ;

		public void resetPosition() { if (__position.HasValue) { __position = null ; invalidateAbsolutePosition() ; } }
		/// <summary>
		/// Assigning the first position does not clear cached absolute positions; only changing an
		/// existing one does, and that clears the cache for the whole subtree.
		/// </summary>
		public virtual void setPosition(Position pos)
		{
			if (__position.HasValue) 
			{
				if (__position.Value != pos) { __position = pos  ; invalidateAbsolutePosition() ; }
			}
			else
			{
				__position = pos ;
			}
		}

		////////////
		//
		Size __size = Size.zero ;
		public	Size size { get { return __size ; } set { setSize(value) ; } }

		public virtual void setSize(Size sz) { __size = sz ; }

		////////////
		//
		public Rect? boundRect
		{
			get
			{
				// Null until a relative position exists, even if the display has been drawn.
				if (position.HasValue) { return new Rect(position.Value,size) ; }
				return null ;
			}
		}
		public void setBound(Rect rect)
		{
			setPosition(rect.position) ;
			setSize(rect.size) ;
		}

		/////////////
		//
		Position? __absolutePosition = null ;

		public void invalidateAbsolutePosition()
		{
			// The recursion stops at a node whose cache is already empty and does not visit its
			// children.
			if (__absolutePosition.HasValue)
			{
				__absolutePosition = null ;
				foreach (Display c in childList) { c.invalidateAbsolutePosition() ; }
			}
		}
		public Position? absolutePosition
		{
			get
			{
				// The cached value is the parent's absolute position plus this node's position, or
				// the position itself for a root. Example: a parent at absolute (100,50) with a
				// child at position (20,30) gives (120,80). Nothing is cached while this node has
				// no position or the parent's absolute position is unknown.
				if (!__absolutePosition.HasValue)
				{
					if (position is Position pos)
					{
						if (parentDisplay is Display pd)
						{
							if (pd.absolutePosition is Position app) { __absolutePosition = app + pos ; }
						}
						else
						{
							__absolutePosition = pos ;
						}
					}
				}
				if (__absolutePosition.HasValue) { return new Position(__absolutePosition.Value) ; }
				// This fallback is not cached, so it follows later changes to drawnRect.
				if (drawn) { return drawnRect.Value.position ; }
				return null ;
			}
		}
		public Rect? absoluteBound
		{
			get
			{
				if (absolutePosition is Position pos) { return new Rect(pos, size) ; }
				return null ;
			}
		}
		/// <summary>
		/// Converts an absolute rectangle into parent-relative coordinates. Example: absolute
		/// (150,90) under a parent at (100,50) stores position (50,40). If the parent has no
		/// absolute position, neither position nor size changes.
		/// </summary>
		public void setAbsoluteBound(Rect rect)
		{
			if (parentDisplay != null)
			{
				if (parentDisplay.absolutePosition is Position ppos)
				{
					setPosition(rect.position - ppos) ;
					size = rect.size ;
				}
				else
				{
					Assert.DebugFalse() ;
				}
			}
			else
			{
				setPosition(rect.position) ;
				size = rect.size ;
			}
		}

		/// <summary>
		/// Gives the offset of another display from this one, using both absolute positions; it is
		/// null if either is unknown.
		/// </summary>
		public Position? positionOf(Display display)
		{
			if (absolutePosition is Position top)
			{
				if (display.absolutePosition is Position pos)
				{
					return pos - top ;
				}
			}
			return null ;
		}

		/// <summary>
		/// Fills in missing positions across the subtree from the last drawn rectangles. A parent
		/// is handled before its children, so each child converts against its parent's newly set
		/// position.
		/// </summary>
		private void synchDrawnBound()
		{
			if (!position.HasValue) 
			{
				if(drawnRect.HasValue) 
				{ 
					Rect asrect = drawnRect.Value ;
					setAbsoluteBound(asrect) ;
				}
			}

			foreach (Display c in childList) { c.synchDrawnBound() ; }
		}

		///////////////////
		//	background
		//
		BackgroundStyle __backgroundStyle = null ;

		public BackgroundStyle backgroundStyle => __backgroundStyle ;

		public void setBackgroundStyle(BackgroundStyle bgStyle) 
		{
			__backgroundStyle = bgStyle ;
			// Queues this display for repainting by the pane.
			displayPane.addInvalid(this) ;
		}

		/// <summary>
		/// Each render path of the style is drawn at the absolute top-left corner in the style's
		/// single colour.
		/// </summary>
		public void drawBackground(DrawContext context) 
		{ 
			if (absolutePosition is Position pos)
			{
				if (__backgroundStyle != null) 
				{
					foreach (var renderPath in __backgroundStyle.renderPaths) 
					{ 
						context.drawPath(pos.x,pos.y,renderPath,null,__backgroundStyle.color) ; 
					}
				}
			}
			else
			{
				Assert.DebugFalse() ;
			}
		}

		///////////////////
		//	foreground
		//
		ForegroundStyle __foregroundStyle = null ;

		public ForegroundStyle foregroundStyle => __foregroundStyle ;

		public void setForegroundStyle(ForegroundStyle fgStyle)
		{
			__foregroundStyle = fgStyle ;
			displayPane.addInvalid(this) ;
		}

		public void drawForeground(DrawContext context) 
		{ 
			if (absolutePosition is Position pos)
			{
				if (__foregroundStyle != null) 
				{
					foreach (var renderPath in __foregroundStyle.renderPaths) 
					{ 
						context.drawPath(pos.x,pos.y,renderPath,null,__foregroundStyle.color) ; 
					}
				}
			}
			else
			{
				Assert.DebugFalse() ;
			}
		}

		///////////////////
		//	border
		//
		BorderStyle __borderStyle = null ;

		public BorderStyle borderStyle => __borderStyle ;

		public void setBorderStyle(BorderStyle bdStyle) { __borderStyle = bdStyle ; displayPane.addInvalid(this) ; }

		public void drawBorder(DrawContext context)
		{
			if (absolutePosition is Position pos)
			{
				if (__borderStyle != null) { __borderStyle.draw(context,pos) ; }
			}
			else
			{
				Assert.DebugFalse() ;
			}
		}

		//////////////////
		//

		int __transparency = 255 ;

		public int transparency => __transparency ;
		public bool transparent => (transparency == 0) ;
		public bool shown => (__transparency >= 255) ;

		/// <summary>
		/// Maps a fraction to the range 0..255 by truncation: 0.5 gives 127, values of 1 or more
		/// give 255, and negative values give 0. shown holds only at 255 and transparent only at 0.
		/// </summary>
		public virtual void setTransparencyValue(double t) { __transparency = Math.Max(0,(int)(Math.Min(255.0*t,255.0))) ; }

		//////////////////
		//
		public bool hidden { get ; set ; }

		Rect? __drawnRect = null ;
		
		public Rect? drawnRect 
		{
			get 
			{
				return __drawnRect ; 
			} 
			set 
			{
				// The setter cannot clear the drawn rectangle; passing null fails the debug
				// assertion.
				Assert.Debug(value.HasValue) ;
				__drawnRect = value.Value ;
			} 
		}

		public bool drawn => __drawnRect.HasValue ;
		public bool notDrawn => !drawn ;

		////////////
		//
		public bool needToDraw(DrawContext context) { return !hidden && !transparent && (!displayPane.bufferedDisplay || displayPane.isInvalid(this)) ; }

		public void draw(DrawContext context) 
		{
			// Nothing happens while the absolute position is unknown. Otherwise painting needs the
			// bound to meet the clip and needToDraw to allow it. Background comes first, then the
			// content via drawThis, then the border, or the foreground only when there is no
			// border. The drawn rectangle is recorded whether or not anything was painted.
			if (absoluteBound is Rect rect)
			{
				Rect ar = absoluteBound.Value ;
				if (context.intersectCliptRect(ar.left,ar.top,ar.right,ar.bottom) && needToDraw(context))
				{
					if (__backgroundStyle != null) { drawBackground(context) ; }

					drawThis(context) ;

					if (__borderStyle != null) { drawBorder(context) ; }
					else if (__foregroundStyle != null) { drawForeground(context) ; }
				}
				else
				{
					Assert.Break() ;
				}
				__drawnRect = ar ;
				Assert.Debug(__drawnRect.HasValue) ;
			}
		}

		/////////////
		//
		protected virtual void drawThis(DrawContext context) 
		{
			// While updates are locked and nothing in the subtree animates, the first draw renders
			// drawSelf into an offscreen context sized to the absolute bound. Later draws blit
			// that bitmap until unlockUpdate or an ancestor walk below drops it.
			if (updateLocked && __offscreenBitmap == null && !animationActiveTree && absoluteBound is Rect br) 
			{
				OffScreenDrawContext osc = context.createOffScreenContext(br);
				drawSelf(osc) ;
				__offscreenBitmap = osc.bitmapDrawable ;
			}
			if (__offscreenBitmap != null && absoluteBound is Rect dr) { context.drawBitmap(dr.x,dr.y,__offscreenBitmap) ; } 
			else { drawSelf(context) ; }
		}
		/// <summary>
		/// Subclasses must override this; the base version only asserts.
		/// </summary>
		protected virtual void drawSelf(DrawContext context) { Assert.AbstractMethod() ; }

		public void clearOffscreenBitmapOnDiryDescendent()
		{
			// Every ancestor's cached bitmap can contain this display's pixels, so each one from
			// here up to the root is deleted.
			Display ancestor = this ;
			while (ancestor != null)
			{
				if (ancestor.__offscreenBitmap != null) { ancestor.__offscreenBitmap.deleted() ; ancestor.__offscreenBitmap = null ; }
				ancestor = ancestor.parentDisplay ;
			}
		}

		BitmapDrawable __offscreenBitmap = null ;

		/////////////
		public void showAndStroke(DisplayPane dpane)
		{
			// Children are visited before the node itself.
			foreach (Display ch in childList) { ch.showAndStroke(displayPane) ; }
			showAndStrokeSelf(dpane) ;
		}
		protected virtual void showAndStrokeSelf(DisplayPane dpane) { } 

		//////////////////
		//
		public Display copy 
		{
			get 
			{ 
				// Makes a deep copy: cloneSelf copies this node, each child is copied the same way
				// and attached, and the child's relative position is carried over. The top copy
				// gets no parent and no position.
				Display d = copyNode ;
                foreach (Display c in childList)
				{ 
					Display cc = c.copy ; 
					d.addChild(cc) ; 
					if (c.position is Position pos) { cc.setPosition(pos) ; }
				}
				return d ;
			}
		}
		public Display copyNode => cloneSelf() ;
		public virtual Display cloneSelf() { Assert.AbstractMethod() ; return this ; }

		public virtual Display initClone(Display clone)
		{
			// Copies size, background and border styles and the drawn rectangle. Foreground style,
			// transparency, hidden, view and position are not copied.
			clone.size = size ;
			clone.__backgroundStyle = __backgroundStyle ;
			clone.__borderStyle = __borderStyle ;
			clone.__drawnRect = __drawnRect ;

			return clone ;
		}
	}
	///////////////////////////////

	public partial class Display
    {
		public class Context 
		{ 
			/// <summary>
			/// The state moves from initial to rendering to renderingDone, and reset returns it to
			/// initial.
			/// </summary>
			public enum State { initial, rendering, renderingDone } ; 
			public readonly DisplayPane displayPane ;

			State __state = State.initial ;

			public Context (DisplayPane displayPane) { this.displayPane = displayPane ; }

			public bool rendering => (__state == State.rendering) ;
			public bool renderingDone => (__state == State.renderingDone) ;

			public void reset(DisplayPane dpane)
			{
				Assert.Debug(dpane == displayPane) ;
				__state = State.initial ;
			}

			public virtual void beginRender()
			{
				Assert.Debug(__state == State.initial) ;   
				// The hook runs before the state becomes rendering, so setters called from
				// onBeginRender would fail their check.
				onBeginRender() ;
				__state = State.rendering ;
			}
			protected virtual void onBeginRender() { ; }

			public virtual void endRender()
			{
				Assert.Debug(rendering) ; 
				// The hook runs while the state is still rendering, so setters still work inside
				// onEndRender.
				onEndRender() ;
				__state = State.renderingDone ;
			}
			protected virtual void onEndRender() { ; }

			public (double,double) measureString(string _string,Font.TypeFace typeFace,Font.TypeStyle typeStyle,int fsize) => displayPane.measureString(_string,typeFace,typeStyle,fsize) ;

			/// <summary>
			/// Outside rendering this changes nothing and only trips a debug assertion; the text,
			/// colour and image setters below also skip values equal to the current ones.
			/// </summary>
			public void setBound(Display display,Rect bound) { if (rendering) { onSetBound(display,bound) ; } else { Assert.DebugFalse() ; } }
			protected virtual void onSetBound(Display display,Rect bound) { Assert.AbstractMethod() ; }

			public void setTextSize(TextDisplay display,int tsize) { if (rendering) { if (display.fontSize != tsize) { onSetTextSize(display,tsize) ; } } else { Assert.DebugFalse() ; } }
			public void setTextColor(TextDisplay display,StyleSpec.Color color) { if (rendering) { if (display.color != color) { onSetTextColor(display,color) ; } } else { Assert.DebugFalse() ; } }
			public void setFillColor(ShapeDisplay display,StyleSpec.Color color) 
			{ 
				if (rendering) { if (color != display.fillColor) { onSetFillColor(display,color) ; } }
				else { Assert.DebugFalse() ; } 
			}
			public void setFillColor(PathDisplay display,StyleSpec.Color color) 
			{ 
				if (rendering) { if (color != display.fillColor) { onSetFillColor(display,color) ; } }
				else { Assert.DebugFalse() ; } 
			}
			public void setImage(ImageDisplay display,Image image) { if (rendering) { if (image != display.image) { onSetImage(display,image) ; } } else { Assert.DebugFalse() ; } }

			protected virtual void onSetTextSize(TextDisplay display,int tsize) { Assert.AbstractMethod() ; }
			protected virtual void onSetTextColor(TextDisplay display,StyleSpec.Color color) { Assert.AbstractMethod() ; }
			protected virtual void onSetFillColor(ShapeDisplay display,StyleSpec.Color color) { Assert.AbstractMethod() ; }
			protected virtual void onSetFillColor(PathDisplay display,StyleSpec.Color color) { Assert.AbstractMethod() ; }
			protected virtual void onSetImage(ImageDisplay display,Image image) { Assert.AbstractMethod() ; }
		}

		/// <summary>
		/// Applies every change directly to the pane. When rendering ends, each root container is
		/// shown and stroked, then the pane's deleted displays are cleared.
		/// </summary>
		public class RenderContext : Display.Context
		{
			public RenderContext(DisplayPane displayPane) : base(displayPane) { ; }

			protected override void onBeginRender() { ; }
			protected override void onEndRender() 
			{
				foreach (DisplayPane.RootContainer r in displayPane.rootContainers) { r.showAndStroke(displayPane) ; }
				displayPane.cleareDeleatedDisplays() ;
			}
			protected override void onSetBound(Display display,Rect bound) { displayPane.setBound(display,bound) ; }
			protected override void onSetTextSize(TextDisplay display,int tsize) { displayPane.setTextSize(display,tsize) ; }
			protected override void onSetTextColor(TextDisplay display,StyleSpec.Color color) { displayPane.setTextColor(display,color) ; }
			protected override void onSetFillColor(ShapeDisplay display,StyleSpec.Color color) { displayPane.setFillColor(display,color) ; }
			protected override void onSetFillColor(PathDisplay display,StyleSpec.Color color) { displayPane.setFillColor(display,color) ; }
			protected override void onSetImage(ImageDisplay display,Image image) { displayPane.setImage(display,image) ; }
		}

		///	Animation Version
		public class PlayContext : Display.Context
		{
			public readonly CharacterPlayerWindow playerWindow ;


			/// <summary>
			/// Holds one animator per display touched during this render, created on first use by
			/// getAnimator and discarded by clear at beginRender.
			/// </summary>
			Dictionary<Display,DisplayAnimator> __displayAnimators = new Dictionary<Display,DisplayAnimator>() ;

			Animator __animator = null ;

			public PlayContext(CharacterPlayerWindow playerWindow) : base(playerWindow.displayPane) { this.playerWindow = playerWindow ; }

			void clear()
			{
				foreach (DisplayAnimator a in __displayAnimators.Values) { a.clear() ; }
				__displayAnimators.Clear() ;
				if (__animator != null) { __animator.clear() ; }
				__animator = null ;

				// Deleted displays left over from the previous render are released here as well.
				displayPane.cleareDeleatedDisplays() ;
			}

			public DisplayAnimator getAnimator(Display disp) 
			{ 
				if (__displayAnimators.ContainsKey(disp)) { return __displayAnimators[disp] ; }
				else
				{
					DisplayAnimator animator = DisplayAnimator.apply(disp) ;
					__displayAnimators[disp] = animator ;
					return animator ;
				}
			}

			public Animator animator 
			{
				get 
				{ 
					// Built on first read once rendering is done and at least one display has an
					// animator; with no animators the value stays null.
					if (__animator == null && __displayAnimators.Count > 0)
					{
						if (renderingDone) { __animator = buildAnimator() ; }
						else { Assert.DebugFalse() ; }
					}
					return __animator ;
				}
			}

			Animator buildAnimator()
			{
				if (__animator == null && renderingDone)
				{

					var animators = new List<DisplayAnimator>() ;
					// Only animators that have transformers count. None gives a PauseAnimator, one
					// is used as it is, and several run together. Example: three animators, one of
					// them without transformers, give a ParallelAnimator over the other two.
					foreach (DisplayAnimator a in __displayAnimators.Values) { if (a.tranformers.NonEmpty()) { animators.Add(a) ; } }

					Animator animator = null ;

					if (animators.IsEmpty()) { animator = new PauseAnimator() ; }
					else if (animators.Count == 1) { animator = animators.Head() ; }
					else { animator = new ParallelAnimator(animators.Map(a => (Animator)a)) ; }
					Assert.Debug(animator != null) ;
					// The result is scheduled on the player window's animator context before it is
					// returned.
					animator.schedule(playerWindow.animatorContext) ;
					return animator ;

				}
				else { Assert.DebugFalse() ; return null ; }
			}

			protected override void onBeginRender() { clear() ; }
			protected override void onEndRender() 
			{
				foreach (DisplayPane.RootContainer r in displayPane.rootContainers)
				{
					foreach (Display d in r.descendents)
					{
						// Drawables that appear under the roots for the first time get a show
						// transition.
						if (!d.drawn && d is DrawableDisplay) { getAnimator(d).show() ; }
					}
				}

				// The pane's set is copied into a list because the loop below removes entries from
				// it.
				var deletedDisplays = new List<Display>(displayPane.deletedDisplays) ;
				Assert.Debug(deletedDisplays.ForAll(d => d.parent == null)) ;
				foreach (Display c in deletedDisplays)
				{
					// In deleted subtrees, drawables that were on screen or already have an
					// animator get a hide transition.
					foreach (Display d in c.descendents)	{ if (d is DrawableDisplay) { if (d.drawn || (__displayAnimators.TryGetValue(d, out DisplayAnimator anim) && anim != null)) { getAnimator(d).hide() ; } } }
				}
				// This runs after the hide pass, so a subtree whose drawables just got hide
				// animators counts as animated and stays in the deleted set, taking positions from
				// drawn rectangles where missing. A subtree with nothing to animate is removed
				// from the set and marked deleted.
				foreach (Display c in deletedDisplays)
				{
					List<Display> descendents = c.descendents.Map(d => d) ;
					if (descendents.Exists(d => __displayAnimators.ContainsKey(d)))
					{
						if (descendents.Exists(d => !d.position.HasValue)) { c.synchDrawnBound() ; }
					}
					else 
					{
						if (displayPane.removeDeletedDisplay(c)) { c.deleted() ; }
					}
				}

				foreach (DisplayPane.RootContainer r in displayPane.rootContainers)
				{
					// Active roots with unpositioned nodes also take their positions from drawn
					// rectangles.
					if (r.descendents.Exists(d => !d.position.HasValue)) { Logger.player("PlayContext::onEndRender: synchDrawBound called on active dispaly") ; r.synchDrawnBound() ; }
				}
			}
			protected override void onSetBound(Display display,Rect bound) 
			{ 
				// A display already on screen, meaning drawn or positioned, is animated towards
				// the new bound. A new display, or one whose animator declines the transform, gets
				// the bound at once.
				if (display.drawn || display.position.HasValue) 
				{
					if (!getAnimator(display).transform(bound)) { displayPane.setBound(display,bound) ; }
				}
				else { displayPane.setBound(display,bound) ; }
			}
			protected override void onSetTextSize(TextDisplay display,int tsize)
			{ 
				// Text size is animated for displays already on screen; colours and images below
				// are always applied at once.
				if (display.drawn || display.position.HasValue) { getAnimator(display).setTextSize(tsize) ; } else { displayPane.setTextSize(display,tsize) ; }
			}
			protected override void onSetTextColor(TextDisplay display,StyleSpec.Color color) { displayPane.setTextColor(display,color) ; }
			protected override void onSetFillColor(ShapeDisplay display,StyleSpec.Color color) { displayPane.setFillColor(display,color) ; }
			protected override void onSetFillColor(PathDisplay display,StyleSpec.Color color) { displayPane.setFillColor(display,color) ; }
			protected override void onSetImage(ImageDisplay display,Image image) { displayPane.setImage(display,image) ; }

			public bool addCopyTransition(Display target,Rect targetBoundRect,Display source)
			{
				bool done = false ;
				if (target.parentDisplay != null && target.parentDisplay.positionOf(source) is Position srcPosition)
				{
					setBound(target,new Rect(srcPosition,targetBoundRect.size)) ;
					setBound(target,targetBoundRect) ;
					done = true ;
				}
				return done ;
			}
			public bool addMergeTransition(Display target,Display source)
			{
				bool done = false ;
				Assert.Debug(displayPane.isContentDisplay(target)) ;
				if (target.absoluteBound is Rect targetBoundRect)
				{
					if (displayPane.isDeletedDisplay(source))
					{
						if (source.drawnRect is Rect sDrawnRect)
						{
							if (source.parentDisplay is Display sp) { sp.removeChild(source) ; source.setBound(sDrawnRect) ; }
							setBound(source,Rect.ofCenter(targetBoundRect.center,source.size)) ;
							done = true ;
						}
					}
					else
					{
						if (source.drawnRect is Rect sDrawnRect)
						{
							Display sourceCopy = source.copy  ;
							displayPane.addDeletedDisplay(sourceCopy) ; 
							sourceCopy.setBound(sDrawnRect) ;
							setBound(sourceCopy,Rect.ofCenter(targetBoundRect.center,sDrawnRect.size)) ;
							done = true ;
						}
					}
				}
				return done ;
			}
		}
	}
}
