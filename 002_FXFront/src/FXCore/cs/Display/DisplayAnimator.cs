/*
 * Animates one Display through a list of Transformer objects. Each transformer changes one
 * property of the target as time advances: transparency, position, size, font size or stroke
 * portion. While the animator is initial, callers add transformers through show, hide, move,
 * scale, transform and setTextSize. schedule then sets the animator's duration to the longest
 * frame count any transformer asks for. start notifies the display and every transformer; execute
 * applies each transformer at the mapped time ratio (or 1.0 when finishing); cancel forwards to
 * the transformers and the display. Transformers read the target, duration and time back through
 * their owning animator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CSExtension;

namespace FXCore{
    // DisplayAnimator
    // 	Shower
    // 	Hider
    // 	Mover
    // 	Scaler
    public class DisplayAnimator : CommandAnimator{
        #region create
        /// <summary>
        /// The display that every transformer of this animator acts on; transformers read it
        /// through their own targetDisplay property.
        /// </summary>
        public readonly Display targetDisplay;
        
        /// <summary>
        /// Factory that picks the animator type from the target. A PathDisplay gets a PathAnimator,
        /// so path transformers can reach it as a PathDisplay; any other display gets a plain
        /// DisplayAnimator.
        /// </summary>
        public static DisplayAnimator apply(Display targetDisp){
            if(targetDisp is PathDisplay){
                return new PathAnimator((PathDisplay)targetDisp);
            } else{
                return new DisplayAnimator(targetDisp);
            }
        }
        
        /// <summary>
        /// Ordered list that execute applies front to back. addTransformer keeps at most one
        /// Shower, Hider, Stroker, Mover and Scaler in it.
        /// </summary>
        List<Transformer> __transformers = new List<Transformer>();
        
        public DisplayAnimator(Display targetDisplay){
            this.targetDisplay = targetDisplay;
        }
        
        /// <summary>
        /// Detaches every transformer from this animator and its time mapper before emptying the
        /// list, then lets the base class clear its own state.
        /// </summary>
        public override void clear(){
            foreach(Transformer xformer in tranformers){
                xformer.clear();
            }
            __transformers.Clear();
            base.clear();
        }
        
        /// <summary>
        /// Null when the target is not a DrawableDisplay; show and hide then add nothing.
        /// </summary>
        public DrawableDisplay drawableTarget{
            get{
                return (targetDisplay as DrawableDisplay);
            }
        }
        
        public DisplayPane displayPane{
            get{
                return targetDisplay.displayPane;
            }
        }
        
        #region transformer shortcut
        
        /// <summary>
        /// Computed on first read and then cached in __explicitVisual. It is true only when at
        /// least one transformer exists and findDescendent finds a DrawableDisplay from the target.
        /// Transformers added after the first read do not change the cached value, and
        /// setDirtyBound checks it before marking screen regions dirty.
        /// </summary>
        public override bool explicitVisual{
            get{
                return __explicitVisual ?? 
                    (bool)(__explicitVisual = (tranformers.NonEmpty() &&
                        targetDisplay.findDescendent((Display d) => d is DrawableDisplay) != null)); 
            }
        }

        bool? __explicitVisual = null;
        
        /// <summary>
        /// A duration is set only when scheduleChidren succeeds, and it is the longest normalDelay
        /// among the transformers, so all of them fit. For example, a Shower asking 10 frames and a
        /// Mover asking 24 give 24. With no transformers the duration is 0. Returns null, without
        /// setting a duration, when scheduleChidren fails.
        /// </summary>
        public override int? schedule(Context context){
            if(scheduleChidren(context)){
                int delay = 0;
                foreach(Transformer xformer in tranformers){
                    delay = Math.Max(delay, xformer.normalDelay(context));
                }
                setDuration(delay);
                return delay;
            }
            return null;
        }
        #endregion
        #endregion

        #region transformers

        public List<Transformer> tranformers{
            get{
                return __transformers;
            }
        }
        
        /// <summary>
        /// Wraps the given transformers in a list so both overloads share the same merging rules.
        /// </summary>
        void addTransformer(params Transformer[] xformers){
            addTransformer(new List<Transformer>(xformers));
        }

        /// <summary>
        /// A Shower, Hider or Stroker is dropped if one of its kind is already present, so the
        /// first wins. A Mover or Scaler removes the existing one of its kind and goes to the end,
        /// so the last wins. Any other transformer, such as TextScaler, is always appended. Lists
        /// from Reshaper.apply come through here too, so a reshape overrides earlier moves and
        /// scales.
        /// </summary>
        void addTransformer(List<Transformer> xformers){
            foreach(Transformer xformer in xformers){
                if(xformer is Shower shower){
                    if(this.shower == null){
                        __transformers.Add(shower);
                    } 
                } else if(xformer is Hider hider){
                    if(this.hider == null){
                        __transformers.Add(hider);
                    } 
                } else if(xformer is Stroker stroker){
                    if(this.stroker == null){
                        __transformers.Add(stroker);
                    }
                } else if(xformer is Mover mover){
                    Mover tmover = this.mover;
                    if(tmover != null){
                        __transformers.Remove(tmover);
                    }
                    __transformers.Add(mover);
                } else if(xformer is Scaler scaler){
                    Scaler tscaler = this.scaler;
                    if(tscaler != null){
                        __transformers.Remove(tscaler);
                    }
                    __transformers.Add(scaler);
                } else{
                    __transformers.Add(xformer);
                }
            }
        }
        
        #region transformer shorcut
        /// <summary>
        /// Each of these shortcuts returns the first transformer of its kind in the list, or null
        /// when there is none; addTransformer relies on them to detect existing kinds.
        /// </summary>
        public Shower shower{
            get{ 
                Transformer xformer = tranformers.Find((Transformer t) => t is Shower);
                return xformer == null ? null: (Shower)xformer;
            }
        }
        
        public Hider hider{
            get{
                Transformer xformer = tranformers.Find((Transformer t) => t is Hider);
                return xformer == null ? null: (Hider)xformer;
            }
        }
        
        public Stroker stroker{
            get{
                Transformer xformer = tranformers.Find((Transformer t) => t is Stroker);
                return xformer == null ? null: (Stroker)xformer;
            }
        }
        public Mover mover{
            get{
                Transformer xformer = tranformers.Find((Transformer t) => t is Mover);
                return xformer == null ? null: (Mover)xformer;
            }
        }
        
        public Scaler scaler{
            get{
                Transformer xformer = tranformers.Find((Transformer t) => t is Scaler);
                return xformer == null ? null: (Scaler)xformer;
            }
        }
        #endregion
        #endregion
        
        #region execute
        /// <summary>
        /// Allowed only while the animator is initial. The display is told the animation starts
        /// before any transformer's start runs.
        /// </summary>
        public override void start(Context context){
            if(initial){
                targetDisplay.startAnimation(this);
                foreach(Transformer transformer in tranformers){
                    transformer.start(context);
                }
            } else {
                Assert.DebugFalse();
            }
        }
        
        /// <summary>
        /// Applies every transformer on each call. With toEnd the ratio is forced to 1.0 so each
        /// lands exactly on its target, and only after that is the display told the animation
        /// ended. Always reports true.
        /// </summary>
        public override bool execute(Context context, bool toEnd){
            foreach(Transformer transformer in tranformers){
                transformer.transform(context, toEnd);
            }
            if(toEnd){
                targetDisplay.endAnimation(this);
            }
            return true;
        }
        
        /// <summary>
        /// Does nothing once the animator is done. The display's cancelAnimation is called only
        /// while the display still reports an active animation.
        /// </summary>
        public override void cancel(Context context){
            if(!done){
                foreach(Transformer transformer in tranformers){
                    transformer.cancel(context);
                }
                if(targetDisplay.animationActive){
                   targetDisplay.cancelAnimation(this);
                }
            }
        }
        #endregion
        
        #region transformer addition

        /// <summary>
        /// Works only in the initial state. The show transformer comes from the drawable target
        /// itself. Nothing is added if a Shower already exists or the target is not drawable, and a
        /// Hider is not expected to be present.
        /// </summary>
        public void show(){
            if(initial){
                if(shower == null && drawableTarget != null){
                    Assert.Debug(hider == null);
                    addTransformer(drawableTarget.transformerForShow(this));
                }
            } else {
                Assert.DebugFalse();
            }   
        }
        
        /// <summary>
        /// Mirror of show: asks the drawable target for its hide transformer, and is skipped if a
        /// Hider exists or the target is not drawable.
        /// </summary>
        public void hide(){
            if(initial){
                if(hider == null && drawableTarget != null){
                    Assert.Debug(shower == null);
                    addTransformer(drawableTarget.transformerForHide(this));
                }
            } else {
                Assert.DebugFalse();
            }
        }
        
        /// <summary>
        /// Animates from the target's current drawn position to position, so the target must
        /// already be drawn. Equal positions yield no Mover and nothing is added.
        /// </summary>
        public void move(Position position){
            Rect? drawnRect = targetDisplay.drawnRect;
            if(drawnRect is Rect trect){
                Mover mover = Mover.apply(this, position, trect.position);
                if(mover != null){
                    addTransformer(mover);
                }
            } else {
                Assert.DebugFalse();
            }
        }
        
        /// <summary>
        /// For a target that has not been drawn yet, the Mover starts where sourceDispaly is drawn.
        /// Any other combination only triggers the debug assertion.
        /// </summary>
        public void move(Position position, Display sourceDispaly){
            if(!targetDisplay.drawn && sourceDispaly.drawn){
                Mover mover = Mover.apply(this, position, sourceDispaly);
                if(mover != null){
                    addTransformer(mover);
                }
            } else {
                Assert.DebugFalse();
            }
        }
        
        /// <summary>
        /// Size counterpart of move: animates from the drawn size to size and adds nothing if they
        /// are equal.
        /// </summary>
        public void scale(Size size){
            Rect? drawnRect = targetDisplay.drawnRect;
            if(drawnRect is Rect trect){
                Scaler scaler = Scaler.apply(this, size, trect.size);
                if(scaler != null){
                    addTransformer(scaler);
                }
            } else {
                Assert.DebugFalse();
            }
        }
        
        /// <summary>
        /// Starting size is the source display's drawn size, under the same drawn and not-drawn
        /// conditions as the matching move.
        /// </summary>
        public void scale(Size size, Display sourceDispaly){
            if(!targetDisplay.drawn && sourceDispaly.drawn){
                Scaler scaler = Scaler.apply(this, size, sourceDispaly);
                if(scaler != null){
                    addTransformer(scaler);
                }
            } else {
                Assert.DebugFalse();
            }
        }
        
        /// <summary>
        /// A drawn target whose parent is absent, or has an absolute position, is reshaped from its
        /// drawn rect, converted by Reshaper.absolute to parent coordinates. Otherwise the target's
        /// boundRect is the starting rect. Returns false, adding nothing, when neither applies. An
        /// unchanged position or size contributes no Mover or Scaler.
        /// </summary>
        public bool transform(Rect rect){
            if(targetDisplay.drawn){
                if(targetDisplay.parent == null || targetDisplay.parentDisplay.absolutePosition != null){
                    addTransformer(Reshaper.absolute(this, rect, targetDisplay.drawnRect.Value));
                    return true;
                }
            }
            if(targetDisplay.boundRect is Rect trect){
                addTransformer(Reshaper.apply(this, rect, trect));
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Only for a drawn TextDisplay, and starts from its current fontSize. addTransformer does
        /// not merge TextScalers, and one is added even when the sizes are equal.
        /// </summary>
        public void setTextSize(int tsize){
            if(targetDisplay is TextDisplay tdisp && tdisp.drawn){
                TextScaler scaler = new TextScaler(this, tsize, tdisp.fontSize);
                addTransformer(scaler);
            } else {
                Assert.DebugFalse();   
            }
        }
        #endregion
                
        #region Transformer
        /// <summary>
        /// Base of all transformers. Each borrows duration, time and target from its owning
        /// DisplayAnimator and maps time through its own TimeMapper. After clear both references
        /// are null.
        /// </summary>
        public abstract class Transformer : Durable{
            /// <summary>
            /// Receives t from transform: 1.0 at the end, otherwise the TimeMapper's mapping of the
            /// animator's time.
            /// </summary>
            public abstract void applyTransformation(Context context, double t);

            /// <summary>
            /// Frames this transformer wants; schedule takes the maximum over all transformers as
            /// the animator's duration.
            /// </summary>
            public abstract int  normalDelay(Context context);
            
            public void clear(){
                this.displayAnimator = null;
                this.timeMapper = null;
            }

            public DisplayAnimator displayAnimator{
                get;
                private set;
            }
            
            public TimeMapper timeMapper{
                get;
                private set;
            }
            
            /// <summary>
            /// Registers itself with the time mapper through setDurable; each subclass here passes
            /// a newly created mapper.
            /// </summary>
            public Transformer(DisplayAnimator displayAnimator, TimeMapper timeMapper){
                this.displayAnimator = displayAnimator;
                this.timeMapper = timeMapper;
                timeMapper.setDurable(this);
            }
            
            public double getDuration{
                get{
                    return displayAnimator.duration;
                }
            }
            
            public double mapTimeRatio(double t){
                return timeMapper.mapTimeRatio(t);
            }
            
            public Display targetDisplay{
                get{
                    return displayAnimator.targetDisplay;
                }
            }
            
            /// <summary>
            /// Called by execute for each step. end(context) runs after every application, not only
            /// after the final one.
            /// </summary>
            public void transform(Context context, bool toEnd){
                applyTransformation(context, toEnd ? 1.0d : mapTimeRatio(displayAnimator.time));
                end(context);
            }

            /// <summary>
            /// Marks the target's absolute bound dirty only when the animator counts as visual and
            /// the bound is known; otherwise this step adds no redraw region.
            /// </summary>
            protected void setDirtyBound(Context context){
                if(displayAnimator.explicitVisual && targetDisplay.absoluteBound is Rect bound){
                    context.addDirtyRect(bound.left,  bound.top, bound.right, bound.bottom);
                }
            }
            
            public virtual void start(Context context){
                // override
            }
            public virtual void end(Context context){
                // override
            }
            public virtual void cancel(Context context){
                // override
            }
        }
        #endregion

        #region Visual Transformers
        /// <summary>
        /// Fades the target in. The constructor sets the transparency value to 0 at once, so the
        /// display takes its starting value as soon as the Shower is constructed, before the
        /// animation starts.
        /// </summary>
        public class Shower : Transformer{
            public Shower(DisplayAnimator danim) : base(danim, new EaseInMapper()){
                targetDisplay.setTransparencyValue(0);
            }
            
            public override void applyTransformation(Context context, double t){
                targetDisplay.setTransparencyValue(t);
                setDirtyBound(context);
            }
            
            /// <summary>
            /// Frames to cover a full 0-to-1 change, rounded up. transparencyPerFrame 0.3 gives
            /// 1/0.3 = 3.33, plus 0.99999999, truncated to 4; 0.1 gives exactly 10. Adding slightly
            /// less than 1 keeps whole quotients from gaining an extra frame.
            /// </summary>
            public override int normalDelay(Context context){
                return (int)(1.0d / context.transparencyPerFrame + 0.99999999);
            }
        }
        
        public class Hider : Transformer{
            public Hider(DisplayAnimator danim) : base(danim, new EaseOutMapper()){
            }
            
            /// <summary>
            /// Inverse of Shower with an ease-out mapper: the value goes from 1 at t = 0 to 0 at t
            /// = 1.
            /// </summary>
            public override void applyTransformation(Context context, double t){
                targetDisplay.setTransparencyValue(1 - t);
                setDirtyBound(context);
            }
            
            public override int normalDelay(Context context){
                return (int)(1.0d / context.transparencyPerFrame + 0.99999999);
            }
        }

        public abstract class Reshaper : Transformer{
            public Reshaper(DisplayAnimator displayAnimator, TimeMapper timeMapper) : base(displayAnimator, timeMapper){
            }
            
            /// <summary>
            /// Builds a Mover and a Scaler from srect to rect and drops any that would change
            /// nothing, so the list may be empty.
            /// </summary>
            public static List<Transformer> apply(DisplayAnimator danim, Rect rect, Rect srect){
                Mover   mover  = Mover.apply(danim, rect.position, srect.position);
                Scaler  scaler = Scaler.apply(danim, rect.size, srect.size);
                return new List<Transformer>{mover, scaler}.Filter((Transformer t) => t != null);
            }
            
            /// <summary>
            /// Converts the drawn rect srect into the parent's coordinates before building the
            /// Mover and Scaler. Drawn at (120, 80) inside a parent at absolute (100, 50), the
            /// start position becomes (20, 30). With no parent the drawn position is used
            /// unchanged. A parent without an absolute position falls back to new Position().
            /// </summary>
            public static List<Transformer> absolute(DisplayAnimator danim, Rect rect, Rect srect){
                Display target =  danim.targetDisplay;
                Position position;
                if(target.parentDisplay != null){
                    Position? parentPosition = target.parentDisplay.absolutePosition;
                    if(parentPosition != null){
                        position = srect.position - (Position)parentPosition;
                    } else {
                        position = new Position();
                        Assert.DebugFalse();
                    }
                } else {
                    position = srect.position;
                }
                return Reshaper.apply(danim, rect, new Rect(position, srect.size));
            }
        }

        public class Mover : Reshaper{
            public readonly Position targetPosition;
            public readonly Position initialPosition;
            
            /// <summary>
            /// Returns null when the positions are equal, so callers skip a transformer that would
            /// not move anything.
            /// </summary>
            public static Mover apply(DisplayAnimator danim, Position position, Position iposition){
                if(position != iposition){
                    return new Mover(danim, position, iposition);
                } else {
                    return null;    
                }
            }
            
            /// <summary>
            /// Starts from the source display's drawn position; a source that is not drawn yields
            /// null.
            /// </summary>
            public static Mover apply(DisplayAnimator danim, Position position, Display sourceDisplay){
                if(sourceDisplay.drawnRect is Rect srect){
                    return apply(danim, position, srect.position);
                } 
                Assert.DebugFalse();
                return null;
            }

            public Mover(DisplayAnimator displayAnimator, Position targetPosition, Position initialPosition) : base(displayAnimator, new EaseInEaseOutMapper()){
                Assert.Debug(targetPosition != initialPosition);
                this.targetPosition = targetPosition;
                this.initialPosition = initialPosition;
            }
            
            /// <summary>
            /// Linear blend of start and target by t: from (0, 0) to (100, 40), t = 0.5 gives (50,
            /// 20). The easing comes from the EaseInEaseOutMapper, not from this formula.
            /// </summary>
            public override void applyTransformation(Context context, double t){
                Position xposition = initialPosition * (1 - t) + targetPosition * t;
                targetDisplay.setPosition(xposition);
                setDirtyBound(context);
            }
            
            /// <summary>
            /// Frame count comes from the travel distance through Util.linearConvergeValue, with 60
            /// as its third argument, and is never below 1.
            /// </summary>
            public override int normalDelay(Context context){
                return Math.Max((int)Util.linearConvergeValue((targetPosition - initialPosition).length, 1.0 / context.movePixelPerFrame, 60), 1);
            }
        }
        
        public class Scaler : Reshaper{
            public readonly Size targetSize;
            public readonly Size initialSize;
            
            /// <summary>
            /// Null when the sizes match, mirroring Mover.apply.
            /// </summary>
            public static Scaler apply(DisplayAnimator danim, Size size, Size isize){
                if(size != isize){
                    return new Scaler(danim, size, isize);
                } else {
                    return null;    
                }
            }
            
            public static Scaler apply(DisplayAnimator danim, Size size, Display sourceDisplay){
                if(sourceDisplay.drawnRect is Rect srect){
                    return apply(danim, size, srect.size);
                }
                Assert.DebugFalse();
                return null;
            }
            
            public Scaler(DisplayAnimator displayAnimator, Size targetSize, Size initialSize) : base(displayAnimator, new EaseInEaseOutMapper()){
                this.targetSize = targetSize;
                this.initialSize = initialSize;
            }
            
            /// <summary>
            /// Same linear blend as Mover, applied to width and height. The dirty bound is marked
            /// only for DrawableDisplay targets.
            /// </summary>
            public override void applyTransformation(Context context, double t){
                Size xsize = initialSize * (1 - t) + targetSize * t;
                targetDisplay.setSize(xsize);
                if(targetDisplay is DrawableDisplay){
                    setDirtyBound(context);
                }
            }
            
            /// <summary>
            /// Uses the Euclidean length of the size change: from 100x60 to 130x100 the change is
            /// (30, 40), so the length is 50. The result is at least 1 frame.
            /// </summary>
            public override int normalDelay(Context context){
                Size d = targetSize - initialSize;
                double dl = Math.Sqrt(d.width * d.width + d.height * d.height);
                return Math.Max(1, (int)Util.linearConvergeValue(dl, 1.0 / context.movePixelPerFrame, 20));
            }
        }
        
        /// <summary>
        /// Animates an integer font size. Unlike Mover and Scaler, it is created even when both
        /// values are equal.
        /// </summary>
        public class TextScaler : Transformer{
            public readonly int targetSize;
            public readonly int initialSize;
            
            public TextScaler(DisplayAnimator danim, int targetSize, int initialSize) : base(danim, new EaseInEaseOutMapper()){
                this.targetSize = targetSize;
                this.initialSize = initialSize;
            }
            
            public TextDisplay targetTextDisplay{
                get{
                    return displayAnimator.targetDisplay as TextDisplay;
                }
            }
            
            /// <summary>
            /// The blended size is truncated to int: from 12 to 20, t = 0.3 gives 14.4 and sets 14.
            /// A target that is not a TextDisplay keeps its font size, but its bound is still
            /// marked dirty.
            /// </summary>
            public override void applyTransformation(Context context, double t){
                double xsize = initialSize * (1 - t) + targetSize * t;
                var ttd = targetTextDisplay;
                if(ttd != null){
                    ttd.setFontSize((int)xsize);
                }
                setDirtyBound(context);
            }
            
            /// <summary>
            /// Uses the absolute size difference with 1 as the per-frame factor; at least 1 frame.
            /// </summary>
            public override int normalDelay(Context context){
                int tsize = Math.Abs(targetSize - initialSize);
                return Math.Max(1, (int)Util.linearConvergeValue(tsize, 1, 20));
            }
        }

        /// <summary>
        /// Draws a path progressively by setting its stroke portion from 0 up to t. It takes a
        /// PathAnimator so it can reach the target as a PathDisplay, and the constructor sets the
        /// portion to 0 right away.
        /// </summary>
        public class Stroker : Transformer{
            public readonly PathAnimator pathAnimator;
            
            public Stroker(PathAnimator pathAnimator) : base(pathAnimator, new EaseInEaseOutMapper()){
                this.pathAnimator = pathAnimator;
                targetPath.setStrokePortionValue(0);
            }
            
            public PathDisplay targetPath{
                get{
                    return pathAnimator.targetPath;
                }
            }
            
            public override void applyTransformation(Context context, double t){
                targetPath.setStrokePortionValue(t);
                setDirtyBound(context);
            }
            
            /// <summary>
            /// Duration grows with the rendered path length, using strokePixelPerFrame from the
            /// context; at least 1 frame.
            /// </summary>
            public override int normalDelay(Context context){
                double plength = targetPath.renderPath.length;
                return Math.Max(1, (int)Util.linearConvergeValue(plength, 1.0 / context.strokePixelPerFrame, 20));
            }
        }
        #endregion
    }
}
