// Writer of the binary data format that FXFront's Reader reads (shared/FORMAT.md): document objects,
// expressions, characters, contents and commands. Used for the bundled data and the solver stand-in.
using System;
using System.Collections.Generic;
using System.IO;

namespace FXFront.Solver
{
	public class FormatWriter
	{
		readonly MemoryStream buffer = new MemoryStream();
		int nextModelId = 1000;

		public int length { get { return (int)buffer.Length; } }
		public byte[] bytes() { return buffer.ToArray(); }

		public FormatWriter u16(int v) { buffer.WriteByte((byte)(v >> 8)); buffer.WriteByte((byte)v); return this; }
		public FormatWriter i32(int v) { u16(v >> 16); return u16(v & 0xffff); }
		public FormatWriter chars(string s) { foreach (char c in s) u16(c); return this; }
		public FormatWriter raw(byte[] data) { buffer.Write(data, 0, data.Length); return this; }

		// -- expressions: 369C modelId reason type payload 6396 --

		public delegate void Part(FormatWriter w);

		Part expression(int type, Action<FormatWriter> payload)
		{
			return w => { w.u16(0x369C).i32(w.nextModelId++).u16(0).u16(type); payload(w); w.u16(0x6396); };
		}

		public Part variable(char name) { return expression(0x1100, w => w.u16(0x7700).u16(name)); }
		public Part number(int value) { return expression(0x1200, w => w.i32(value)); }
		public Part textVariable(string text) { return expression(0x1101, w => w.u16(0x66BD).chars(text).u16(0x777F)); }
		public Part functor(int code, params Part[] args) { return expression(code, w => { foreach (var a in args) a(w); }); }

		// -- document objects: 4D69 class modelId [title] [index] style children 39F6 --

		public Part docObject(int docClass, string title = null, int? index = null, Part style = null, Part children = null)
		{
			return w =>
			{
				w.u16(0x4D69).u16(docClass).i32(0);
				if (title != null) w.u16(0x678D).chars(title).u16(0x753F);
				if (index != null) w.u16(0x7000).i32(index.Value).u16(0x70F0);
				style?.Invoke(w);
				children?.Invoke(w);
				w.u16(0x39F6);
			};
		}

		public static Part all(params Part[] parts) { return w => { foreach (var p in parts) p(w); }; }

		/** A style section holding model tags (6833: problem text). */
		public static Part modelTags(params int[] tags) { return w => { w.u16(0x6000).u16(0x6830); foreach (var t in tags) w.u16(t); w.u16(0x683F).u16(0x60F0); }; }

		public Part inlineText(string text) { return docObject(0x5020, children: w => w.u16(0x66BD).chars(text).u16(0x777F)); }
		public Part blockExpression(Part expr) { return docObject(0x5022, children: expr); }
		public Part paragraph(params Part[] children) { return docObject(0x5013, children: all(children)); }
		public Part block(params Part[] children) { return docObject(0x5010, children: all(children)); }

		/** ProblemText: command, the editing expressions, then its models; tagged as the problem text. */
		public Part problemText(int command, Part[] editExpressions, params Part[] models)
		{
			return docObject(0x5060, style: modelTags(0x6833), children: w =>
			{
				w.u16(command).u16(0x675A);
				foreach (var e in editExpressions) e(w);
				w.u16(0x7230);
				foreach (var m in models) m(w);
			});
		}

		// -- contents: characters, model contents, commands --

		static Part tags(int[] contentTags)
		{
			return w => { if (contentTags.Length > 0) { w.u16(0x68A0); foreach (var t in contentTags) w.u16(t); w.u16(0x68AF); } };
		}

		public static Part character(int cls, int contentId, int[] contentTags, params Part[] body)
		{
			return w => { w.u16(0x5AC6).u16(cls).u16(contentId); foreach (var b in body) b(w); tags(contentTags)(w); w.u16(0x4B3D); };
		}

		public static Part modelContent(int cls, int contentId, Part model, params int[] contentTags)
		{
			return w => { w.u16(0x7346).u16(cls).u16(contentId); model(w); tags(contentTags)(w); w.u16(0x7EAD); };
		}

		/** Show the content (a child character) in this character's scope. */
		public static Part show(int commandId, int contentId)
		{
			return w => w.u16(0x5AB8).u16(commandId).u16(0x0001).u16(0).u16(0).u16(contentId).i32(0).u16(0x71C3).u16(0x7B37);
		}

		public static Part pause(int commandId, double seconds)
		{
			return w => w.u16(0x5AB8).u16(commandId).u16(0x0150).u16(0).u16(0).i32((int)(seconds * 64)).u16(0x7B37);
		}

		public FormatWriter write(Part part) { part(this); return this; }

		/**
		 A solution record: the problem text character, the steps character (each step shown, then a
		 pause) and the answer content. Each model is one paragraph or block expression.
		 */
		public Part solution(Part problemText, List<Part> steps, Part answer)
		{
			var stepParts = new List<Part> { modelContent(10, 5, block()) };
			for (int i = 0; i < steps.Count; i++)
			{
				int stepId = 6 + 2 * i;
				stepParts.Add(character(10, stepId, new int[0], modelContent(10, stepId + 1, steps[i])));
				stepParts.Add(show(2 * i + 1, stepId));
				stepParts.Add(pause(2 * i + 2, 1));
			}
			var parts = new List<Part>
			{
				character(10, 2, new[] { 0x68A2 }, modelContent(10, 3, block(problemText))),
				character(10, 4, new[] { 0x68A1 }, stepParts.ToArray())
			};
			if (answer != null) parts.Add(modelContent(10, 6 + 2 * steps.Count, answer, 0x68A4));
			return character(10, 1, new int[0], parts.ToArray());
		}
	}
}
