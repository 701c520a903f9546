/*
 * Checks two lookups from DocTag codes: Functor.apply returns the shared instance for each functor
 * tag and null for a tag without one, and Problem.commandApply maps problem-type tags to Command
 * values.
 */
using FXCore;
using Xunit;
using Assert = Xunit.Assert;

namespace FXFront.Tests
{
	public class FunctorTests
	{
		[Fact]
		public void applyMapsTheDocTagFunctorCodes()
		{
			// Assert.Same checks reference identity, so apply must return each class's instance
			// field and not a new object.
			Assert.Same(SumFunctor.instance, Functor.apply(DocTag.__sum));
			Assert.Same(PowerFunctor.instance, Functor.apply(DocTag.__power));
			Assert.Same(EqualFunctor.instance, Functor.apply(DocTag.__equality));
			Assert.Same(MultiplyFunctor.instance, Functor.apply(DocTag.__multiply));
			Assert.Null(Functor.apply(DocTag.__arcsin));
		}

		[Fact]
		public void commandApplyMapsTheProblemTypes()
		{
			Assert.Equal(Problem.Command.equation, Problem.commandApply(DocTag.__docProblemTypeEquation));
			Assert.Equal(Problem.Command.expand, Problem.commandApply(DocTag.__docProblemTypeSimplifyExpand));
			Assert.Equal(Problem.Command.evaluate, Problem.commandApply(DocTag.__docProblemTypeEvaluate));
		}
	}
}
