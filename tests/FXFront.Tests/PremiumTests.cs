using Xunit;
using Assert = Xunit.Assert;

namespace FXFront.Tests
{
	public class PremiumTests
	{
		/// <summary>
		/// After two touches at the same point in the section's list, the Premium | Later prompt
		/// must be on screen.
		/// </summary>
		static TestApp promptFromLockedProblem(TestApp app)
		{
			app.tap("Linear equations");
			app.touch(100, 55);
			app.touch(100, 55);
			Assert.Contains("buttons: Premium | Later", app.screen());
			return app;
		}

		[Fact]
		public void unpaidPremiumLeavesTheLockedProblemLocked()
		{
			var app = promptFromLockedProblem(new TestApp());
			app.alert("Premium");
			app.wait(100);
			Assert.DoesNotContain("ALERT", app.screen());                 // the purchase failed: no thank-you
			app.touch(100, 55);
			Assert.Contains("To view the solution of the problem, need FXFront premium pack.", app.screen());
			// Without a purchase, the solver address stays on the free path.
			Assert.EndsWith("/free/solve", (string)app.appStatic("FXCore.UserAccount", "problemSolverAddress"));
		}

		[Fact]
		public void aPurchasedPackIsRecoveredAndUnlocksProblemsAndThePremiumSolver()
		{
			var app = new TestApp();
			app.markPurchased("fxfront.premium_pack");
			promptFromLockedProblem(app);
			app.alert("Premium");
			app.wait(100);
			Assert.Contains("ALERT FXFront: Recovered the preminum pack.", app.screen());
			app.alert("OK");
			app.touch(100, 55);
			// Once unlocked, the touch opens the second problem's page.
			Assert.StartsWith("== Equations [2] ==", app.screen());
			Assert.EndsWith("/premium/solve", (string)app.appStatic("FXCore.UserAccount", "problemSolverAddress"));
		}
	}
}
