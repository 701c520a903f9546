// Writes the data files that ship with the app (001_android/Resources) in the format Reader.cs reads:
// the document index, the section bodies, the solutions and their index, and two empty documents.
using System.Collections.Generic;
using System.IO;

namespace FXFront.Solver
{
	public static class BundledData
	{
		const int sum = 0x3001, power = 0x3004, multiply = 0x3016, equal = 0x3020, or = 0x302A;
		const int equationCommand = 0x1400;

		class ProblemData
		{
			public FormatWriter.Part expression;
			public List<FormatWriter.Part> steps = new List<FormatWriter.Part>();
			public FormatWriter.Part answer;
		}

		public static void write(string folder)
		{
			var w = new FormatWriter();
			FormatWriter.Part eq(FormatWriter.Part left, FormatWriter.Part right) => w.functor(equal, left, right);
			FormatWriter.Part X() => w.variable('x');
			FormatWriter.Part n(int v) => w.number(v);
			FormatWriter.Part linear(int a, int b) => w.functor(sum, w.functor(multiply, n(a), X()), n(b));
			FormatWriter.Part square() => w.functor(power, X(), n(2));
			FormatWriter.Part roots(int r) => w.functor(or, eq(X(), n(r)), eq(X(), n(-r)));

			ProblemData linearProblem(int a, int b, int c) => new ProblemData
			{
				expression = eq(linear(a, b), n(c)),
				steps = { eq(linear(a, b), n(c)), eq(w.functor(multiply, n(a), X()), n(c - b)), eq(X(), n((c - b) / a)) },
				answer = eq(X(), n((c - b) / a))
			};
			ProblemData squareProblem(int r) => new ProblemData
			{
				expression = eq(square(), n(r * r)),
				steps = { eq(square(), n(r * r)), roots(r) },
				answer = roots(r)
			};

			var sections = new List<(string title, List<ProblemData> problems)>
			{
				("Linear equations", new List<ProblemData> { linearProblem(2, 1, 7), linearProblem(3, 4, 10) }),
				("Quadratic equations", new List<ProblemData> { squareProblem(2), squareProblem(3) })
			};

			var doc = new FormatWriter();
			var sol = new FormatWriter();
			var sindex = new FormatWriter();
			var sectionEntries = new List<FormatWriter.Part>();
			int chapter = 1;
			for (int s = 0; s < sections.Count; s++)
			{
				var (title, problems) = sections[s];
				int sectionIndex = s + 1;
				var problemParts = new List<FormatWriter.Part>();
				for (int p = 0; p < problems.Count; p++)
				{
					var problem = problems[p];
					problemParts.Add(w.docObject(0x5044, index: p + 1, children: w.blockExpression(problem.expression)));

					int offset = sol.length;
					sol.u16(p + 1).write(w.solution(
						w.problemText(equationCommand, new[] { problem.expression },
							w.paragraph(w.inlineText("Solve the equation.")), w.blockExpression(problem.expression)),
						problem.steps.ConvertAll(step => w.docObject(0x5022, style: FormatWriter.modelTags(0x6870), children: step)),
						w.blockExpression(problem.answer)));
					sindex.i32(chapter).i32(sectionIndex).i32(p + 1).i32(offset).i32(sol.length - offset);
				}
				int docOffset = doc.length;
				doc.write(w.docObject(0x5042, index: sectionIndex, children: FormatWriter.all(problemParts.ToArray())));
				int docSize = doc.length - docOffset;
				sectionEntries.Add(w.docObject(0x5042, title, sectionIndex, children: c => c.u16(0x7235).i32(docOffset).u16(0x72AB).i32(docSize)));
			}
			var index = new FormatWriter().write(w.docObject(0x5040, "FXFront",
				children: w.docObject(0x5041, "Equations", chapter, children: FormatWriter.all(sectionEntries.ToArray()))));

			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, "index.eidx"), index.bytes());
			File.WriteAllBytes(Path.Combine(folder, "doc.edoc"), doc.bytes());
			File.WriteAllBytes(Path.Combine(folder, "sol.esol"), sol.bytes());
			File.WriteAllBytes(Path.Combine(folder, "sindex.sidx"), sindex.bytes());
			File.WriteAllBytes(Path.Combine(folder, "prob_template.edoc"), new FormatWriter().write(w.docObject(0x5040)).bytes());
			File.WriteAllBytes(Path.Combine(folder, "word_help.edoc"), new FormatWriter().write(w.docObject(0x5040)).bytes());
		}
	}
}
