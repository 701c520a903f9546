/*
 * Shows a note's content inside a balloon-shaped outline and finds where the note's target sits on
 * screen. The outer view holds the balloon shape as its first child and the note content as its
 * second. Measuring runs from the content to the shape, which takes the content size plus padding,
 * and then to the outer view, which takes the shape's size. Composing puts the shape at the origin
 * and offsets the content by the padding. While the outer view is measured it also caches the
 * target's bounding rectangle, which BalloonNoteContainer reads through targetViewBound to place
 * the balloon. That bound comes from the target's own laid-out view if it has one, otherwise from
 * the derivation line recorded by preCaptureTargetViewBound, otherwise from the nearest laid-out
 * ancestor.
 */
using System;
using System.Collections.Generic;
using CSExtension;
using StyleSpec = FXCore.StyleSpec;

namespace FXCore
{
    public class BalloonNote : Model
    {
        public readonly NotePane notePane;
        public readonly Note note;

        /// <summary>
        /// Keeps the pane and the note; the views read the pane for the window's default font size
        /// and the note for its target.
        /// </summary>
        public BalloonNote(NotePane notePane, Note note) : base(0, null)
        {
            this.notePane = notePane;
            this.note = note;
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new __View(this, viewModel);
        }

        /// <summary>
        /// Sends the argument views to ViewBuilder.argContainer together with the outer __View and
        /// its balloonView. A view frame of any other type fails a debug assert and returns null.
        /// </summary>
        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            var baseView = viewModel.view;
            if(baseView is __View view)
            {
                return ViewBuilder.argContainer(view, view.balloonView, args);
            }

            Assert.DebugFalse();
            return null;
        }

        /// <summary>
        /// Both bounds stay null until they are captured. Nothing in this class clears
        /// __targetViewBound, so once it is captured it keeps that value for the life of this
        /// BalloonNote.
        /// </summary>
        private Rect? __preCaptureTargetViewBound = null;
        private Rect? __targetViewBound = null;

        /// <summary>
        /// The first read runs the lookup. The result can still be null if none of the fallbacks in
        /// captureTargetViewBound finds a bound.
        /// </summary>
        public Rect? targetViewBound
        {
            get
            {
                if(__targetViewBound.HasValue == false)
                {
                    captureTargetViewBound();
                }

                return __targetViewBound;
            }
        }

        /// <summary>
        /// The top-left corner that BalloonNoteContainer picks for this balloon in its measure pass
        /// and reads back in its compose pass; it is null until the container has measured.
        /// </summary>
        public Position? prePlacePosition = null;

        /// <summary>
        /// A debug assert allows at most one call per instance. The call records the target's
        /// derivation line on the note, which captureTargetViewBound uses as its second fallback,
        /// and stores the bound of the first view in the chain whose view has both an absolute
        /// position and a size.
        /// </summary>
        public void preCaptureTargetViewBound()
        {
            Assert.Debug(__preCaptureTargetViewBound.HasValue == false);

            note.derivationLine = EquivalenceDerivation.captureLine(note.target);
            // Walks from the target up through parentViewModel and stops at the first view that
            // has both a position and a size; if none has them, the pre-captured bound stays null.
            for(var currModel = note.target; currModel != null; currModel = currModel.parentViewModel)
            {
                var view = currModel.view;
                if(view != null)
                {
                    if(view.absolutePosition is Position position)
                    {
                        if(view.layoutable.getSize() is Size size)
                        {
                            __preCaptureTargetViewBound = new Rect(position, size);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the cache once, trying three sources in order: the target's own view, then the
        /// recorded derivation line, then the ancestor walk. Each later source runs only if the
        /// earlier ones gave no bound.
        /// </summary>
        private Rect? captureTargetViewBound()
        {
            if(__targetViewBound.HasValue == false)
            {
                var targetView = note.target.view;

                if(targetView != null)
                {
                    if(targetView.absolutePosition is Position position)
                    {
                        if(targetView.layoutable.getSize() is Size size)
                        {
                            __targetViewBound = new Rect(position, size);
                            return __targetViewBound;
                        }
                    }
                }

                // Used only when note.derivationLine holds a (ViewModel, int) pair. lineBound can
                // return null, and in that case the ancestor walk runs.
                if(note.derivationLine is ValueTuple<ViewModel, int> derivationLine)
                {
                    __targetViewBound = EquivalenceDerivation.lineBound(derivationLine.Item1, derivationLine.Item2);
                    if(__targetViewBound.HasValue)
                    {
                        return __targetViewBound;
                    }
                }
                
                // The first step tests the target again, and the target already failed above, so
                // in practice the first ancestor with a positioned and sized view supplies the
                // bound.
                for(var currModel = note.target; currModel != null; currModel = currModel.parentViewModel)
                {
                    var view = currModel.view;
                    if(view != null)
                    {
                        if(view.absolutePosition is Position position)
                        {
                            if(view.layoutable.getSize() is Size size)
                            {
                                __targetViewBound = new Rect(position, size);
                                break;
                            }
                        }
                    }
                }

                Assert.Debug(__targetViewBound.HasValue);
            }

            return __targetViewBound;
        }

        /// <summary>
        /// Outer view of a balloon note: child 0 is the balloon shape and child 1 is the note
        /// content.
        /// </summary>
        public class __View : View
        {
            public readonly BalloonNote balloonNote;

            public __View(BalloonNote balloonNote, ViewModel vmodel) : base(vmodel.viewPane, vmodel, __composer)
            {
                this.balloonNote = balloonNote;

                this.fillColor = StyleSpec.Color.Black;
                this.textColor = StyleSpec.Color.Black;

                // The balloon is added first so that it becomes headChild; noteContentView relies
                // on that order.
                this.balloonView = new BalloonView(this, vmodel);
                this.addChild(this.balloonView);
                this.attachTag(View.Tag.lockPlayerDisplay);
            }

            public readonly BalloonView balloonView;
            /// <summary>
            /// Returns the second child only when there are exactly two children and the balloon
            /// comes first. Before the content has been added it fails a debug assert and returns
            /// null.
            /// </summary>
            public View noteContentView
            {
                get
                {
                    if(childCount == 2 && headChild == balloonView)
                    {
                        return childList[1];
                    }

                    Assert.DebugFalse();
                    return null;
                }
            }

            /// <summary>
            /// Both children take part in auto measuring; the balloon's own measure reads the
            /// content's size.
            /// </summary>
            public override List<Layoutable> getAutoPositionMeasureParts()
            {
                return new List<Layoutable>
                {
                    this.noteContentView.layoutable,
                    this.balloonView.layoutable,
                };
            }

            private static readonly __Composer __composer = new __Composer();

            private class __Composer : Composer
            {
                /// <summary>
                /// Gives the outer view the balloon's size and then caches the target bound. This
                /// makes the bound available when the container reads targetViewBound to place the
                /// note.
                /// </summary>
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if(target.source is __View view)
                    {
                        target.applyContentMeasure(context, view.balloonView.size, null, null, 0.0, -1e7);
                        view.balloonNote.captureTargetViewBound();
                        return;
                    }
                    Assert.DebugFalse();
                }

                public override void composeAutoParts(Layout.Context context, Layoutable target)
                {
                    if(target.source is __View view)
                    {
                        var contentView = view.noteContentView;
                        if(contentView != null)
                        {
                            var balloonView = view.balloonView;
                            if(balloonView != null)
                            {
                                // The balloon goes at the origin, and the content is shifted by
                                // the padding's left and top so that it sits inside the drawn
                                // outline.
                                target.setChildPosition(balloonView.layoutable, 0.0, 0.0);
                                target.setChildPosition(contentView.layoutable, balloonView.noteContentPadding.left, balloonView.noteContentPadding.top);
                                return;
                            }
                            Assert.DebugFalse();
                            return;
                        }
                        Assert.DebugFalse();
                        return;
                    }
                    Assert.DebugFalse();
                }
            }
        }

        /// <summary>
        /// Balloon outline whose size follows the note content plus noteContentPadding.
        /// </summary>
        public class BalloonView : ShapeView
        {
            public readonly __View noteView;
            public readonly Padding noteContentPadding;

            /// <summary>
            /// Every coordinate is a multiple of f, the window's default font size, so the outline
            /// scales with the text. For example, f = 20 gives arw = 6 and tw = 16.
            /// </summary>
            private static Shape makeShape(Double f)
            {
                var arw = 0.30 * f;

                var tw = 0.80 * f;

                var builder = new ShapeBuilder();
                _ = builder
                    + ShapeBuilder.L(0.0, arw) * (0.0, 0.0) * (arw, 0.0)

                    - ShapeBuilder.R(arw, 0.0) * ShapeBuilder.R(0.0, 0.0) * ShapeBuilder.R(0.0, arw)
                    - ShapeBuilder.RB(0.0, arw + tw) * ShapeBuilder.RB(0.0, tw) * ShapeBuilder.RB(arw, tw)

                    - ShapeBuilder.MB(0.2 * f, tw) * ShapeBuilder.MB(0.1 * f, 0.4 * tw)
                    - ShapeBuilder.MB(-1.2 * f, 0.0) * ShapeBuilder.MB(-0.45 * f, 0.5 * tw)
                    - ShapeBuilder.MB(-0.4 * f, tw)

                    - ShapeBuilder.B(arw, tw) * ShapeBuilder.B(0.0, tw) * ShapeBuilder.B(0.0, arw + tw);
                var shape = builder.buildShape(true);
                return shape;
            }

            /// <summary>
            /// The shape is built from the same font size as the padding below, so the outline and
            /// the content inset stay in proportion.
            /// </summary>
            public BalloonView(__View noteView, ViewModel vmodel) : base(vmodel.viewPane, vmodel, makeShape(noteView.balloonNote.notePane.viewWindow.defaultFontSize), ____composer)
            {
                this.noteView = noteView;

                var font = noteView.balloonNote.notePane.viewWindow.defaultFontSize;
                // The insets scale with the font: at a font size of 20 they are 14, 6, 14 and 24.
                // Composing uses only left and top, while measuring adds all sides to the content
                // size.
                this.noteContentPadding = new Padding(0.7 * font, 0.3 * font, 0.7 * font, 1.2 * font);
                
                this.fillPathViews(false);
                this.fillColor = StyleSpec.Color.White.withTransparency(220);
            }

            private static readonly ____Composer ____composer = new ____Composer();

            /// <summary>
            /// Both measure hooks size the shape to the content size plus the padding, so the
            /// balloon grows with its content.
            /// </summary>
            private class ____Composer : ShapeView.__Composer
            {
                public override bool beginMeasure(Layout.Context context, Layoutable target)
                {
                    if(target.source is BalloonView view)
                    {
                        var contentView = view.noteView.noteContentView;
                        if(contentView != null)
                        {
                            // Runs the base shape measure first and then applies the padded
                            // content size as the content measure. It returns false when the
                            // content view is missing.
                            base.beginMeasure(context, target);
                            target.applyContentMeasure(context, contentView.size + (Sides)view.noteContentPadding, null, null, 0.0, -1e7);
                            return true;
                        }
                        Assert.DebugFalse();
                        return false;
                    }
                    Assert.DebugFalse();
                    return false;
                }

                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if(target.source is BalloonView view)
                    {
                        var contentView = view.noteView.noteContentView;
                        if(contentView != null)
                        {
                            // The same padded size is applied in the auto-size pass, so both
                            // passes agree on the balloon's size.
                            target.applyContentMeasure(context, contentView.size + (Sides)view.noteContentPadding, null, null, 0.0, -1e7);
                            return;
                        }
                        Assert.DebugFalse();
                        return;
                    }
                    Assert.DebugFalse();
                }
            }
        }
    }
}
