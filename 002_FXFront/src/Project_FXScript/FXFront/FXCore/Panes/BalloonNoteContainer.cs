/*
 * Stacks balloon notes above their targets within the note pane, working upward from the last
 * note. The measure pass computes each note's position, stores it in BalloonNote.prePlacePosition,
 * and sizes the container to reach the lowest balloon. The compose pass only copies those stored
 * positions onto the children, so it depends on measure having run first in the same layout. Each
 * note's target comes from its cached targetViewBound.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class BalloonNoteContainer : Model
    {
        public readonly NotePane notePane;

        public BalloonNoteContainer(NotePane notePane) : base(0, null)
        {
            this.notePane = notePane;
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new __View(this.notePane, viewModel);
        }

        public class __View : View
        {
            public readonly NotePane notePane;
            public __View(NotePane notePane, ViewModel vmodel = null) : base(notePane, vmodel, __composer)
            {
                this.notePane = notePane;
            }

            private static readonly __Composer __composer = new __Composer();

            private class __Composer : Composer
            {
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if(target.source is __View view)
                    {
                        var fontSize = context.fontSize;
                        var notePane = view.notePane;
                        var contentSize = notePane.viewWindow.contentPane.measuredSize;
                        // Parts are processed in reverse order, and bottomLimit starts at the
                        // content pane's measured height. The last note is therefore placed first
                        // and may sit lowest, and every earlier note is pushed above the note
                        // placed before it.
                        var parts = ListExtension.Reversed(view.layoutable.autoPositionMeasureParts);
                        var bottomLimit = contentSize.height;
                        // A balloon never starts left of 40% of the fit width, even when its
                        // target lies further left.
                        var minX = 0.4 * notePane.solutionFitWidth;
                        var maxBottom = 0.0;
                        foreach(var part in parts)
                        {
                            if(part.source is BalloonNote.__View noteView)
                            {
                                if(noteView.model is BalloonNote balloonNote)
                                {
                                    if(balloonNote.targetViewBound is Rect bound)
                                    {
                                        // x follows the target's centre, kept at least minX and
                                        // small enough that the right edge stays one font size
                                        // inside the fit width. y puts the bottom two font sizes
                                        // above the target's top, not below bottomLimit, and never
                                        // above 0. Example: fontSize 10, width 400, a 100×40 note,
                                        // target centre x 150 and top 200, bottomLimit 300 give x
                                        // = min(290, max(160, 150)) = 160 and y = max(0, min(300,
                                        // 180) - 40) = 140.
                                        var position = new Position(
                                            Math.Min(notePane.solutionFitWidth - noteView.width - fontSize, Math.Max(minX, bound.center.x)),
                                            Math.Max(0.0, Math.Min(bottomLimit, bound.top - 2.0 * fontSize) - noteView.height));
                                        balloonNote.prePlacePosition = position;
                                        // The next note's bottom may reach 0.3 font sizes below
                                        // this note's top, so neighbouring balloons overlap
                                        // slightly. In the example, bottomLimit becomes 143.
                                        bottomLimit = position.y + 0.3 * fontSize;
                                        maxBottom = Math.Max(maxBottom, position.y + noteView.height);
                                    }
                                    else
                                    {
                                        Assert.DebugFalse();
                                    }
                                }
                                else
                                {
                                    Assert.DebugFalse();
                                }
                            }
                            else
                            {
                                Assert.DebugFalse();
                            }
                        }
                        // Takes the full fit width, and enough height to reach the lowest balloon
                        // plus half a font size.
                        target.applyContentMeasure(context, new Size(notePane.solutionFitWidth, maxBottom + fontSize * 0.5), new Margin(), view.font, 0.0, -1e7);
                        return;
                    }
                    Assert.DebugFalse();
                }

                /// <summary>
                /// Applies the positions stored by measureAutoSize. A note without a stored
                /// position fails a debug assert and is left where it was.
                /// </summary>
                public override void composeAutoParts(Layout.Context context, Layoutable target)
                {
                    if(target.source is __View view)
                    {
                        foreach(var part in view.layoutable.autoPositionMeasureParts)
                        {
                            if(part.source is BalloonNote.__View noteView)
                            {
                                if(noteView.model is BalloonNote balloonNote)
                                {
                                    if(balloonNote.prePlacePosition is Position position)
                                    {
                                        target.setChildPosition(part, position.x, position.y);
                                    }
                                    else
                                    {
                                        Assert.DebugFalse();
                                    }
                                }
                                else
                                {
                                    Assert.DebugFalse();
                                }
                            }
                            else
                            {
                                Assert.DebugFalse();
                            }
                        }
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }
            }
        }
    }
}
