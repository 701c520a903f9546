/*
 * Drives frame-based drawing animations as a tree of animators. A ParallelAnimator fans each call
 * out to its children, and CommandAnimator leaves advance an integer frame time and call execute
 * to draw. Callers schedule a tree first so every node has a duration, then start it, and then
 * step it frame by frame, run it straight to the end, or cancel it. A shared Context passes the
 * player window's per-frame rates down and gathers the union of the rects the leaves dirtied.
 * TimeMapper subclasses turn a time within a Durable's duration into an eased proportion in [0,1].
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using CSExtension;

namespace FXCore {
    /// <summary>
    /// TimeMapper
    /// ==========
    /// TimeMapper defines the easing proportion function used to
    /// control the animation frame rate. A TimeMapper maps the time
    /// elapsed relative to the duration of its Durable onto a [0,1]
    /// proportion. The easing functions available are linear,
    /// ease-in, ease-out and ease-in-ease-out.
    /// </summary>
    public abstract class TimeMapper {
        /// <summary>
        /// Supplies the duration that mapTimeRatio divides by; it stays null until given through
        /// the constructor or setDurable.
        /// </summary>
        Durable __durable;

        public TimeMapper(Durable durable = null) {
            __durable = durable;
        }

        public void setDurable(Durable dur) {
            __durable = dur;
        }

        public abstract double mapTimeRatio(double t);

        /// <summary>
        /// Returns 0 when no Durable is attached. Assert.Debug only counts the failed check and
        /// does not stop execution.
        /// </summary>
        public double getDuration {
            get {
                Assert.Debug(__durable != null);
                return (double) (__durable?.getDuration ?? 0);
            }
        }

        /// <summary>
        /// Clamps the ratio into [0,1]. Each easing helper below clamps the same way first, so
        /// times past the duration map to 1 and negative times map to 0.
        /// </summary>
        public static double linearRatio(double r) {
            return Math.Max(0, Math.Min(1, r));
        }

        /// <summary>
        /// Quadratic start: r = 0.5 gives 0.25.
        /// </summary>
        public static double easeInRatio(double r) {
            double t = Math.Max(0, Math.Min(1, r));
            return t * t;
        }

        /// <summary>
        /// Quadratic slow-down that mirrors easeInRatio: r = 0.5 gives 0.5 * 1.5 = 0.75.
        /// </summary>
        public static double easeOutRatio(double r) {
            double t = Math.Max(0, Math.Min(1, r));
            return t * (2 - t);
        }

        /// <summary>
        /// Doubles the clamped ratio to split the curve at its midpoint. The first half is ease-in
        /// scaled by 0.5, and the second half is a mirrored ease-out. For r = 0.25, t = 0.5 and the
        /// result is 0.125; for r = 0.75, t = 1.5, s = 0.5 and the result is 0.5 * (2 - 0.25) =
        /// 0.875.
        /// </summary>
        public static double easeInEaseOutRatio(double r) {
            double t = 2 * Math.Max(0, Math.Min(1, r));
            if (t <= 1)
                return 0.5 * t * t;
            double s = 2 - t;
            return 0.5 * (2 - s * s);
        }
    }

    public class LinearMapper : TimeMapper {
        public LinearMapper(Durable durable = null) : base(durable) {
        }

        /// <summary>
        /// Divides the elapsed time by the Durable's duration before clamping, so t = 5 against a
        /// duration of 20 gives 0.25.
        /// </summary>
        public override double mapTimeRatio(double t) {
            return TimeMapper.linearRatio(t / getDuration);
        }
    }

    /// <summary>
    /// This mapper and the two below have only the parameterless constructor, so their Durable must
    /// be attached with setDurable before mapTimeRatio is called.
    /// </summary>
    public class EaseInMapper : TimeMapper {
        public override double mapTimeRatio(double t) {
            return TimeMapper.easeInRatio(t / getDuration);
        }
    }

    public class EaseOutMapper : TimeMapper {
        public override double mapTimeRatio(double t) {
            return TimeMapper.easeOutRatio(t / getDuration);
        }
    }

    public class EaseInEaseOutMapper : TimeMapper {
        public override double mapTimeRatio(double t) {
            return TimeMapper.easeInEaseOutRatio(t / getDuration);
        }
    }

    /// <summary>
    /// Animator
    /// ========
    /// An Animator is a node in a tree of animators. A ParallelAnimator
    /// runs a group of child animators side by side; CommandAnimators
    /// are the leaves that execute the actual drawing commands.
    ///
    /// Every animator is in one of three states:
    ///
    /// Initial state   -  before the first step
    /// Running state   -  stepping, not yet done
    /// Done state      -  time has reached the duration
    ///
    /// Animators are scheduled to compute their durations, then
    /// started, stepped, run to the end or cancelled. Stepping
    /// advances the time by a number of frames; running advances
    /// the time straight to the end.
    /// </summary>
    public abstract class Animator : Tree<Animator, int> {
        /// <summary>
        /// Set once by clear and never reset; overrides test it so that a tree is not cleared
        /// twice.
        /// </summary>
        bool __cleared;
        public abstract bool initial { get; }
        public abstract bool running { get; }
        public abstract bool done { get; }
        public abstract int duration { get; }

        /// <summary>
        /// schedule and scheduleFit return the resulting duration, or null when scheduling fails.
        /// step returns whether it did any work.
        /// </summary>
        public abstract int? schedule(Context context);
        public abstract int? scheduleFit(Context context, int fitDuration);
        public abstract void start(Context context);
        public abstract bool step(Context context, int steps);
        public abstract void run(Context context);
        public abstract void cancel(Context context);

        protected Animator() {}

        /// <summary>
        /// Context
        /// -------
        /// A Context gives animators access to the frame rates of the
        /// player window and collects the dirty rect that the
        /// animators touched while drawing.
        /// </summary>
        public class Context {
            public readonly CharacterPlayerWindow playerWindow;

            public Context(CharacterPlayerWindow playerWindow) {
                this.playerWindow = playerWindow;
            }

            /// <summary>
            /// These read the player window each time they are accessed, so they reflect its
            /// current settings.
            /// </summary>
            public int pauseFrameCount => playerWindow.pauseFrameCount;
            public double transparencyPerFrame => playerWindow.transparencyPerFrame;
            public double movePixelPerFrame => playerWindow.movePixelPerFrame;
            public double strokePixelPerFrame => playerWindow.strokePixelPerFrame;

            /// <summary>
            /// Null means nothing has been drawn since the last resetDirty.
            /// </summary>
            public Rect? dirtyRect { get; private set; }

            public bool dirty { get { return dirtyRect != null; } }

            public void resetDirty() {
                dirtyRect = null;
            }

            /// <summary>
            /// Grows the dirty rect to the union of the old rect and the new edges: old (0,0,10,10)
            /// plus (5,-2,20,8) gives (0,-2,20,10). The first call after resetDirty takes the edges
            /// as given.
            /// </summary>
            public void addDirtyRect(double left, double top, double right, double bottom) {
                if (dirtyRect.HasValue) {
                    Rect u = dirtyRect.Value;
                    dirtyRect = new Rect(Math.Min(left, u.left), Math.Min(top, u.top),
                                         Math.Max(right, u.right), Math.Max(bottom, u.bottom));
                }
                else
                    dirtyRect = new Rect(left, top, right, bottom);
            }
        }

        public Animator parentAnimator => parent;

        public bool cleared {
            get { return __cleared; }
        }

        public virtual void clear() {
            if (!__cleared) {
                __cleared = true;
            }
        }

        /// <summary>
        /// Stops at the first child whose schedule returns null, which leaves later children
        /// unscheduled. Returns true when there are no children.
        /// </summary>
        public bool scheduleChidren(Context context) {
            bool scheduled = true;
            foreach (Animator child in childList)
                if (child.schedule(context) == null) {
                    scheduled = false;
                    break;
                }
            return scheduled;
        }

        int __time;

        public int time {
            get { return __time; }
        }

        /// <summary>
        /// Adds t frames but clamps at duration, so an animator with duration 10 at time 8,
        /// advanced by 5, ends at 10. Once done it returns false and changes nothing. Because done
        /// is decided by the subclass, a ParallelAnimator relies on its own flag here.
        /// </summary>
        public bool advanceTime(int t = 1) {
            if (!done) {
                Assert.Debug(t > 0);
                __time = Math.Min(duration, __time + t);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passing the whole duration reaches the end from any time at or above 0, because
        /// advanceTime clamps the result.
        /// </summary>
        public bool advanceTimeToEnd() {
            return advanceTime(duration);
        }

        public int frameNumber {
            get { return time; }
        }

        public virtual bool explicitVisual {
            get { return false; }
        }

        /// <summary>
        /// By default there is no extra animator to run before or after this one; overrides may
        /// return one.
        /// </summary>
        public virtual Animator beforeRun(Context context) {
            return null;
        }

        public virtual Animator afterRun(Context context) {
            return null;
        }
    }

    public class ParallelAnimator : Animator {
        /// <summary>
        /// __done latches true, and the first step clears __initial.
        /// </summary>
        bool __done;
        bool __initial = true;
        int __duration;

        public ParallelAnimator(List<Animator> subAnimators) {
            addChilds(subAnimators);
        }

        public override void clear() {
            if (!cleared) {
                foreach (Animator a in childList)
                    a.clear();
                removeChildren();
                base.clear();
            }
        }

        public override bool initial => __initial;
        public override bool running => !initial && !done;

        /// <summary>
        /// Also reports done once the child list is empty, for instance after clear has removed the
        /// children.
        /// </summary>
        public override bool done {
            get {
                if (!__done && childEmpty)
                    __done = true;
                return __done;
            }
        }

        public override int duration {
            get {
                return __duration;
            }
        }

        /// <summary>
        /// The duration is the longest child duration, so children of 3, 7 and 5 frames give 7.
        /// Only schedule and scheduleFit recompute it, so it stays 0 until one of them has run.
        /// </summary>
        int resetDuration() {
            int v = 0;
            foreach (Animator a in childList)
                v = Math.Max(v, a.duration);
            __duration = v;
            return duration;
        }

        public override bool explicitVisual {
            get {
                return childList.Exists(a => a.explicitVisual);
            }
        }

        /// <summary>
        /// When any child is explicitly visual, every child schedules itself and keeps its own
        /// length. Otherwise all children are forced to a fixed length of 3 frames.
        /// </summary>
        public override int? schedule(Context context) {
            if (explicitVisual) {
                if (scheduleChidren(context))
                    return resetDuration();
                else
                    return null;
            }
            else {
                Logger.player("Non explicitVisual and fitting schedule to 1");
                return scheduleFit(context, 3);
            }
        }

        /// <summary>
        /// Gives every child the same length and returns null as soon as one child fails.
        /// </summary>
        public override int? scheduleFit(Context context, int fitDuration) {
            foreach (Animator child in childList)
                if (child.scheduleFit(context, fitDuration) == null)
                    return null;
            return resetDuration();
        }

        /// <summary>
        /// Collects the children's before-run animators. None gives null, one is returned alone,
        /// and several are wrapped in a new ParallelAnimator that needs scheduling before it has a
        /// duration. afterRun below follows the same pattern once the animator is done.
        /// </summary>
        public override Animator beforeRun(Context context) {
            Assert.Debug(initial);
            List<Animator> pl = new List<Animator>();
            foreach (Animator a in childList) {
                Animator b = a.beforeRun(context);
                if (b != null)
                    pl.Add(b);
            }
            if (pl.IsEmpty())
                return null;
            else if (pl.Count == 1)
                return pl.Head();
            else
                return new ParallelAnimator(pl);
        }

        public override Animator afterRun(Context context) {
            Assert.Debug(done);
            List<Animator> pl = new List<Animator>();
            foreach (Animator a in childList) {
                Animator b = a.afterRun(context);
                if (b != null)
                    pl.Add(b);
            }
            if (pl.IsEmpty())
                return null;
            else if (pl.Count == 1)
                return pl.Head();
            else
                return new ParallelAnimator(pl);
        }

        /// <summary>
        /// Advances its own clock, then steps only the children not yet done by the same count, so
        /// shorter children drop out as they finish. It becomes done when none of the children it
        /// stepped remain undone, and it returns true for any step taken while not done.
        /// </summary>
        public override bool step(Context context, int steps) {
            if (!done) {
                if (initial)
                    __initial = false;              // running
                advanceTime(steps);
                List<Animator> pl = childList.Filter(a => !a.done);
                Assert.Debug(pl.NonEmpty());
                foreach (Animator a in pl)
                    a.step(context, steps);
                if (!pl.Exists(a => !a.done)) {
                    Assert.Debug(time >= duration);
                    __done = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts each child only from the initial state; a call in any other state just records an
        /// assert failure.
        /// </summary>
        public override void start(Context context) {
            if (initial)
                foreach (Animator child in childList) {
                    if (child.initial)
                        child.start(context);
                    else
                        Assert.DebugFalse();
                }
            else
                Assert.DebugFalse();
        }

        /// <summary>
        /// Moves its clock to the end, runs each unfinished child to completion, then marks itself
        /// done.
        /// </summary>
        public override void run(Context context) {
            if (!done) {
                Assert.Debug(childList.NonEmpty());
                advanceTimeToEnd();
                List<Animator> pl = childList.Filter(a => !a.done);
                Assert.Debug(pl.NonEmpty());
                foreach (Animator a in pl)
                    a.run(context);
                Assert.Debug(pl.ForAll(a => a.done));
                __done = true;
            }
        }

        /// <summary>
        /// Forwards cancel only to the children that are not yet done.
        /// </summary>
        public override void cancel(Context context) {
            if (!done) {
                Assert.Debug(childList.NonEmpty());
                List<Animator> pl = childList.Filter(a => !a.done);
                Assert.Debug(pl.NonEmpty());
                foreach (Animator a in pl)
                    a.cancel(context);
            }
        }
    }

    /// <summary>
    /// A leaf whose state comes entirely from time against duration: initial at time 0, running in
    /// between, and done once time reaches duration. Before a duration is set, duration is 0, so
    /// done is already true.
    /// </summary>
    public abstract class CommandAnimator : Animator {
        int __duration;

        /// <summary>
        /// toEnd tells the subclass that this call draws the final frame; step returns the result.
        /// </summary>
        public abstract bool execute(Context context, bool toEnd);

        public override int duration => __duration;

        public override bool initial => time == 0;
        public override bool running => time > 0 && !done;

        public override bool done => time >= duration;

        public void setDuration(int dur) {
            Assert.Debug(dur > 0);
            __duration = dur;
        }

        public double getDuration {
            get {
                Assert.Debug(duration >= 0);
                return duration;
            }
        }

        public bool atEnd {
            get {
                return time >= duration;
            }
        }

        /// <summary>
        /// Replaces the duration with fitDuration and returns it, so this never yields null.
        /// </summary>
        public override int? scheduleFit(Context context, int fitDuration) {
            __duration =fitDuration;
            return fitDuration;
        }

        /// <summary>
        /// Advances first and then executes, passing whether this step reached the end. With
        /// duration 3 and time 2, one step sets time to 3 and calls execute(context, true).
        /// </summary>
        public override bool step(Context context, int steps) {
            if (!done) {
                advanceTime(steps);
                return execute(context, done);
            }
            return false;
        }

        /// <summary>
        /// Jumps straight to the end and executes once as the final frame.
        /// </summary>
        public override void run(Context context) {
            if (!done) {
                advanceTimeToEnd();
                execute(context, true);
            }
        }
    }
}
