/*
 * Models a section whose children are problem sets and loose problems, and controls how many of
 * its problems are turned into views. Index bounds and the basic/premium group split are derived
 * from the children and cached. subModels and loadProblems apply a load limit and record the
 * highest loaded index, which needProblemLoading compares against the maximum. A static cache of
 * up to four DocSections is ordered by access time: when a new section is registered at capacity,
 * the least recently accessed one is removed and released.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using CSExtension;

namespace FXCore
{
    public class Section : DocObject, ISequencedModel
    {
		public int index { get; set; }

		public int accessTime;
		public void reset(int atime = -1)
		{
			// Only a positive time is applied, and it must be newer than the current one; the
			// default -1 leaves the access time unchanged.
			if (atime > 0)
			{
				Assert.Debug(atime > accessTime);
				accessTime = atime;
			}
		}

		Content.Table __contentTable;
		public Content.Table contentTable
		{ 
			get { return __contentTable; }
			set
			{
				// Settable once, to a non-null table; clear drops it.
				Assert.Debug(__contentTable == null && value != null);
				__contentTable = value;
			}
		}

		/// <summary>
		/// Shared by every Section; while it is 0 or below, subModels returns all children.
		/// </summary>
		private static int __initialLoadLimit = -1;
		private static int __accessTime = 1;
		private static List<DocSection> sectionsInCaches = new List<DocSection>();
		private static int __sectionCacheLimit = 4;
		int __loadedMaxProblemIndex = -1; 
		public const int premiumLevel = 0;

		public Section(int modelId = 0) : base(modelId)
		{
			index = -1;
		}
		public DocSection docSection { get; set; }

		public override void clear()
		{
			// Guarded by cleared, so a repeated clear does nothing.
			if (!cleared)
			{
				__contentTable = null;
				base.clear();
			}
		}

		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
			=> new VertBoxView(viewModel)
			{
				measureSpec = { padding = Padding.Spec.em(1, 1, 1, 1) },
			};

		public List<ProblemSet> problemSets
		{
			get
			{
				// All children must be ProblemSets; any other child trips a debug assertion and
				// appears as null in the returned list.
				Assert.Debug(!childList.Exists(c => !(c is ProblemSet)));
				return childList.ConvertAll(c => c as ProblemSet);
			}
		}

		(int, int)? __problemIndexRange;
		public (int, int) problemIndexRange
		{
			get
			{
				// Works on copies because RemoveAt mutates the list. Non-problem children are
				// skipped, a set contributes its own min or max, and -1 comes back when no problem
				// exists.
				int scanIndex(List<Model> cmds, bool scanMinIndex)
				{
					if (cmds.Count >= 1)
					{
						var cmod = cmds[0];
						if (cmod is ProblemSet set)
							return scanMinIndex ? set.indexRange.Item1 : set.indexRange.Item2;
						else if (cmod is Problem problem)
							return problem.index;
						else
						{
							cmds.RemoveAt(0);
							return scanIndex(cmds, scanMinIndex);
						}
					}
					else
					{
						return -1;
					}
				}
				if (__problemIndexRange == null)
				{
					var cmodels = new List<Model>(childList);
					cmodels.Reverse();
					// The forward copy yields the lowest index and the reversed copy the highest.
					__problemIndexRange = (scanIndex(new List<Model>(childList), true), scanIndex(cmodels, false));
				}
				return __problemIndexRange.Value;
			}
		} 
		public int minProblemIndex => problemIndexRange.Item1;
		public int maxProblemIndex => problemIndexRange.Item2;
		public int problemCount => maxProblemIndex - minProblemIndex + 1;
		(int, int, int, int)? __problemGroupIndexRanges;
		public (int, int, int, int) problemGroupIndexRanges
		{
			get
			{
				if (__problemGroupIndexRanges == null)
				{
					// Worked example: indexes 1–12 give problemCount 12 and groupCount 4, so
					// ranges (1,5,9,13). With fewer than 3 problems groupCount is still 1.
					int caseId = 0;
					var beginIndex = minProblemIndex;
					int groupCount;
					switch (caseId)
					{
						case 0:
							groupCount = Math.Max(1, problemCount / 3);
							break;
						case 1:
							groupCount = Math.Max(1, problemCount / 4);
							break;
						case 2:
							groupCount = Math.Max(1, problemCount / 6);
							break;
						default:
							groupCount = Math.Max(1, problemCount / 10);
							break;
					}
					var basicEndIndex = beginIndex + groupCount;
					var premiumEndIndex = basicEndIndex + groupCount;
					var endIndex = maxProblemIndex + 1;
					__problemGroupIndexRanges = (beginIndex, basicEndIndex, premiumEndIndex, endIndex);
					
				}
				return __problemGroupIndexRanges.Value;
			}
		}
		public Problem problemAt(int index)
		{
			// Assumes ascending indexes in child order. An index within a set's upper bound is
			// delegated to that set, a loose problem must match exactly, and other children are
			// skipped.
			Problem scanChild(List<Model> cmds)
			{
				if (cmds.Count >= 1)
				{
					var cmod = cmds[0];
					if (cmod is ProblemSet set)
					{
						if (index <= set.indexRange.Item2)
						{
							Assert.Debug(set.indexRange.Item1 <= index);
							return set.problemAt(index);
						}
						else
						{
							cmds.RemoveAt(0);
							return scanChild(cmds);
						}
					}
					else if (cmod is Problem problem)
					{
						if (problem.index == index)
							return problem;
						else
						{
							Assert.Debug(problem.index < index);
							cmds.RemoveAt(0);
							return scanChild(cmds);
						}
					}
					else
					{
						cmds.RemoveAt(0);
						return scanChild(cmds);
					}
				}
				else
				{
					return null;
				}
			}
			if (minProblemIndex <= index && index <= maxProblemIndex)
				return scanChild(new List<Model>(childList));
			else
				return null;
		}
		public int loadedMaxProblemIndex => __loadedMaxProblemIndex;
		/// <summary>
		/// True until the loaded maximum reaches the last index; resetLoading sets -1 so it reads
		/// true again.
		/// </summary>
		public bool needProblemLoading => __loadedMaxProblemIndex < maxProblemIndex;
		public void resetLoading() { __loadedMaxProblemIndex = -1; }
		/// <summary>
		/// A set wholly within the limit is kept. A set straddling the limit is kept with its own
		/// initial load limit, and scanning continues. A set starting past the limit, or a problem
		/// past it, ends the scan.
		/// </summary>
		List<Model> __scanModels(List<Model> cmods, int loadLimit)
		{
			var models = new List<Model>();
			if (cmods.Count >= 1)
			{
				var cmod = cmods[0];
				var tails = cmods.Tail();
				if (cmod is ProblemSet problemSet)
				{
					if (problemSet.maxIndex <= loadLimit)
					{
						models.Add(problemSet);
						models.AddRange(__scanModels(tails, loadLimit));
					}
					else if (problemSet.minIndex <= loadLimit)
					{
						problemSet.setIntialLoadLimit(loadLimit);
						models.Add(problemSet);
						models.AddRange(__scanModels(tails, loadLimit));
					}
				}
				else if (cmod is Problem problem)
				{
					if (problem.index <= loadLimit)
					{
						models.Add(problem);
						models.AddRange(__scanModels(tails, loadLimit));
					}
				}
				else
				{
					models.Add(cmod);
					models.AddRange(__scanModels(tails, loadLimit));
				}
			}
			return models;
		}
		// sybModelsは、loadProblemsの整合性があります。
		// それを利用した、部分ロードを行います。
	    public override List<Model> subModels
		{ 
			get
			{
				if(__initialLoadLimit > 0)
				{
					// Worked example: min 1, initial limit 10, max 30 loads through index 11,
					// capped at the maximum.
					__loadedMaxProblemIndex = Math.Min(minProblemIndex + __initialLoadLimit, maxProblemIndex);
					return __scanModels(childList, __loadedMaxProblemIndex);
				}
				else
				{
					__loadedMaxProblemIndex = maxProblemIndex;
					return childList;
				}
			} 
		}
		public void loadAllProblems(ViewPane viewPane)
		{
			// Loads every problem by passing the section's maximum index as the limit.
			loadProblems(viewPane, maxProblemIndex);
		}
		// constraints: ProblemSetのloadProblemとの共通性
		// __loadChild ProblemSet.loadProblemの定義参照。
		public void loadProblems(ViewPane viewPane, int probLimit)
		{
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
					// A set fully inside the limit is added with all its problems. A straddling
					// set loads up to the limit and ends the walk, since later children lie beyond
					// it.
					if (cmodel is ProblemSet pset)
					{
						if (pset.maxIndex <= probLimit)
						{
							// 新たに読み込む。
							__loadChild(smodel, pset);
							pset.loadProblems(viewPane, pset.maxIndex);
							// 続く
							__loadChildModels(smodel, tails);
						}
						else if(pset.minIndex <= probLimit)
						{
							// 新たに読み込む。
							__loadChild(smodel, pset);
							// 途中で打ち切り、続く場合はない。
							pset.loadProblems(viewPane, probLimit);
						}
					}
					else if (cmodel is Problem problem)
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
			// Recorded even when the section's view model was missing.
			__loadedMaxProblemIndex = Math.Min(probLimit, maxProblemIndex);
		}
		
		/// <summary>
		/// Pre-increments from 1, so the first time handed out is 2.
		/// </summary>
		public static int nextAccessTime { get { __accessTime++; return __accessTime; } }
		public static void registerActiveSection(DocSection docSection)
		{
			// The section's access time is refreshed even when the DocSection is already cached.
			if (docSection.section != null)
			{
				docSection.section.reset(nextAccessTime);
			}
			else
			{
				Assert.DebugFalse();
			}
			if (!sectionsInCaches.Contains(docSection))
			{
				// At capacity, the entry whose section has the smallest access time is released;
				// strict comparison keeps the earliest entry on ties.
				if(sectionsInCaches.Count >= __sectionCacheLimit)
				{
					if(sectionsInCaches.Count >= 1)
					{
						DocSection first = sectionsInCaches[0];
						var rests = sectionsInCaches.Tail();
						if (first.section != null)
						{
							var firstSection = first.section;
							// first,rests のセクションを加えて処理。
							DocSection dsection = first;
							int minAccessTime = firstSection.accessTime;
							foreach(var restSection in rests)
							{
								if (restSection.section != null)
								{
									var section = restSection.section;
									if (section.accessTime < minAccessTime)
									{
										dsection = restSection;
										minAccessTime = section.accessTime;
									}
								}
								else
								{
									Assert.DebugFalse();
								}
							}
							sectionsInCaches.Remove(dsection);
							dsection.releaseSection();
						}
					}
					else
					{
						Assert.Debug(__sectionCacheLimit == 0);
					}
				}
				sectionsInCaches.Add(docSection);
			}
			else
			{
				Assert.DebugFalse();
			}
		}
	}
}
