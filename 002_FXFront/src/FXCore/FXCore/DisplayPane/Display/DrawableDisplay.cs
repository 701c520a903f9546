/*
 * Base for leaf displays whose content is painted at drawableOffset from their top-left corner.
 * Any change of position, size or effective transparency marks the display invalid in the pane,
 * and during a stroke pass an undrawn display is handed to the pane. It also supplies the animator
 * transformers: showing needs a display not yet drawn and first makes it fully transparent, while
 * hiding needs a display that has been drawn.
 */
using System;
using System.Diagnostics;

using CSExtension;

using Command =System.String;

using Font = FXCore.Font;
using LineStyle = FXCore.StyleSpec.LineStyle;
using Color = FXCore.StyleSpec.Color;

namespace FXCore
{
    public class DrawableDisplay : Display
    {
		public readonly Position drawableOffset ;

		public DrawableDisplay(DisplayPane displayPane,Position drawableOffset) : base(displayPane) { this.drawableOffset = drawableOffset ; }

		public virtual DisplayAnimator.Transformer transformerForShow(DisplayAnimator displayAnimator)
		{
			Assert.Debug(!drawn) ;
            setTransparencyValue(0) ;
			return new DisplayAnimator.Shower(displayAnimator) ;
		}
		public DisplayAnimator.Transformer transformerForHide(DisplayAnimator displayAnimator)
		{
			Assert.Debug(drawn) ;
			return new DisplayAnimator.Hider(displayAnimator) ;
		}

		public override void setPosition(Position pos) { base.setPosition(pos) ; displayPane.addInvalid(this) ; }
		public override void setSize(Size sz) { base.setSize(sz) ; displayPane.addInvalid(this) ; }

		/// <summary>
		/// The comparison is made on the 0..255 value, so a change that truncates to the same step
		/// does not invalidate.
		/// </summary>
		public override void setTransparencyValue(double t) { int or = transparency ; base.setTransparencyValue(t) ; if (or != transparency) { displayPane.addInvalid(this) ; } }

		/////////
		protected override void showAndStrokeSelf(DisplayPane dpane)
		{
			if (!drawn) { dpane.showAndStroke(this) ; }
		}

		//////////
		public override Display cloneSelf()
		{
			Assert.DebugFalse() ;
			return this ;
		}
		public override Display initClone(Display clone)
		{
			if (clone is DrawableDisplay)
			{
				return (clone is DrawableDisplay) ? base.initClone(clone) : clone ;
			}
			else
			{
				Assert.DebugFalse() ;
				return clone ;
			}
		}

	}
}
