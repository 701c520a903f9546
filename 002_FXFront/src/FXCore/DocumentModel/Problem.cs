/*
 * Models one numbered problem inside a section. It carries payment and solution-state flags, and
 * derives its enclosing section, a chapter/section/problem index triple and whether it counts as
 * premium content. The section is found by walking ancestors and then cached. The premium flag is
 * computed once from that section's problem group ranges, so both depend on the problem already
 * sitting under a Section with its index set. The view frame pairs a bold index label with the
 * problem body through a nested view whose composers lay out a header followed by at most one body
 * child. SolutionInfo pulls problem text, answer, steps or error out of a solution stream and
 * stamps each instance from a shared counter.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CSExtension;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace FXCore
{
	//　設問
    public class Problem : DocObject, ISequencedModel
	{
        public int index { get; set; }
       
		// 解答入力用の特殊処理がある。
		// apply void
		public enum Command
		{
			simplify, expand, divide, limit, differentiate, integrate, compute, evaluate, 
			factorize, equation, inequality, multiEquation, graph, generalSolve
		}
		/// <summary>
		/// Maps an operator mark to its Command; any mark not listed trips a debug assertion and
		/// yields null, so callers must handle a null result.
		/// </summary>
		public static Command?commandApply(int mark)
		{
			Command? command = null;
			switch(mark)
			{
				case (int)Operator.Mark.simplifyCommand : command = Command.simplify; break;
				case (int)Operator.Mark.expandCommand : command = Command.expand; break;
				case (int)Operator.Mark.divideCommand : command = Command.divide; break;
				case (int)Operator.Mark.limitCommand : command = Command.limit; break;
				case (int)Operator.Mark.differentiateCommand : command = Command.differentiate; break;
				case (int)Operator.Mark.integrateCommand : command = Command.integrate; break;
				case (int)Operator.Mark.computeCommand : command = Command.compute; break;
				case (int)Operator.Mark.evaluateCommand : command = Command.evaluate; break;
				case (int)Operator.Mark.factorizeCommand : command = Command.factorize; break;
				case (int)Operator.Mark.equationCommand : command = Command.equation; break;
				case (int)Operator.Mark.inequalityCommand : command = Command.inequality; break;
				case (int)Operator.Mark.multiEquationCommand : command = Command.multiEquation; break;
				case (int)Operator.Mark.graphCommand : command = Command.graph; break;
				case (int)Operator.Mark.generalSolveCommand : command = Command.generalSolve; break;
				default: Assert.DebugFalse(); break;
			}
			return command;
		}

		public List<VariableExpression> variables = new List<VariableExpression>();

		public Problem(int modelId = 0) : base(modelId)
		{
			index = -1;
			paid = false;
			solutionEmpty = false;
			solutionError = false;
		}
        public bool paid { get; set; }
		public bool solutionEmpty { get; set; }
		public bool solutionError { get; set; }

		/// <summary>
		/// Computed once and never reset, so a later change to index or parent does not change the
		/// cached answer.
		/// </summary>
		bool? __isPremiumContent;
		public bool isPremiumContent
		{
			get
			{
				if (__isPremiumContent == null)
				{
					// A problem with no Section ancestor is always treated as non-premium.
					if (section != null)
					{
						// Worked example: with ranges (1,4,7,13), indexes 1–3 are basic; in 4–6
						// only 6 (divisible by 3) is free; in 7–12 only 9 (divisible by 9) is
						// free.
						var (basicIndexL, basicIndexH, premiumIndexH, indexH) = section.problemGroupIndexRanges;
						var pindex = index;
						Assert.Debug(basicIndexL <= pindex);
						if (pindex < basicIndexH)
							__isPremiumContent = false;
						else if(pindex < premiumIndexH)
							__isPremiumContent = pindex % 3 != 0;
						else
						{
							Assert.Debug(pindex < indexH);
							__isPremiumContent = pindex % 9 != 0;
						}
					}
					else
						__isPremiumContent = false;
				}
				return __isPremiumContent.Value;
			}
		}

		Section __section;
		public Section section
		{
			get
			{
				// Caches the first Section ancestor; if none exists the field stays null and the
				// ancestors are scanned again on every read.
				if(__section == null)
				{
					foreach(var ancestor in ancestors())
					{
						if (ancestor is Section sect)
						{
							__section = sect;
							break;
						}
					}
				}
				return __section;
			}
		}
	
		// 同じ値を使い回すことが想定されるので、Equalsは定義してある。
		// probelmは常に、index情報として使われる。
		// ぐらい強い縛りをかけておくと
		// Probelmは常に複数の右辺値参照されることはないから、
		// 単数の左辺値参照になる。
		public struct Index
		{
			public readonly int chapterIndex;
			public readonly int sectionIndex;
			public readonly int problemIndex;
			public Index(int chapterIndex = 0, int sectionIndex = 0, int problemIndex = 0)
			{
				this.chapterIndex = chapterIndex;
				this.sectionIndex = sectionIndex;
				this.problemIndex = problemIndex;
			}
			/// <summary>
			/// True only for the all-zero triple, which is what every fallback path of problemIndex
			/// returns.
			/// </summary>
			public bool isNull => chapterIndex == 0 && sectionIndex == 0 && problemIndex == 0;
			public override bool Equals(object other) => other is Index && this == (Index)other;
			/// <summary>
			/// Combines the three fields by XOR, so equal indexes always produce equal hashes as
			/// Equals requires.
			/// </summary>
			public override int GetHashCode() => chapterIndex.GetHashCode() ^ sectionIndex.GetHashCode() ^ problemIndex.GetHashCode();
			public static bool operator ==(Index left, Index right) => left.chapterIndex == right.chapterIndex && left.sectionIndex == right.sectionIndex && left.problemIndex == right.problemIndex;
			public static bool operator !=(Index left, Index right) => !(left == right);
		}

		public Index problemIndex
		{
			get
			{
				// Reaches the chapter and section numbers through section.docSection.docChapter; a
				// missing section returns an all-zero Index quietly, while a missing docSection or
				// docChapter also trips a debug assertion.
				var section = this.section;
				if (section == null)
					return new Index();
				var docSection = section.docSection;
				if (docSection == null)
				{
					Assert.DebugFalse();
					return new Index();
				}
				var docChapter = docSection.docChapter;
				if (docChapter == null)
				{
					Assert.DebugFalse();
					return new Index();
				}
				return new Index(docChapter.index, docSection.index, index);
			}
		}

		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
		{
			// The header label is the problem's own index, drawn bold with a minimum width of 2 em
			// so labels line up.
			var indexView = new TextView(viewModel, index.ToString(), margin:null, padding:null); 
			indexView.measureSpec.fontStyle = new Font.Style(Font.TypeFace.textNonSerif, Font.TypeStyle.bold, -1);
			// MuteBlue when paid service is on or the problem is not premium, otherwise Brick;
			// reading isPremiumContent here fixes its cached value.
			indexView.textColor = UserAccount.isPaidServiceEnabled || !isPremiumContent ? StyleSpec.Color.MuteBlue : StyleSpec.Color.Brick;
			indexView.measureSpec.padding = Padding.Spec.em(0, 0, 0.7, 0);
			indexView.measureSpec.minSize = Size.Spec.em(2, 0);
			return new __View(this, viewModel, indexView)
			{ 
				measureSpec = { margin = Margin.Spec.em(0, 1, 0, 1) },
			};
		}

		/// <summary>
		/// Expects the frame built by createViewFrame; the header is passed so body content is
		/// arranged after it. Any other view trips a debug assertion and returns null.
		/// </summary>
		public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
		{
			if (viewModel.view is __View container)
				return ViewBuilder.argContainer(container, container.header, args);
			else
			{
				Assert.DebugFalse();
				return null;
			}
		}

		public class SolutionInfo
		{
			/// <summary>
			/// Shared by all SolutionInfo instances, so stamps rise in creation and capture order
			/// across the whole process.
			/// </summary>
			static int __timeStampIndex;
			public static ProblemText getProblemText(Stream solutionData)
			{
				var pt = Reader.getProblemText(solutionData);
				if (pt != null)
					return pt;
				else
				{
					Assert.DebugFalse();
					return null;
				}
			}
			/// <summary>
			/// A null code or solverSuccess takes the success path, which needs the problem text
			/// and the main solution steps, while the answer is optional. Any other code takes the
			/// error path, which needs the problem text and an error message. Any missing piece
			/// returns null, never a partial object.
			/// </summary>
			public static SolutionInfo apply(Stream solutionData, Solver.Result.ReturnCode? rcode = null)
			{
				if (rcode == null || rcode == Solver.Result.ReturnCode.solverSuccess)
				{
					// ここまで来たらもう、Characterに翻訳されているはず。
					var ch = Reader.getCharacter(solutionData);
					if (ch == null)
						return null;
					// The problem text is found in two steps: the tagged character first, then a
					// ProblemText descendant inside that character's model.
					var pch = ch.findCharacterWithTag(Content.Tag.tagProblemText);
					if (pch == null)
						return null;
					var pm = pch.getModel();
					if (pm == null)
						return null;
					// ProblemText
					var ptext = pm.findDescendentWithTag(Tag.tagProblemText);
					if (ptext == null || !(ptext is ProblemText))
						return null;
					var stepChx = ch.findCharacterWithTag(Content.Tag.tagMainProblemSolution);
					if (stepChx == null)
						return null;
					var ansChx = ch.findContentWithTag(Content.Tag.tagMainProblemAnswer);
					return new SolutionInfo(ptext as ProblemText, ch, ansChx?.getModel(), stepChx);
				}
				else  // error case
				{
					var ch = Reader.getCharacter(solutionData);
					if (ch == null)
						return null;
					var pch = ch.findCharacterWithTag(Content.Tag.tagProblemText);
					if (pch == null)
						return null;
					var pm = pch.getModel();
					if (pm == null)
						return null;
					// ProblemText
					var ptext = pm.findDescendentWithTag(Tag.tagProblemText);
					if (ptext == null || !(ptext is ProblemText))
						return null;
					var errorChx = ch.findCharacterWithTag(Content.Tag.tagSolverErrorMessage);
					if (errorChx == null)
						return null;
					return new SolutionInfo(ptext as ProblemText, ch, null, null, errorChx);
				}
			}
			/// <summary>
			/// Pre-increments, so the first stamp issued is 1.
			/// </summary>
			static int getNextTimeStampIndex { get { __timeStampIndex++; return __timeStampIndex; } }
			ProblemText __problemText;
			public ProblemText problemText => __problemText;
			Character __mainCharacter;
			public Character mainCharacter => __mainCharacter;
			public Model answer { get; private set; }
			public Character steps { get; private set; }
			public Character error { get; private set; }
			int __timeStamp;
			public int timeStamp => __timeStamp;

			public SolutionInfo(ProblemText problemText, Character mainCharacter, Model answer, Character steps, Character error = null)
			{
				__problemText = problemText;
				__mainCharacter = mainCharacter;
				this.answer = answer;
				this.steps = steps;
				this.error = error;
				__timeStamp = getNextTimeStampIndex;
			}
			public bool isError => error != null;
			public void captureTimeStamp()
			{
				// Replaces the stamp with one newer than every stamp issued so far.
				__timeStamp = getNextTimeStampIndex;
			}
		}

		public class __View : View
		{
			public readonly Problem problem;
			public readonly View header;

			/// <summary>
			/// Both composers are static and shared by every __View instance.
			/// </summary>
			static readonly __Composer __composer = new __Composer();
			static readonly __LineComposer __lineComposer = new __LineComposer();

			class __Composer: FirstLineHorzComposer
			{
				public override bool beginMeasure(Layout.Context context, Layoutable target)
				{
					// When the view holds exactly the header plus a block expression, the
					// expression's padding is cleared before measuring, so the body's first line
					// sits beside the header without extra inset.
					var ml = target.autoPositionMeasureParts;
					if (ml.Count == 2 && ml[1].source is BlockExpressionView be)
						be.measureSpec.padding = null;
					return base.beginMeasure(context, target);
				}
			}

			class __LineComposer : WrapLineComposer
			{
				protected override Layoutable lineContainer(Layoutable target)
				{
					// Only the body child wraps lines. A header-only view has no line container,
					// and any other child layout trips a debug assertion.
					if (target.source is __View pcontainer)
					{
						if (pcontainer.childCount == 1 && pcontainer.header == pcontainer.childList[0])
							return null;
						else if (pcontainer.childCount == 2 && pcontainer.header == pcontainer.childList[0])
							return pcontainer.childList[1].layoutable;
						else
						{
							Assert.DebugFalse();
							return null;
						}
					}
					else
					{
						Assert.DebugFalse();
						return null;
					}
				}
			}
			/// <summary>
			/// Starts focusable with the header as its first and only child; the body is added
			/// after it.
			/// </summary>
			public __View(Problem problem, ViewModel vmodel, View header) : base(vmodel.viewPane, vmodel, __composer, __lineComposer, null, null)
			{
				this.problem = problem;
				this.header = header;
				focusable = true;
				addChild(header);
			}
		}
	}
}
