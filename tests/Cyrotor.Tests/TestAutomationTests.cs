using System.IO;
using Cyrotor.Unity.Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Automated test runs: --execute-test=<Method> runs the game's functional test of that name (TestAutomationCatalog) from the
	// main menu, writes its result (success, or the failure and the errors logged) to TestResult.json in the game folder and quits.
	[Collection("Unity frame loop")]
	public class TestAutomationTests
	{
		const int MaximumFrames = 100000;

		[Fact]
		public void ExecuteTestRunsTheQuickTestToItsResultFileAndQuits()
		{
			JObject result = Execute("RunQuickTest");
			// No error is logged in the quick test's run (its turn, the in-game screens it opens, the cleanup's windows...): it passes,
			// unless its performance check fails it, which the host's frame rate and garbage collections decide (README).
			Assert.Empty(result["ErrorMessages"]);
			if ((string)result["State"] != "Success")
				Assert.Matches("^Assert failed! (Framerate is too low|Too many garbage collections)", (string)result["TestMessage"]);
		}

		[Fact]
		public void ExecuteTestRunsTheGalaxyGenerationTestToItsResultFileAndQuits()
		{
			Assert.Equal("Success", (string)Execute("RunGalaxyGenerationTest")["State"]);
		}

		// The program started with --execute-test=<method>, run until it quits: the result file it wrote.
		static JObject Execute(string method)
		{
			Definitions.CommandLine("--execute-test=" + method);
			string resultPath = null;
			try
			{
				using (new Definitions.ProgramRun())
				{
					resultPath = Cyrotor.Unity.Framework.Path.GetFullPath("TestResult.json");
					int frames = 0;
					Assert.False(PlayerLoop.Run(() => ++frames > MaximumFrames));
				}
				return JObject.Parse(File.ReadAllText(resultPath));
			}
			finally
			{
				Definitions.CommandLine();
				if (resultPath != null)
					File.Delete(resultPath);
			}
		}
	}
}
