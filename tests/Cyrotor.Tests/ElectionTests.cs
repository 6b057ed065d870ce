using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The player's election, as turn 3 of a new single game ends: the election window's steps.
	[Collection("Unity frame loop")]
	public class ElectionTests
	{
		const int MaximumFrames = 20000;

		// The window's steps to the seated senators. The first step: a candidate card a politics that the senate offers, the one with
		// the most support chosen, and the election actions' toggles, the default one on; the player picks the other candidate, whose
		// laws the panel lists, and the campaign, whose cost Next pays as it posts the action and the politics. The second step: the
		// player's systems' votes, a system at a time (its name and index, its representatives a politics, a gauge a politics that the
		// senate offers), the next and previous system buttons going through them (off with a single system), while the AI's election
		// has passed the step unseen. The last step (Finish) shows a card a senator that the senate seats after the election; Finish
		// acknowledges the election and closes the window, and turn 4 begins.
		[Fact]
		public void PlayerStepsThroughTheElectionToTheSeatedSenators()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				DepartmentOfDomesticAffairs domesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
				Senate senate = domesticAffairs.Senate;
				Assert.Equal(3, senate.GetNextElectionInfo().Turn);
				for (int turn = 1; turn <= 3; turn++)
					ResearchTests.EndTurn(client, turn);
				Senator[] senatorsBefore = senate.Senators.ToArray();

				// Turn 3 ends: the window shows its first step.
				ElectionModalWindow window = Gui.GuiService.GetWindow<ElectionModalWindow>();
				void Next() => window.NextStepButton.OnActivateObject.SendMessage("OnNextStepCb", window.NextStepButton.gameObject);
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				int frames = 0;
				PlayerLoop.Run(() => window.Visible || client.Game.Turn == 4 || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(window.Visible, string.Join("\n", errors));
				Assert.Equal(new[] { true, false, false }, window.StepToggles.Select(toggle => toggle.State));
				Assert.Equal("%ElectionNextStepTitle", window.NextStepButton.GetComponentInChildren<AgePrimitiveLabel>().Text);
				ElectionBeforePanel before = Assert.IsType<ElectionBeforePanel>(window.ElectionPanels[0]);
				Assert.Equal(before.gameObject, window.NextStepButton.OnActivateObject);
				CandidateCard[] candidates = before.CandidateCardsTable.GetChildren<CandidateCard>(true).ToArray();
				Assert.Equal(senate.AvailablePolitics, candidates.Select(card => card.GuiPolitics.PoliticsDefinition));
				float Support(CandidateCard card) => card.GuiPolitics.Senator.GetPropertyValue(SimulationProperties.Senator.Support);
				CandidateCard chosen = candidates.OrderByDescending(Support).First();
				Assert.Same(chosen, before.SelectedCandidateCard);
				Assert.Equal(candidates.Select(card => card == chosen), candidates.Select(card => card.Toggle.State));
				ElectionActionToggle[] toggles = before.ElectionActionTogglesTable.GetChildren<ElectionActionToggle>(true).ToArray();
				Assert.Equal(new[] { "ElectionActionDefault", "ElectionActionCampaign" }, toggles.Select(toggle => toggle.ElectionActionDefinition.Name.ToString()));
				Assert.Equal(new[] { true, false }, toggles.Select(toggle => toggle.Toggle.State));

				// The other candidate and the campaign chosen, Next posts them: the campaign's ten money are paid and the election goes on.
				CandidateCard other = candidates.Single(card => card != chosen);
				other.SendMessage("OnToggleCb", null);
				toggles[1].SendMessage("OnToggleCb", null);
				PlayerLoop.RunFrame();
				Assert.Equal(new[] { false, true }, toggles.Select(toggle => toggle.Toggle.State));
				Assert.Equal(other.GuiPolitics.PoliticsDefinition.LawDefinitions.Select(law => law.Name),
					before.PoliticsLawsTable.GetChildren<LawCard>(true).Select(card => card.GuiLaw.Name));
				float money = empire.GetPropertyValue(SimulationProperties.Empire.BankAccount);
				PoliticsDefinition otherPolitics = other.GuiPolitics.PoliticsDefinition;
				Next();

				// The second step: the systems' votes.
				Election election = domesticAffairs.Election;
				ElectionLocalPanel local = Assert.IsType<ElectionLocalPanel>(window.ElectionPanels[1]);
				PlayerLoop.Run(() => local.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.Equal("ElectionActionCampaign", election.ElectionActionInfo.SelectedAction.Name.ToString());
				Assert.Same(otherPolitics, election.ElectionActionInfo.SelectedPolitics);
				Assert.Equal(money - 10f, empire.GetPropertyValue(SimulationProperties.Empire.BankAccount));
				Assert.Equal(new[] { false, true, false }, window.StepToggles.Select(toggle => toggle.State));
				Assert.Equal(local.gameObject, window.NextStepButton.OnActivateObject);
				Election aiElection = client.Game.Empires.OfType<MajorEmpire>().Single(major => major != empire).GetAgency<DepartmentOfDomesticAffairs>().Election;
				Assert.Equal(Election.ElectionProcessingState.Acknowledged, aiElection.CurrentElectionProcessingState);
				ICouncilOwner[] systems = domesticAffairs.CouncilOwners.ToArray();
				// The home system's council, elected as the election began, shows its representatives a politics, and each politics'
				// gauge its votes there (the first system: its votes alone, none before it).
				Assert.Same(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem, systems[0]);
				Assert.NotEmpty(systems[0].GetCouncil().Representatives);
				Assert.NotEmpty(local.SystemRepresentativeTable.GetChildren<Cyrotor.Unity.Framework.SystemRepresentativeItem>(true));
				Assert.Equal(Databases.GetDatabase<PoliticsDefinition>(false).GetValues()
					.Select(politics => systems[0].GetCouncil().Representatives.Any(representative => representative.Politics == politics)),
					local.PoliticsCumulativeSupportGaugesTable.GetChildren<PoliticsCumulativeSupportGauge>()
					.Select(gauge => !gauge.Gauge.MainGauge.Visible && gauge.Gauge.PositiveDiffGauge.Visible));
				Assert.Equal(systems.Length > 1, local.NextSystemButton.Enable);
				Assert.Equal(systems.Length > 1, local.PreviousSystemButton.Enable);
				for (int index = 0; index < systems.Length; index++)
				{
					AssertShowsVotes(local, systems, index);
					local.SendMessage("OnNextSystemCb", null);
					PlayerLoop.Run(() => !local.ElectionSystemCursorModifierPosition.IsRunning || ++frames > MaximumFrames);
				}
				AssertShowsVotes(local, systems, 0);
				local.SendMessage("OnPreviousSystemCb", null);
				PlayerLoop.RunFrame();
				AssertShowsVotes(local, systems, systems.Length - 1);
				Next();

				// The last step: Finish, no skip, a card a seated senator.
				ElectionFinalPanel final = Assert.IsType<ElectionFinalPanel>(window.ElectionPanels[2]);
				PlayerLoop.Run(() => window.Step == 2 || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.Equal(new[] { false, false, true }, window.StepToggles.Select(toggle => toggle.State));
				Assert.Equal("%ElectionFinishTitle", window.NextStepButton.GetComponentInChildren<AgePrimitiveLabel>().Text);
				Assert.False(window.SkipElectionButton.AgeTransform.Visible);
				Assert.Equal(final.gameObject, window.NextStepButton.OnActivateObject);
				WinnerSenatorCard[] cards = final.WinnerSenatorCardsTable.GetChildren<WinnerSenatorCard>(true).ToArray();
				Assert.Equal(senate.Senators, cards.Select(card => card.Senator));
				Assert.DoesNotContain(senate.Senators, senator => senatorsBefore.Contains(senator));
				// The panel's keys have their texts: the cards' experience, the campaign's lack of outcome.
				Assert.DoesNotContain(cards, card => card.ExperienceTooltip.Content.StartsWith("%"));
				Assert.Equal("Campaign had no outcome.", final.NoActionOutcomesLabel.AgeTransform.AgeTooltip.Content);
				Assert.True(final.NoActionOutcomesLabel.Visible);

				// Finish acknowledges the election and closes the window; turn 4 begins.
				Next();
				Assert.Equal(Election.ElectionProcessingState.Acknowledged, election.CurrentElectionProcessingState);
				PlayerLoop.Run(() => (client.Game.Turn == 4 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.False(window.Visible);
				Assert.Equal(4, client.Game.Turn);
				Assert.IsType<GameClientState_Turn_Main>(client.CurrentState);
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// The skip button asks for confirmation; OK closes the window and the election runs headless with the default action.
		[Fact]
		public void PlayerSkipsTheElection()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				Election election = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Election;
				Senate senate = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
				Assert.Equal(3, senate.GetNextElectionInfo().Turn);
				for (int turn = 1; turn <= 3; turn++)
					ResearchTests.EndTurn(client, turn);

				// Turn 3's end: the election window shows; its skip button asks for confirmation.
				ElectionModalWindow window = Gui.GuiService.GetWindow<ElectionModalWindow>();
				MessageBoxWindow box = Gui.GuiService.GetWindow<MessageBoxWindow>();
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				int frames = 0;
				PlayerLoop.Run(() => window.Shown || ++frames > MaximumFrames);
				Assert.True(window.Shown);
				Assert.Equal(Election.ElectionMode.Interactive, election.Mode);
				AgeControlButton skip = window.SkipElectionButton;
				skip.OnActivateObject.SendMessage(skip.OnActivateMethod, skip.gameObject);
				PlayerLoop.Run(() => box.Shown || ++frames > MaximumFrames);
				Assert.Equal("Skip the election? It runs on its own with the default action.", Gui.Localize(box.Message));
				Assert.True(window.Shown);

				// OK: the window closes, the election runs headless with the default action and seats its senators; turn 4 begins.
				box.SendMessage("OnValidateCb");
				PlayerLoop.Run(() => (client.Game.Turn == 4 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(4, client.Game.Turn);
				Assert.False(window.Visible);
				Assert.Equal(Election.ElectionMode.Headless, election.Mode);
				Assert.Equal(Election.ElectionProcessingState.Acknowledged, election.CurrentElectionProcessingState);
				Assert.Equal("ElectionActionDefault", election.ElectionActionInfo.SelectedAction.Name.ToString());
				Assert.Equal(1f, senate.GetPropertyValue(SimulationProperties.Senate.ElectionCount));
				Assert.Equal(new[] { "Politics01", "Politics02" }, senate.Senators.Select(senator => senator.Politics.Name.ToString()).ToArray());
				// No error but Gamesight's.
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// The local panel shows the system's name and its index among the systems, its representatives a politics, and a gauge a politics
		// that the senate offers.
		static void AssertShowsVotes(ElectionLocalPanel panel, ICouncilOwner[] systems, int index)
		{
			Assert.Equal(((ColonizedStarSystem)systems[index]).LocalizedName, panel.StarSystemNameLabel.Text);
			Assert.Equal(string.Format("System {0} of {1}", Gui.HighlightText((index + 1).ToString()), Gui.HighlightText(systems.Length.ToString())),
				panel.StarSystemIndexLabel.Text);
			Assert.Equal(systems[index].GetCouncil().Representatives.GroupBy(representative => representative.Politics.Name.ToString())
				.Select(group => group.Key + " " + group.Count()).OrderBy(text => text),
				panel.SystemRepresentativeTable.GetChildren<Cyrotor.Unity.Framework.SystemRepresentativeItem>(true)
				.Select(item => item.AgeTransform.AgeTooltip.Content + " " + item.ProbabilityLabel.Text).OrderBy(text => text));
			Senate senate = panel.GetComponentInParent<ElectionModalWindow>().DepartmentOfDomesticAffairs.Senate;
			Assert.Equal(senate.AvailablePolitics.Count, panel.PoliticsCumulativeSupportGaugesTable.GetChildren<PoliticsCumulativeSupportGauge>(true).Count());
		}
	}
}
