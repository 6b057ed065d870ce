using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Battles: the player's fleet attacks the other major empire's fleet in the same orbit, once at war with it; the encounter
	// takes each group's set-up and play, its ships' weapons fire, and it resolves and ends.
	[Collection("Unity frame loop")]
	public class BattleTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void AFleetAttacksAnEnemyFleetAtWarAndTheEncounterResolves()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				MajorEmpire enemy = client.Game.Empires.OfType<MajorEmpire>().First(item => item != empire);
				var (fleet, enemyShip, war, encounter, setup) = SetUpBattle(player, empire, enemy);
				// The player doesn't watch the battle, the window's toggle unticked: it is resolved with no viewer. The start button
				// submits the player's set-up.
				setup.WatchBattleToggle.State = false;
				setup.gameObject.SendMessage("OnSwitchWatchBattleCb", setup.gameObject);
				setup.gameObject.SendMessage("OnStartBattleCb", setup.gameObject);
				EncounterGroup playerGroup = encounter.GetGroupByEmpireIndex(empire.Index);
				int frames = 0;
				PlayerLoop.Run(() => playerGroup.HasSetupBeenValidated || ++frames > MaximumFrames);
				Assert.True(playerGroup.HasSetupBeenValidated);
				PlayerLoop.Run(() => encounter.State == EncounterState.Finished || ++frames > MaximumFrames);
				Assert.Equal(EncounterState.Finished, encounter.State);
				// The weapons' hits: the enemy's ship is destroyed, gone from its fleets, and the player's, which fired first, is damaged.
				Assert.DoesNotContain(enemy.GetAgency<DepartmentOfDefense>().Fleets, item => item.Ships.Contains(enemyShip));
				Ship ship = Assert.Single(fleet.Ships);
				Assert.InRange(ship.Health, 1f, ship.MaximumHealth - 1f);
				// The battle won, the player's group the last survivor, gives the player its war points (BattleWon), the enemy none.
				Assert.Equal(1, playerGroup.VictoryLevel);
				Assert.Equal(10f, war.GetWarGroup(empire.Index).GetWarEmpire(empire.Index).WarPoints);
				Assert.Equal(0f, war.GetWarGroup(enemy.Index).GetWarEmpire(enemy.Index).WarPoints);
				// The attack ends with its encounter.
				DepartmentOfLabour labour = empire.GetAgency<DepartmentOfLabour>();
				PlayerLoop.Run(() => !labour.EntityActions.Any(action => action is AttackFleetAction) || ++frames > MaximumFrames);
				Assert.DoesNotContain(labour.EntityActions, action => action is AttackFleetAction);
				// The battle's report, which its notification shows.
				BattleReportNotificationWindow report = ShowReport();
				// The report shows the player's ship's health after the battle, its gauge short of full.
				BattleShipItem shipItem = report.GetComponentsInChildren<BattleShipItem>().Single(item => item.GuiBattleShip.ShipData.Ship == ship);
				Assert.Equal(ship.Health, shipItem.GuiBattleShip.Health);
				Assert.True(shipItem.LifeGauge.AgeTransform.PercentTop > 0f);
				// Not watched, the battle is replayed through the report's Watch button: its galaxy entity loads it, the galaxy view goes
				// to its level, and the loading window waits for the player's click (no key is pressed here).
				Assert.False(encounter.HasBeenWatched);
				Assert.True(report.WatchButton.Visible);
				Assert.Equal("Watch the battle", Gui.Localize(report.WatchButtonLabel.Text));
				var errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				report.gameObject.SendMessage("OnWatchCb", report.gameObject);
				GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
				PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_Encounter || ++frames > MaximumFrames);
				Assert.IsType<GalaxyViewLevel_Encounter>(view.GalaxyViewLevelCurrent);
				Assert.True(Gui.GuiService.GetWindow<BattleLoadingWindow>().Visible);
				Assert.True(encounter.HasBeenWatched);
				// The player's click (the game's switch for its automated runs) plays the replay on the battle screen to its end, back
				// to the overview.
				BattleScreen screen = Gui.GuiService.GetWindow<BattleScreen>();
				bool shown = false;
				GalaxyEncounter.DoNotWaitForPlayerInput = true;
				try
				{
					PlayerLoop.Run(() => (shown |= screen.Visible) && view.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview || ++frames > MaximumFrames);
				}
				finally
				{
					GalaxyEncounter.DoNotWaitForPlayerInput = false;
				}
				Assert.True(shown);
				Assert.IsType<GalaxyViewLevel_GalaxyOverview>(view.GalaxyViewLevelCurrent);
				Assert.False(screen.Visible);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
				// The turn's end turns the war points into war exhaust: the winner's grows, the loser's falls.
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => war.GetWarGroup(empire.Index).WarExhaust > 0f || ++frames > MaximumFrames);
				Assert.True(war.GetWarGroup(empire.Index).WarExhaust > 0f);
				Assert.True(war.GetWarGroup(enemy.Index).WarExhaust < 0f);
				// No window, score event or notification element is missing on the way.
				Assert.Empty(missing.Errors);
			}
		}

		[Fact]
		public void AWatchedBattleShowsItsViewerThenReturnsToTheOverview()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				MajorEmpire enemy = client.Game.Empires.OfType<MajorEmpire>().First(item => item != empire);
				var (fleet, enemyShip, war, encounter, setup) = SetUpBattle(player, empire, enemy);
				// The set-up window's toggle is on, as by default: the player watches the battle. Its loading window waits for the player's
				// click, which no key of the engine's stand-in gives: the game's own switch for its automated runs stands for it.
				Assert.True(setup.WatchBattleToggle.State);
				var errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				GalaxyEncounter.DoNotWaitForPlayerInput = true;
				try
				{
					setup.gameObject.SendMessage("OnStartBattleCb", setup.gameObject);
					// The encounter's galaxy entity loads the battle with its loading window, then plays it on the battle screen at the
					// galaxy view's encounter level.
					int frames = 0;
					BattleLoadingWindow loading = Gui.GuiService.GetWindow<BattleLoadingWindow>();
					PlayerLoop.Run(() => loading.Visible || ++frames > MaximumFrames);
					Assert.True(loading.Visible);
					Assert.True(Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(encounter.GUID, out GameObject entity));
					GalaxyEncounter viewer = entity.GetComponent<GalaxyEncounter>();
					BattleScreen screen = Gui.GuiService.GetWindow<BattleScreen>();
					PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
					Assert.True(screen.Visible);
					Assert.False(loading.Visible);
					GalaxyView view = (GalaxyView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
					Assert.IsType<GalaxyViewLevel_Encounter>(view.GalaxyViewLevelCurrent);
					// While it plays, the scan view's key (Space) shows the battle's scan view, and again hides it.
					InputManager input = Object.FindObjectOfType<InputManager>();
					BattleScanViewWindow scan = Gui.GuiService.GetWindow<BattleScanViewWindow>();
					Assert.True(input.HandleInput(InputAction.ToggleScanView));
					PlayerLoop.Run(() => scan.Visible || ++frames > MaximumFrames);
					Assert.True(scan.Visible);
					Assert.True(input.HandleInput(InputAction.ToggleScanView));
					PlayerLoop.Run(() => !scan.Visible || ++frames > MaximumFrames);
					Assert.False(scan.Visible);
					// The battle screen stays to the battle's end, where the viewer unloads back to the galaxy overview.
					bool shownThrough = true;
					PlayerLoop.Run(() => viewer.State == GalaxyEncounter.GalaxyEncounterState.Released || !(shownThrough &= screen.Visible) || ++frames > MaximumFrames);
					Assert.True(shownThrough);
					Assert.Equal(GalaxyEncounter.GalaxyEncounterState.Released, viewer.State);
					Assert.False(screen.Visible);
					PlayerLoop.Run(() => view.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview || ++frames > MaximumFrames);
					Assert.IsType<GalaxyViewLevel_GalaxyOverview>(view.GalaxyViewLevelCurrent);
					// The outcome is the server's: the enemy's ship destroyed, the player's damaged, the player's group the winner.
					PlayerLoop.Run(() => encounter.State == EncounterState.Finished || ++frames > MaximumFrames);
					Assert.True(encounter.HasBeenWatched);
					Assert.DoesNotContain(enemy.GetAgency<DepartmentOfDefense>().Fleets, item => item.Ships.Contains(enemyShip));
					Ship ship = Assert.Single(fleet.Ships);
					Assert.InRange(ship.Health, 1f, ship.MaximumHealth - 1f);
					Assert.Equal(1, encounter.GetGroupByEmpireIndex(empire.Index).VictoryLevel);
					Assert.Equal(10f, war.GetWarGroup(empire.Index).GetWarEmpire(empire.Index).WarPoints);
					// The player's report pops up.
					BattleReportNotificationWindow report = Gui.GuiService.GetWindow<BattleReportNotificationWindow>();
					PlayerLoop.Run(() => report.Visible || ++frames > MaximumFrames);
					Assert.True(report.Visible);
				}
				finally
				{
					GalaxyEncounter.DoNotWaitForPlayerInput = false;
					UnityEngine.Application.logMessageReceived -= listener;
				}
				Assert.Empty(errors);
				Assert.Empty(missing.Errors);
			}
		}

		[Fact]
		public void AFleetInvadesAnEnemySystemWhichChangesOwner()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				MajorEmpire enemy = client.Game.Empires.OfType<MajorEmpire>().First(item => item != empire);
				ColonizedStarSystem system = enemy.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				// The player's fleet, with its troops, in orbit of the enemy's home system, as the debug cursor spawns one: three ships'
				// troops against those of the enemy's fleet there, one ship's (its starting fleet holds none).
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(empire.Index, system.Node.NodePosition,
					new Dictionary<StaticString, int> { ["ShipDesignAttack01Sophons"] = 3 })));
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(enemy.Index, system.Node.NodePosition,
					new Dictionary<StaticString, int> { ["ShipDesignAttack01Sophons"] = 1 })));
				Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets.Single(item => item.NodePosition == system.Node.NodePosition);
				Assert.True(fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock) > 0f);
				// The player's troops are tanks and planes, half the weight each, as the troop management window redistributes it.
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderManageManpower(empire.Index, -1f, 0.5f, 0.5f)));

				// As the ground battle button finds its system: none while the empires are not at war; at war, the fleet besieges the
				// system, and the fleets screen's ground battle button, the fleet selected through its docking slot's label, invades it.
				GroundBattleStarSystemActionDefinition invasion = (GroundBattleStarSystemActionDefinition)EntityActionDefinition.GetEntityActionDefinition(GroundBattleStarSystemAction.ActionDefinitionReference);
				Assert.Null(invasion.GetFirstSuitableSystem(fleet));
				Assert.False(system.IsUnderSiege);
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderChangeDiplomaticRelationState(empire.Index, enemy.Index, DiplomaticRelationState.Names.Major.War)));
				int frames = 0;
				PlayerLoop.Run(() => system.IsUnderSiege || ++frames > OrderFrames);
				Assert.True(system.IsUnderSiege);
				Assert.Same(system, invasion.GetFirstSuitableSystem(fleet));
				FleetActionButtonGroundBattle button = ShowFleetAction<FleetActionButtonGroundBattle>(fleet);
				Assert.True(button.GetComponent<FleetActionItem>().IsEnabled);
				button.SendMessage("OnClickCb", null);

				// The ground battle: the enemy's strategy, as the AI selects the one its side holds, and the player's, through the set-up
				// window's start button; the battle resolves and the system passes to the player.
				IGroundBattleRepositoryService groundBattles = Services.GetService<IGroundBattleRepositoryService>();
				PlayerLoop.Run(() => groundBattles.Any(item => item.SpawnReport != null) || ++frames > MaximumFrames);
				GroundBattle groundBattle = groundBattles.Single();
				Assert.True(system.IsBeingInvaded);
				PlayerLoop.Run(() => groundBattle.IsDefenderStrategySet || ++frames > MaximumFrames);
				Assert.True(groundBattle.IsDefenderStrategySet);
				Assert.False(groundBattle.IsAttackerStrategySet);
				GuiNotification notification = Gui.GuiNotificationService.GetNotification<NotificationGroundBattleSetup>();
				Assert.NotNull(notification);
				GroundBattleSetupNotificationWindow setup = Gui.GuiService.GetWindow<GroundBattleSetupNotificationWindow>();
				if (!setup.Visible)
					Gui.GuiNotificationService.ToggleGuiNotification(notification);
				PlayerLoop.Run(() => setup.Visible || ++frames > MaximumFrames);
				Assert.True(setup.Visible);
				// The player watches the battle, the window's toggle left on: the galaxy view enters the ground battle level, whose
				// sequence ends in the viewer, which shows GroundBattleScreen, runs to its end and goes back to the overview.
				PlayerLoop.Run(() => setup.WatchBattleToggle.State || ++frames > MaximumFrames);
				Assert.True(setup.WatchBattleToggle.State);
				setup.gameObject.SendMessage("OnStartBattleCb", setup.gameObject);
				GalaxyView galaxyView = (GalaxyView)Services.GetService<IViewService>().CurrentView;
				PlayerLoop.Run(() => galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GroundBattle || ++frames > MaximumFrames);
				Assert.IsType<GalaxyViewLevel_GroundBattle>(galaxyView.GalaxyViewLevelCurrent);
				GroundBattleScreen screen = Gui.GuiService.GetWindow<GroundBattleScreen>();
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				Assert.True(screen.Visible);
				PlayerLoop.Run(() => galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview || ++frames > MaximumFrames);
				Assert.IsType<GalaxyViewLevel_GalaxyOverview>(galaxyView.GalaxyViewLevelCurrent);
				Assert.False(screen.Visible);
				// The player's tanks and planes deal their damages, as the infantry's: a troop's roll (its type's minimum to maximum
				// damages, 1) times its multiplier against each type (1); each kills one of the enemy's infantry, and each of the enemy's
				// infantry kills a tank and a plane.
				GroundBattleBattleReportRound round = groundBattle.BattleReport.Rounds[0];
				Assert.Equal(new[] { 0, 15, 15 }, round.AttackerTroopTypeInitCounts);
				Assert.Equal(new[] { 10, 0, 0 }, round.DefenderTroopTypeInitCounts);
				Assert.Equal(15f, round.AttackerTankToInfantryInflictedDamages);
				Assert.Equal(15f, round.AttackerPlaneToInfantryInflictedDamages);
				Assert.Equal(new[] { 0, 0, 0 }, round.DefenderTroopTypeFinalCounts);
				Assert.Equal(new[] { 0, 5, 5 }, round.AttackerTroopTypeFinalCounts);
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
				PlayerLoop.Run(() => interior.ColonizedStarSystems.Any(item => item.Node == system.Node) || ++frames > MaximumFrames);
				Assert.Equal("GroundBattleStrategyAttackerDefault", groundBattle.AttackerStrategy.ToString());
				Assert.Equal(StarSystemState.Lost, system.State);
				Assert.Contains(interior.ColonizedStarSystems, item => item.Node == system.Node);
				// The ground battle's report, which its notification shows.
				GuiNotification reportNotification = null;
				PlayerLoop.Run(() => (reportNotification = Gui.GuiNotificationService.GetNotification<NotificationGroundBattleReport>()) != null || ++frames > MaximumFrames);
				Assert.NotNull(reportNotification);
				GroundBattleReportNotificationWindow report = Gui.GuiService.GetWindow<GroundBattleReportNotificationWindow>();
				if (!report.Visible)
					Gui.GuiNotificationService.ToggleGuiNotification(reportNotification);
				PlayerLoop.Run(() => report.Visible || ++frames > MaximumFrames);
				Assert.True(report.Visible);
				// No window, score event or notification element is missing on the way.
				Assert.Empty(missing.Errors);
			}
		}

		[Fact]
		public void AnEnemyColonyThatThePlayersInfluenceConvertsIsCaptured()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames, FleetsTests.GalaxySeed);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				MajorEmpire enemy = client.Game.Empires.OfType<MajorEmpire>().First(item => item != empire);
				ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				// The enemy's colony, with no population yet, in the nearest system to the player's home, as the debug cursor settles one.
				StarSystemNode node = home.Node.GetNeighbours(empire).OfType<StarSystemNode>().Where(item => !item.Planets.Any(planet => planet.IsColonized))
					.OrderBy(item => (item.GalaxyPosition - home.Node.GalaxyPosition).Magnitude).First();
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderColonize(enemy.Index, node.Planets[0].GUID)));
				ColonizedStarSystem colony = enemy.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems.Single(item => item.Node == node);
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderChangeStarSystemState(enemy.Index, colony.GUID, StarSystemState.Colony)));
				// The player's fleet there, which sees the colony; at war, the player's influence converts it.
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(empire.Index, node.NodePosition,
					new Dictionary<StaticString, int> { ["ShipDesignAttack01Sophons"] = 1 })));
				Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderChangeDiplomaticRelationState(empire.Index, enemy.Index, DiplomaticRelationState.Names.Major.War)));
				// Each turn's end updates the influence (the player's home reaches the colony, a foe's) and adds to the conversion; once it is
				// complete, the next turn's beginning captures the colony.
				int frames = 0;
				DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
				int lastTurn = client.Game.Turn + 4;
				for (int turn = client.Game.Turn + 1; turn <= lastTurn && !interior.ColonizedStarSystems.Any(item => item.Node == node); turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					PlayerLoop.Run(() => Definitions.TurnBegun(client, turn) || ++frames > MaximumFrames);
				}
				Assert.Same(home, colony.SystemWhichInfluences);
				Assert.Contains(interior.ColonizedStarSystems, item => item.Node == node);
				Assert.DoesNotContain(enemy.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems, item => item.Node == node && item.State == StarSystemState.Colony);
				// The turn after the capture: the capture's notifications show in the notification items' window with no error.
				var errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				int next = client.Game.Turn + 1;
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => (client.Game.Turn == next && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				for (int frame = 0; frame < 60; frame++)
					PlayerLoop.RunFrame();
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
				// No window, score event or notification element is missing on the way (the systems lost and gained by influence have their
				// score events).
				Assert.Empty(missing.Errors);
			}
		}

		// The battle set up: the enemy's fleet, one armed ship, in the player's fleet's orbit; at war, the fleets screen's attack button
		// attacks it, the AI submits the enemy's set-up and the set-up window shows the battle.
		static (Fleet Fleet, Ship EnemyShip, WarInstance War, Encounter Encounter, BattleSetupNotificationWindow Setup) SetUpBattle(PlayerController player, Empire empire, MajorEmpire enemy)
		{
			Fleet fleet = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Fleets);
			// The enemy's fleet in the player's fleet's orbit, as the debug cursor spawns one.
			Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderCreateFleetFromShipDesignName(enemy.Index, fleet.Position.NodePosition,
				new Dictionary<StaticString, int> { ["ShipDesignAttack01Sophons"] = 1 })));
			Fleet enemyFleet = enemy.GetAgency<DepartmentOfDefense>().Fleets.Single(item => item.NodePosition == fleet.NodePosition);
			// Each ship is armed (its design's weapon) and has all its health.
			Ship enemyShip = Assert.Single(enemyFleet.Ships);
			Assert.Contains(enemyShip.Sections.SelectMany(section => section.Modules), module => module.Definition is WeaponModuleDefinition);
			Assert.True(enemyShip.MaximumHealth > 0f);
			Assert.Equal(enemyShip.MaximumHealth, enemyShip.Health);

			// As the attack button lists its targets: none while the empires are not at war.
			AttackFleetActionDefinition attack = (AttackFleetActionDefinition)EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
			List<EntityActionContext_Garrison> targets = new List<EntityActionContext_Garrison>();
			attack.BuildTargetsList(fleet, ref targets);
			Assert.Empty(targets);
			Assert.Equal(PostOrderResponse.Processed, Post(player, new OrderChangeDiplomaticRelationState(empire.Index, enemy.Index, DiplomaticRelationState.Names.Major.War)));
			// The war's instance, as the declaration of war creates it.
			OrderCreateWarInstance declaration = new OrderCreateWarInstance();
			declaration.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(empire.Index));
			declaration.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(enemy.Index));
			Assert.Equal(PostOrderResponse.Processed, Post(empire.PlayerControllers.Server, declaration));
			Assert.True(Services.GetService<IDiplomaticWarRepositoryService>().TryGetWarInstanceOpposingEmpires(empire, enemy, out WarInstance war));
			// At war, the player selects the fleet through its docking slot's label; the fleets screen's attack button, which lists
			// the enemy's fleet in its orbit, attacks it.
			FleetActionButtonAttack button = ShowFleetAction<FleetActionButtonAttack>(fleet);
			Assert.True(button.GetComponent<FleetActionItem>().IsEnabled);
			button.SendMessage("OnClickCb", null);

			// The encounter: each group's leader joined with the play it can afford.
			IEncounterRepositoryService encounters = Services.GetService<IEncounterRepositoryService>();
			int frames = 0;
			PlayerLoop.Run(() => encounters.Encounters.Any(item => item.Groups.All(group => group.Setup?.PlayDefinition != null)) || ++frames > OrderFrames);
			Encounter encounter = encounters.Encounters.Single();
			Assert.Equal(EncounterState.Setup, encounter.State);
			Assert.All(encounter.Groups, group => Assert.Equal("EncounterPlayDefault", group.Setup.PlayDefinition.Name.ToString()));
			// The AI submits the enemy's set-up as the battle is set up (the server would only submit it once the player's is in).
			EncounterGroup enemyGroup = encounter.GetGroupByEmpireIndex(enemy.Index);
			PlayerLoop.Run(() => enemyGroup.HasSetupBeenValidated || ++frames > MaximumFrames);
			Assert.True(enemyGroup.HasSetupBeenValidated);
			// The set-up window shows the battle.
			BattleSetupNotificationWindow setup = Gui.GuiService.GetWindow<BattleSetupNotificationWindow>();
			GuiNotification notification = Gui.GuiNotificationService.GetNotification<NotificationBattleSetup>();
			Assert.NotNull(notification);
			if (!setup.Visible)
				Gui.GuiNotificationService.ToggleGuiNotification(notification);
			PlayerLoop.Run(() => setup.Visible || ++frames > MaximumFrames);
			Assert.True(setup.Visible);
			return (fleet, enemyShip, war, encounter, setup);
		}

		// A play's status modifier for the other groups alone: pushed onto them as its phase starts, it leaves them after its end phase.
		[Fact]
		public void APlayModifierForTheOtherGroupsLeavesThemAfterItsEndPhase()
		{
			EncounterPlayStatusModifierDefinition modifier = new EncounterPlayStatusModifierDefinition { EndPhaseIndex = 1, ScopeTags = EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups };
			// The descriptor that its reference names, as the database gives it.
			typeof(EncounterPlayStatusModifierDefinition).GetField("descriptors", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(modifier, new[] { new SimulationDescriptor { XmlSerializableName = "PlayBonus", SimulationModifierDescriptors = new SimulationModifierDescriptor[0] } });
			BattleSimulation simulation = new BattleSimulation(0.1);
			BattleSimulationGroup source = Group(new EncounterPlayDefinition { StatusModifiers = new[] { modifier } });
			BattleSimulationGroup other = Group(null);
			typeof(BattleSimulation).GetProperty("Groups").SetValue(simulation, new[] { source, other });
			source.ActivatePlayStatusModifierForPhase(simulation, 0);
			other.ActivatePlayStatusModifierForPhase(simulation, 0);
			Assert.True(other.SimulationObject.Tags.Contains("PlayBonus"));
			Assert.False(source.SimulationObject.Tags.Contains("PlayBonus"));
			source.DeactivatePlayStatusModifierAfterPhase(simulation, 1);
			other.DeactivatePlayStatusModifierAfterPhase(simulation, 1);
			Assert.False(other.SimulationObject.Tags.Contains("PlayBonus"));
		}

		// A flotilla's 2D card that its container binds again, at each refresh, listens to its 3D card's ship list once, and
		// no longer to the 3D card that it was bound to before.
		[Fact]
		public void AFlotillaCardBoundAgainListensToItsShipCardOnce()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				PlayerLoop.Run(() => Services.GetService<Cyrotor.Unity.Gui.IGuiService>()?.GetWindow<MainMenuScreen>(false)?.Visible == true || ++frames > MaximumFrames);
				GameObject screen = new GameObject("Screen", typeof(AgeTransform), typeof(AgeScreen));
				EncounterPlayFlotillaCard3D first = Card3D(screen), second = Card3D(screen);
				EncounterPlayFlotillaCard2D card = new GameObject("FlotillaCard2D", typeof(AgeTransform)).AddComponent<EncounterPlayFlotillaCard2D>();
				card.transform.SetParent(screen.transform);

				card.Bind(null, first, Color.white, 0, null);
				card.Bind(null, first, Color.white, 0, null);
				Assert.Single(first.OnShipListChanged.GetInvocationList());
				card.Bind(null, second, Color.white, 0, null);
				Assert.Null(first.OnShipListChanged);
				Assert.Single(second.OnShipListChanged.GetInvocationList());
			}
		}

		// A flotilla's 2D card that its container's hide unbinds once more, with no 3D card bound as for a card never bound, unbinds without error.
		[Fact]
		public void AFlotillaCardUnboundAgainUnbindsQuietly()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				PlayerLoop.Run(() => Services.GetService<Cyrotor.Unity.Gui.IGuiService>()?.GetWindow<MainMenuScreen>(false)?.Visible == true || ++frames > MaximumFrames);
				GameObject screen = new GameObject("Screen", typeof(AgeTransform), typeof(AgeScreen));
				EncounterPlayFlotillaCard3D first = Card3D(screen);
				EncounterPlayFlotillaCard2D card = new GameObject("FlotillaCard2D", typeof(AgeTransform)).AddComponent<EncounterPlayFlotillaCard2D>();
				card.transform.SetParent(screen.transform);

				card.Bind(null, first, Color.white, 0, null);
				card.Unbind();
				card.Unbind();
				Assert.Null(first.OnShipListChanged);
			}
		}

		static EncounterPlayFlotillaCard3D Card3D(GameObject screen)
		{
			EncounterPlayFlotillaCard3D card = new GameObject("FlotillaCard3D", typeof(AgeTransform)).AddComponent<EncounterPlayFlotillaCard3D>();
			card.transform.SetParent(screen.transform);
			card.AnchorFor2DCard = card.AgeTransform;
			return card;
		}

		// A group as its ignition leaves it: its object, no flotilla, and its play.
		static BattleSimulationGroup Group(EncounterPlayDefinition play)
		{
			BattleSimulationGroup group = new BattleSimulationGroup();
			typeof(BattleSimulationEntity).GetProperty("SimulationObject").SetValue(group, new SimulationObject("Group"));
			typeof(BattleSimulationEntity).GetProperty("BattleActions").SetValue(group, new List<BattleActionDefinition>());
			typeof(BattleSimulationGroup).GetProperty("Flotillas").SetValue(group, new BattleSimulationFlotilla[0]);
			typeof(BattleSimulationGroup).GetProperty("PlayDefinition").SetValue(group, play);
			return group;
		}

		// The battle's report, which its notification shows.
		static BattleReportNotificationWindow ShowReport()
		{
			int frames = 0;
			GuiNotification reportNotification = null;
			PlayerLoop.Run(() => (reportNotification = Gui.GuiNotificationService.GetNotification<NotificationBattleReport>()) != null || ++frames > MaximumFrames);
			Assert.NotNull(reportNotification);
			BattleReportNotificationWindow report = Gui.GuiService.GetWindow<BattleReportNotificationWindow>();
			if (!report.Visible)
				Gui.GuiNotificationService.ToggleGuiNotification(reportNotification);
			PlayerLoop.Run(() => report.Visible || ++frames > MaximumFrames);
			Assert.True(report.Visible);
			return report;
		}

		// The fleet selected through its docking slot's label, as the player clicks it: the fleets screen's action button of that type,
		// once shown.
		static T ShowFleetAction<T>(Fleet fleet) where T : FleetActionControl
		{
			DockLabel Label() => Gui.GuiService.GetWindow<DockLabelsWindow>().GetComponentsInChildren<DockLabel>()
				.SingleOrDefault(item => item.DockingSlot?.GalaxyGarrisons.Any(galaxyGarrison => galaxyGarrison.Garrison == fleet) == true);
			int frames = 0;
			PlayerLoop.Run(() => Label() != null || ++frames > OrderFrames);
			Label().SendMessage("OnClickCb", null);
			FleetsScreen screen = Gui.GuiService.GetWindow<FleetsScreen>();
			T button = screen.GetComponentsInChildren<T>(true).Single();
			PlayerLoop.Run(() => (screen.Visible && button.AgeTransform.Visible) || ++frames > OrderFrames);
			Assert.True(button.AgeTransform.Visible);
			return button;
		}

		// The order posted as the player posts it, run to its result.
		static PostOrderResponse? Post(PlayerController player, Cyrotor.Unity.Game.Orders.Order order) => Definitions.Post(player, order, OrderFrames);
	}
}
