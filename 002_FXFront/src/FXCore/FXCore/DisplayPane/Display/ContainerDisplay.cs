/*
 * Groups child displays into one tree node. Drawing paints the children in list order. Removing a
 * child drops cached bitmaps up the ancestor chain and parks the child in the pane's deleted set.
 * Reinserting a parked child turns its remembered absolute position into one relative to this
 * container, so the child keeps its place on screen.
 */
using System;
using CSExtension;

using Command = System.String;

using Font = FXCore.Font;
using LineStyle = FXCore.StyleSpec.LineStyle;

namespace FXCore
{
    public class ContainerDisplay : Display
    {
		public ContainerDisplay(DisplayPane displayPane) : base(displayPane) { ; }

		////////
		public override void insertChild(Display disp, int index)
		{
			Assert.Debug(disp != null) ;

			if (displayPane.isDeletedDisplay(disp))
			{
				Assert.Debug(!displayPane.isDeletedDisplay(this)) ;
				if (disp.absolutePosition is Position childTop )
				{
					Position topInParent = childTop ;
					// The child's absolute position is read before insertion because insertion
					// runs attachParent, which resets the cached absolute position and would then
					// resolve it against this container.
					base.insertChild(disp,index) ;
					if (absolutePosition is Position parentTop)
					{
						// Example: a child parked at absolute (120,80), inserted under a container
						// at absolute (100,50), gets the local position (20,30).
						disp.setPosition(topInParent-parentTop) ;
					}
					else
					{
						Logger.displayLayout("insertChild setPosition fail") ;
					}
				}
				else
				{
					Logger.displayLayout("insertChild setPosition fail") ;
				}
			}
			else
			{
				base.insertChild(disp,index) ;
			}
		}

		////////
		public override void removeChild(Display disp)
		{
			Assert.Debug(disp != null) ;

			clearOffscreenBitmapOnDiryDescendent() ;

			base.removeChild(disp) ;

			displayPane.addDeletedDisplay(disp) ;
		}

		/////////
		protected override void drawSelf(DrawContext context)
		{
			foreach (Display child in childList) { child.draw(context) ; }
		}

		/////////
		public override Display cloneSelf()
		{
			return initClone(new ContainerDisplay(displayPane)) ;
		}
        public override Display initClone(Display clone)
        {
			return (clone is ContainerDisplay) ? base.initClone(clone) : clone ;
        }
	}
}
