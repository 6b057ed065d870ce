using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Fleets: the starting fleet selected and shown on the fleets screen; two fleets merged and one split; the starting fleet sent to a neighbouring star system by the go-to action that the galaxy cursor posts, which it
	// reaches over turns and explores, where its expedition discovers a curiosity and an outpost is then bought; a node that the empire
	// knows no way to can't be a fleet's destination.
	[Collection("Unity frame loop")]
	public class FleetsTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;
		const int Turns = 4;
		// A galaxy whose player's home system has a neighbouring system that no empire holds.
		internal const int GalaxySeed = 1;

		[Fact]
		public void FleetsMergeAndSplitAndOneSentToANeighbouringSystemExploresItDiscoversACuriosityAndBuysAnOutpost()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				Fleet fleet = Assert.Single(defense.Fleets);

				// The player selects the starting fleet through its docking slot's label, and the fleets screen shows it.
				DockLabel label = Gui.GuiService.GetWindow<DockLabelsWindow>().GetComponentsInChildren<DockLabel>().Single(item => item.DockingSlot.GalaxyGarrisons.Any(galaxyGarrison => galaxyGarrison.Garrison == fleet));
				label.SendMessage("OnClickCb", null);
				FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>();
				int frames = 0;
				PlayerLoop.Run(() => screen.Visible || ++frames > OrderFrames);
				Assert.Contains(fleet, screen.GetComponentsInChildren<FleetLine>().Select(line => line.GuiGarrison.Garrison));

				// Two fleets merge, and a ship split off makes a fleet of its own, as the fleets screen merges and splits them.
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(empire.Index, fleet.Position.NodePosition,
					new System.Collections.Generic.Dictionary<StaticString, int> { ["ShipDesignAttack01Sophons"] = 1 })));
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderMergeFleets(empire.Index, defense.Fleets.Select(item => item.GUID).ToArray())));
				fleet = Assert.Single(defense.Fleets);
				Assert.Equal(2, fleet.Ships.Count);
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderTransferShips(empire.Index, new System.Collections.Generic.List<GameEntityGUID> { fleet.Ships[0].GUID },
					GameEntityGUID.Zero, fleet.Position.NodePosition)));
				Assert.Equal(new[] { 1, 1 }, defense.Fleets.Select(item => item.Ships.Count));
				// The nearest neighbouring system that no empire holds.
				GameNode target = fleet.GetGameNode().GetNeighbours(empire).OfType<StarSystemNode>().Where(node => !node.Planets.Any(item => item.IsColonized))
					.OrderBy(node => (node.GalaxyPosition - fleet.GetGameNode().GalaxyPosition).Magnitude).First();
				EntityExploration.State before = target.Exploration.GetState(empire);

				// As the galaxy cursor moves the fleet: the fleet's path to the node, in the go-to action's context, posted.
				EntityActionDefinition goTo = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
				IPathfindingService pathfinding = Services.GetService<IPathfindingService>();
				GalaxyPath path = pathfinding.FindPath(fleet, fleet.Position.NextValidNodePosition, target.NodePosition, new PathfindingRequestSettings(fleet.GetPathfindingFlags()));
				Assert.NotNull(path);
				EntityActionContext context = goTo.BuildEntityActionContext(fleet, path);
				Assert.True(goTo.CanBeExecuted(fleet, context, null));
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderEntityAction(empire.Index, goTo, fleet, context)));

				frames = 0;
				for (int turn = 1; turn <= Turns && fleet.Position.NodePosition != target.NodePosition; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}

				Assert.Equal(target.NodePosition, fleet.Position.NodePosition);
				Assert.True(target.Exploration.GetState(empire) > before);

				// The system's second planet holds the generator's anomaly and curiosity; the fleet's expedition, posted as the
				// curiosity's item on the planet's label posts it, discovers the curiosity, whose effect gives money.
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				Planet second = ((StarSystemNode)target).Planets[1];
				Assert.Equal("AnomalyHarmless", Assert.Single(second.Anomalies).AnomalyName.ToString());
				Curiosity curiosity = Assert.Single(second.Curiosities);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money));
				EntityActionDefinition expedition = EntityActionDefinition.GetEntityActionDefinition(ExpeditionFleetActionDefinition.ActionDefinitionReference);
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderEntityAction(empire.Index, expedition, fleet, expedition.BuildEntityActionContext(fleet, curiosity))));
				frames = 0;
				PlayerLoop.Run(() => second.Curiosities.Count == 0 || ++frames > OrderFrames);
				Assert.Empty(second.Curiosities);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float rewarded));
				Assert.Equal(money + 30, rewarded);
				money = rewarded;

				// An outpost bought with money on a planet of the system explored, as its label's buy button posts it.
				Planet planet = ((StarSystemNode)target).Planets[0];
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderColonizeWithDust(empire.Index, planet.GUID)));
				Assert.Equal(StarSystemState.Outpost, planet.ColonizedPlanet.ColonizedStarSystem.State);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float moneyAfter));
				Assert.Equal(money - DepartmentOfTheTreasury.GetOutpostBuyoutCost(planet, empire), moneyAfter);
			}
		}

		[Fact]
		public void AFleetSentToANodeThatTheEmpireKnowsNoWayToIsRefused()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				Fleet fleet = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Fleets);
				GameNode unknown = client.Game.Galaxy.GameNodes.OfType<StarSystemNode>().First(node => node.Exploration.GetState(empire) == EntityExploration.State.Unrevealed
					&& !fleet.GetGameNode().GetNeighbours(empire).Contains(node));

				// The galaxy cursor finds no path to it, so it has no go-to context to post.
				PathfindingRequestSettings settings = new PathfindingRequestSettings(fleet.GetPathfindingFlags());
				Assert.Null(Services.GetService<IPathfindingService>().FindPath(fleet, fleet.Position.NextValidNodePosition, unknown.NodePosition, settings));
				EntityActionDefinition goTo = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
				Assert.Null(goTo.BuildEntityActionContext(fleet, (ulong)unknown.GUID));
				// A go-to straight to it is refused.
				GalaxyPath path = new GalaxyPath(new[] { fleet.Position.NextValidNodePosition, unknown.NodePosition }, 1f, settings, fleet.GeneratePathfindingData());
				Assert.Equal(PostOrderResponse.PreprocessingFailure, Post(player, new OrderEntityAction(empire.Index, goTo, fleet, goTo.BuildEntityActionContext(fleet, path))));
			}
		}

		// The order posted as the player posts it, run to its result.
		static PostOrderResponse? Post(PlayerController player, Order order) => Definitions.Post(player, order, OrderFrames);
	}
}
