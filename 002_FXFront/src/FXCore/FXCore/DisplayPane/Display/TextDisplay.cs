/*
 * Paints one string whose face and style are fixed at construction; only font size and colour can
 * change, and each change marks the display invalid in the pane. The string is drawn at the
 * absolute position plus drawableOffset, with the colour passed through withTransparency using the
 * current transparency. Clones rebuild string, face, style, size, colour and offset, then copy the
 * shared Display fields.
 */
using System;
using System.Linq;

using CSExtension;

using Command =System.String;

using Font = FXCore.Font;
using LineStyle = FXCore.StyleSpec.LineStyle;
using Color = FXCore.StyleSpec.Color;

namespace FXCore
{
    public class TextDisplay : DrawableDisplay
    {
		public readonly string _string ;
		public readonly Font.TypeFace typeFace ;
		public readonly Font.TypeStyle typeStyle ;

		public Color color { get ; private set ; }

		int __fontSize ;
		public int fontSize => __fontSize ;

		public TextDisplay(DisplayPane displayPane,string _string,Font.TypeFace typeFace,Font.TypeStyle typeStyle,int fontSize,Color color,Position offset) :
			base(displayPane,offset) { ; this._string = _string ; this.typeFace = typeFace ; this.typeStyle = typeStyle ; this.__fontSize = Math.Max(0,fontSize) ; this.color = color ; }

		public TextDisplay(DisplayPane displayPane,string _string,Font font,Color color,Position offset = default) : 
			this(displayPane,_string,font.style.typeFace,font.style.typeStyle,font.style.typeSize,color,offset) { ; }

		/// <summary>
		/// A negative size is stored as 0; for example, -3 becomes 0.
		/// </summary>
		public void setFontSize(int fsize) { if (__fontSize != fsize) { __fontSize = Math.Max(0,fsize) ; displayPane.addInvalid(this) ; } }
		public void setTextColor(Color c) { if (color != c) { color = c ; displayPane.addInvalid(this) ; } }

		public override void setTransparencyValue(double t) { base.setTransparencyValue(t) ; }

		////////
		protected override void drawSelf(DrawContext context) 
		{ 
			if (absolutePosition is Position pos)
			{
				// Nothing is drawn while the absolute position is unknown.
				context.drawString(this,pos.x + drawableOffset.x,pos.y + drawableOffset.y,_string,typeFace,typeStyle,fontSize,color.withTransparency(transparency)) ; 
			}
			else
			{
				Assert.DebugFalse() ;
			}
		}

		///////////////////
		//
		public override Display cloneSelf()
		{
			return initClone(new TextDisplay(displayPane,_string,typeFace,typeStyle,__fontSize,color,drawableOffset)) ;
		}
		public override Display initClone(Display clone)
		{
			if (clone is TextDisplay) { ((TextDisplay)clone).__fontSize = __fontSize ; return base.initClone(clone) ; }
			else 
			{
				Assert.DebugFalse() ;
				return clone ;
			}
		}
    }
}
