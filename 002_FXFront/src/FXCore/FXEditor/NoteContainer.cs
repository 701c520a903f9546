/*
 * Shows notes inside a character window's content by wrapping each note's content in a new
 * decorated block and adding it under a given container model. It also remembers which reference
 * models should be skipped. In this class hideNote does nothing, and both undo methods only trip
 * debug assertions.
 */
using System.Collections.Generic;

using CSExtension;

namespace FXCore
{
    public class NoteContainer : NoteHolder
    {
        public readonly CharacterWindow charWindow;
        public readonly ViewModel noteContainer;

        public NoteContainer(CharacterWindow charWindow, ViewModel noteContainer)
        {
            this.charWindow = charWindow;
            this.noteContainer = noteContainer;
        }

        public virtual void showNote(Note note)
        {
            // The wrapper gets a hollow round-box header tag and 0.4 em horizontal margins. It is
            // added under the container first, then the note's content is added under the wrapper.
            var containerModel = new DecoratedBlock(0);
            containerModel.attachTagObject(new Model.NonSequenceHeaderTag(Model.Tag.tagHollowRoundBox, StyleSpec.Color.DreamDarkGreen));
            containerModel.marginSpec = Margin.Spec.em(0, 0.4, 0, 0.4);
            charWindow.contentPane.addChildModel(noteContainer, containerModel);
            charWindow.contentPane.addChildModel(containerModel, note.contentModel);
        }

        public virtual void hideNote(ViewModel reference, Model content)
        {
        }

        public virtual void undoShowNote(Model content)
        {
            Assert.DebugFalse();
        }

        public virtual void undoHideNote(Model content)
        {
            Assert.DebugFalse();
        }

        private List<Model> __skippedNotes = new List<Model>();

        /// <summary>
        /// Records each reference once; a repeated reference is ignored.
        /// </summary>
        public void skipNote(Model reference)
        {
            if (!__skippedNotes.Contains(reference))
            {
                __skippedNotes.Add(reference);
            }
        }

        public bool isSkipedNote(Model reference)
        {
            return __skippedNotes.Contains(reference);
        }
    }
}
