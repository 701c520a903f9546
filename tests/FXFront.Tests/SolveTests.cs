using System.Linq;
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
				Assert.True(waitFor(app, () => app.drawn().Contains("Solution")));
			}
			Assert.Contains("toolbar Play", app.screen());
			Assert.Equal(1, (int)((dynamic)app.appStatic("FXCore.UserAccount", "accountManager")).solvedProblemCount);

			var again = new TestApp(app.data);                          // a restart over the same data
			again.tap("toolbar Edit");
			Assert.DoesNotContain("ALERT", again.screen());              // no first-use alert once a problem is solved
			Assert.Contains("tap: SOLVE", again.screen());
		}

		[Fact]
		public void withTheServerDownSolveEndsInConnectionFailed()
		{
			var app = newProblemEditor();
			app.keys("x", "=", "1");
			app.key("SOLVE");
			Assert.Contains("(busy)", app.screen());
			Assert.True(waitFor(app, () => app.screen().Contains("ALERT")));
			Assert.Contains("ALERT FXFront: Connection failed. Check network connection", app.screen());
			Assert.DoesNotContain("(busy)", app.screen());
		}
	}
}
