/*
 * Each test drives the app through TestApp: it opens a problem editor, types "x = 1", presses
 * SOLVE and polls the screen until a result or an alert appears. Replies come from startSolver or
 * from Replying, a local HttpListener that sends one fixed byte reply to every request until
 * disposed. The tests check the result page, the solved count kept across a restart over the same
 * data folder, the error dialogs, a matrix's drawn layout, and the connection-failure alert when
 * no server is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FXFront.Solver;
using Xunit;
using Assert = Xunit.Assert;
using static FXFront.Tests.EditorTests;

namespace FXFront.Tests
{
	public class SolveTests
	{
		[Fact]
		public void aTypedProblemSolvesIntoAResultPageAndTheCountIsKept()
		{
			var app = newProblemEditor();
			app.keys("x", "=", "1");
			using (startSolver())
			{
				app.key("SOLVE");
				Assert.True(app.waitFor(() => app.drawn().Contains("Solution")));
			}
			Assert.Contains("toolbar Play", app.screen());
			// The property is read inside the app's own load context, so its type is unknown to
			// the test assembly and is reached through dynamic.
			Assert.Equal(1, (int)((dynamic)app.appStatic("FXCore.UserAccount", "accountManager")).solvedProblemCount);

			// A new TestApp loads fresh assemblies in a load context of its own, so every static
			// starts over and only the data folder carries state.
			var again = new TestApp(app.data);                          // a restart over the same data
			again.tap("toolbar Edit");
			Assert.DoesNotContain("ALERT", again.screen());              // no first-use alert once a problem is solved
			Assert.Contains("tap: SOLVE", again.screen());
		}

		/** A server at the solver's address that answers every request with the given bytes. */
		sealed class Replying : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public Replying(byte[] reply)
			{
				listener.Prefixes.Add("http://127.0.0.1:8431/");
				listener.Start();
				// The accept loop runs on a pool thread; once Dispose closes the listener, the
				// pending GetContextAsync fails and the empty catch ends the loop.
				Task.Run(async () =>
				{
					try
					{
						while (true)
						{
							var context = await listener.GetContextAsync();
							context.Response.OutputStream.Write(reply, 0, reply.Length);
							context.Response.Close();
						}
					}
					catch (Exception) { }
				});
			}
			public void Dispose() { listener.Close(); }
		}

		[Fact]
		public void anInputErrorAndAReplyThatIsNoSolverResponseShowTheirDialogs()
		{
			var cases = new[]
			{
				(new byte[] { 0xA3, 0x0B, 0xCC, 0x76, 0x03, 0x01 }, "Problem sovler failed in understanding the input problem. Check the input in editor!"),
				(Encoding.ASCII.GetBytes("<html>busy</html>"), "Server failed. Maybe this problem is unsolveable, try another problem")
			};
			foreach (var (reply, dialog) in cases)
			{
				var app = newProblemEditor();
				app.keys("x", "=", "1");
				// Leaving the using closes the listener, so the next case can bind the same prefix
				// again.
				using (new Replying(reply))
				{
					app.key("SOLVE");
					Assert.True(app.waitFor(() => app.screen().Contains("ALERT")));
				}
				Assert.Contains(dialog, app.screen());
				Assert.Contains("tap: SOLVE", app.screen());                 // still in the editor
			}
		}

		[Fact]
		public void aSolvedMatrixWithASideColumnDrawsItsBarBetweenTheColumns()
		{
			var w = new FormatWriter().raw(new byte[] { 0xA3, 0x0B, 0xCC, 0x76 });
			var matrix = w.functor(0x3080, v => v.u16(2).u16(3).u16(1), w.number(1), w.number(2), w.number(3), w.number(4), w.number(5), w.number(6));
			var problem = w.problemText(0x1400, new FormatWriter.Part[0], w.paragraph(w.inlineText("Solve")));
			var reply = w.u16(0x0100).write(w.solution(problem, new List<FormatWriter.Part> { w.blockExpression(matrix) }, null)).bytes();
			var app = newProblemEditor();
			app.keys("x", "=", "1");
			using (new Replying(reply))
			{
				app.key("SOLVE");
				Assert.True(app.waitFor(() => app.drawn().Contains("123")));
			}
			// The captures are the rounded dp x positions of the drawn strings "1" and "2", which
			// sit on one y line in the screen's "text"@x format.
			var row = Regex.Match(app.screen(), "\"1\"@(\\d+) \"2\"@(\\d+)");
			double first = int.Parse(row.Groups[1].Value), second = int.Parse(row.Groups[2].Value);
			// paths() redraws the screen first, so the points come from this draw; the bar must
			// lie more than 5 dp right of "1" and left of "2".
			Assert.Contains(app.paths(), p => p.x > first + 5 && p.x < second);     // the 2×(1|2) matrix's side bar
		}

		[Fact]
		public void withTheServerDownSolveEndsInConnectionFailed()
		{
			var app = newProblemEditor();
			app.keys("x", "=", "1");
			app.key("SOLVE");
			// No wait has run yet, so the running indicator is still on screen.
			Assert.Contains("(busy)", app.screen());
			Assert.True(app.waitFor(() => app.screen().Contains("ALERT")));
			Assert.Contains("ALERT FXFront: Connection failed. Check network connection", app.screen());
			Assert.DoesNotContain("(busy)", app.screen());
		}
	}
}
