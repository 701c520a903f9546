/*
 * Abstract timer whose subclasses supply the doRun, doStop, doPause and doResume hooks. This base
 * keeps the state and changes it only when the matching hook returns true. A subclass calls
 * dispatchHandler when its delay elapses, and the handler runs only while the timer is running and
 * still holds a handler. callAfter builds a one-shot timer whose Handler stops the timer before
 * running the action. clear stops the timer and drops the handler, so later dispatches reach
 * nothing.
 */
using System;
using CSExtension;

namespace FXCore
{
    public abstract class Timer
    {
        /// <summary>
        /// Set by the constructor and reset to null by clear; dispatchHandler checks it before each
        /// call.
        /// </summary>
        TTimerHandler __handler = null;
        public readonly int delayMsec;

        public enum State
        {
            initial,
            stopped,
            paused,
            running,
        }

        /// <summary>
        /// Makes clear idempotent: the stop and the handler release happen only on the first call.
        /// </summary>
        bool __cleared = false;
        Timer.State __state = State.initial;

        #region platform dependent code
        public class Handler : TTimerHandler
        {
            Action<Timer> handler;

            public Handler(Action<Timer> handler)
            {
                this.handler = handler;
            }
            // st TTimerHandler
            public void onTimer(Timer timer)
            {
                // Stopping first leaves the timer out of the running state, so the action may call
                // run again to re-arm it. run refuses while the timer is still running.
                timer.stop();
                this.handler(timer);
            }
            // en TTimerHandler
        }

        /// <summary>
        /// Calls after.
        /// </summary>
        /// <param name="msec">Msec.</param>
        /// <param name="handler">Handler.</param>
        public static Timer callAfter(int msec, Action<Timer> handler)
        {
            // The Handler wrapper makes the timer fire once. The returned timer lets the caller
            // stop or clear it before it fires.
            Timer timer = Platform.timer(new Handler(handler), msec);
            timer.run();
            return timer;
        }

        public TTimerHandler handler
        {
            get
            {
                return this.__handler;
            }
        }

        public Timer(TTimerHandler handler, int delayMsec)
        {
            this.__handler = handler;
            this.delayMsec = delayMsec;
        }

        protected bool cleared
        {
            get
            {
                return this.__cleared;
            }
        }

        public virtual void clear()
        {
            if (!this.__cleared)
            {
                this.stop();
                this.__handler = null;
                this.__cleared = true;
            }
        }

        abstract protected bool doRun();
        abstract protected bool doStop();
        abstract protected bool doPause();
        abstract protected bool doResume();

        public State state
        {
            get
            {
                return this.__state;
            }
        }

        public bool initial
        {
            get
            {
                return this.__state == State.initial;
            }
        }
        public bool running
        {
            get
            {
                return this.__state == State.running;
            }
        }
        public bool paused
        {
            get
            {
                return this.__state == State.paused;
            }
        }
        public bool stopped
        {
            get
            {
                return this.__state == State.stopped;
            }
        }

        /// <summary>
        /// Run this timer. If and only if this timer can be transited from its current state to the running state, the transition occurs and true is returned. Otherwise, nothing done and false is returned.
        /// </summary>
        /// <returns><c>true</c>, if run was doned, <c>false</c> otherwise.</returns>
        public bool run()
        {
            // Allowed from initial, stopped or paused; a running timer returns false without
            // calling doRun.
            if (!this.running)
            {
                if (this.doRun())
                {
                    this.__state = State.running;
                    return true;
                }
                else return false;
            }
            else return false;
        }

        public bool pause()
        {
            // Only a running timer is paused; in any other state nothing happens and true is
            // returned.
            if (this.running)
            {
                if (this.doPause())
                {
                    this.__state = State.paused;
                    return true;
                }
                else return false;
            }
            else return true;
        }

        public bool resume()
        {
            // Every non-running state, including initial and stopped, goes through doResume; an
            // already running timer returns true.
            if (!this.running)
            {
                if (this.doResume())
                {
                    this.__state = State.running;
                    return true;
                }
                else return false;
            }
            else return true;
        }

        public bool stop()
        {
            // As with pause, a timer that is not running is left as is and reports true.
            if (this.running)
            {
                if (this.doStop())
                {
                    this.__state = State.stopped;
                    return true;
                }
                else return false;
            }
            else return true;
        }

        public void refresh()
        {
        }

        // should be called by implemenator (for inheritance from FXCore)
        protected void dispatchHandler()
        {
            // After stop, pause or clear, calls from the subclass reach no handler.
            if (this.running && this.handler != null)
            {
                this.handler.onTimer(this);
            }
        }
        // en platform dependent code
        #endregion
    }
}
