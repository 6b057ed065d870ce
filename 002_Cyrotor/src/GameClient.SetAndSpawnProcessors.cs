/*
 * Applies incoming orders to the client's game state. The orders cover encounters, fleet minigame
 * teams, invisibility, the marketplace, anomalies, pirate fleets and lairs, and contextual
 * diplomatic exchanges. Each processor is an iterator that never yields a value, so its whole body
 * runs on the first MoveNext. Each one fetches what it needs from Services or Databases, checks
 * the order's GUIDs, indexes and names, and then changes entities or services. The encounter
 * processors stop silently on bad input, while most others log through Diagnostics and stop, or
 * rely on Game.AssertNotNull for services and lookups they require.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Path;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine;
using Base.Simulation.Game.Orders.GameClient;
using Base.Simulation.Game.Orders.GameServer;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Gives every listed contender the single order.ContenderState, finding each one by group
	/// index and then by empire index. Entries are handled in order and the first bad entry ends
	/// the method, so earlier entries keep their new state. For example, with three entries where
	/// the second has GroupIndex 2 and the encounter has two groups, only the first contender
	/// changes.
	/// </summary>
	private IEnumerator SetEncounterContendersStateProcessor(OrderSetEncounterContendersState order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			yield break;
		}
		// An invalid GUID is rejected before the repository lookup, with no log entry.
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		for (int index = 0; index < order.ContendersData.Count; index++)
		{
			OrderSetEncounterContendersState.EncounterContenderData encounterContenderData = order.ContendersData[index];
			// Accepts group indexes from 0 to Groups.Length - 1; anything outside that range ends
			// processing instead of throwing.
			if (0 > encounterContenderData.GroupIndex || encounterContenderData.GroupIndex >= encounter.Groups.Length)
			{
				yield break;
			}
			EncounterGroup encounterGroup = encounter.Groups[encounterContenderData.GroupIndex];
			EncounterContender encounterContenderByEmpireIndex = encounterGroup.GetContenderByEmpireIndex(encounterContenderData.EmpireIndex);
			if (encounterContenderByEmpireIndex == null)
			{
				yield break;
			}
			encounterContenderByEmpireIndex.SetState(order.ContenderState);
		}
		yield break;
	}

	/// <summary>
	/// Finds the encounter by GUID and passes the per-phase durations, the battle start time and
	/// the total battle duration to it in one call; any failed lookup ends the method without
	/// logging.
	/// </summary>
	private IEnumerator SetEncounterPhasesDurationProcessor(OrderSetEncounterPhasesDuration order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		encounter.SetPhasesDuration(order.PhasesDuration, order.BattlePhasesStartTime, order.BattlePhasesTotalDuration);
		yield break;
	}

	private IEnumerator SetEncounterStateProcessor(OrderSetEncounterState order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			yield break;
		}
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		encounter.SetState(order.State);
		yield break;
	}

	/// <summary>
	/// Logs the order, then resolves the fleet and the minigame by GUID and the team by name. Each
	/// lookup that fails logs which step failed and leaves the fleet unchanged.
	/// </summary>
	private IEnumerator SetFleetMinigameTeamProcessor(OrderSetFleetMinigameTeam order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		Fleet fleet;
		if (!gameEntityRepositoryService.TryGetValue<Fleet>(order.FleetGUID, out fleet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
                order.GetType(),
				order.FleetGUID
			});
		}
		else
		{
			Minigame minigame;
			if (!gameEntityRepositoryService.TryGetValue<Minigame>(order.MinigameGUID, out minigame))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
				{
					base.GetType(),
                    order.GetType(),
					order.MinigameGUID
				});
			}
			else
			{
				MinigameTeam teamToSet = minigame.GetTeam(order.TeamName);
				if (teamToSet == null)
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} has no team '{3}'", new object[]
					{
						base.GetType(),
                        order.GetType(),
						minigame,
						order.TeamName
					});
				}
				else
				{
					// The minigame GUID goes along with the team, so the fleet is told which
					// minigame the team belongs to.
					fleet.SetMinigameTeam(order.MinigameGUID, teamToSet);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Marks each target entity invisible or visible, per order.Invisible, for every listed empire.
	/// All empire indexes are checked before any target is touched, so a bad index changes nothing.
	/// Targets, however, are checked one at a time inside the loop that updates them.
	/// </summary>
	private IEnumerator SetInvisibilityProcessor(OrderSetInvisibility order)
	{
		IGameEntityRepositoryService igrs = Services.GetService<IGameEntityRepositoryService>();
		if (igrs == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Networking, "The game entity repository cannot be found");
			yield break;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = gameService.Game as Game;
		// Valid indexes range from 0 to EmpiresCount - 1; with four empires, an index of 4 or -1
		// aborts the whole order.
		for (int i = 0; i < order.EmpireIndexes.Length; i++)
		{
			int empireIndex = order.EmpireIndexes[i];
			if (empireIndex < 0 || empireIndex >= game.EmpiresCount)
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "empire index {0} is invalid", new object[]
				{
					empireIndex
				});
				yield break;
			}
		}
		// A target with a bad GUID, a missing entity or no visibility support ends the method, and
		// targets earlier in the array keep their changes. For example, if the third of five
		// targets fails, only the first two are updated.
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID guid = order.Targets[i];
			if (!guid.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					guid
				});
				yield break;
			}
			IGameEntity entity = null;
			if (!igrs.TryGetValue(guid, out entity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "The entity #{0} could not be found in the repository", new object[]
				{
					guid
				});
				yield break;
			}
			IVisibleEntity visibleEntity = entity as IVisibleEntity;
			if (visibleEntity == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "The entity #{0} is not a visible entity", new object[]
				{
					guid
				});
				yield break;
			}
			for (int j = 0; j < order.EmpireIndexes.Length; j++)
			{
				Empire empire = game.Empires[order.EmpireIndexes[j]];
				// Visibility is changed per empire index, so empires not listed in the order keep
				// their current state for this entity.
				visibleEntity.Visibility.SetInvisible(empire.Index, order.Invisible);
				visibleEntity.VisibilityDirty = true;
			}
		}
		yield break;
	}

	/// <summary>
	/// Any out-of-range EmpireIndex, such as -1, clears the marketplace owner instead of failing;
	/// an index in range makes that empire the owner.
	/// </summary>
	private IEnumerator SetMarketplaceOwnerProcessor(OrderSetMarketplaceOwner order)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			tradingManagementService.Owner = null;
		}
		else
		{
			Empire owner = this.Game.Empires[order.EmpireIndex];
			tradingManagementService.Owner = owner;
		}
		yield break;
	}

	/// <summary>
	/// Sets the owner tax rate and, when an empire is named, charges it order.Cost. The tax rate is
	/// assigned before the payment is attempted, so it stays changed even if the empire cannot pay
	/// and only an error is logged.
	/// </summary>
	private IEnumerator SetMarketplaceTaxRateProcessor(OrderSetMarketplaceTaxRate order)
	{
		Game.AssertNotNull(order);
		order.Log();
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.OwnerTaxRate = order.TaxRate;
		// An EmpireIndex of -1 means no empire pays for the change.
		if (order.EmpireIndex != -1)
		{
			Empire empire = this.Game.Empires[order.EmpireIndex];
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(departmentOfTheTreasury);
			// The cost is passed as a negative amount to debit the empire; a Cost of 50 moves -50
			// EmpireMoney.
			if (!departmentOfTheTreasury.TryTransferResources((SimulationObject)empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Cost))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford", new object[]
				{
					base.GetType(),
                    order.GetType(),
					order.Cost,
					DepartmentOfTheTreasury.Resources.EmpireMoney
				});
				yield break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Adds one anomaly of the named definition to each target. The repository, the anomaly
	/// database and the definition are checked once before the loop. Each target must have a valid
	/// GUID, exist in the repository and be an IAnomalyHolder. The first target that fails ends the
	/// method, and holders processed before it keep their anomaly.
	/// </summary>
	private IEnumerator SpawnAnomalyProcessor(OrderSpawnAnomaly order)
	{
		IGameEntityRepositoryService igrs = Services.GetService<IGameEntityRepositoryService>();
		if (igrs == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Networking, "The game entity repository cannot be found");
			yield break;
		}
		IDatabase<AnomalyDefinition> anomalyDatabase = Databases.GetDatabase<AnomalyDefinition>(false);
		if (anomalyDatabase == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Networking, "Could not find the anomaly database");
			yield break;
		}
		AnomalyDefinition anomalyDefinition;
		if (!anomalyDatabase.TryGetValue(order.AnomalyDefinitionName, out anomalyDefinition))
		{
			Diagnostics.LogError(Diagnostics.Flags.Networking, "anomaly {0} not found in the anomaly database", new object[]
			{
				order.AnomalyDefinitionName
			});
			yield break;
		}
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID guid = order.Targets[i];
			if (!guid.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					guid
				});
				yield break;
			}
			IGameEntity entity = null;
			if (!igrs.TryGetValue(guid, out entity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "The entity #{0} could not be found in the repository", new object[]
				{
					guid
				});
				yield break;
			}
			IAnomalyHolder anomalyHolder = entity as IAnomalyHolder;
			if (anomalyHolder == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Networking, "The entity #{0} is not an anomaly holder", new object[]
				{
					guid
				});
				yield break;
			}
			// A new Anomaly is built for every holder, so holders never share one instance.
			Anomaly anomaly = new Anomaly(anomalyDefinition);
			anomalyHolder.AddAnomaly(anomaly);
		}
		yield break;
	}

	/// <summary>
	/// Builds a pirate fleet for a pending attack mark and joins it to that attack. The order is
	/// applied only if the empire's active pirate mark still has the same Id as order.ActionId;
	/// otherwise it is dropped with a log entry.
	/// </summary>
	private IEnumerator SpawnPirateFleetForAttackProcessor(OrderSpawnPirateFleetForAttack order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManagementService);
		AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = piratesManagementService.GetActivePirateMark(order.EmpireIndex);
		if (attackSystemPirateDiplomaticAction == null || attackSystemPirateDiplomaticAction.Id != order.ActionId)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: The action is no longer valid.", new object[]
			{
				base.GetType(),
                order.GetType()
			});
		}
		else
		{
			PirateEmpire pirateEmpire = piratesManagementService.PirateEmpire;
			Game.AssertNotNull(pirateEmpire);
			DepartmentOfDefense departmentOfDefense = pirateEmpire.GetAgency<DepartmentOfDefense>();
			Game.AssertNotNull(departmentOfDefense);
			// The fleet is created by the pirate empire's defense agency at the order's node
			// position, using the GUID chosen in the order.
			Fleet fleet = departmentOfDefense.CreateFleet(order.FleetGUID, order.NodePosition, false, null);
			Game.AssertNotNull(fleet);
			IDatabase<SimulationDescriptor> databaseSimulationDescriptor = Databases.GetDatabase<SimulationDescriptor>(false);
			Game.AssertNotNull(databaseSimulationDescriptor);
			for (int i = 0; i < order.DescriptorNames.Length; i++)
			{
				SimulationDescriptor descriptor;
				// A descriptor name that is not in the database is logged and skipped; the
				// remaining descriptors are still added.
				if (!databaseSimulationDescriptor.TryGetValue(order.DescriptorNames[i], out descriptor))
				{
					Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
					{
						order.DescriptorNames[i]
					});
					continue;
				}
				fleet.AddDescriptor(descriptor, false);
			}
			// Ship GUIDs are taken from order.ShipGUIDs one after another across all design
			// entries, in the order ShipAmountsByName is enumerated. For example, {A: 2, B: 1}
			// uses ShipGUIDs[0] and [1] for A and [2] for B, so ShipGUIDs needs at least as many
			// entries as the sum of the amounts.
			int shipIndex = 0;
			foreach (KeyValuePair<StaticString, int> keyValuePair in order.ShipAmountsByName)
			{
				ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, keyValuePair.Key);
				Game.AssertNotNull(shipDesignByDefinitionName);
				for (int j = 0; j < keyValuePair.Value; j++)
				{
					GameEntityGUID shipGUID = order.ShipGUIDs[shipIndex];
					Ship item = departmentOfDefense.CreateShipInGarrison(shipGUID, shipDesignByDefinitionName, fleet, true);
					shipIndex++;
				}
			}
			// The fleet is refreshed and notified of its new composition once, after all ships are
			// added and before it becomes a contender of the attack.
			fleet.Refresh(false);
			fleet.OnCompositionChanged();
			attackSystemPirateDiplomaticAction.ClientAddContender(fleet, order.MissionGUID);
		}
		yield break;
	}

	/// <summary>
	/// Logs the order and passes all spawn data, including the next spawn power level and index, to
	/// the pirates management service, which does the spawning.
	/// </summary>
	private IEnumerator SpawnPirateFleetsProcessor(OrderSpawnPirateFleets order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManagementService);
		piratesManagementService.ClientSpawnFleets(order.ShipAmountsByGUID, order.LairGUIDs, order.FleetGUIDs, order.MissionGUIDs, order.ShipGUIDs, order.DescriptorNames, order.MissionName, order.NextFleetSpawnPowerLevelName, order.NextFleetSpawnIndex);
		yield break;
	}

	private IEnumerator SpawnPirateLairProcessor(OrderSpawnPirateLair order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);
		// If the node at this position is not a StarSystemNode, the cast gives null and the lair
		// is not spawned.
		StarSystemNode starSystemNode = positioningService.GetGameNode(order.NodePosition) as StarSystemNode;
		if (starSystemNode == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Failed to retrieve StarSystemNode #{2}", new object[]
			{
				base.GetType(),
                order.GetType(),
				order.NodePosition
			});
		}
		else
		{
			IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
			Game.AssertNotNull(piratesManagementService);
			piratesManagementService.SpawnPirateLair(order.LairGUID, order.HangarGUID, order.TargetEmpireIndex, starSystemNode);
		}
		yield break;
	}

	/// <summary>
	/// Checks both empire indexes, the term definition name and the optional context entity,
	/// logging and stopping at the first failure. If all pass, the contextual diplomacy service
	/// starts the exchange under order.GUID.
	/// </summary>
	private IEnumerator StartContextualDiplomaticExchangeProcessor(OrderStartContextualDiplomaticExchange order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// Empire indexes must be in the range 0 to Empires.Length - 1; the second index is checked
		// only after the first passes.
		if (order.FirstEmpireIndex < 0 || order.FirstEmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid FirstEmpireIndex {2}", new object[]
			{
				base.GetType(),
                order.GetType(),
				order.FirstEmpireIndex
			});
		}
		else
		{
			Empire empire = this.Game.Empires[order.FirstEmpireIndex];
			if (order.SecondEmpireIndex < 0 || order.SecondEmpireIndex >= this.Game.Empires.Length)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid SecondEmpireIndex {2}", new object[]
				{
					base.GetType(),
                    order.GetType(),
					order.SecondEmpireIndex
				});
			}
			else
			{
				Empire secondEmpire = this.Game.Empires[order.SecondEmpireIndex];
				IDatabase<ContextualDiplomaticTermDefinition> contextualDiplomaticTermDefinitionDatabase = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
				Game.AssertNotNull(contextualDiplomaticTermDefinitionDatabase);
				ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition;
				if (!contextualDiplomaticTermDefinitionDatabase.TryGetValue(order.DefinitionName, out contextualDiplomaticTermDefinition))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid DefinitionName {2}", new object[]
					{
						base.GetType(),
                        order.GetType(),
						order.DefinitionName
					});
				}
				else
				{
					IGameEntity context = null;
					// An invalid ContextGUID means the exchange has no context and null is passed.
					// A valid GUID that is not in the repository stops the order instead.
					if (order.ContextGUID.IsValid && !gameEntityRepositoryService.TryGetValue(order.ContextGUID, out context))
					{
						Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity {2}", new object[]
						{
							base.GetType(),
                            order.GetType(),
							order.ContextGUID
						});
					}
					else
					{
						IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
						Game.AssertNotNull(contextualDiplomacyService);
						contextualDiplomacyService.StartExchange(order.GUID, empire, secondEmpire, contextualDiplomaticTermDefinition, context, order.MoodMessageOverride, order.DynamicContexts);
					}
				}
			}
		}
		yield break;
	}
}
