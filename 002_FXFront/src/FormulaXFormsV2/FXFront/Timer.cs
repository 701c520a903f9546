/*
 * FXCore.Timer implemented on a Timeline. The Timeline is created on the first run with delayMsec,
 * and each tick dispatches the base handler unless the timer has been cleared. Pause is the same
 * as stop, and resume replays the existing Timeline. After clear, run, stop and resume assert in
 * debug builds and return false.
 */
using Xamarin.Forms;
using FXCore;

namespace FXFront {
    public class Timer : FXCore.Timer, TimelineListener {
        /// <summary>
        /// Null until the first doRun. clear resets it to null.
        /// </summary>
        private Timeline timeline = null;

  
        public Timer(TTimerHandler handler, int msec) : base(handler, msec) {
        }

        /// <summary>
        /// Stops and drops the Timeline before the base clear, and does nothing if already cleared.
        /// </summary>
        public override void clear() {
            if (!cleared) {
                if (timeline != null) {
                    timeline.stop();
                    timeline = null;
                }

                base.clear();
            }
        }

        /// <summary>
        /// Reuses any existing Timeline. Its play does nothing if it is already running.
        /// </summary>
        override protected bool doRun() {
            if (!cleared) {
                if (timeline == null) {
                    timeline = new Timeline(this, delayMsec);
                }
                timeline.play();
                return true;
            }
            Assert.DebugFalse();
            return false;

        }

        /// <summary>
        /// Returns false when the timer never ran, because there is no Timeline to stop.
        /// </summary>
        override protected bool doStop() {
            if (!cleared) {
                if (timeline != null) {
                    timeline.stop();
                    return true;
                }
                return false;
            }
            Assert.DebugFalse();
            return false;
        }

        override protected bool doPause() {
            return doStop();
        }

        /// <summary>
        /// Returns false if doRun was never called, because there is no Timeline to replay.
        /// </summary>
        override protected bool doResume() {
            if (!cleared) {
                if (timeline != null) {
                    timeline.play();
                    return true;
                }
                return false;
            }
            Assert.DebugFalse();
            return false;
        }

        /// <summary>
        /// The cleared check drops ticks that were already queued on the main thread before clear
        /// ran.
        /// </summary>
        public void onTimer(Timeline timeline) {
            if (!cleared) {
                dispatchHandler();
            }
        }
    }
}
