/*
 * Checks how a Coroutine steps. StartCoroutine already runs up to the first yield, and a yielded
 * IEnumerator is entered in the same step and finished before its parent resumes. An exception
 * goes to the handler given at start or, if there is none, is thrown out of Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace Cyrotor.Tests
{
	// The hand-stepped coroutine that the game server and client states run, one step per Run.
	public class CoroutineTests
	{
		private static IEnumerator Inner(List<string> steps)
		{
			steps.Add("inner 1");
			yield return null;
			steps.Add("inner 2");
		}

		private static IEnumerator Outer(List<string> steps)
		{
			steps.Add("outer 1");
			yield return Inner(steps);
			steps.Add("outer 2");
			yield return null;
		}

		private static IEnumerator Failing()
		{
			yield return null;
			throw new InvalidOperationException("failed");
		}

		[Fact]
		public void EachRunIsOneStepAndANestedEnumeratorRunsInsideItsParent()
		{
			var steps = new List<string>();

			// Trace: starting runs outer 1, then enters Inner for inner 1, which yields. The next
			// Run resumes Inner for inner 2, returns to Outer for outer 2 and its yield. The third
			// Run ends Outer.
			var coroutine = Coroutine.StartCoroutine(Outer(steps));
			Assert.Equal(new[] { "outer 1", "inner 1" }, steps);
			Assert.False(coroutine.IsFinished);

			coroutine.Run();
			Assert.Equal(new[] { "outer 1", "inner 1", "inner 2", "outer 2" }, steps);
			Assert.False(coroutine.IsFinished);

			coroutine.Run();
			Assert.True(coroutine.IsFinished);
		}

		[Fact]
		public void AnExceptionGoesToTheHandlerAndStopsTheCoroutine()
		{
			var handled = new List<Exception>();
			var coroutine = Coroutine.StartCoroutine(Failing(), (sender, e) => handled.Add(e.Exception));

			// Starting stops at Failing's yield, so the first Run throws; the second adds nothing,
			// and the failed coroutine stays stopped with LastException set and IsFinished still
			// false.
			coroutine.Run();
			coroutine.Run();

			Assert.IsType<InvalidOperationException>(Assert.Single(handled));
			Assert.Same(handled[0], coroutine.LastException);
			Assert.False(coroutine.IsFinished);

			var unhandled = Coroutine.StartCoroutine(Failing());
			Assert.Throws<InvalidOperationException>(() => unhandled.Run());
		}
	}
}
