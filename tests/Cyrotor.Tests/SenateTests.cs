using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The senate of the player's empire in a single game: its government and senators, a law passed from the senate screen's
	// laws window and cancelled from the screen, a law refused for want of a free slot, an election and a government swapped.
	[Collection("Unity frame loop")]
	public class SenateTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void ALawPassedThroughTheSenateScreenAppliesItsEffectAndIsCancelledATurnLater()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				Senate senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
				Assert.Equal("GovernmentDemocracy", senate.Government.Definition.Name.ToString());
				Assert.Equal(2, senate.Senators.Count);
				Assert.Equal("Politics01", senate.PrimeSenator.Politics.Name.ToString());
				float income = empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);

				// The senate screen, opened through the control banner's toggle as the player opens it, shows the senators.
				int frames = 0;
				SenateScreen screen = OpenSenateScreen();
				Assert.Equal(new[] { "Politics01", "Politics02" }, screen.SenatorsPanel.SenatorCardsTable.GetChildren<SenatorCard>(true)
					.Where(card => card.GuiPolitics != null).Select(card => card.GuiPolitics.Name.ToString()).OrderBy(name => name).ToArray());

				// Its laws button shows the laws window, whose vote button passes the card chosen.
				screen.ActiveLawsPanel.SendMessage("OnManageLawsCb", null);
				LawsManagementModalWindow window = Gui.GuiService.GetWindow<LawsManagementModalWindow>();
				PlayerLoop.RunFrame();
				Assert.True(window.Visible);
				LawCard card = window.LawCardsTable.GetChildren<LawCard>(true).Single(item => item.GuiLaw?.Name == "LawP01L00");
				window.SendMessage("OnToggleLawCard", card);
				PlayerLoop.RunFrame();
				Assert.True(window.VoteButton.Enable);
				window.SendMessage("OnVoteCb", null);
				PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
				ActiveLaw law = Assert.Single(senate.ActiveLaws);
				Assert.Equal("LawP01L00", law.LawDefinition.Name.ToString());
				Assert.Equal(income + 1f, empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney));
				PlayerLoop.RunFrame();
				LawCard active = screen.ActiveLawsPanel.LawCardsTable.GetChildren<LawCard>(true).First();
				Assert.Equal("LawP01L00", active.GuiLaw.Name.ToString());

				// A turn later, the screen's abrogate button cancels the law chosen among the active ones.
				EndTurn(client, 1);
				PlayerLoop.RunFrame();
				active = screen.ActiveLawsPanel.LawCardsTable.GetChildren<LawCard>(true).First();
				active.Toggle.State = true;
				screen.ActiveLawsPanel.SendMessage("OnToggleLawCard", active);
				Assert.True(screen.ActiveLawsPanel.AbrogateButton.Enable);
				screen.ActiveLawsPanel.SendMessage("OnAbrogateCb", null);
				PlayerLoop.Run(() => senate.ActiveLaws.Count == 0 || ++frames > MaximumFrames);
				Assert.Empty(senate.ActiveLaws);
				Assert.Equal(income, empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney));
			}
		}

		[Fact]
		public void ALawIsRefusedWhenNoLawSlotIsFree()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				Senate senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderActivateLaw(empire.Index, "LawP01L00")));

				// The senate's one slot holds the first law.
				Assert.Equal(PostOrderResponse.PreprocessingFailure, Post(player, new OrderActivateLaw(empire.Index, "LawP02L00")));
				System.Collections.Generic.List<StaticString> failureFlags = new System.Collections.Generic.List<StaticString>();
				Assert.False(Senate.CanActivateLaw(senate, Databases.GetDatabase<LawDefinition>(false).GetValue("LawP02L00"), ref failureFlags));
				Assert.Equal(new[] { LawDefinition.Tags.FailureNoAvailableSlot }, failureFlags);
				Assert.Equal("LawP01L00", Assert.Single(senate.ActiveLaws).LawDefinition.Name.ToString());
			}
		}

		[Fact]
		public void TheElectionAtItsTurnSeatsTheSenatorsItsResultNames()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
				Senate senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
				GameEntityGUID firstSenator = senate.Senators[0].GUID;
				// The senate screen, open as the election is held as its turn ends.
				SenateScreen screen = OpenSenateScreen();
				int electionTurn = senate.GetNextElectionInfo().Turn;
				for (int turn = 1; turn <= electionTurn + 1; turn++)
					EndTurn(client, turn);

				Assert.Equal(1f, senate.GetPropertyValue(SimulationProperties.Senate.ElectionCount));
				Assert.Equal(new[] { "Politics01", "Politics02" }, senate.Senators.Select(senator => senator.Politics.Name.ToString()).ToArray());
				Assert.DoesNotContain(senate.Senators, senator => senator.GUID == firstSenator);

				// The screen, still shown, then closed and opened again through the banner, draws the systems' representatives in its
				// chart: a sector a politics, at its share.
				Assert.True(screen.Visible);
				ToggleSenateScreen(screen);
				int frames = 0;
				PlayerLoop.Run(() => !screen.Visible || ++frames > MaximumFrames);
				Assert.False(screen.Visible);
				screen = OpenSenateScreen();
				for (int frame = 0; frame < 10; frame++)
					PlayerLoop.RunFrame();
				PoliticalAssemblyPanel.GuiPoliticalAssembly assembly = screen.PoliticalAssemblyPanel.PoliticalAssembly;
				Senate3DPieChart chart = screen.PoliticalAssemblyPanel.PoliticalSupportPieChart.PieChart3D;
				Assert.True(assembly.RepresentativesCount > 0);
				Assert.Equal(assembly.AvailableGuiPolitics.Select(politics => assembly.RepresentativesCountByPolitics.TryGetValue(politics, out int count) ? count / assembly.RepresentativesCount : 0f),
					Enumerable.Range(0, chart.SectorCount).Select(index => chart.GetSectorInfo(index).Percentage));
				// No error but Gamesight's.
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		[Fact]
		public void ASwappedGovernmentPassesThroughItsAnarchyAndIsPaidFor()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				Senate senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();

				// The senate screen's government window: its Validate waits for the technology that unlocks the change.
				SenateScreen screen = OpenSenateScreen();
				GovernmentModalWindow window = Gui.GuiService.GetWindow<GovernmentModalWindow>();
				screen.SendMessage("ChangeGovernmentOnClickCb", null);
				PlayerLoop.RunFrame();
				Assert.True(window.Visible);
				GovernmentItem dictatorship = window.AvailableGovernmentsTable.GetChildren<GovernmentItem>(true).Single(item => item.GuiGovernment.Name == "GovernmentDictatorship");
				window.SendMessage("OnGovernmentSelectedCb", dictatorship);
				Assert.False(window.ValidateButton.Enable);
				window.SendMessage("OnCancelCb", null);
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderQueueResearch(empire.Index, "TechnologyDefinitionScienceAndExploration1", OrderQueueResearch.QueuePosition.Tail)));
				EndTurn(client, 1);
				Assert.True(empire.GetAgency<DepartmentOfDomesticAffairs>().GovernmentGameplayUnlocked);

				// The government chosen and validated: the anarchy first, the chosen government after it.
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money));
				screen.SendMessage("ChangeGovernmentOnClickCb", null);
				PlayerLoop.RunFrame();
				dictatorship = window.AvailableGovernmentsTable.GetChildren<GovernmentItem>(true).Single(item => item.GuiGovernment.Name == "GovernmentDictatorship");
				window.SendMessage("OnGovernmentSelectedCb", dictatorship);
				Assert.True(window.ValidateButton.Enable);
				window.SendMessage("OnValidateCb", null);
				int frames = 0;
				PlayerLoop.Run(() => senate.Government.Definition.Name == "GovernmentAnarchy" || ++frames > MaximumFrames);
				Assert.False(window.Visible);
				Assert.Equal("GovernmentAnarchy", senate.Government.Definition.Name.ToString());
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float moneyAfter));
				Assert.Equal(money - 10f, moneyAfter);

				EndTurn(client, 2);
				Assert.Equal("GovernmentDictatorship", senate.Government.Definition.Name.ToString());
				// The government in place can't be chosen again.
				Assert.Equal(PostOrderResponse.PreprocessingFailure, Post(player, new OrderSwapGovernment(empire.Index, "GovernmentAnarchy", "GovernmentDictatorship")));
			}
		}

		// The senate screen, opened through the control banner's toggle as the player opens it.
		static SenateScreen OpenSenateScreen()
		{
			int frames = 0;
			PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
			SenateScreen screen = Gui.GuiService.GetWindow<SenateScreen>();
			ToggleSenateScreen(screen);
			PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
			Assert.True(screen.Visible);
			return screen;
		}

		// The control banner's senate toggle, clicked: it shows the screen, or hides it if shown.
		static void ToggleSenateScreen(SenateScreen screen) => Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable
			.GetChildren<ControlBannerToggle>(true).Single(item => item.Screen == screen).SendMessage("OnToggleCb", null);

		static PostOrderResponse? Post(PlayerController player, Order order) => Definitions.Post(player, order, MaximumFrames);

		static void EndTurn(GameClient client, int turn)
		{
			Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
			int frames = 0;
			PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
			Assert.Equal(turn, client.Game.Turn);
		}
	}
}
