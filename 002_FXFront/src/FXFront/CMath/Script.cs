/*
 * Holds a math body with an optional subscript and superscript as children found by tag, at most
 * one of each by debug assertion. The composer fills the offset and size properties while
 * measuring and reads them back when placing the children.
 */
namespace FXCore
{
    public class ScriptView : View
    {
        protected ScriptView(ViewPane vpane, ViewModel vmodel, Composer composer = null) : base(vpane, vmodel, composer) { }

        /// <summary>
        /// Centerline offsets of each script relative to the body; null when that script is absent.
        /// </summary>
        public Position? super_cline_offset { get; set; }
        public Position? sub_cline_offset { get; set; }

        public Size? clineAbove { get; set; }
        public Size? clineBelow { get; set; }

        public View body
        {
            get
            {
                return findChildWithTag(Tag.body);
            }
        }

        public void addBody(View v)
        {
            Assert.Debug(body == null);

            v.setTag(Tag.body);
            addChild(v);
        }

        public View _subscript
        {
            get
            {
                return findChildWithTag(Tag.subScript);
            }
        }

        public void addSubScript(View v)
        {
            Assert.Debug(_subscript == null);

            v.setTag(Tag.subScript);
            addChild(v);
        }

        public View superscript
        {
            get
            {
                return findChildWithTag(Tag.superScript);
            }
        }

        public void addSuperScript(View v)
        {
            Assert.Debug(superscript == null);

            v.setTag(Tag.superScript);
            addChild(v);
        }
    }
}
