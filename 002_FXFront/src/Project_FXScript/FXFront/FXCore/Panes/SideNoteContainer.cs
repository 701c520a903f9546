/*
 * Lays side notes out in a column so that each sits as near as it can to the vertical centre of
 * its target without overlapping the others. During measuring, each note gets a slot centred on
 * its target, resolveConflicts pushes overlapping slots apart, and the results are stored in each
 * SideNote.preLayoutInfo. Composing then places every note inside its stored slot, so measuring
 * must run first. The container's width is the header margin plus the note fit width, and its
 * height is the bottom of the last slot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CSExtension;

using StyleSpec = FXCore.StyleSpec;

namespace FXCore
{
    public class SideNoteContainer : Model
    {
        public readonly NotePane notePane;

        public SideNoteContainer(NotePane notePane) : base(0, null)
        {
            this.notePane = notePane;
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            return new __View(this, viewModel);
        }

        public class __View : View
        {
            public readonly SideNoteContainer sideContainer;
            public __View(SideNoteContainer sideContainer, ViewModel vmodel = null) : base(sideContainer.notePane, vmodel, __composer)
            {
                this.sideContainer = sideContainer;
            }

            private static readonly __Composer __composer = new __Composer();

            private class __Composer : Composer
            {
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if(target.source is __View view)
                    {
                        var notePane = view.sideContainer.notePane;
                        var parts = view.layoutable.autoPositionMeasureParts;
                        // The width is set by the pane; the height stays 0 when there are no
                        // notes.
                        var width = notePane.sideNoteHeaderMargin + notePane.noteFitWidth;
                        var height = 0.0;
                        if(ListExtension.NonEmpty(parts))
                        {
                            // Collects (view, model) pairs in part order, and resolveConflicts
                            // works through them in that order.
                            var notes = new List<(DecoratedBlock.__View, SideNote)>();
                            foreach(var part in parts)
                            {
                                if(part.source is DecoratedBlock.__View blockView)
                                {
                                    if(blockView.model is SideNote sideNote)
                                    {
                                        notes.Add((blockView, sideNote));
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
                            preLayoutSideNotes(context, notes);
                            // resolveConflicts returns slots in which each slot starts at or below
                            // the end of the one before it, so the last slot has the largest
                            // bottom and sets the height.
                            height = Math.Max(height, ListExtension.Last(notes).Item2.preLayoutInfo.bottom);
                        }
                        target.applyContentMeasure(context, new Size(width, height), new Margin(), view.font, 0.0, -1e7);
                        return;
                    }
                    Assert.DebugFalse();
                }

                public override void composeAutoParts(Layout.Context context, Layoutable target)
                {
                    // Each slot has spacing added above and below the note, so adding spacing to
                    // top puts the view inside its slot. Example: fontSize 10 gives spacing 2, and
                    // a view 30 tall aimed at y 100 gets the slot 83–117 and is placed at y 85.
                    var spacing = context.fontSize * 0.2;
                    if(target.source is __View view)
                    {
                        foreach(var part in view.layoutable.autoPositionMeasureParts)
                        {
                            if(part.source is DecoratedBlock.__View blockView)
                            {
                                if(blockView.model is SideNote sideNote)
                                {
                                    Assert.Debug(sideNote.preLayoutInfo.valid);
                                    var y = sideNote.preLayoutInfo.top + spacing;
                                    target.setChildPosition(part, 0.0, y);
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

                /// <summary>
                /// Builds one slot per note, centred on bound.center.y with a half-height of half
                /// the view height plus spacing. It then resolves overlaps starting from a top
                /// limit of 0 and writes the slots back by index, so slot i goes to note i.
                /// </summary>
                private void preLayoutSideNotes(Layout.Context context, List<(DecoratedBlock.__View, SideNote)> notes)
                {
                    var spacing = context.fontSize * 0.2;
                    var playouts = new List<SideNote.PreLayoutInfo>();
                    foreach(var (blockView, sideNote) in notes)
                    {
                        if(sideNote.targetViewBound is Rect bound)
                        {
                            var target_y = bound.center.y;
                            var halfHeight = blockView.height * 0.5 + spacing;
                            playouts.Add(new SideNote.PreLayoutInfo(target_y, target_y - halfHeight, target_y + halfHeight));
                        }
                        else
                        {
                            Assert.DebugFalse();
                        }
                    }

                    playouts = resolveConflicts(0.0, playouts);
                    Assert.Debug(playouts.Count == notes.Count);
                    for(var i = 0; i < playouts.Count; i++)
                    {
                        var playout = playouts[i];
                        Assert.Debug(playout.valid);
                        notes[i].Item2.preLayoutInfo = playout;
                    }
                }

                /// <summary>
                /// Recursive. It takes the head slot, gathers the slots right after it that overlap
                /// the group's running bottom, and places that group. It then recurses on the
                /// remaining slots with topLimit set to where the placed ones end. Every returned
                /// slot starts at or below topLimit, and each starts at or after the end of the one
                /// before; an empty input gives an empty list.
                /// </summary>
                private List<SideNote.PreLayoutInfo> resolveConflicts(Double topLimit, List<SideNote.PreLayoutInfo> playouts)
                {
                    if(playouts.Count >= 1)
                    {
                        var head = playouts[0];
                        var tail = ListExtension.Tail(playouts);
                        Assert.Debug(head.valid);

                        var group = new List<SideNote.PreLayoutInfo> { head };
                        var top = head.top;
                        var bottom = head.bottom;
                        var totalHeight = head.height;
                        foreach(var playout in tail)
                        {
                            Assert.Debug(playout.valid);
                            // A slot joins the group only while its top lies above the group's
                            // current bottom. The first slot that fails this ends the group, even
                            // if a later slot would overlap.
                            if(!(playout.top < bottom))
                            {
                                break;
                            }
                            group.Add(playout);
                            top = Math.Min(top, playout.top);
                            bottom = Math.Max(bottom, playout.bottom);
                            totalHeight += playout.height;
                        }

                        // Overlapping slots are stacked end to end. The stack starts half the
                        // excess height above the group's original top, so it is centred on the
                        // original span, but it never starts above topLimit. Example: slots of
                        // height 20 at 40–60 and 50–70 give span 30, total 40, start 35, and slots
                        // 35–55 and 55–75, and the remaining slots continue from 75.
                        if(group.Count >= 2)
                        {
                            var span = bottom - top;
                            var y = Math.Max(topLimit, top - 0.5 * (totalHeight - span));
                            var placed = new List<SideNote.PreLayoutInfo>();
                            foreach(var playout in group)
                            {
                                placed.Add(new SideNote.PreLayoutInfo(playout.target_y, y, y + playout.height));
                                y += playout.height;
                            }
                            return ListExtension.Merge(placed, resolveConflicts(y, ListExtension.Drop(playouts, placed.Count)));
                        }

                        // A single slot that would start above topLimit is moved down to begin at
                        // topLimit, and its target_y is reset to the centre of the moved slot.
                        if(head.top < topLimit)
                        {
                            var moved = new SideNote.PreLayoutInfo(topLimit + 0.5 * head.height, topLimit, topLimit + head.height);
                            return Util.Cons(moved, resolveConflicts(moved.bottom, tail));
                        }

                        // A single slot that already fits is kept as it is, and the next slots may
                        // start at its bottom.
                        return Util.Cons(head, resolveConflicts(bottom, tail));
                    }
                    return new List<SideNote.PreLayoutInfo>();
                }
            }
        }
    }
}
