/*
 * Holds the style for displayed text plus an optional separate style for playback. The
 * constructors either take a ready TextStyle or build one from face, style, size and color. Only
 * the first constructor can set a playback style.
 */
namespace FXCore
{
    public struct TextSpec
    {
        public readonly TextStyle textStyle;
        public readonly TextStyle? textStyleForPlayback;

        public TextSpec(TextStyle textStyle, TextStyle? textStyleForPlayback = null)
        {
            this.textStyle = textStyle;
            this.textStyleForPlayback = textStyleForPlayback;
        }

        public TextSpec(Font.TypeFace typeFace, Font.TypeStyle typeStyle, int typeSize, StyleSpec.Color textColor)
        {
            this.textStyle = new TextStyle(new Font.Style(typeFace, typeStyle, typeSize), textColor);
            this.textStyleForPlayback = null;
        }

        /// <summary>
        /// Chains to the four-argument constructor with color None. default(TextSpec) bypasses
        /// this, so it does not get these unspecified values.
        /// </summary>
        public TextSpec(Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1)
            : this(typeFace, typeStyle, typeSize, StyleSpec.Color.None)
        { }
    }
}
