using System.Linq;
using Base.Simulation.Game.Orders.GameServer;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The planet screen, which a click on a planet in its system's management view shows, and whose next and previous move to the
	// system's other planets; the planet cards' actions, which the systems list's status cell shows: an improvement, an anomaly's
	// reduction and a terraformation, each listed by its button, queued by its click and built by the turns that follow.
	[Collection("Unity frame loop")]
	public class PlanetScreenTests
	{
		const int MaximumFrames = 20000;
		// The frames that the view or an order takes at most, from the player's act to its result.
		const int OrderFrames = 600;

		[Fact]
		public void AClickOnTheHomePlanetShowsThePlanetScreenWhoseNextAndPreviousMoveToTheSystemsOtherPlanets()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Planet homePlanet = home.Node.GetPlanetWithTag(StarSystemNode.HomePlanetTag);
				int frames = 0;
				// The player's first click waits for the game's GUI and the home system in sight: its visibility reaches the game through the
				// visibility controller's order, every half second of real time, and a system's labels show only for a visible system.
				PlayerLoop.Run(() => (Gui.GuiGameWindowService.GameReady && (byte)home.Node.Visibility[Gui.PlayerEmpire] >= 1) || ++frames > MaximumFrames);
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_SystemManagement || ++frames > MaximumFrames);
				// The planet's label's build infrastructure button lists the infrastructure in the labels' constructibles panel; a second click closes it.
				PlanetLabelsWindow_SystemManagement labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>();
				PlanetLabel_SystemManagement label = null;
				PlayerLoop.Run(() => (label = labels.GetComponentsInChildren<PlanetLabel_SystemManagement>().FirstOrDefault(item => item.Planet == homePlanet)) != null || ++frames > MaximumFrames);
				label.SendMessage("OnBuildInfrastructureCb", null);
				StarSystemConstructibleItem[] Items() => labels.ConstructiblePanel.ConstructibleTable.GetChildren<StarSystemConstructibleItem>().Where(item => item.GuiConstructible != null).ToArray();
				PlayerLoop.Run(() => (labels.ConstructiblePanel.Visible && Items().Length > 0) || ++frames > MaximumFrames);
				Assert.Equal("PlanetImprovementInfrastructure", Assert.Single(Items()).GuiConstructible.Name.ToString());
				label.SendMessage("OnBuildInfrastructureCb", null);
				PlanetScreen screen = ClickPlanet(homePlanet);
				// Its label shows once the planet's camera stands still, bound to the planet, with its title.
				frames = 0;
				PlayerLoop.Run(() => screen.PlanetLabel.Visible || ++frames > OrderFrames);
				Assert.True(screen.PlanetLabel.Visible);
				Assert.Same(homePlanet, screen.PlanetLabel.Planet);
				Assert.StartsWith(home.Node.LocalizedName, screen.PlanetLabel.PlanetTitle.Text);
				// The info side panel's next button goes to the orbit before, its previous button back (PlanetScreen.CyclePlanetHelper).
				int count = home.Node.Planets.Count;
				Assert.True(count > 1);
				PlanetInfoSidePanel panel = Gui.GuiService.GetWindow<SidePanelsWindow>().GetComponentInChildren<PlanetInfoSidePanel>(true);
				panel.SendMessage("OnNextPlanetCb", null);
				Await(home.Node.Planets[(homePlanet.Orbit + count - 1) % count]);
				panel.SendMessage("OnPreviousPlanetCb", null);
				Await(homePlanet);
				// Its exit goes back to the system's management view.
				Assert.True(screen.HandleInput(InputAction.Exit));
				frames = 0;
				PlayerLoop.Run(() => (!screen.Visible && view.GalaxyViewLevelCurrent is GalaxyViewLevel_SystemManagement) || ++frames > OrderFrames);
				Assert.False(screen.Visible);
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}

		// A click on the planet in its system's management view shows the planet screen.
		internal static PlanetScreen ClickPlanet(Planet planet)
		{
			Object.FindObjectsOfType<GalaxyPlanetCursorTarget>().Single(item => item.GalaxyPlanet.Planet == planet)
				.SendMessage("OnCursorClick", Cyrotor.Unity.Input.Input.MouseButton.Left);
			return Await(planet);
		}

		// Waits for the planet screen to show the planet.
		static PlanetScreen Await(Planet planet)
		{
			PlanetScreen screen = Gui.GuiService.GetWindow<PlanetScreen>();
			int frames = 0;
			PlayerLoop.Run(() => (screen.Visible && screen.Planet == planet) || ++frames > OrderFrames);
			Assert.Same(planet, screen.Planet);
			Assert.True(screen.Visible);
			return screen;
		}

		// The home planet, given an anomaly as a quest's action gives it, with terraforming unlocked by the second technology: the empire
		// screen's systems list's status cell shows the home system's planet cards with their actions, whose buttons each list their
		// constructible; each is queued by its click, and once built the planet holds the improvement, the reduced anomaly and its new
		// type. A second improvement of the kind queued on the planet is refused.
		[Fact]
		public void TheCardsActionsQueueAnImprovementAnAnomalysReductionAndATerraformationThatTheTurnsBuildAndASecondOfAKindIsRefused()
		{
			var errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
			UnityEngine.Application.logMessageReceived += listener;
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			try
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Gui.GetActivePlayerController();
				Empire empire = Gui.PlayerEmpire;
				ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Planet homePlanet = home.Node.GetPlanetWithTag(StarSystemNode.HomePlanetTag);
				ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(home);
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				PlayerController server = Services.GetService<IPlayerControllerRepositoryService>().First(item => item.PlayerID == "server");
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(server, new OrderSpawnAnomaly("AnomalyHarmless", new[] { homePlanet.GUID }), OrderFrames));
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(player,
					new OrderQueueResearch(empire.Index, "TechnologyDefinitionScienceAndExploration2", OrderQueueResearch.QueuePosition.Tail), OrderFrames));
				ResearchTests.EndTurn(client, 1);
				Assert.True(empire.GetAgency<DepartmentOfIndustry>().TerraformationGameplayUnlocked);

				EmpireScreen empireScreen = Gui.GuiService.GetWindow<EmpireScreen>();
				Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen));
				GuiTableLine Line() => empireScreen.StarSystemsManagementPanel.GuiTable.LinesTable.GetChildren<GuiTableLine>(true).FirstOrDefault(item => item.AgeTransform.Visible && (item.Data as GuiColonizedStarSystem)?.ColonizedStarSystem == home);
				frames = 0;
				PlayerLoop.Run(() => (empireScreen.Visible && Line() != null) || ++frames > OrderFrames);
				Line().GetComponentInChildren<GuiTableCellSystemStatus>().SendMessage("OnClickCb", null);
				Line().SendMessage("OnLineSelectionCb", null);
				StarSystemPlanetCardsPanel cards = empireScreen.StarSystemsManagementPanel.StarSystemPlanetCardsPanel;
				PlanetConstructiblePanel panel = cards.ConstructiblePanel;
				PlanetCard Card() => cards.PlanetCardsTable.GetChildren<PlanetCard>().FirstOrDefault(item => item.Planet == homePlanet && item.Mode == PlanetCard.DisplayMode.Actions);
				foreach ((string button, System.Func<PlanetCard, AgeControlButton> control, string name) in new (string, System.Func<PlanetCard, AgeControlButton>, string)[] {
					("OnBuildInfrastructureCb", card => card.BuildInfrastructureButton, "PlanetImprovementInfrastructure"),
					("OnReduceAnomalyCb", card => card.ReduceAnomalyButton, "AnomalyReductionHarmless"),
					("OnTerraformCb", card => card.TerraformButton, "PlanetTerraformationArid") })
				{
					frames = 0;
					PlayerLoop.Run(() => (cards.Visible && Card() != null && !panel.Visible) || ++frames > OrderFrames);
					Assert.True(control(Card()).Visible && control(Card()).Enable);
					Card().SendMessage(button, null);
					StarSystemConstructibleItem[] Items() => panel.ConstructibleTable.GetChildren<StarSystemConstructibleItem>().Where(item => item.GuiConstructible != null).ToArray();
					PlayerLoop.Run(() => (panel.Visible && Items().Length > 0) || ++frames > OrderFrames);
					StarSystemConstructibleItem listed = Assert.Single(Items());
					Assert.Equal(name, listed.GuiConstructible.Name.ToString());
					listed.SendMessage("OnClickCb", null);
					PlayerLoop.Run(() => queue.Contains(construction => construction.ConstructibleElement.Name == name) || ++frames > OrderFrames);
					Assert.Equal(homePlanet.ColonizedPlanet.GUID, queue.PendingConstructions.Single(construction => construction.ConstructibleElement.Name == name).ConstructionContext.GUID);
				}
				Assert.NotEqual(PostOrderResponse.Processed, Definitions.Post(player,
					new OrderQueueConstruction(empire.Index, homePlanet.ColonizedPlanet.GUID, "PlanetImprovementInfrastructure", homePlanet.ColonizedPlanet.GUID), OrderFrames));
				Assert.Equal(3, queue.Length);

				float population = homePlanet.ColonizedPlanet.GetPropertyValue("MaximumPopulation");
				for (int turn = 2; queue.Length > 0 && turn < 5; turn++)
					ResearchTests.EndTurn(client, turn);
				Assert.Equal(0, queue.Length);
				Assert.Equal("PlanetImprovementInfrastructure", Assert.Single(homePlanet.ColonizedPlanet.PlanetImprovements).PlanetImprovementDefinition.Name.ToString());
				Assert.Equal(population + 1f, homePlanet.ColonizedPlanet.GetPropertyValue("MaximumPopulation"));
				Assert.Equal("AnomalyHarmlessReduced", Assert.Single(homePlanet.Anomalies).AnomalyDefinition.Name.ToString());
				Assert.Equal("PlanetTypeArid", homePlanet.Type.ToString());
				Assert.Equal(new[] { "(Default) Gamesight API Key is invalid" }, errors);
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= listener;
			}
		}
	}
}
