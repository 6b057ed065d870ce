using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Fleets: the starting fleet selected and shown on the fleets screen; two fleets merged and one split; a fleet sent from the fleets screen to a neighbouring star system by the galaxy cursor's move, which it
	// reaches over turns and explores, where its expedition, sent through the curiosity's item on the system's planet label, discovers a curiosity, and
	// an outpost is then bought through a planet label's button; a node that the empire knows no way to can't be a fleet's destination.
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
				// The player's faction buys outposts with money (as the faction choice window keeps it in the registry: FactionLumeris).
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Cyrotor.Game.GameSettingManager.CompetitorSlotRegistryPathPrefix + "0/Faction", "FactionLumeris");
				GameClient client = program.NewSingleGame(MaximumFrames, GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				Fleet fleet = Assert.Single(defense.Fleets);

				// The player selects the starting fleet through its docking slot's label, once it shows, and the fleets screen shows it.
				DockLabel SlotLabel() => Gui.GuiService.GetWindow<DockLabelsWindow>().GetComponentsInChildren<DockLabel>().SingleOrDefault(item => item.DockingSlot.GalaxyGarrisons.Any(galaxyGarrison => galaxyGarrison.Garrison == fleet));
				int frames = 0;
				PlayerLoop.Run(() => SlotLabel() != null || ++frames > OrderFrames);
				SlotLabel().SendMessage("OnClickCb", null);
				FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>();
				frames = 0;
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

				// The fleet sent from the fleets screen, as the galaxy cursor moves it.
				Send(fleet, target);
				frames = 0;
				for (int turn = 1; turn <= Turns && fleet.Position.NodePosition != target.NodePosition; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
				}

				Assert.Equal(target.NodePosition, fleet.Position.NodePosition);
				Assert.True(target.Exploration.GetState(empire) > before);

				// The system's second planet holds the generator's anomaly and curiosity; the player clicks the system, and the
				// curiosity's item on that planet's orbital label sends the fleet's expedition, which discovers the curiosity, whose
				// effect gives money.
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				Planet second = ((StarSystemNode)target).Planets[1];
				Assert.Equal("AnomalyHarmless", Assert.Single(second.Anomalies).AnomalyName.ToString());
				Curiosity curiosity = Assert.Single(second.Curiosities);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money));
				PlanetCuriosityItem curiosityItem = Assert.Single(Label((StarSystemNode)target, second).PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true));
				Assert.Same(curiosity, curiosityItem.GuiCuriosity.Curiosity);
				Assert.True(curiosityItem.AgeTransform.Enable);
				curiosityItem.SendMessage("OnExploreCuriosityCb");
				frames = 0;
				PlayerLoop.Run(() => second.Curiosities.Count == 0 || ++frames > OrderFrames);
				Assert.Empty(second.Curiosities);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float rewarded));
				Assert.Equal(money + 30, rewarded);
				money = rewarded;
				// The player is notified: the notification's window shows the curiosity's effect.
				GuiNotification notification = Gui.GuiNotificationService.GetNotification<NotificationCuriosityDiscovered>();
				Assert.NotNull(notification);
				Gui.GuiNotificationService.ToggleGuiNotification(notification);
				CuriosityDiscoveredNotificationWindow window = Gui.GuiService.GetWindow<CuriosityDiscoveredNotificationWindow>();
				frames = 0;
				PlayerLoop.Run(() => (window.Visible && window.GetComponentsInChildren<CuriosityEffectItem>().Any()) || ++frames > OrderFrames);
				Assert.StartsWith("+30 ", Assert.Single(window.GetComponentsInChildren<CuriosityEffectItem>()).EffectLabel.Text);

				// An outpost bought with money on the system's first planet through its label's buy outpost button.
				Planet planet = ((StarSystemNode)target).Planets[0];
				PlanetLabel_SystemOrbital planetLabel = Label((StarSystemNode)target, planet);
				Assert.False(planetLabel.ColonizeButton.AgeTransform.Visible);
				Assert.True(planetLabel.BuyOutpostButton.AgeTransform.Visible);
				Assert.True(planetLabel.BuyOutpostButton.Enable);
				// The label's texts: the planet's name and orbit, its size and type, its status and the button's cost.
				Assert.Equal(new[] { planet.StarSystemNode.LocalizedName + " 1", "Medium, Terran", "Colonisable" }, new[] { planetLabel.PlanetName.Text, planetLabel.PlanetSizeAndType.Text, Gui.Localize(planetLabel.ColonizeStatus.Text) });
				Assert.StartsWith("Buy an outpost on this planet for ", planetLabel.BuyOutpostButton.AgeTransform.AgeTooltip.Content);
				planetLabel.SendMessage("OnBuyOutpostCb");
				frames = 0;
				PlayerLoop.Run(() => planet.IsColonized || ++frames > OrderFrames);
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

		// Idle fleets: two colony fleets in a system that they could colonise are idle; one put to sleep through the fleets screen's
		// sleep toggle leaves the cycle of the end turn window's next idle fleet button (which skips it, and is disabled once both
		// sleep), and the toggle pressed again wakes it back into the cycle.
		[Fact]
		public void ASleepingFleetLeavesTheNextIdleFleetCycleUntilItWakes()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames, GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
				Fleet starting = Assert.Single(defense.Fleets);
				GameNode target = starting.GetGameNode().GetNeighbours(empire).OfType<StarSystemNode>().Where(node => !node.Planets.Any(item => item.IsColonized))
					.OrderBy(node => (node.GalaxyPosition - starting.GetGameNode().GalaxyPosition).Magnitude).First();
				for (int fleet = 0; fleet < 2; fleet++)
					Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(empire.Index, target.NodePosition,
						new System.Collections.Generic.Dictionary<StaticString, int> { ["ShipDesignColonizer01Sophons"] = 1 })));
				Fleet first = defense.Fleets[1], second = defense.Fleets[2];
				EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>();
				FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>();

				// The fleet's sleep toggle, on the fleets screen with the fleet selected, pressed: the fleet sleeps, or wakes.
				void ToggleSleep(Fleet fleet, bool asleep)
				{
					FleetActionToggleSleep toggle = Select(fleet).GetComponentsInChildren<FleetActionToggleSleep>(true).Single();
					int frames = 0;
					// The fleet actions' panel binds its toggles to the newly selected fleet at its next refresh.
					PlayerLoop.Run(() => toggle.AgeTransform.Visible || ++frames > OrderFrames);
					PlayerLoop.RunFrame();
					PlayerLoop.RunFrame();
					toggle.SendMessage("OnToggleCb", null);
					// The toggle is on while the fleet's sleep action runs.
					AgeControlToggle state = toggle.GetComponent<FleetActionItem>().Toggle;
					PlayerLoop.Run(() => state.State == asleep || ++frames > OrderFrames);
					PlayerLoop.RunFrame();
					Assert.Equal(asleep, state.State);
				}
				// The next idle fleet button pressed twice: the fleets that it selects.
				Fleet[] Cycle()
				{
					Assert.True(window.NextIdleFleetButton.Enable);
					return Enumerable.Range(0, 2).Select(press =>
					{
						window.SendMessage("OnNextIdleFleetCb", null);
						int frames = 0;
						PlayerLoop.Run(() => (screen.Visible && screen.SelectedGarrisons.Count == 1) || ++frames > OrderFrames);
						PlayerLoop.RunFrame();
						return Assert.IsType<Fleet>(Assert.Single(screen.SelectedGarrisons));
					}).ToArray();
				}

				ToggleSleep(first, true);
				Assert.Equal(new[] { second, second }, Cycle());
				ToggleSleep(second, true);
				Assert.False(window.NextIdleFleetButton.Enable);
				ToggleSleep(first, false);
				Assert.Equal(new[] { first, first }, Cycle());
			}
		}

		// The fleet selected through its docking slot's label and its line on the fleets screen, and with the screen shown, the
		// galaxy cursor's move button pressed and released on the node's star system: the fleet's go-to posted, run to its result.
		internal static void Send(Fleet fleet, GameNode node)
		{
			Select(fleet);
			int frames = 0;
			Cyrotor.Unity.View.ICursor cursor = Assert.IsAssignableFrom<GalaxyGarrisonCursor>(Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor);
			Cyrotor.Unity.View.CursorTarget[] targets = { Object.FindObjectsOfType<GalaxyStarSystemCursorTarget>().Single(item => item.GalaxyStarSystem.StarSystemNode == node) };
			cursor.OnCursorDown(Cyrotor.Unity.Input.Input.MouseButton.Right, targets);
			cursor.OnCursorUp(Cyrotor.Unity.Input.Input.MouseButton.Right, targets);
			PlayerLoop.Run(() => fleet.Path != null || ++frames > OrderFrames);
			Assert.NotNull(fleet.Path);
		}

		// The fleet selected through its docking slot's label and its line on the fleets screen: the screen, showing it alone selected.
		static FleetsScreen Select(Fleet fleet)
		{
			System.Func<DockLabel> dockLabel = () => Gui.GuiService.GetWindow<DockLabelsWindow>().GetComponentsInChildren<DockLabel>()
				.SingleOrDefault(item => item.DockingSlot != null && item.DockingSlot.GalaxyGarrisons.Any(galaxyGarrison => galaxyGarrison.Garrison == fleet));
			int frames = 0;
			PlayerLoop.Run(() => dockLabel() != null || ++frames > OrderFrames);
			dockLabel().SendMessage("OnClickCb", null);
			FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>();
			PlayerLoop.Run(() => (screen.Visible && screen.GetComponentsInChildren<FleetLine>().Any(line => line.GuiGarrison.Garrison == fleet)) || ++frames > OrderFrames);
			screen.GetComponentsInChildren<FleetLine>().Single(line => line.GuiGarrison.Garrison == fleet).SendMessage("OnToggleCb", null);
			Assert.Equal(new Garrison[] { fleet }, screen.SelectedGarrisons);
			return screen;
		}

		// The node's star system clicked with the galaxy cursor, which zooms in on it until the view focuses it: the planet's label
		// among the system's orbital planet labels, shown and refreshed.
		internal static PlanetLabel_SystemOrbital Label(StarSystemNode node, Planet planet)
		{
			Cyrotor.Unity.View.ICursor cursor = Assert.IsAssignableFrom<GalaxyCursor>(Services.GetService<Cyrotor.Unity.View.ICursorService>().CurrentCursor);
			cursor.OnCursorClick(Cyrotor.Unity.Input.Input.MouseButton.Left,
				new Cyrotor.Unity.View.CursorTarget[] { Object.FindObjectsOfType<GalaxyStarSystemCursorTarget>().Single(item => item.GalaxyStarSystem.StarSystemNode == node) });
			PlanetLabelsWindow_SystemOrbital labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemOrbital>();
			System.Func<PlanetLabel_SystemOrbital> label = () => labels.GetComponentsInChildren<PlanetLabel_SystemOrbital>().FirstOrDefault(item => item.Planet == planet && item.Shown);
			int frames = 0;
			PlayerLoop.Run(() => (labels.Visible && label() != null) || ++frames > OrderFrames);
			PlayerLoop.RunFrame();
			Assert.NotNull(label());
			return label();
		}

		// The order posted as the player posts it, run to its result.
		static PostOrderResponse? Post(PlayerController player, Order order) => Definitions.Post(player, order, OrderFrames);
	}
}
