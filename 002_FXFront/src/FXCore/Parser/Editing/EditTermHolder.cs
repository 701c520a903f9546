namespace FXCore
{
    // An edit terms that holds an expression that needs to be edited or rewhich can containing another expression.
    public class EditTermHolder : EditTermRun
    {
        /// <summary>
        /// A holder accepts a child only while it is empty, so it contains at most one term.
        /// </summary>
        public override bool validNode(Model c) {
            return childCount < 1;
        }
    }

    /// <summary>
    /// This holder is built with its key term already added, so it accepts no other child.
    /// </summary>
    public class EditTermVarHolder : EditTermHolder
    {
        public EditTermVarHolder(EditKeyTerm x) {
            addChild(new Model[] { x });
        }
    }
}
