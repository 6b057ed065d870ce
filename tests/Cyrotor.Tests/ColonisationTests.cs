using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Colonisation: a planet of the home system colonised through the colonisation construction that its label's colonise
	// button queues in the system, which becomes a colonised planet of the system as the construction completes at a turn's end;
	// a colony ship sent to a neighbouring system colonises a planet there through its fleet's colonisation action.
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

				// The player focuses the home system and clicks the colonise button of the planet's label on the star system screen.
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(interior.HomeSystemNode.GUID);
				PlanetLabelsWindow_SystemManagement labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>();
				int frames = 0;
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
		public void AColonyShipSentToANeighbouringSystemColonisesAPlanetThereThroughItsFleetAction()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				Fleet starting = Assert.Single(defense.Fleets);
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(empire.Index, starting.Position.NodePosition,
					new System.Collections.Generic.Dictionary<StaticString, int> { ["ShipDesignColonizer01Sophons"] = 1 })));
				Fleet fleet = defense.Fleets.Single(item => item != starting);
				// The nearest neighbouring system that no empire holds.
				StarSystemNode target = fleet.GetGameNode().GetNeighbours(empire).OfType<StarSystemNode>().Where(node => !node.Planets.Any(item => item.IsColonized))
					.OrderBy(node => (node.GalaxyPosition - fleet.GetGameNode().GalaxyPosition).Magnitude).First();
				EntityActionDefinition goTo = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
				GalaxyPath path = Services.GetService<IPathfindingService>().FindPath(fleet, fleet.Position.NextValidNodePosition, target.NodePosition,
					new PathfindingRequestSettings(fleet.GetPathfindingFlags()));
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderEntityAction(empire.Index, goTo, fleet, goTo.BuildEntityActionContext(fleet, path))));
				int frames = 0;
				for (int turn = 1; turn <= Turns && fleet.Position.NodePosition != target.NodePosition; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				Assert.Equal(target.NodePosition, fleet.Position.NodePosition);

				// As the system's planet labels colonise with the fleet there: its colonisation action on the planet.
				Planet planet = target.Planets[0];
				EntityActionDefinition colonize = EntityActionDefinition.GetEntityActionDefinition("ColonizeFleetAction");
				EntityActionContext context = colonize.BuildEntityActionContext(fleet, planet);
				Assert.True(colonize.CanBeExecuted(fleet, context, null));
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderEntityAction(empire.Index, colonize, fleet, context)));
				for (int turn = client.Game.Turn + 1; turn <= client.Game.Turn + Turns && !planet.IsColonized; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				Assert.True(planet.IsColonized);
				Assert.Same(empire, planet.ColonizedPlanet.ColonizedStarSystem.Empire);
				// The colony ship is spent, and its fleet with it.
				Assert.DoesNotContain(fleet, defense.Fleets);
				// The outpost that the colonisation made becomes a colony: its notification shows in its window. No window, score event or
				// notification element is missing on the way.
				MinorFactionsTests.ShowNotification<NotificationOutpostToColony, OutpostToColonyNotificationWindow>(window =>
					Assert.Same(target, window.OutpostToColonyNotification.GameNode));
				Assert.Empty(missing.Errors);
			}
		}

		// The order posted as the player posts it, run to its result.
		static PostOrderResponse? Post(PlayerController player, Order order) => Definitions.Post(player, order, OrderFrames);
	}
}
