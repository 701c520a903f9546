/*
 * Plays a character's command list frame by frame inside a window, creating a CharacterPlayer and
 * its context lazily on first use. playNextFrame is called repeatedly with a reference frame
 * delay. It gets the next Animator by having the player play one command and rendering the view
 * through a PlayContext, then steps that animator by as many frames as the elapsed time covers.
 * stepForward, stepBackward, rewind and playAll move the player directly, finish or cancel the
 * active animator, and force one redraw by briefly unlocking rendering. A State value tracks
 * initial, playing, paused, done or error, and render only draws while paused, done or unlocked.
 */
namespace FXCore {
	using System.Collections.Generic;
	using CTX = CharacterPlayer.PContext;

	public abstract class CharacterPlayerWindow :
	CharacterWindow, TViewPortScrollable {
		public abstract Mode mode { get; }
		public abstract double solutionFitWidth { get; }
		public abstract double noteFitWidth { get; }
		public double windowFitWidth {
			// Sum of the two abstract widths; for example 600 + 200 gives 800.
			get { return solutionFitWidth + noteFitWidth; }
		}
		public readonly List<Character> inactiveCharacters;
		public readonly Size screenSize;

		public abstract MarkerPane markerPane { get; }
		public abstract __FocusPane playerFocusPane { get; }
		public abstract int pauseFrameCount { get; }
		public abstract double transparencyPerFrame { get; }
		public abstract double movePixelPerFrame { get; }
		public abstract double strokePixelPerFrame { get; }

		/// <summary>
		/// Backing fields for the lazy context and player properties below; they stay null until
		/// first read and are then created once.
		/// </summary>
		private CTX ____chacterPlayerContext = null;
		private CharacterPlayer ____chacterPlayer = null;

		//--- State ---
		//--- public
		public bool initial {
			get { return __state.isInitial; }
		}
		public bool playing {
			get { return __state.isPlaying; }
		}
		public bool paused {
			get { return __state.isPaused; }
		}
		public bool playDone {
			get { return __state.isPlayDone; }
		}
		public bool playError {
			get { return __state.isPlayError; }
		}
		/// <summary>
		/// Starts as Initial and is replaced by playNextFrame, the step methods and setPaused. A
		/// Playing value also carries the animator, frame number and time of the last advanced
		/// frame, which the next playNextFrame call uses to work out how many frames to skip.
		/// </summary>
		private State __state = State.Initial;

		//--- public
		public int progress {
			// Reading progress creates the player, and its context, if neither exists yet.
			get { return __chacterPlayer.progress; }
		}
		public void setPaused() {
			__state = State.Paused;
		}

		public FocusPane focusPane {
			get { return playerFocusPane; }
		}

		//--- End of State ----

		public override List<ViewPane> viewPanes {
			// Update order differs from this list: updateDisplay walks viewPaneUpdateList, so the
			// content pane is updated before the focus and marker panes.
			get { return new List<ViewPane>() {
				focusPane, contentPane, markerPane
			};}
		}
		public override List<ViewPane> viewPaneUpdateList {
			get { return new List<ViewPane>() {
				contentPane, focusPane, markerPane
			};}
		}
		/// <summary>
		/// By default the viewport is an empty rect and setViewPort does nothing and returns false;
		/// the step methods and frame stepping still call it, so overriding it is what makes
		/// playback scroll.
		/// </summary>
		public virtual Rect getViewPort => new Rect(default(Position), default(Size));
		public virtual bool setViewPort(double left, double top, double right, double bottom, Margin margin) {
			return false;
		}

		//--- CharacterPlayer context ---
		private CTX __chacterPlayerContext {
			get {
				// Built once, so the player and the playHead and activeCommand getters all read
				// the same context; it captures characterRootViewModel and inactiveCharacters at
				// first use.
				if (____chacterPlayerContext == null) {
					____chacterPlayerContext = new CTX(this, characterRootViewModel,
						inactiveCharacters);
				}
				return ____chacterPlayerContext;
			}
		}
		private CharacterPlayer __chacterPlayer {
			get {
				if (____chacterPlayer == null) {
					____chacterPlayer = new CharacterPlayer(__chacterPlayerContext);
				}
				return ____chacterPlayer;
			}
		}

		public CharacterPlayerWindow(
			Character character, Character initialPlayScope,
			List<Character> inactiveCharacters,
			Size screenSize) :
		base(character, initialPlayScope, Intent.player) {
				this.inactiveCharacters = inactiveCharacters;
				this.screenSize = screenSize;
		}

		/// <summary>
		/// Subclasses must override this; the base getter hits Assert.AbstractMethod and returns
		/// null.
		/// </summary>
		public virtual ViewModel characterRootViewModel {
			get {
				Assert.AbstractMethod(); return null;
			}
		}

		//--- Animator context ---
		private Animator.Context __animatorContext = null;
		/// <summary>
		/// One shared context for every start, step, run and cancel call; callers clear its dirty
		/// rect with resetDirty before each use, so dirtyRect reflects only that call.
		/// </summary>
		public Animator.Context animatorContext {
			get {
				if (__animatorContext == null) {
					__animatorContext = new Animator.Context(this);
				}
				return __animatorContext;
			}
		}

		//--- Play List ---
		private bool playListReady {
			get { return __chacterPlayer.playListReady; }
		}
		private void buildPlayList() {
			__chacterPlayer.buildPlayList();
		}

		//--- Rendering ---
		private bool __pendingDraw = false;
		/// <summary>
		/// Set whenever a render or an animator step changed the display; it stays set until
		/// resetPendingDraw clears it.
		/// </summary>
		public bool pendingDraw {
			get { return __pendingDraw; }
		}
		public void resetPendingDraw() {
			__pendingDraw = false;
		}

		//--- Animator ---
		private Animator __activeAnimator = null;
		/// <summary>
		/// Clears the previous animator before replacing it, so at most one animator is active;
		/// passing null just clears.
		/// </summary>
		private void resetAnimator(Animator anim) {
			if (__activeAnimator != null) {
				__activeAnimator.clear();
			}
			__activeAnimator = anim;
		}

		private Display.RenderContext __renderContext = null;
		private Display.RenderContext renderContext {
			get {
				if (__renderContext == null) {
					__renderContext = new Display.RenderContext(displayPane);
				}
				return __renderContext;
			}
		}

		/// <summary>
		/// Starts locked, so render draws nothing until playback is paused, done, or a caller
		/// unlocks it.
		/// </summary>
		private bool __renderLoacked = true;
		private bool renderLoacked {
			get { return __renderLoacked; }
		}
		/// <summary>
		/// Returns the previous value so callers can restore it after a forced render.
		/// </summary>
		private bool lockRender(bool rlock) {
			var old = __renderLoacked;
			__renderLoacked = rlock;
			return old;
		}


		public override bool render(DrawContext context) {
			return __render(context);
		}

		private bool __render(DrawContext context) {
			// While locked and playing, frames come from the animator rather than a full redraw,
			// so this returns false and draws nothing.
			if (((paused || playDone) || (!renderLoacked))) {
				updateView();

				var rcontext = renderContext;
				// reset rebinds the reusable context to the current display pane before each pass.
				rcontext.reset(displayPane);
				rcontext.beginRender();
				updateDisplay(rcontext);
				rcontext.endRender();

				__pendingDraw = true;
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Returns true when a frame advanced or playback finished in this call, and false when
		/// finished earlier, failed, or too little time has passed for the next frame.
		/// </summary>
		public bool playNextFrame(long frameRefDelay) {
			if (!playDone && !playError) {
				// Keeps rendering locked for the whole call, so render calls made during playback
				// skip full redraws.
				lockRender(true);

				// On the first call there is no animator yet; if the first command yields none,
				// playback becomes an error rather than done.
				if (initial) {
					Assert.Debug(__activeAnimator == null);

					var anim = nextAnimator;

					if (anim != null) {
						resetAnimator(anim);
					}
					else {
						__state = State.PlayError;
						resetAnimator(null);
					}
				}
				else if (__activeAnimator == null || __activeAnimator.done) {
					var anim = nextAnimator;

					if (anim != null) {
						resetAnimator(anim);
					}
					else {
						__state = State.PlayDone;
						resetAnimator(null);
					}
				}

				bool stat = false;

				if (!playDone && !playError) {
					if (__activeAnimator != null && !__activeAnimator.done) {
						long now = SystemTime.Now;
						int step = 1;

						// While the same animator is still playing, the step count is the elapsed
						// time divided by delay + 0.35, truncated. For example, last frame at
						// 1000, now 1050 and delay 16 give 50 / 16.35 = 3.06, so 3 frames. Less
						// than one delay gives 0, and nothing advances. A newly fetched animator
						// keeps step 1.
						if (this.__state.isPlaying) {
							var anim = this.__state.animator;
							var time = this.__state.time;

							if (anim == __activeAnimator) {
								Assert.Debug(time < now);

								step = (int)(((double)now - (double)time) /
									(frameRefDelay + 0.35));
							}
						}

						if (step >= 1) {
							// Gives null when no live animator exists; both null and false end in
							// the error state.
							var moved = playNextAnimatorFrame(step);

							if (moved == true) {
								__pendingDraw = true;

								// Records the animator's frame and the current time so the next
								// call measures elapsed time from here.
								__state = State.Playing(
									__activeAnimator, __activeAnimator.frameNumber, now);
								stat = true;
							}
							else {
								__state = State.PlayError;
							}
						}
						else {
							stat = false;
						}
					}
					else {
						// A state that is neither done nor error must have a live animator at this
						// point.
						Assert.DebugFalse();
						__state = State.PlayError;
					}
				}
				else {
					// onPlayerDone and onPlayerError run only in the call that entered that state,
					// because later calls return false at the top.
					if (playDone) {
						onPlayerDone();
						stat = true;
					}
					else if (playError) {
						onPlayerError();
					}
				}

				return stat;
			}
			else {
				return false;
			}
		}
		/// <summary>
		/// Moves the player one command ahead directly. An unfinished animator is run to completion
		/// so its effect is applied before the forced redraw, and the state ends Paused, or
		/// PlayDone when the player has finished.
		/// </summary>
		public bool stepForward() {
			bool stat = false;

			if (!playDone && !playError) {
				if (__chacterPlayer.stepForward(__chacterPlayerContext)) {
					if (__activeAnimator != null && !__activeAnimator.done) {
						animatorContext.resetDirty();

						__activeAnimator.run(animatorContext);
					}
					resetAnimator(null);

					// Temporarily unlocks so __render draws, then restores the previous lock.
					var locked = lockRender(false);

					__render(null);

					lockRender(locked);

					if (!__chacterPlayer.finished) {
						__state = State.Paused;
					}
					else {
						__state = State.PlayDone;
					}

					if (playDone) {
						onPlayerDone();
					}

					// Scrolls to the bottom of the content: x from 0 to 20 font sizes, y from 2
					// font sizes above the measured height to 5 below. With font size 10 and
					// height 300 this is (0, 280, 200, 350).
					var fsize = defaultFontStyle.typeSize;
					var msize = measureSize;
					setViewPort(
						0, msize.height - 2 * fsize, fsize * 20, msize.height + 5 * fsize, default(Margin));

					stat = true;
				}
				else {
					// A failed step becomes an error only when the player reports playbackError;
					// otherwise the state is left as it was.
					if (__chacterPlayer.playbackError) {
						__state = State.PlayError;
					}
				}
			}

			return stat;
		}
		/// <summary>
		/// Allowed even after playback is done. An unfinished animator is cancelled rather than
		/// run, and a successful step always leaves the state Paused.
		/// </summary>
		public bool stepBackward() {
			bool stat = false;
			if (!playError) {
				if (__chacterPlayer.stepBackward(__chacterPlayerContext)) {
					if (__activeAnimator != null && !__activeAnimator.done) {
						__activeAnimator.cancel(animatorContext);
					}
					resetAnimator(null);

					var locked = lockRender(false);

					__render(null);

					lockRender(locked);

					__state = State.Paused;

					var fsize = defaultFontStyle.typeSize;
					var msize = measureSize;
					setViewPort(
						0, msize.height - fsize * 2, fsize * 20, msize.height + 5 * fsize, default(Margin));

					stat = true;
				}
				else {
					if (__chacterPlayer.playbackError) {
						__state = State.PlayError;
					}
				}
			}
			return stat;
		}
		/// <summary>
		/// Works like stepBackward, but a failed rewind never changes the state.
		/// </summary>
		public bool rewind() {
			bool stat = false;
			if (!playError) {
				if (__chacterPlayer.rewind(__chacterPlayerContext)) {
					if (__activeAnimator != null && !__activeAnimator.done) {
						__activeAnimator.cancel(animatorContext);
					}
					resetAnimator(null);

					var locked = lockRender(false);

					__render(null);

					lockRender(locked);

					__state = State.Paused;

					var fsize = defaultFontStyle.typeSize;
					var msize = measureSize;
					setViewPort(
						0, msize.height - fsize * 2, fsize * 20, msize.height + 5 * fsize, default(Margin));

					stat = true;
				}
			}
			return stat;
		}
		/// <summary>
		/// Finishes the whole list at once and sets PlayDone directly; onPlayerDone is not called
		/// here.
		/// </summary>
		public bool playAll() {
			bool stat = false;

			if (!playDone && !playError) {
				if (__chacterPlayer.playAll(__chacterPlayerContext)) {
					if (__activeAnimator != null && !__activeAnimator.done) {
						animatorContext.resetDirty();

						__activeAnimator.run(animatorContext);
					}
					resetAnimator(null);

					var locked = lockRender(false);

					__render(null);

					lockRender(locked);

					__state = State.PlayDone;

					var fsize = defaultFontStyle.typeSize;
					var msize = measureSize;
					setViewPort(
						0, msize.height - 2 * fsize, fsize * 20, msize.height + 5 * fsize, default(Margin));

					stat = true;
				}
			}

			return stat;
		}
		private bool renderAll() {
			Assert.TBD(false); return false;
		}
		private bool replay() {
			Assert.TBD(false); return false;
		}
		/// <summary>
		/// Unlocks rendering, clears every focus marker and redraws the final state.
		/// </summary>
		private void onPlayerDone() {
			lockRender(false);
			focusPane.removeAllFocus();

			__render(null);
		}
		/// <summary>
		/// Only unlocks rendering, so later render calls draw the view as it stands.
		/// </summary>
		private void onPlayerError() {
			lockRender(false);
		}

		//--- for PlayDisplay
		public int playHead {
			get { return __chacterPlayerContext.playHead;}
		}
		public CharacterCommand activeCommand {
			get { return __chacterPlayerContext.activeCommand; }
		}

		private Display.PlayContext __pcontext = null;
		private Display.PlayContext playContext {
			get {
				if (__pcontext == null) {
					__pcontext = new Display.PlayContext(this);
				}
				return  __pcontext;
			}
		}

		//--- Animators
		private Animator nextAnimator {
			// Asks the player to play one command and, if that succeeds, renders the whole view
			// through the PlayContext, which captures the animator the display produced. Returns
			// null when the player is finished, has a playback error, play fails, or no animator
			// was produced. The log line reports playHead minus one.
			get {
				if (!__chacterPlayer.finished && !__chacterPlayer.playbackError
				&&  __chacterPlayer.play(__chacterPlayerContext)) {
					updateView();

					var pcontext = playContext;
					pcontext.reset(displayPane);
					pcontext.beginRender();
					updateDisplay(pcontext);
					pcontext.endRender();

					if (pcontext.animator != null) {
						var a = pcontext.animator;
						Logger.player($"nextAnimator: playHead = {__chacterPlayerContext.playHead - 1}, duration = {a.duration}");

						return a;
					}
					else {
						return  null;
					}
				}
				else {
					return null;
				}
			}
		}

		/// <summary>
		/// Returns null when there is no live animator, true when the step succeeded, and false
		/// when it failed.
		/// </summary>
		private bool? playNextAnimatorFrame(int steps) {
			var activeAnimator = __activeAnimator;
			if (activeAnimator != null && !activeAnimator.done) {
				animatorContext.resetDirty();

				// An animator still in its initial state is started before its first step.
				if (activeAnimator.initial) {
					activeAnimator.start(animatorContext);
				}

				if (activeAnimator.step(animatorContext, steps: steps)) {
					// Scrolls to keep the changed area visible. The dirty rect is grown by one
					// font size on each side and two at the bottom, with a one-font-size margin. A
					// rect of (100, 50, 200, 80) with font size 10 becomes (90, 40, 210, 100).
					if (animatorContext.dirtyRect != null) {
						var vp = animatorContext.dirtyRect.Value;
						var fsize = defaultFontStyle.typeSize;

						setViewPort(
							vp.left - fsize, vp.top - fsize,
							vp.right + fsize, vp.bottom + 2 * fsize,
							new Margin(fsize, fsize, fsize, fsize));
					}
					return true;
				}
				else {
					return false;
				}
			}
			else {
				return default(bool?);
			}
		}

		/// <summary>
		/// The code says which state this is. Only Playing fills animator, frameNumber and time;
		/// the static values leave them at null and zero.
		/// </summary>
		public struct State {
			public static readonly State Initial   = new State(Code.initial  );
			public static readonly State Paused    = new State(Code.paused   );
			public static readonly State PlayDone  = new State(Code.playDone );
			public static readonly State PlayError = new State(Code.playError);

			public readonly State.Code code;

			public readonly Animator animator;
			public readonly int frameNumber;
			public readonly long time;

			public static State Playing(
				Animator animator, int frameNumber , long time) {
				return new State(Code.playing, animator, frameNumber, time);
			}

			public bool isInitial {
				get { return code == Code.initial; }
			}
			public bool isPlaying {
				get { return code == Code.playing; }
			}
			public bool isPaused {
				get { return code == Code.paused; }
			}
			public bool isPlayDone {
				get { return code == Code.playDone; }
			}
			public bool isPlayError {
				get { return code == Code.playError; }
			}

			public State(Code code, Animator animator = null, int frameNumber = 0, long time = 0) {
				this.code = code;

				this.animator = animator;
				this.frameNumber = frameNumber;
				this.time = time;
			}
			public enum Code {
				initial, playing, paused, playDone, playError,
			}
		}

		//--- Inner classes ---
		public class __FocusView : FocusView {
			public readonly __FocusPane playerFocusPane;

			public __FocusView(__FocusPane playerFocusPane, Focus focus) : base(
				playerFocusPane, focus, __drawable) {
				this.playerFocusPane = playerFocusPane;
			}

			public override void setTarget (Model t, bool initial = false) {
				// Layout is redone only when the target changes or initial forces it.
				if (target != t ||  initial) {
					target = t;

					// Offset by -0.3 and -0.2 em and sized 0.7 by 0.4 em, both relative to the new
					// target t.
					layoutable.positionSpec = Position.Spec.em(-0.3, -0.2).setSource(t);
					layoutable.sizeSpec = Size.Spec.em(0.7, 0.4).setSource(t);
					layoutable.invalidate();

					invalidateDisplay();
				}
			}

			private static readonly __Drawable __drawable = new  __Drawable();

			private class __Drawable : Drawable {
				public override DrawableDisplay
				createDrawableDisplay(Display.Context dcontext, Displayable target)	{
					// Builds a display only for __FocusView targets; any other target asserts in
					// debug and gets null.
					if (target is __FocusView view) {
						return new ShapeDisplay(dcontext.displayPane,
							ShapeBuilder.roundRectangle(3),
							lineStyle: null,
							fillColor: StyleSpec.Color.whiteTransparent,
							offset: view.contentOffset);
					}
					else {
						Assert.DebugFalse();
						return null;
					}
				}
			}
		}
		/// <summary>
		/// Focus pane whose focus views are all __FocusView, so every focus uses the marker style
		/// above.
		/// </summary>
		public class __FocusPane : FocusPane {
			public readonly CharacterPlayerWindow playerWindow;

			public __FocusPane(CharacterPlayerWindow playerWindow) :
			base(playerWindow) {
				this.playerWindow = playerWindow;
			}

			public override FocusView createFocusView(Focus f) {
				return new __FocusView(this, f);
			}
		}

		public enum Mode {
			fitAll, fitSolution,
		}
	}
}
