/*
 * Drives the whole app on the simulated phone and checks what it shows: the start page's chapter
 * list, a section page's drawn problems, opening a problem by touch, the premium alert for a
 * locked problem, and a problem page's drawn content. Each test starts a fresh TestApp, acts
 * through taps by label, touches in dp and alert answers, then asserts on the screen text or the
 * drawn strings. Parallel runs are off for the assembly because the host keeps alerts, the
 * application and purchases in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Assert = Xunit.Assert;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FXFront.Tests
{
	public class AppTests
	{
		[Fact]
		public void startShowsTheBundledChaptersAndSections()
		{
			var phone = new TestApp();
			var screen = phone.screen();
			Assert.StartsWith("== FXFront ==", screen);
			Assert.Contains("toolbar Edit", screen);
			Assert.Contains("# Equations", screen);
			// Toolbar items are numbered first, so Edit is [1]; the "# Equations" header takes no
			// number, so the sections get [2] and [3].
			Assert.Contains("[2] Linear equations", screen);
			Assert.Contains("[3] Quadratic equations", screen);
		}

		[Fact]
		public void aSectionDrawsItsProblemsAndATouchOnTheFocusedOneOpensIt()
		{
			var phone = new TestApp();
			phone.tap("Linear equations");
			var screen = phone.screen();
			Assert.StartsWith("== Linear equations ==", screen);
			Assert.Equal(new[] { "12×x+1=7", "23×x+4=10" }, phone.drawn());
			Assert.Matches("\"1\"@16/2373a6", screen);   // free: blue index
			Assert.Matches("\"2\"@16/d95b43", screen);   // locked: brick index

			phone.touch(100, 55);                        // focuses the second problem
			Assert.StartsWith("== Linear equations ==", phone.screen());
			phone.touch(100, 22);                        // focuses the first again
			Assert.StartsWith("== Linear equations ==", phone.screen());
			phone.touch(100, 22);                        // opens it
			Assert.StartsWith("== Equations [1] ==", phone.screen());
		}

		[Fact]
		public void aLockedProblemAsksToBuyThePremiumPack()
		{
			var phone = new TestApp();
			phone.tap("Linear equations");
			// The first touch focuses the second problem and the second touch opens it, which for
			// a locked problem raises the alert instead of a page.
			phone.touch(100, 55);
			phone.touch(100, 55);
			var screen = phone.screen();
			Assert.StartsWith("== Linear equations ==", screen);
			Assert.Contains("ALERT FXFront: To view the solution of the problem, need FXFront premium pack.", screen);
			Assert.Contains("buttons: Premium | Later", screen);
			// answerAlert returns true only for the alert's accept or cancel text.
			Assert.True(phone.alert("Later"));
			Assert.DoesNotContain("ALERT", phone.screen());
		}

		[Fact]
		public void aProblemPageDrawsTheProblemAnswerAndSteps()
		{
			var phone = TestApp.openProblem();
			var screen = phone.screen();
			Assert.StartsWith("== Equations [1] ==", screen);
			Assert.Contains("toolbar Edit", screen);
			Assert.Contains("toolbar Play", screen);
			// The bundled problem 2×x+1=7 yields the steps 2×x=6 (7−1) and x=3 (6/2), which is
			// also the answer.
			Assert.Equal(new[] { "Solve the ", "equation.", "2×x+1=7", "Answer", "x=3", "Solution", "2×x+1=7", "2×x=6", "x=3", "Notes" }, phone.drawn());
		}
	}
}
