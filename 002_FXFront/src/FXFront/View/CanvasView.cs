/*
 * View for a Canvas model whose shared static composers adjust layout. A global canvas, meaning
 * one whose model carries the global-canvas tag, is measured with room around its content. On a
 * tall canvas, the first line's centerline sits near the top of the content.
 */
using System.Collections.Generic;

namespace FXCore
{
	public class CanvasView: View
	{
    static readonly __Composer __composer = new __Composer();
    class __Composer: WrapMultiComposer {
        public override void measureAutoSize(Layout.Context context, Layoutable target)
        {
            base.measureAutoSize(context, target);
            if(target.source is CanvasView canvasView && canvasView.isGlobalCanvas) {
                var fontSize = canvasView.getFontSize();
                var contentSize = canvasView.contentSize;
                // Adds 2.5 font sizes of width and 2 of height. With font size 10 and content 100
                // by 50, the measure becomes 125 by 70, with a top margin of centerline minus
                // contentOffset_y.
                target.applyContentMeasure(context, new Size(contentSize.width + fontSize*2.5, contentSize.height + fontSize*2), new Margin(0, canvasView.centerline - canvasView.contentOffset_y, 0, 0));
            }
        }
    }

    static readonly __LineComposer __lineComposer = new __LineComposer();
    class __LineComposer: LineComposer {
      public override double firstLineCenterline(Layoutable target) {
        if(target.source is CanvasView canvasView) {
          var fontSize = canvasView.getFontSize();
          // Font size 10, a measured height of 30 and contentOffset_y 5 put the centerline at 14.
          // Shorter or unmeasured canvases use the base rule.
          if(target.measureDefined && canvasView.height > 2*fontSize) {
            return canvasView.contentOffset_y + fontSize*0.9;
          } else {
            return base.firstLineCenterline(target);
          }
        } else {
          Assert.DebugFalse();
          return 0.0;
        }
      }
    }

		public readonly Canvas canvas;

		public CanvasView(ViewModel vmodel, Canvas canvas): base(vmodel.viewPane, vmodel: vmodel, composer: __composer, lineComposer: __lineComposer) {
			this.canvas = canvas;
		}

    public bool isGlobalCanvas
    {
      get {
        Assert.Debug(this.viewModel != null);
        return this.viewModel.model.hasTag(Model.Tag.tagGlobalCanvas);
      }
    }

    // override
    public override List<Layoutable> getAutoPositionParts()
    {
      // 全ての要素について、autoPosisionがあれば、左上とする
      foreach(var part in layoutable.parts)
      {
        if(part.isAutoPosition)
        {
          // Set before the base call, so the list it returns is built after these specs are in
          // place.
          part.measureSpec.position = new Position.Spec(0,0);
        }
      }
      return base.getAutoPositionParts();
    }
	}
}
