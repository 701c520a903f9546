/*
 * A white hollow-round-box note block shown beside the content. It takes its target position from
 * the balloon note for the same Note and holds the vertical slot that SideNoteContainer assigns to
 * it.
 */
using System;
using System.Collections.Generic;
using CSExtension;
using StyleSpec = FXCore.StyleSpec;

namespace FXCore
{
    public class SideNote : DecoratedBlock
    {
        public readonly NotePane notePane;
        public readonly Note note;
        /// <summary>
        /// All three values start at -1, which means the note has no slot yet; valid stays false
        /// until the container's measure pass replaces this object.
        /// </summary>
        public PreLayoutInfo preLayoutInfo = new PreLayoutInfo { target_y = -1, top = -1, bottom = -1 };

        public SideNote(NotePane notePane, Note note) : base(0)
        {
            this.notePane = notePane;
            this.note = note;

            this.attachTagObject(new NonSequenceHeaderTag(Model.Tag.tagHollowRoundBox, new StyleSpec.Color?(StyleSpec.Color.White)));
        }

        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            var view = base.createViewFrame(viewModel, args);

            view.fillColor = StyleSpec.Color.White;
            view.textColor = StyleSpec.Color.Black;
            view.attachTag(View.Tag.lockPlayerDisplay);
            
            return view;
        }

        /// <summary>
        /// Reuses the bound cached by the balloon note for the same Note. It is null when the pane
        /// has no info for the note or that info has no balloon note.
        /// </summary>
        public Rect? targetViewBound
        {
            get
            {
                var noteView = this.notePane.getNoteInfo(this.note);
                return noteView?.balloonNote?.targetViewBound;
            }
        }

        /// <summary>
        /// A vertical slot in container coordinates: target_y is the y the note aims at, and top
        /// and bottom mark the reserved range, which includes spacing.
        /// </summary>
        public class PreLayoutInfo
        {
            public Double target_y = -1;
            public Double top = -1;
            public Double bottom = -1;

            public PreLayoutInfo(Double target_y = -1, Double top = -1, Double bottom = -1)
            {
                this.target_y = target_y;
                this.top = top;
                this.bottom = bottom;
            }

            private void reset()
            {
                target_y = -1;
                top = -1;
                bottom = -1;
            }

            public Double height => bottom - top;
            /// <summary>
            /// Valid requires a non-negative target_y, a non-negative top, and a bottom not above
            /// top; a slot of zero height still counts as valid.
            /// </summary>
            public Boolean valid => (target_y >= 0 && top >= 0 && bottom >= top);
        }
    }
}
