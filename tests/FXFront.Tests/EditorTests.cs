/*
 * Drives the app's problem editor through TestApp by tapping keys, touching points, and reading
 * back the drawn lines and alerts. newProblemEditor opens the editor from the toolbar on a given
 * or fresh data folder. startSolver runs a local SolverServer, and each test that presses SOLVE
 * does so inside its using block, so the server is disposed once a Solution shows. The tests cover
 * typing with undo, adding and deleting lines, cursor placement, the five-problem limit, and
 * editing an opened problem.
 */
using System;
using System.IO;
using System.Linq;
using FXFront.Solver;
using Xunit;
using Assert = Xunit.Assert;

namespace FXFront.Tests
{
	public class EditorTests
	{
		/// <summary>
		/// When data is null, TestApp makes a new temp folder, so the editor starts with no saved
		/// state; a given folder is reused as it stands.
		/// </summary>
		public static TestApp newProblemEditor(string data = null)
		{
			var app = new TestApp(data);
			app.tap("toolbar Edit");
			// The free-limit alert is answered only when it is on screen, so the helper works both
			// on fresh data and on data where the alert no longer appears.
			if (app.screen().Contains("You can solve upto 5 problems for free")) app.alert("OK");
			return app;
		}

		public static SolverServer startSolver()
		{
			return SolverServer.start(File.ReadAllText(SolverServer.defaultProductInfo));
		}

		[Fact]
		public void keysTypeAProblemThatSolvesAsItsRequestText()
		{
			var app = newProblemEditor();
			// keys is true only if every label was found and tapped. The "2" after xⁿ goes into
			// the exponent, and ▶ leaves it, so "−1" follows the power.
			Assert.True(app.keys("x", "xⁿ", "2", "▶", "−", "1", "=", "0"));
			Assert.Contains("x−1=0", string.Concat(app.drawn()));
			Assert.Contains("2", app.drawn());

			Assert.True(app.keys("⌫", "5", "undo"));                     // backspace, a term, undo it
			// Backspace took the 0, the 5 was undone, and the raised "2" is listed first among the
			// drawn lines.
			Assert.Equal("2x−1=[image]", string.Concat(app.drawn()));
			Assert.True(app.keys("0"));

			using (startSolver())
			{
				app.key("SOLVE");
				Assert.True(app.waitFor(() => app.drawn().Contains("Solution")));
			}
			// TakeWhile keeps the lines before "Solution", which show the request text sent to the
			// solver.
			Assert.Equal("(list (list (equal (sum (power x 2) -1) 0)))", string.Concat(app.drawn().TakeWhile(l => l != "Solution")));
		}

		[Fact]
		public void anIncompleteLineIsRefusedWithItsDialog()
		{
			var app = newProblemEditor();
			app.keys("x", "×");
			app.key("SOLVE");
			Assert.Contains("ALERT Incomplete expression: Complete the missing terms, then retry to solve the problem.", app.screen());
		}

		[Fact]
		public void newLineAddsALineAndTheDeleteLineButtonRemovesIt()
		{
			var app = newProblemEditor();
			app.keys("x", "↵", "y");
			Assert.Equal(new[] { "x", "y", "[image]" }, app.drawn());
			// Group 1 is the y of the second line and group 2 the x of its "[image]" item, the
			// delete-line button.
			var button = System.Text.RegularExpressions.Regex.Match(app.screen(), "y=([0-9.]+): \"\\[image\\]\"@([0-9]+)");
			// The point sits 6 right of and 6 above the item's recorded position.
			app.touch(double.Parse(button.Groups[2].Value) + 6, double.Parse(button.Groups[1].Value) - 6);
			Assert.Equal(new[] { "x", "[image]" }, app.drawn());
		}

		[Fact]
		public void theLogAndLimKeysMakeTheirTerms()
		{
			var app = newProblemEditor();
			app.keys("f(x)", "log", "lim");
			Assert.Contains(app.drawn(), l => l.Contains("log") && l.Contains("lim"));
		}

		[Fact]
		public void aTouchPlacesTheCursor()
		{
			var app = newProblemEditor();
			app.keys("x", "=", "1");
			Assert.True(app.touch(140, 150));                            // before the x
			app.key("3");
			Assert.Equal("3x=1[image]", string.Concat(app.drawn()));
		}

		[Fact]
		public void afterFiveSolvedProblemsTheEditorAsksForThePremiumPack()
		{
			var data = Path.Combine(Path.GetTempPath(), "fxfront-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			// A solved count of 5 at start means the free limit is already reached when the editor
			// opens.
			File.WriteAllText(Path.Combine(data, "FXFrontKeychain.prefs"), "key_session_sequence=3\nkey_solved_count=5\n");
			var app = new TestApp(data);
			app.tap("toolbar Edit");
			Assert.Contains("To continue solve your problem by the problem solving server, need FXFront premium pack.", app.screen());
			Assert.DoesNotContain("tap: SOLVE", app.screen());
		}

		[Fact]
		public void editOnAProblemPageOpensTheEditorFilledFromTheProblem()
		{
			var app = TestApp.openProblem();
			app.tap("toolbar Edit");
			// The OK answers the alert that editing an opened problem shows; the editor then holds
			// the problem's text.
			app.alert("OK");
			Assert.Contains("2×x+1=7", app.drawn());
			Assert.Contains("tap: SOLVE", app.screen());
		}
	}
}
