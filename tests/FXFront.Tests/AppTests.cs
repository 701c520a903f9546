using System;
using System.IO;
using FXFront.Host;
using Xunit;
using Assert = Xunit.Assert;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FXFront.Tests
{
	/** The app started through its MainActivity in the host, as a user runs it. */
	public class AppTests
	{
		static Phone start()
		{
			return new Phone(Path.Combine(Path.GetTempPath(), "fxfront-test-" + Guid.NewGuid().ToString("N")));
		}

		[Fact]
		public void startShowsTheBundledChaptersAndSections()
		{
			var phone = start();
			var screen = phone.screen();
			Assert.StartsWith("== FXFront ==", screen);
			Assert.Contains("toolbar Edit", screen);
			Assert.Contains("# Equations", screen);
			Assert.Contains("[2] Linear equations", screen);
			Assert.Contains("[3] Quadratic equations", screen);
		}
	}
}
