namespace FXCore
{
    /// <summary>
    /// The note holder spec
    /// Noteholder can contain any decorated block model.
    /// Holder model contains two models; reference and content.
    /// The reference model should keep as it is and the content model's visibility will be changed as hidden/showing attribute.
    /// Holder model contains original meaning context that is stated with the reference and content model.
    /// A container contains the holder model should keep the attaching context even in case of deriving steps.
    /// Holder model usually instanced by an evaluation context flagging as a temporal conclusion.
    /// A real conclusion is later derived by composing the other equating model via any evaluation step.
    /// The holder model will be decomposed/erased after the new conclusion is determined.
    /// Each note holder remembers the reference evaluation context to keep the original meaning context any time.
    /// And then, the holder model is composed with the new conclusion model to make its replacement. 
    /// The composed new conclusion can be derived more. When the final teleology concluding model is arrived, 
    /// the composite model should be equivalent to the reference model.
    /// In the other hand, the content model can be derived anytime. When the content model is composed with the reference model,
    /// the equivalence is confirmed.
    /// The resulting context obstains the teleology checking in addition to the stopping message.
    /// All content of the holder model must be visible when showing it. The holder keeps its state visible/invisible.
    /// However, it can contain other holder models which could not be visible.
    /// Every change of the content including start/stop rendering must notified the parent holder model.
    /// When rendering a holder model, the holder is visible but the content maybe not.
    /// When a tutor event attached to the holder is triggered, the holder changes the content visibility to visible
    /// </summary>

    public interface NoteHolder
    {
        /// <summary>
        /// This takes a whole Note, while hideNote takes the reference and the content separately.
        /// </summary>
        void showNote(Note note);
        void hideNote(ViewModel reference, Model content);
        /// <summary>
        /// Both undo calls identify a note by its content model alone. Content models must
        /// therefore differ between the notes of one holder.
        /// </summary>
        void undoShowNote(Model content);
        void undoHideNote(Model content);
        /// <summary>
        /// Skip state is keyed by the reference model, and isSkipedNote must be queried with that
        /// same reference.
        /// </summary>
        void skipNote(Model reference);

        bool isSkipedNote(Model reference);
    }

}
