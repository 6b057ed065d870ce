using System.Collections;
using System.Linq;
using Cyrotor.Test;
using Xunit;
using Assert = Xunit.Assert;

// The log and its listeners are process-wide: a test that logs an error must not run beside one that listens.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyrotor.Tests
{
	// The log that every subsystem writes through, as the automated functional tests follow it.
	public class DiagnosticsTests
	{
		[FunctionalTestMethod]
		private static IEnumerator WarnsAndGoesOn()
		{
			View.LogWarning("The camera has no target.");
			yield return null;
		}

		[FunctionalTestMethod]
		private static IEnumerator LogsAnError()
		{
			View.LogError("The camera is lost.");
			yield return null;
		}

		[FunctionalTestMethod]
		private static IEnumerator FailsAnAssert()
		{
			View.Assert(false);
			yield return null;
		}

		private static TestResult.TestState Run(string methodName)
		{
			TestResult test = TestResult.GetTestsFromAssembly("Cyrotor.Tests", methodName).Single();
			test.Start();
			while (!test.IsFinished)
			{
				test.Run();
			}

			return test.State;
		}

		[Fact]
		public void AnErrorOrAnAssertLoggedDuringAFunctionalTestFailsItAndAWarningDoesNot()
		{
			Assert.Equal(TestResult.TestState.Success, Run(nameof(WarnsAndGoesOn)));
			Assert.Equal(TestResult.TestState.Failed, Run(nameof(LogsAnError)));
			Assert.Equal(TestResult.TestState.Failed, Run(nameof(FailsAnAssert)));
		}
	}
}
