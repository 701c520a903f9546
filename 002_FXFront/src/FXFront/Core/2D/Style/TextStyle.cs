/*
 * Pairs a font style with a color. Factory overloads build the font style from face, style and
 * size. The type can check whether both parts are fully specified, and it can convert its font
 * part to device pixel units while keeping the color.
 */
namespace FXCore
{
    /**
	TextStyle := Style x StyleSpec.Color	
	*/
    public struct TextStyle
    {
        public readonly Font.Style fontStyle;
        public readonly StyleSpec.Color color;

        public TextStyle(Font.Style fontStyle, StyleSpec.Color color)
        {
            this.fontStyle = fontStyle;
            this.color = color;
        }

        public static TextStyle make(Font.TypeFace typeFace, Font.TypeStyle typeStyle, int typeSize, StyleSpec.Color color)
        {
            return new TextStyle(new Font.Style(typeFace, typeStyle, typeSize), color);
        }

        public static TextStyle make(Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1)
        {
            return make(typeFace, typeStyle, typeSize, StyleSpec.Color.None);
        }

        /// <summary>
        /// True only when the font style reports itself explicit and a color other than None is
        /// set.
        /// </summary>
        public bool isExplicit { get { return this.fontStyle.isExplicit && this.color != StyleSpec.Color.None; } }

        public TextStyle convertToDevicePixelUnit()
        {
            return new TextStyle(this.fontStyle.convertToDevicePixelUnit(), this.color);
        }
    }
}
