/*
 * Plays a math solution as an animation inside a Xamarin.Forms view. A lazily built SolutionWindow
 * does the frame stepping and drawing, and a lazily built Timeline calls playNextFrame every
 * frameDelay milliseconds. After each step the view copies the window's state into its own State.
 * startPlay, pausePlay, resumePlay and stopPlay start and stop the timer, while rewind, playAll
 * and the step methods act on the window directly and leave the view paused or done. speedLevel
 * becomes a speed ratio that scales the per-frame rates the window reads back. Size changes,
 * progress, taps and the end of playback are reported to the owning SolutionPage.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FXCore;
using Font = FXCore.Font;
using Size = FXCore.Size;

namespace FXFront {

    public class MathSolutionView : MathView, TimelineListener {
        /// <summary>
        /// Components are fractions between 0 and 1, as the Xamarin.Forms Color constructor
        /// expects.
        /// </summary>
        public static readonly Color backgroundColor = new Color(0.23529411764705882, 0.39215686274509803, 0.3137254901960784);

        /// <summary>
        /// View-level playback state. initial can only move to playing through startPlay, and
        /// playDone and playError are set only after the SolutionWindow reports them.
        /// </summary>
        private enum State {
            initial,
            playing,
            paused,
            playDone,
            playError
        }

        private readonly SolutionPage solutionPage;

        private readonly Problem problem;
        private readonly Problem.SolutionInfo solutionInfo;
        private readonly Character mainCharacter;
        private readonly List<Character> inactiveCharacters;
        private readonly SolutionWindow.PresentationSize presentationSize;
        /// <summary>
        /// Copied into the SolutionWindow Trait. When false, the ViewerPane adds the framed problem
        /// text above the characters.
        /// </summary>
        private readonly bool isPartialPlay;

        /// <summary>
        /// Backing field for solutionWindow. It stays null until that property is first read.
        /// </summary>
        private SolutionWindow __solutionWindow = null;

        private State state = State.initial;
        /// <summary>
        /// Interval in milliseconds for the Timeline. It changes only through resetTimeLine, which
        /// also replaces the Timeline, because a Timeline's interval cannot change.
        /// </summary>
        public int frameDelay { get; private set; } = 20;
        /// <summary>
        /// The default level 3 maps to a speedRatio of 1.0, so the per-frame rates start at their
        /// base values.
        /// </summary>
        public int speedLevel { get; private set; } = 3;

        /// <summary>
        /// Only stores its arguments. The SolutionWindow and the Timeline are not built until first
        /// use, so the constructor does no layout or timer work.
        /// </summary>
        public MathSolutionView(SolutionPage solutionPage,
                Problem problem, Problem.SolutionInfo solutionInfo,
                Character mainCharacter, List<Character> inactiveCharacters,
                SolutionWindow.PresentationSize presentationSize,
                bool isPartialPlay) : base(null, new Padding(0, 0, 0, 0)) {
            this.solutionPage = solutionPage;

            this.problem = problem;
            this.solutionInfo = solutionInfo;
            this.mainCharacter = mainCharacter;
            this.inactiveCharacters = inactiveCharacters;

            this.presentationSize = presentationSize;
            this.isPartialPlay = isPartialPlay;

            this.BackgroundColor = backgroundColor;
        }

        /// <summary>
        /// Builds the window on first access. The font is the device's normal solutionPlayFontSize
        /// and the screen size is the landscape size. The solution info is taken from
        /// solutionPage.solutionInfo.
        /// </summary>
        private SolutionWindow solutionWindow {
            get {
                if (__solutionWindow == null) {
                    var tr = new SolutionWindow.Trait(
                            new FXCore.Font.Style(
                                FXCore.Font.TypeFace.textWithSerif, FXCore.Font.TypeStyle.normal,
                                (int)Platform.device.solutionPlayFontSize),
                            StyleSpec.Color.White, presentationSize, 
                            isPartialPlay,
                            Platform.formFactor.landscapeSize);
                    __solutionWindow = new SolutionWindow(this, 
                                solutionPage.solutionInfo, mainCharacter, inactiveCharacters, tr);
                }
                return __solutionWindow;
            }
        }

        public CharacterPlayerWindow.Mode mode { get => solutionPage.mode; }
        public double solutionFitWidth { get => solutionPage.solutionFitWidth; }
        public double noteFitWidth { get => solutionPage.noteFitWidth; }
        /// <summary>
        /// Width of the solution and note columns together; for example 600 + 200 gives 800.
        /// </summary>
        public double windowFitWidth { get => solutionFitWidth + noteFitWidth; }


        /// <summary>
        /// Takes the window's measured size plus padding, but never less than widthBound wide or
        /// the page's height tall. For example, a 500x300 window with zero padding, widthBound 700
        /// and page height 900 measures 700x900, so the view always fills the page.
        /// </summary>
        public override Size measureSize {
            get {
                var size = solutionWindow.measureSize;
                return new Size(Math.Max(this.widthBound, size.width + this.padding.leftRight),
                                Math.Max(this.solutionPage.Height, size.height + this.padding.topBottom));
            }
        }

        /// <summary>
        /// Pushes the measured size into WidthRequest and HeightRequest, then lets the page react
        /// to the new content size.
        /// </summary>
        public override Size refreshFrameRect() {
            Size size = measureSize;
            this.WidthRequest = size.width;
            this.HeightRequest = size.height;
            solutionPage.applyContentSizeChange(size);
            return size;
        }

        /// <summary>
        /// resetPendingDraw runs after the display pane has drawn. This is what ends the frame
        /// skipping in playNextFrame, which waits while a draw is still pending.
        /// </summary>
        protected override void onDraw(DrawContext context, Rect rect) {
            var size = measureSize;
            solutionWindow.render(context);
            solutionWindow.displayPane.draw(context);
            solutionWindow.resetPendingDraw();
        }


        //
        // Player Part
        //

        public bool isInitial => state == State.initial;
        public bool isPlaying => state == State.playing;
        public bool isPaused => state == State.paused;
        public bool isPlayDone => state == State.playDone;
        public bool isPlayError => state == State.playError;

        /// <summary>
        /// Comes straight from the window. invalidate forwards it to the page.
        /// </summary>
        public int progress { get => solutionWindow.progress; }
        private int playHead { get => solutionWindow.playHead; }
        private CharacterCommand activeCommand { get => solutionWindow.activeCommand; }


        /// <summary>
        /// Backing field for timeline. resetTimeLine replaces it, and onTimer compares ticks
        /// against it.
        /// </summary>
        private Timeline __timeline = null;

        private Timeline timeline {
            get {
                if (__timeline == null) {
                    __timeline = new Timeline(this, frameDelay);
                }
                return __timeline;
            }
        }


        /// <summary>
        /// Ticks from a Timeline that resetTimeLine has replaced may still be queued on the main
        /// thread. The identity check drops them, so only the current Timeline advances frames.
        /// </summary>
        public void onTimer(Timeline tline) {
            if (tline == __timeline) {
                playNextFrame();
            }
        }

        /// <summary>
        /// Does nothing when the delay is unchanged. Otherwise it stops the old Timeline, makes a
        /// new one with the new interval, and restarts it only if the old one was running. Reading
        /// timeline.running also creates the first Timeline if there is none yet.
        /// </summary>
        private void resetTimeLine(int fdelay) {
            if (frameDelay != fdelay) {
                bool prev = timeline.running;
                if (prev) {
                    __timeline.stop();
                }

                frameDelay = fdelay;
                __timeline = new Timeline(this, fdelay);

                if (prev) {
                    __timeline.play();
                }
            }
        }


        /// <summary>
        /// Timeline.play does nothing while already running, so calling this on every frame never
        /// stacks extra timers.
        /// </summary>
        private void requestPlayNextFrame() {
            timeline.play();
        }

        public void setFrameDelay(int delay) {
            resetTimeLine(delay);
        }

        /// <summary>
        /// Advances the animation by one timer tick. If the previous frame has not been drawn yet,
        /// it only requests a redraw and keeps the timer going. Otherwise it steps the window with
        /// frameRefDelay and copies the window's new state into the view.
        /// </summary>
        private void playNextFrame() {
            if (solutionWindow.pendingDraw) {
                // to process touch event in case that the last frame gets long.
                Logger.player($"Skip frame: solutionWindow.pendingDraw");
                invalidate();
                requestPlayNextFrame();
                return;
            }

            // Pausing stops frame advance even if a tick is already queued.
            if (!isPaused) {
                if (solutionWindow.initial || solutionWindow.playing || solutionWindow.paused) {
                    bool resetTimer = solutionWindow.playNextFrame(frameRefDelay);
                    if (solutionWindow.playing) {
                        state = State.playing;
                    } else if (solutionWindow.playDone) {
                        state = State.playDone;
                        onPlayDone();
                    } else if (solutionWindow.playError) {
                        state = State.playError;
                        onPlayError();
                    } else {
                        Assert.DebugFalse();
                        state = State.playError;
                        onPlayError();
                    }

                    // Redraws only when the window both asks for it and has something pending,
                    // which avoids a relayout on every tick.
                    if (resetTimer && solutionWindow.pendingDraw) {
                        invalidate();
                    }

                    // Only the playing state keeps the timer alive. For done and error, onPlayDone
                    // and onPlayError have already stopped it.
                    if (isPlaying) {
                        requestPlayNextFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Works only from initial. Any running Timeline is stopped first so that play() is not
        /// skipped and registers a fresh timer generation.
        /// </summary>
        public bool startPlay() {
            if (isInitial) {
                if (timeline.running) {
                    timeline.stop();
                }
                timeline.play();
                state = State.playing;

                return true;
            }
            return false;
        }

        private void pauseTimer() {
            if (timeline.running) {
                timeline.stop();
            }
        }

        /// <summary>
        /// Restarts the timer only when the view state is playing and the timer has stopped.
        /// </summary>
        private void resumeTimer() {
            if (isPlaying && !timeline.running) {
                timeline.play();
            }
        }

        /// <summary>
        /// Works only while playing. Besides stopping the timer, it tells the window it is paused.
        /// </summary>
        public bool pausePlay() {
            if (isPlaying) {
                if (timeline.running) {
                    timeline.stop();
                }
                state = State.paused;

                solutionWindow.setPaused();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Works only while paused. It restarts the timer and returns true.
        /// </summary>
        public bool resumePlay() {
            if (isPaused) {
                requestPlayNextFrame();
                state = State.playing;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like pausePlay, it stops the timer and sets the view to paused, but it does not call
        /// solutionWindow.setPaused.
        /// </summary>
        public bool stopPlay() {
            if (isPlaying) {
                if (timeline.running) {
                    timeline.stop();
                }
                state = State.paused;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Allowed when paused or done. It returns false only when the view is in the error state,
        /// whether or not anything was rewound.
        /// </summary>
        public bool rewind() {
            if (isPaused || isPlayDone) {
                if (!isPlayError) {
                    var refresh = solutionWindow.rewind();

                    updateStatePaused();

                    if (refresh && solutionWindow.pendingDraw) {
                        invalidate();
                    }
                }
            }
            return !isPlayError;
        }

        /// <summary>
        /// Jumps to the end in one call. It is allowed only while paused and neither done nor
        /// failed, and the resulting state is mapped through updateStatePaused.
        /// </summary>
        public bool playAll() {
            if (isPaused && !isPlayDone && !isPlayError) {
                var refresh = solutionWindow.playAll();

                updateStatePaused();

                if (refresh && solutionWindow.pendingDraw) {
                    invalidate();
                }
            }

            return !isPlayError;
        }

        /// <summary>
        /// Maps the window state after a manual step. A window that is playing or paused leaves the
        /// view paused, so the timer is not restarted. A done or failed window triggers the same
        /// handlers as timed playback.
        /// </summary>
        private void updateStatePaused() {
            if (solutionWindow.playing || solutionWindow.paused) {
                state = State.paused;
            } else if (solutionWindow.playDone) {
                state = State.playDone;
                onPlayDone();
            } else if (solutionWindow.playError) {
                state = State.playError;
                onPlayError();
            } else {
                Assert.DebugFalse();
                state = State.playError;
            }
        }

        /// <summary>
        /// Also allowed before playback starts, while the window is still initial. Afterwards the
        /// view is paused, not initial, so startPlay will no longer apply.
        /// </summary>
        public bool stepForward() {
            if (isPaused || solutionWindow.initial) {
                var refresh = solutionWindow.stepForward();
                updateStatePaused();

                if (refresh && solutionWindow.pendingDraw) {
                    invalidate();
                }
            }
            return !isPlayError;
        }

        /// <summary>
        /// Allowed when the window has finished or the view is paused, so the user can step back
        /// from the end.
        /// </summary>
        public bool stepBackward() {
            if (solutionWindow.playDone || isPaused) {
                var refresh = solutionWindow.stepBackward();
                updateStatePaused();
                if (isPlaying) {
                    state = State.paused;
                }

                if (refresh && solutionWindow.pendingDraw) {
                    invalidate();
                }
            }
            return !isPlayError;
        }

        private void onPlayDone() {
            pauseTimer();
            solutionPage.onPlayDone();
        }

        private void onPlayError() {
            pauseTimer();
            solutionPage.onPlayError();
        }

        /// <summary>
        /// Truncated to an int. For example, ratio 0.25 gives 48 frames, 0.66 gives 18 (from
        /// 18.18), and 2.5 gives 4 (from 4.8).
        /// </summary>
        public int pauseFrameCount { get => (int)(12 / speedRatio); }
        /// <summary>
        /// Scales linearly with speed. For example, ratio 1.5 gives 0.525 per frame.
        /// </summary>
        public double transparencyPerFrame { get => 0.35 * speedRatio; }
        public double movePixelPerFrame { get => 2.0 * speedRatio; }
        public double strokePixelPerFrame { get => 1.5 * speedRatio; }

        /// <summary>
        /// Maps levels 0 to 6 to ratios from 0.25 up to 3.0. Any other level asserts in debug
        /// builds and plays at 1.0.
        /// </summary>
        private double speedRatio {
            get {
                switch (speedLevel) {
                    case 0:
                        return 0.25;
                    case 1:
                        return 0.5;
                    case 2:
                        return 0.66;
                    case 3:
                        return 1.0;
                    case 4:
                        return 1.5;
                    case 5:
                        return 2.5;
                    case 6:
                        return 3.0;
                    default:
                        Assert.DebugFalse();
                        return 1.0;
                }
            }
        }

        /// <summary>
        /// Reference delay passed to the window on each frame, truncated toward zero. For example,
        /// with frameDelay 20, ratio 0.66 gives 30 (from 30.3) and ratio 2.5 gives 8.
        /// </summary>
        private Int64 frameRefDelay { get => (Int64)(frameDelay / speedRatio); }


        //
        // MathView
        //

        public override void invalidate() {
            // Reports progress first, then resizes the view before the base redraw, so the redraw
            // uses the new content size.
            solutionPage.onProgress(progress);

            refreshFrameRect();
            base.invalidate();
        }

        //
        // ScrollView
        //

        public override void dispatchTapEvent(Position _position) {
            // The tap position is ignored, and every tap is forwarded to the page.
            solutionPage.onTap();
       }
    }
}
