using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Colonisation: a planet of the home system colonised through the colonisation construction that its label's colonise
	// button queues in the system, which becomes a colonised planet of the system as the construction completes at a turn's end;
	// a colony ship built from the home system's constructibles and sent from the fleets screen to a neighbouring system colonises a
	// planet there through the colonise button of the planet's orbital label, every turn ending with no error.
	[Collection("Unity frame loop")]
	public class ColonisationTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;
		const int Turns = 3;

		[Fact]
		public void APlanetOfTheHomeSystemQueuedForColonisationIsColonisedAtTurnEndAndAColonisedOneIsRefused()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
				Planet homePlanet = interior.HomeSystemNode.GetPlanetWithTag(StarSystemNode.HomePlanetTag);
				Planet planet = interior.HomeSystemNode.Planets.First(item => !item.IsColonized);
				// The colonisation that the label's button queues: the planet type's constructible.
				PlanetColonizationConstructibleElement colonization = planet.GetColonizationConstructible(empire);
				Assert.NotNull(colonization);

				// A planet already colonised is refused.
				Assert.Equal(PostOrderResponse.PreprocessingFailure, Post(player, new OrderQueuePlanetColonizationConstruction(empire.Index, interior.HomeSystem.GUID, colonization.Name, homePlanet.GUID)));

				// The player focuses the home system, once in sight (see PlanetScreenTests), and clicks the colonise button of the planet's
				// label on the star system screen.
				int frames = 0;
				PlayerLoop.Run(() => (byte)interior.HomeSystemNode.Visibility[empire] >= 1 || ++frames > MaximumFrames);
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(interior.HomeSystemNode.GUID);
				PlanetLabelsWindow_SystemManagement labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>();
				frames = 0;
				System.Func<PlanetLabel_SystemManagement> label = () => labels.GetComponentsInChildren<PlanetLabel_SystemManagement>().FirstOrDefault(item => item.Planet == planet);
				PlayerLoop.Run(() => label() != null || ++frames > OrderFrames);
				label().SendMessage("OnColonizeCb", null);
				ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(interior.HomeSystem);
				PlayerLoop.Run(() => queue.Length > 0 || ++frames > OrderFrames);
				Assert.Same(colonization, queue.Peek().ConstructibleElement);

				frames = 0;
				for (int turn = 1; turn <= Turns && !planet.IsColonized; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}

				Assert.True(planet.IsColonized);
				Assert.Same(interior.HomeSystem, planet.ColonizedPlanet.ColonizedStarSystem);
			}
		}

		[Fact]
		public void AColonyShipBuiltInTheHomeSystemIsSentToANeighbouringSystemAndColonisesAPlanetThereThroughItsLabel()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();

				// The player focuses the home system and clicks the colony ship among the star system screen's constructibles.
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(interior.HomeSystemNode.GUID);
				StarSystemScreen screen = Gui.GuiService.GetWindow<StarSystemScreen>();
				System.Func<StarSystemConstructibleItem> colonyShip = () => screen.GetComponentsInChildren<StarSystemConstructibleItem>()
					.FirstOrDefault(item => item.GuiConstructible is GuiShipDesign design && design.ShipDesign.DefaultName == "ShipDesignColonizer01Sophons");
				int frames = 0;
				PlayerLoop.Run(() => (screen.Visible && colonyShip() != null) || ++frames > OrderFrames);
				colonyShip().SendMessage("OnClickCb", null);
				ConstructionQueue queue = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(interior.HomeSystem);
				PlayerLoop.Run(() => queue.Length > 0 || ++frames > OrderFrames);
				// Its hull's cost, 8 of the system's production (4 a turn), takes two turns; the hangar panel's create button makes
				// its fleet.
				Hangar hangar = defense.GetHangar(interior.HomeSystem);
				EndTurns(client, 2, () => hangar.Ships.Count > 0);
				Ship ship = Assert.Single(hangar.Ships);
				Assert.Equal("ShipDesignColonizer01Sophons", ship.ShipDesign.DefaultName.ToString());
				StarSystemHangarPanel hangarPanel = screen.GetComponentInChildren<StarSystemHangarPanel>(true);
				hangarPanel.SendMessage("OnSelectAllCb", null);
				hangarPanel.SendMessage("OnCreateCb", null);
				frames = 0;
				PlayerLoop.Run(() => hangar.Ships.Count == 0 || ++frames > OrderFrames);
				Fleet fleet = Assert.Single(defense.Fleets, item => item.Ships.Contains(ship));

				// Back to the galaxy (the screen's close), the player selects the colony fleet through its docking slot's label, and
				// with the fleets screen shown, the galaxy cursor's move button on the nearest neighbouring system that no empire holds
				// sends it there.
				screen.SendMessage("OnTitleCloseCb", null);
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				frames = 0;
				PlayerLoop.Run(() => (view.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview overview && overview.IsFocused) || ++frames > OrderFrames);
				StarSystemNode target = fleet.GetGameNode().GetNeighbours(empire).OfType<StarSystemNode>().Where(node => !node.Planets.Any(item => item.IsColonized))
					.OrderBy(node => (node.GalaxyPosition - fleet.GetGameNode().GalaxyPosition).Magnitude).First();
				FleetsTests.Send(fleet, target);
				EndTurns(client, Turns, () => fleet.Position.NodePosition == target.NodePosition);
				Assert.Equal(target.NodePosition, fleet.Position.NodePosition);

				// The player clicks the system, whose orbital planet labels show; the first planet's colonise button colonises it
				// with the colony fleet there (its colonisation action).
				Planet planet = target.Planets[0];
				PlanetLabel_SystemOrbital label = FleetsTests.Label(target, planet);
				Assert.True(label.ColonizeButton.AgeTransform.Visible);
				Assert.True(label.ColonizeButton.Enable);
				Assert.Same(fleet, label.ColonizeFleet);
				label.SendMessage("OnColonizePlanetCb");
				EndTurns(client, Turns, () => planet.IsColonized);
				Assert.True(planet.IsColonized);
				Assert.Same(empire, planet.ColonizedPlanet.ColonizedStarSystem.Empire);
				// The colony ship is spent, and its fleet with it.
				Assert.DoesNotContain(fleet, defense.Fleets);
				// The outpost that the colonisation made becomes a colony: its notification shows in its window. No error is logged on
				// the way.
				MinorFactionsTests.ShowNotification<NotificationOutpostToColony, OutpostToColonyNotificationWindow>(window =>
					Assert.Same(target, window.OutpostToColonyNotification.GameNode));
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);

				// The colony given up (the order that its decolonisation posts) leaves its node's orbit: the node's listeners hear it
				// removed.
				ColonizedStarSystem colony = planet.ColonizedPlanet.ColonizedStarSystem;
				System.Collections.Generic.List<System.ComponentModel.CollectionChangeAction> changes = new System.Collections.Generic.List<System.ComponentModel.CollectionChangeAction>();
				target.OnOrbitEntitiesCollectionChanged += (sender, e) => { if (e.Element == colony) changes.Add(e.Action); };
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderDecolonize(empire.Index, colony.GUID, false, false)));
				Assert.Equal(System.ComponentModel.CollectionChangeAction.Remove, Assert.Single(changes));
			}
		}

		// The end turn button pressed turn after turn, each turn run to its next one, until the condition holds or the turns are spent.
		static void EndTurns(GameClient client, int turns, System.Func<bool> done)
		{
			int frames = 0;
			for (int turn = client.Game.Turn + 1, last = client.Game.Turn + turns; turn <= last && !done(); turn++)
			{
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
			}
		}

		// The order posted as the player posts it, run to its result.
		static PostOrderResponse? Post(PlayerController player, Order order) => Definitions.Post(player, order, OrderFrames);
	}
}
