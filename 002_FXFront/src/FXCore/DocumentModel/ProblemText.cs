/*
 * Defines the document models for problem wording and editing. InlineText holds a plain string
 * shown as flowing text. ProblemText holds the edit expressions and the chosen command.
 * ProblemTemplate looks up named template documents, and ProblemEditTemplate is a bare vertical
 * container of edit expressions. ProblemTemplate keeps the template document and its name list in
 * static fields, loaded on first access and shared by all callers.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using CSExtension;

namespace FXCore
{
	// 設問文
	// 将来的に単純なシーケンス構造にするかもしれないので、
	// 固有の表示概念もまだ入れてあります。
	public class InlineText : DocObject, ITextModel
	{
		public string text { get; set; }
		public InlineText(int modelId = 0) : base(modelId)
		{
			text = "";
		}
		public string getText => text;
		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) => new TextFlowView(viewModel, text);

		public override bool sameNode(Model other)
		{
			// Two InlineText nodes match when their strings are equal, whatever their model ids.
			if (other is InlineText itext)
				return text == itext.text;
			else
				return false;
		}
	}

	//	問題文のモデル。
	//  Problem文が編集インタフェース系情報を持つようにする。
	public class ProblemText : DocObject, IEditExpressionWrapper
	{
		public List<Expression> editExpressions { get; set; } = new List<Expression>();
        public ProblemText(int modelId = 0) : base(modelId) {}
		public Problem.Command command { get; set; }
		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
        {
            var containerView = new VertBoxView(viewModel);
            // In player windows the container is tagged so the player display stays locked.
            if (viewModel.viewWindow.forPlayer)  // forPlayer
                containerView.attachTag(View.Tag.lockPlayerDisplay);
            return containerView;
        }
	}
	
	// 設問テンプレート
	// シングルトンとIO管理
	public class ProblemTemplate : DocObject, IEditExpressionWrapper
	{
		static MainDocument __templateDocument = null;
		static List<(string, MainDocument)> __templateList = null;
		public List<Expression> editExpressions { get; set; } = new List<Expression>();

        public ProblemTemplate(int modelId = 0) : base(modelId) {}
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) => new View(viewModel.viewPane, viewModel, Composer.verticalComposer, null, null, null); 

		public static MainDocument templateDocument
		{
			get
			{
				// If DocManager supplies no template document, a debug assertion fires and null is
				// returned; the next read tries again.
				if(__templateDocument == null)
				{
					var tdoc = DocManager.problemTemplateDocument;
					if (tdoc != null)
						__templateDocument = tdoc;
					else
						Assert.DebugFalse();
				}
				return __templateDocument;
			}
		}
		public static List<(string, MainDocument)> templateList
		{
			get
			{
				if(__templateList == null)
				{
					// Built once from the template document and never refreshed afterwards.
					__templateList = MainDocument.subDocumentsKeyStrings(templateDocument);
				}
				return __templateList;
			}
		}
		public static MainDocument templateDoc(string templateName)
		{
			// Exact-name linear search: the first match wins when names repeat, and an unknown
			// name returns null.
			foreach(var (name, tdoc) in templateList)
			{
				if (name == templateName)
					return tdoc;
			}
			return null;
		}
	}

	public class ProblemEditTemplate : DocObject, IEditExpressionWrapper
	{
		public List<Expression> editExpressions { get; set; } = new List<Expression>();
        public ProblemEditTemplate(int modelId = 0) : base(modelId) {}
        public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) => new View(viewModel.viewPane, viewModel, Composer.verticalComposer, null, null, null); 
	}
}
