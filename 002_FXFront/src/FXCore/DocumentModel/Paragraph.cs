/*
 * A paragraph block whose view frame is a multi-line composer view built on the view model's pane.
 */
using System.Collections.Generic;

using Xamarin.Forms;


namespace FXCore
{
    public class Paragraph : Block
    {
        public Paragraph(int modelId = 0) : base(modelId) {}
		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) => new MultiLineComposerView(viewModel.viewPane, viewModel);
	}
}
