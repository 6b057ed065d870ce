using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The home system's population: a boost of the empire's population, paid with its luxury, as the population window posts it;
	// it grows over turns as the registry's growth formula and its growth stock give, and moves between its planets as the planet
	// cards' drag posts it, where the rules let it, and through the spaceport to another system.
	[Collection("Unity frame loop")]
	public class PopulationTests
	{
		const int MaximumFrames = 20000;
		// The frames that the view or an order takes at most, from the player's act to its result.
		const int OrderFrames = 600;

		[Fact]
		public void ThePopulationIsBoostedForItsLuxuryGrowsOverATurnAndMovesToAnotherPlanet()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				// A galaxy of the fleets' fixed seed: in a galaxy of the clock's seed, the home system at times had no neighbouring
				// system without a colonised planet.
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				ColonizedPlanet homePlanet = home.Node.GetPlanetWithTag(StarSystemNode.HomePlanetTag).ColonizedPlanet;
				int population = home.PopulationCount;

				// A boost of the empire's population costs its luxury, a stock the empire holds: the population window (the senate screen's
				// census panel's details button) boosts it through its filter's boost button; a second one it can no longer pay is refused.
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				StaticString populationName = homePlanet.PopulationsByAffinity.Keys.First();
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, "Luxury1", out float luxury));
				float growth = home.NetSystemGrowth;
				int frames = 0;
				// The player's first click waits for the game's GUI (its black curtain lifts once every window has taken the game).
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				Gui.GuiService.GetWindow<SenateScreen>().GetComponentInChildren<PopulationCensusPanel>(true).SendMessage("OnPopulationDetailsCb", null);
				PopulationModalWindow window = Gui.GuiService.GetWindow<PopulationModalWindow>();
				PopulationAffinityFilter Filter() => window.PopulationAffinityFiltersTable.GetChildren<PopulationAffinityFilter>().FirstOrDefault(item => item.GuiPopulation?.Name == populationName);
				frames = 0;
				PlayerLoop.Run(() => (window.Visible && Filter() != null) || ++frames > OrderFrames);
				Assert.True(Filter().PopulationBoostButton.Enable);
				Filter().SendMessage("OnBoostCb", null);
				frames = 0;
				float luxuryAfter = luxury;
				PlayerLoop.Run(() => (treasury.TryGetResourceStockValue(empire.SimulationObject, "Luxury1", out luxuryAfter) && luxuryAfter < luxury) || ++frames > OrderFrames);
				Assert.True(luxuryAfter < luxury);
				Assert.True(home.NetSystemGrowth > growth);
				PostOrderResponse? response = null;
				player.PostOrder(new OrderApplyPopulationBoost(empire.Index, populationName), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, "Luxury1", out float luxuryLeft));
				Assert.Equal(luxuryAfter, luxuryLeft);

				// A neighbouring system colonised (an outpost, a colony from the turn's end: the spaceport's destination, below).
				StarSystemNode node = home.Node.GetNeighbours(empire).OfType<StarSystemNode>().Where(item => !item.Planets.Any(planetItem => planetItem.IsColonized))
					.OrderBy(item => (item.GalaxyPosition - home.Node.GalaxyPosition).Magnitude).First();
				response = null;
				player.PostOrder(new OrderColonize(empire.Index, node.Planets[0].GUID), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				ColonizedStarSystem colony = node.Planets[0].ColonizedPlanet.ColonizedStarSystem;

				// A turn's growth fills the growth limit that the registry's formula gives the next population.
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(1, client.Game.Turn);
				Assert.Equal(population + 1, home.PopulationCount);
				Assert.Equal(population + 1, homePlanet.PopulationCount);

				// A second planet of the home system colonised, then a population moved to it. Each colonised planet costs the system's
				// approval, which falls below the content status's.
				Assert.Equal("HappinessStatusStarSystemContent", home.CurrentHappinessStatus.Name.ToString());
				Planet planet = home.Node.Planets.First(item => item.ColonizedPlanet == null);
				response = null;
				player.PostOrder(new OrderColonize(empire.Index, planet.GUID), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				Assert.Equal("HappinessStatusStarSystemDefault", home.CurrentHappinessStatus.Name.ToString());
				ColonizedPlanet target = planet.ColonizedPlanet;
				int homePopulation = homePlanet.PopulationCount;
				int colonyPopulation = target.PopulationCount;

				// The population window closed, the empire screen (F1): the home system's population cell in its systems list opens the planet cards, and the
				// new colony's population (its settlers), dragged from its card, is dropped on the home planet's card (the panel's calls on release).
				window.SendMessage("OnCancelCb", null);
				EmpireScreen empireScreen = Gui.GuiService.GetWindow<EmpireScreen>();
				Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen));
				frames = 0;
				GuiTableLine Line() => empireScreen.StarSystemsManagementPanel.GuiTable.LinesTable.GetChildren<GuiTableLine>(true).FirstOrDefault(item => item.AgeTransform.Visible && (item.Data as GuiColonizedStarSystem)?.ColonizedStarSystem == home);
				PlayerLoop.Run(() => (empireScreen.Visible && Line() != null) || ++frames > OrderFrames);
				GuiTableLine line = Line();
				Assert.NotNull(line);
				line.GetComponentInChildren<GuiTableCellSystemPopulation>().SendMessage("OnClickCb", null);
				line.SendMessage("OnLineSelectionCb", null);
				StarSystemPlanetCardsPanel cards = empireScreen.StarSystemsManagementPanel.StarSystemPlanetCardsPanel;
				PlanetCard Card(ColonizedPlanet colony) => cards.PlanetCardsTable.GetChildren<PlanetCard>().FirstOrDefault(item => item.ColonizedPlanet == colony);
				PopulationMarker CardMarker(ColonizedPlanet colony) => Card(colony)?.GetComponentsInChildren<PopulationMarker>().Where(item => item.GuiPopulation != null).OrderBy(item => item.Rank).FirstOrDefault();
				void Drag(ColonizedPlanet source, ColonizedPlanet destination, int destinationPopulation)
				{
					frames = 0;
					PlayerLoop.Run(() => (cards.Visible && Card(destination) != null && CardMarker(source) != null) || ++frames > OrderFrames);
					CardMarker(source).SendMessage("OnDragStartedCb", null);
					Assert.True(PopulationEnumerator.DragInfo.DragInProgress);
					cards.SendMessage("TransferDraggedPopulationToPlanet", destination);
					cards.SendMessage("CancelDrag");
					PlayerLoop.Run(() => destination.PopulationCount > destinationPopulation || ++frames > OrderFrames);
				}
				Drag(target, homePlanet, homePopulation);
				Assert.Equal(homePopulation + 1, homePlanet.PopulationCount);
				Assert.Equal(colonyPopulation - 1, target.PopulationCount);
				// And back, from the home planet's card, which shows the population it received.
				Drag(homePlanet, target, colonyPopulation - 1);
				Assert.Equal(homePopulation, homePlanet.PopulationCount);
				Assert.Equal(colonyPopulation, target.PopulationCount);
				Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen));
				PlayerLoop.Run(() => !empireScreen.Visible || ++frames > OrderFrames);

				int sourcePopulation = homePlanet.PopulationCount;
				int targetPopulation = target.PopulationCount;
				StaticString affinity = populationName;

				// The player drags the home planet's last population marker (one population) from its label in the system's management view: the labels
				// window starts the drag, and the release over the new colony's label drops it there (the drag window's call on release).
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				PlanetLabelsWindow_SystemManagement labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>();
				DragDropWindow drag = Gui.GuiService.GetWindow<DragDropWindow>();
				PlanetLabel_SystemManagement Label(ColonizedPlanet colony) => labels.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>().FirstOrDefault(item => item.ColonizedPlanet == colony);
				PopulationMarker Marker(ColonizedPlanet colony) => Label(colony)?.GetComponentsInChildren<PopulationMarker>().Where(item => item.GuiPopulation != null).OrderBy(item => item.Rank).FirstOrDefault();
				frames = 0;
				PlayerLoop.Run(() => (labels.Visible && Label(target) != null && Marker(homePlanet) != null) || ++frames > OrderFrames);
				Assert.True(labels.Visible, "labels");
				Assert.NotNull(Label(target));
				Assert.NotNull(Marker(homePlanet));
				Marker(homePlanet).SendMessage("OnDragStartedCb", null);
				Assert.True(drag.IsDragDropInProgress);
				((IDragDropClient)labels).ApplyDrop(Label(target));
				drag.CancelDragDrop();
				frames = 0;
				PlayerLoop.Run(() => homePlanet.PopulationCount < sourcePopulation || ++frames > OrderFrames);
				Assert.Equal(sourcePopulation - 1, homePlanet.PopulationCount);
				Assert.Equal(targetPopulation + 1, target.PopulationCount);

				// A population of the new colony, dragged and released over the star system screen's spaceport panel, waits in the spaceport.
				SpaceportSidePanel spaceport = Gui.GuiService.GetWindow<StarSystemScreen>().GetSpaceportSidePanel();
				frames = 0;
				PlayerLoop.Run(() => (spaceport.Shown && Marker(target) != null) || ++frames > OrderFrames);
				Assert.True(spaceport.Shown, "spaceport");
				Marker(target).SendMessage("OnDragStartedCb", null);
				((IDragDropClient)labels).ApplyDrop(spaceport);
				drag.CancelDragDrop();
				frames = 0;
				PlayerLoop.Run(() => home.Spaceport.PopulationCount > 0 || ++frames > OrderFrames);
				Assert.Equal(1, home.Spaceport.GetPopulationCountByAffinity(affinity));
				Assert.Equal(targetPopulation, target.PopulationCount);

				// A move of more than the planet holds is refused, and the planets keep their populations.
				response = null;
				player.PostOrder(new OrderTransferPopulationFromPlanetToPlanet(empire.Index, homePlanet.GUID, target.GUID, affinity, sourcePopulation, StaticString.Empty), (sender, e) => response = e.Result);
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.Equal(sourcePopulation - 1, homePlanet.PopulationCount);
				Assert.Equal(targetPopulation, target.PopulationCount);

				// The system's policy (the order of the systems list's policy cell): its supervisor reorganises the system's populations,
				// here all on the first planet, which holds them.
				response = null;
				player.PostOrder(new Base.Simulation.Game.Orders.DepartmentOfTheInterior.OrderSetSystemSupervisor(empire.Index, home.GUID, new StaticString("SystemSupervisorPopulation")), (sender, e) => response = e.Result);
				frames = 0;
				PlayerLoop.Run(() => (response != null && target.PopulationCount == 0) || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				Assert.Equal(0, target.PopulationCount);
				Assert.Equal(sourcePopulation - 1 + targetPopulation, homePlanet.PopulationCount);

				// The neighbouring colony: the spaceport panel's destination button shows the system selection window, where the player
				// validates that system; as the turn ends, the spaceport ships its population in an automated ship, which leaves it in the
				// system as it arrives there, a turn or more later, and is gone.
				Assert.Equal(StarSystemState.Colony, colony.State);
				frames = 0;
				spaceport.SendMessage("OnDestinationButtonCb", null);
				SystemSelectionModalWindow selection = Gui.GuiService.GetWindow<SystemSelectionModalWindow>();
				Assert.True(selection.Visible);
				PlayerLoop.RunFrame();
				selection.GuiTable.LinesTable.GetChildren<GuiTableLine>().Single(item => (item.Data as GuiColonizedStarSystem)?.ColonizedStarSystem == colony)
					.SendMessage("OnLineSelectionCb", null);
				selection.SendMessage("OnValidateCb", null);
				PlayerLoop.Run(() => home.Spaceport.CurrentDestination == colony || ++frames > MaximumFrames);
				Assert.Equal(colony, home.Spaceport.CurrentDestination);
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => (client.Game.Turn == 2 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(0, home.Spaceport.PopulationCount);
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				Fleet ship = Assert.Single(defense.Fleets, item => item.IsAutomated);
				Assert.Equal(1f, ship.GetPropertyValue(SimulationProperties.Fleet.AutomatedShipPopulationCount));
				// The colony grows as each turn ends too: its population is read on the frame before the ship's arrival.
				int colonyPopulationBefore = colony.PopulationCount;
				for (int turn = 3; turn <= 6 && !ship.Destroyed; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => ship.Destroyed || ((colonyPopulationBefore = colony.PopulationCount) >= 0 && Definitions.TurnBegun(client, turn)) || ++frames > MaximumFrames);
				}
				Assert.True(ship.Destroyed);
				Assert.DoesNotContain(ship, defense.Fleets);
				Assert.Equal(colonyPopulationBefore + 1, colony.PopulationCount);
				// No window, score event or notification element is missing on the way.
				Assert.Empty(missing.Errors);
			}
		}

		// A gene hunter's game overlay shows its gene management panel while no screen is open: through a turn, its assimilation
		// status refreshes (no candidate population yet: the status label, not the ready icon) with no error logged.
		[Fact]
		public void AGeneHuntersOverlayShowsItsAssimilationStatusThroughATurn()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Cyrotor.Game.GameSettingManager.CompetitorSlotRegistryPathPrefix + "0/Faction", "FactionHoratio");
				GameClient client = program.NewSingleGame(MaximumFrames);
				System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				GeneManagementShortcutPanel panel = Gui.GuiService.GetWindow<GameOverlayWindow>().GeneManagementShortcutPanel;
				ResearchTests.EndTurn(client, 1);
				int frames = 0;
				PlayerLoop.Run(() => (panel.Visible && panel.AssimilationStatusLabel.Visible) || ++frames > OrderFrames);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.True(panel.Visible);
				Assert.True(panel.AssimilationStatusLabel.Visible);
				Assert.False(panel.ReadyIcon.Visible);
				Assert.Empty(errors);
			}
		}

		// A gene hunter (the faction that the player chose in the faction choice window, as the registry keeps it: FactionHoratio)
		// assimilates the population of another affinity that its empire holds, the minor faction's that joined it with its home
		// system, through the population window's assimilate button, confirmed: the threshold's populations are spent, and an
		// affinity assimilated is not assimilated again.
		[Fact]
		public void AGeneHunterAssimilatesTheMinorFactionsPopulationThroughThePopulationWindow()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Cyrotor.Game.GameSettingManager.CompetitorSlotRegistryPathPrefix + "0/Faction", "FactionHoratio");
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
				Assert.True(interior.IsGeneHunter());

				// The minor empire, met, joins the player's empire with its home system and its population (MinorFactionsTests).
				MinorEmpire minor = client.Game.EnumerableMinorEmpires.Single();
				StaticString affinity = minor.Faction.MajorPopulationAffinity.Affinity;
				empire.GetAgency<DepartmentOfForeignAffairs>().OnEmpireSeen(minor);
				EmpireDiplomaticActionDefinition action = (EmpireDiplomaticActionDefinition)Databases.GetDatabase<EntityActionDefinition>(false).GetValue("AssimilateEmpireAction");
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(player, new OrderEntityAction(empire.Index, action, empire, action.BuildEntityActionContext(empire, minor)), MaximumFrames));
				int frames = 0;
				PlayerLoop.Run(() => interior.PopulationsByAffinity.ContainsKey(affinity) || ++frames > OrderFrames);
				int population = interior.GetPopulationByAffinity(affinity).Count;
				Assert.True(population >= interior.AssimilationPopulationThreshold);

				// The population window, its filter of that population toggled, then its assimilate button, confirmed in the message box.
				frames = 0;
				Gui.GuiService.GetWindow<SenateScreen>().GetComponentInChildren<PopulationCensusPanel>(true).SendMessage("OnPopulationDetailsCb", null);
				PopulationModalWindow window = Gui.GuiService.GetWindow<PopulationModalWindow>();
				PopulationAffinityFilter Filter() => window.PopulationAffinityFiltersTable.GetChildren<PopulationAffinityFilter>().FirstOrDefault(item => item.GuiPopulation?.AffinityName == affinity);
				PlayerLoop.Run(() => (window.Visible && Filter() != null) || ++frames > OrderFrames);
				Filter().SendMessage("OnSwitchCb", null);
				Assert.Equal(affinity, window.SelectedGuiPopulation.AffinityName);
				float threshold = interior.AssimilationPopulationThreshold;
				window.SendMessage("OnAssimilateButtonClickedCb");
				MessageBoxWindow box = Gui.GuiService.GetWindow<MessageBoxWindow>(false);
				PlayerLoop.Run(() => box.Visible || ++frames > OrderFrames);
				box.SendMessage("OnValidateCb");
				frames = 0;
				PlayerLoop.Run(() => interior.HasAssimilatedPopulation(affinity) || ++frames > OrderFrames);
				Assert.True(interior.HasAssimilatedPopulation(affinity));
				Assert.Equal(population - (int)threshold, interior.GetPopulationByAffinity(affinity)?.Count ?? 0);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, Definitions.Post(player, new OrderAssimilatePopulation(empire.Index, affinity), MaximumFrames));
				// No window, score event or notification element is missing on the way.
				Assert.Empty(missing.Errors);
			}
		}
	}
}
