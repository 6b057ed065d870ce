using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The player's election, in its window as the turn before it ends.
	[Collection("Unity frame loop")]
	public class ElectionTests
	{
		const int MaximumFrames = 3000;

		[Fact]
		public void SecondStepGoesThroughTheSystemsVotes()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				DepartmentOfDomesticAffairs domesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
				System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) =>
				{
					if (type != LogType.Log && type != LogType.Warning && !message.Contains("Gamesight"))
						errors.Add(message + "\n" + stackTrace);
				};
				UnityEngine.Application.logMessageReceived += listener;
				for (int turn = 1; turn <= 3; turn++)
					EndTurn(client, turn);
				ElectionModalWindow window = Gui.GuiService.GetWindow<ElectionModalWindow>();
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				int frames = 0;
				PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
				Assert.Equal(0, window.Step);

				// The first step's Next: the second step shows the player's systems' votes.
				ElectionBeforePanel before = window.ElectionPanels.OfType<ElectionBeforePanel>().Single();
				((ElectionModalWindow.ElectionGuiReadyHandler)typeof(ElectionPanel).GetField("onGuiReady", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(before))(new object[0]);
				ElectionLocalPanel panel = window.ElectionPanels.OfType<ElectionLocalPanel>().Single();
				PlayerLoop.Run(() => panel.Shown || ++frames > MaximumFrames);
				System.Console.WriteLine("DEBUG state " + domesticAffairs.Election.CurrentElectionProcessingState + " " + domesticAffairs.Election.Mode + " step " + window.Step + " frames " + frames + " " + panel.Visible + " " + window.Visible);
				PlayerLoop.RunFrame();
				Assert.Equal(1, window.Step);
				Assert.Equal(new[] { false, true, false }, window.StepToggles.Select(toggle => toggle.State).ToArray());
				Assert.Same(panel.gameObject, window.NextStepButton.OnActivateObject);
				System.Collections.Generic.List<ICouncilOwner> systems = domesticAffairs.CouncilOwners.ToList();
				System.Console.WriteLine("systems " + systems.Count + " " + string.Join(",", systems.Select(s => s.GetCouncil().RepresentativesCount)));
				for (int index = 0; index < systems.Count; index++)
				{
					AssertShowsVotes(panel, systems, index);
					panel.SendMessage("OnNextSystemCb", null);
					PlayerLoop.Run(() => !panel.ElectionSystemCursorModifierPosition.IsRunning || ++frames > MaximumFrames);
				}
				AssertShowsVotes(panel, systems, 0);

				// Its Next validates the task: the election goes on to its result.
				window.NextStepButton.OnActivateObject.SendMessage("OnNextStepCb", null);
				PlayerLoop.Run(() => domesticAffairs.Election.CurrentElectionProcessingState >= Election.ElectionProcessingState.Done || ++frames > MaximumFrames);
				Assert.Equal(Election.ElectionProcessingState.Done, domesticAffairs.Election.CurrentElectionProcessingState);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
			}
		}

		// The panel shows the system's name, its index among the systems, its representatives a politics and each politics' gauge.
		static void AssertShowsVotes(ElectionLocalPanel panel, System.Collections.Generic.List<ICouncilOwner> systems, int index)
		{
			Council council = systems[index].GetCouncil();
			Assert.Equal(((ColonizedStarSystem)systems[index]).LocalizedName, panel.StarSystemNameLabel.Text);
			Assert.Contains((index + 1).ToString(), panel.StarSystemIndexLabel.Text);
			Assert.Contains(systems.Count.ToString(), panel.StarSystemIndexLabel.Text);
			Assert.Equal(council.Representatives.GroupBy(representative => representative.Politics.Name.ToString()).OrderBy(group => group.Key)
				.Select(group => group.Key + "=" + group.Count()).ToArray(),
				panel.SystemRepresentativeTable.GetChildren<Cyrotor.Unity.Framework.SystemRepresentativeItem>(true).Where(item => item.AgeTransform.Visible)
				.Select(item => item.AgeTransform.AgeTooltip.Content + "=" + item.ProbabilityLabel.Text).OrderBy(text => text).ToArray());
		}

		static void EndTurn(GameClient client, int turn)
		{
			Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
			int frames = 0;
			PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
			Assert.Equal(turn, client.Game.Turn);
		}
	}
}
