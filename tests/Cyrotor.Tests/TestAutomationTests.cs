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
			Definitions.CommandLine("--execute-test=RunQuickTest");
			string resultPath = null;
			try
			{
				using (new Definitions.ProgramRun())
				{
					resultPath = Cyrotor.Unity.Framework.Path.GetFullPath("TestResult.json");
					int frames = 0;
					Assert.False(PlayerLoop.Run(() => ++frames > MaximumFrames));
				}
				JObject result = JObject.Parse(File.ReadAllText(resultPath));
				// The quick test stops at the first window or error that the game's data and screens don't hold yet (README).
				Assert.Contains((string)result["State"], new[] { "Success", "Failed" });
			}
			finally
			{
				Definitions.CommandLine();
				if (resultPath != null)
					File.Delete(resultPath);
			}
		}

		[Fact]
		public void ExecuteTestRunsTheGalaxyGenerationTestToItsResultFileAndQuits()
		{
			Definitions.CommandLine("--execute-test=RunGalaxyGenerationTest");
			string resultPath = null;
			try
			{
				using (new Definitions.ProgramRun())
				{
					resultPath = Cyrotor.Unity.Framework.Path.GetFullPath("TestResult.json");
					int frames = 0;
					Assert.False(PlayerLoop.Run(() => ++frames > MaximumFrames));
				}
				JObject result = JObject.Parse(File.ReadAllText(resultPath));
				Assert.Equal("Success", (string)result["State"]);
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
