/*
 * Groups lead text (the non-Problem children, typically a Paragraph) with a run of Problem
 * children, and can restrict how many problems are shown. The text list, problem list and index
 * range are built on first read and cached, so they assume the child list no longer changes.
 * subModels and loadProblems apply the same cut rule: walking children in order, non-problem
 * children are kept and the walk stops at the first problem whose index exceeds the limit.
 */
using System.Collections.Generic;
using Xamarin.Forms;

using CSExtension;

namespace FXCore
{
	/*
     設問ブロック (problem set)
     [問題文]
     1. 
     2. 
     3. 
     4. 
     */
	public class ProblemSet : DocObject
	{
        public ProblemSet(int modelId = 0) : base(modelId) {}
		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
			=> new VertBoxView(viewModel){ measureSpec = { margin = Margin.Spec.em(0, 0.5, 0, 0) } };
		List<Model> __text;
		public List<Model> text
		{
			get
			{
				if(__text == null)
					__text = childList.FindAll(c => !(c is Problem));
				return __text;
			}
		}
		public Paragraph paragraph
		{
			get
			{
				// Returns the first non-problem child only if it is a Paragraph; otherwise null.
				if(text.Count >= 1)
				{
					var c = text[0];
					if (c is Paragraph p)
						return p;
					else
						return null;
				}
				return null;
			}
		}
		List<Problem> __problems;
		public List<Problem> problems
		{ 
			get
			{
				if (__problems == null)
				{
					__problems = childList.FindAll(c => c is Problem).ConvertAll(c => c as Problem);
				}
				return __problems;
			}
		}
		public Problem problemAt(int index)
		{
			// Relies on problems having consecutive indexes in child order: with range (5,8),
			// index 7 maps to problems[2].
			if (minIndex <= index && index <= maxIndex)
				return problems[index - minIndex];
			else
				return null;
		}
		
		(int, int)? __indexRange;
		public (int, int) indexRange
		{
			get
			{
				if(__indexRange == null)
				{
					// Taken from the first and last problem, so children must be in ascending
					// index order and at least one problem must exist.
					Assert.Debug(problems.Count > 0);
					__indexRange = (problems[0].index, problems[problems.Count - 1].index);
				}
				return __indexRange.Value;
			}
		}
		public int minIndex => indexRange.Item1;
		public int maxIndex => indexRange.Item2;

		// 全体の読み込まれていない部分がNGが先にある場合はこれで実現できる。
		int __initialLoadLimit = -1;
		/// <summary>
		/// The limit must lie inside the set's own range; the -1 default means no limit.
		/// </summary>
		public void setIntialLoadLimit(int loadLimit)
		{
			Assert.Debug(minIndex <= loadLimit && loadLimit <= maxIndex);
			__initialLoadLimit = loadLimit;
		}

		public override List<Model> subModels
		{
			get
			{
				List<Model> __scanModels(List<Model> cmods)
				{
					var models = new List<Model>();
					if (cmods.Count >= 1)
					{
						var cmod = cmods[0];
						var tails = cmods.Tail();
						if (cmod is Problem problem)
						{
							if (problem.index <= __initialLoadLimit)
							{
								models.Add(problem);
								models.AddRange(__scanModels(tails));
							}
						}
						else
						{
							models.Add(cmod);
							models.AddRange(__scanModels(tails));
						}
					}
					return models;
				}
				// A limit of 0 or below returns every child unchanged.
				if (__initialLoadLimit > 0)
				{
					Assert.Debug(minIndex <= __initialLoadLimit && __initialLoadLimit <maxIndex );
					return __scanModels(childList);
				}
				else
					return childList;
			}
		}

		// Problem用で良いでしょう。
		public void loadProblems(ViewPane viewPane, int probLimit)
		{
	        // Creates a view model only for children not yet shown, so calling again with a larger
	        // limit extends the view instead of duplicating it.
	        void __loadChild(ViewModel smodel, Model cmodel)
			{
				var cviewModel = viewPane.viewModel(cmodel);
				if (cviewModel != null)
					Assert.Debug(smodel.hasChild(cviewModel));
				else
					viewPane.addChildModel(smodel, cmodel);
			}
			void __loadChildModels(ViewModel smodel, List<Model> cmds)
			{
				if (cmds.Count >= 1)
				{
					var cmodel = cmds[0];
					var tails = cmds.Tail();
					if (cmodel is Problem problem)
					{
						if (problem.index <= probLimit)
						{
							// 新たに読み込む。
							__loadChild(smodel, problem);
							// 続く
							__loadChildModels(smodel, tails);
						}
					}
					else
					{
						__loadChild(smodel, cmodel);
						__loadChildModels(smodel, tails);
					}
				}
			}
			var smodel = viewPane.viewModel(this);
			if (smodel != null)
				__loadChildModels(smodel, childList);
			else
				Assert.DebugFalse();
		}
	}
}
