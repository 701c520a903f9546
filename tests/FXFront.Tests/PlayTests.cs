/*
 * Plays the steps of an opened problem on the play page, waiting in real time and tapping the
 * controls by their code-point labels. count tallies drawn lines equal to a text, which tells the
 * problem line apart from the same text repeated as a step.
 */
using System;
using System.Linq;
using Xunit;
using Assert = Xunit.Assert;

namespace FXFront.Tests
{
	public class PlayTests
	{
		/// <summary>
		/// Exact equality is used, so a line that only contains the text is not counted.
		/// </summary>
		static int count(TestApp app, string line) { return app.drawn().Count(l => l == line); }

		[Fact]
		public void playShowsTheStepsOverTimeAndTheControlsStepBackRewindAndClose()
		{
			var app = TestApp.openProblem();
			app.tap("toolbar Play");
			// Play switches the screen to landscape with no status bar.
			Assert.StartsWith("==  == (landscape) (no status bar)", app.screen());
			Assert.True(app.waitFor(() => count(app, "2×x+1=7") == 2, 10000));   // the problem text, then the first step
			Assert.Contains("the ", app.drawn());                            // the problem text wraps within its width bound
			Assert.DoesNotContain("x=3", app.drawn());
			app.tap("button U+E034");                                        // pause
			// Two and a half seconds in pause without the next step shows that pause holds
			// playback.
			app.wait(2500);
			Assert.DoesNotContain("2×x=6", app.drawn());
			app.tap("button U+E037");                                        // play on
			Assert.True(app.waitFor(() => app.drawn().Contains("2×x=6"), 10000));
			Assert.True(app.waitFor(() => app.drawn().Contains("x=3"), 10000));
			app.wait(1500);                                                  // the last pause: play done

			app.tap("button U+E5DC");                                        // step back
			Assert.DoesNotContain("x=3", app.drawn());
			app.tap("button U+E5DD");                                        // step forward
			// Stepping forward shows the first step again beside the problem text.
			Assert.Equal(2, count(app, "2×x+1=7"));
			app.tap("button U+E045");                                        // rewind
			Assert.Equal(1, count(app, "2×x+1=7"));
			Assert.DoesNotContain("2×x=6", app.drawn());

			app.tap("button U+E8B8");                                        // settings: the speed dialog
			Assert.Contains("Animation speed", app.screen());
			// The speed slider starts at 1 within the range 0.5 to 3.
			Assert.Contains("slider 1 (0.5..3)", app.screen());
			app.tap("button OK");
			Assert.DoesNotContain("Animation speed", app.screen());

			app.tap("button U+E5C9");                                        // close
			// Close returns to the Equations list page.
			Assert.StartsWith("== Equations [1] ==\n", app.screen());
		}

		[Fact]
		public void aFocusedStepPlaysAlone()
		{
			var app = TestApp.openProblem();
			// Touching a step focuses it, and play then shows that step alone.
			app.touch(60, 265);                                              // the step 2x = 6
			app.tap("toolbar Play");
			Assert.True(app.waitFor(() => app.drawn().Contains("2×x=6"), 10000));
			Assert.DoesNotContain("2×x+1=7", app.drawn());
			Assert.DoesNotContain("x=3", app.drawn());
		}
	}
}
