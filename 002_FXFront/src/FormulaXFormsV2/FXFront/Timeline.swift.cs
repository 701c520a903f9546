/*
 * Wraps Device.StartTimer to call a listener on the main thread every interval milliseconds until
 * stopped. stop only clears running, and the underlying timer ends at its next tick. A generation
 * counter makes sure that stopping and playing again leaves just one timer delivering ticks.
 */
using System;
using Xamarin.Forms;

namespace FXFront {
    public interface TimelineListener {
        void onTimer(Timeline timeline);
    }

    public class Timeline {
        private readonly long interval;
        private readonly TimelineListener listener;
        /// <summary>
        /// Incremented on each play. A timer callback that captured an older value returns false
        /// and ends.
        /// </summary>
        private int generation;

        public bool running { get; private set; }

        public Timeline(TimelineListener listener, long interval) {
            this.listener = listener;
            this.interval = interval;
        }

        public void play() {
            if (!this.running) {
                int gen = ++this.generation;
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(this.interval), () => {
                    // Stopping and then quickly playing again sets running back to true, so
                    // without the generation check the old timer would keep ticking alongside the
                    // new one.
                    if (this.running && gen == this.generation) {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                            this.listener.onTimer(this);
                        });
                        return true;
                    } else {
                        return false;
                    }
                });

                this.running = true;
            }
        }

        public void stop() {
            this.running = false;
        }
    }
}
