/*
 * Server-side preprocessors for a set of game orders, each taking one order and returning a bool.
 * Most of them only check the order: they look up the services, repositories and databases it
 * refers to, log the check that failed, and return false at the first failure, or true once all
 * checks pass. A few also write data onto the order before returning true, such as fresh entity
 * GUIDs, lists of improvements to add and remove, a summed dust figure or a pirate spawn estimate.
 * The methods share no state with each other beyond the order and the services they fetch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Messaging;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Checks a minigame start order in a fixed sequence: the GUID, the definition name, that the
	/// node array exists, that the definition is in the MinigameDefinition database, and then each
	/// node position. An empty NodePositions array passes, because the loop runs zero times.
	/// </summary>
	private bool StartMinigamePreprocessor(OrderStartMinigame order)
	{
		if (!order.MinigameGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MinigameGUID", new object[]
			{
				base.GetType().ToString(),
				order.GetType().ToString()
			});
			return false;
		}
		if (StaticString.IsNullOrEmpty(order.DefinitionName))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid DefinitionName", new object[]
			{
				base.GetType().ToString(),
				order.GetType().ToString()
			});
			return false;
		}
		if (order.NodePositions == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid NodePositions", new object[]
			{
				base.GetType().ToString(),
				order.GetType().ToString()
			});
			return false;
		}
		IDatabase<MinigameDefinition> database = Databases.GetDatabase<MinigameDefinition>(false);
		global::Game.AssertNotNull(database);
		MinigameDefinition minigameDefinition;
		if (!database.TryGetValue(order.DefinitionName, out minigameDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve MinigameDefinition {2}", new object[]
			{
				base.GetType().ToString(),
				order.GetType().ToString(),
				order.DefinitionName
			});
			return false;
		}
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		global::Game.AssertNotNull(positioningService);
		// Each position must be valid and must resolve to a GameNode through the positioning
		// service. The first bad entry ends the loop and rejects the whole order.
		for (int i = 0; i < order.NodePositions.Length; i++)
		{
			if (!order.NodePositions[i].IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid NodePosition", new object[]
				{
					base.GetType().ToString(),
					order.GetType().ToString(),
					order.NodePositions[i]
				});
				return false;
			}
			GameNode gameNode = positioningService.GetGameNode(order.NodePositions[i]);
			if (gameNode == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GameNode {2}", new object[]
				{
					base.GetType().ToString(),
					order.GetType().ToString(),
					order.NodePositions[i]
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks a group setup submission against two lookups that must agree: the ServerEncounter
	/// held by this server, and the Encounter in the shared encounter repository, both found by the
	/// same GUID.
	/// </summary>
	private bool SubmitEncounterGroupSetupPreprocessor(OrderSubmitEncounterGroupSetup order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter GUID is not valid");
			return false;
		}
		ServerEncounter serverEncounter = null;
		// TryGetValue on this looks in the server's own ServerEncounter collection. That
		// collection exists because the class implements the ServerEncounter repository interface.
		if (!this.TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The server encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		// The group index must lie in [0, Groups.Length). With 3 groups, indices 0 to 2 pass,
		// while -1 and 3 fail. The bad index, null setup and missing leader checks also call
		// RaiseError on the server encounter. The checks after them only log and return false.
		if (0 > order.GroupIndex || order.GroupIndex >= encounter.Groups.Length)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The group index {0} is not valid", new object[]
			{
				order.GroupIndex
			});
			serverEncounter.RaiseError();
			return false;
		}
		if (order.GroupSetup == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The group setup cannot be null");
			serverEncounter.RaiseError();
			return false;
		}
		EncounterGroup encounterGroup = encounter.Groups[order.GroupIndex];
		if (encounterGroup.Leader == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The group does not define a leader");
			serverEncounter.RaiseError();
			return false;
		}
		// A group whose setup is already validated is refused here. This check therefore lets a
		// group's setup through at most once.
		if (encounterGroup.HasSetupBeenValidated)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The group setup has elready been submitted", new object[0]);
			return false;
		}
		if (!order.GroupSetup.HasBeenProperlyUnpacked)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The group setup has not been properly unpacked.", new object[0]);
			return false;
		}
		// Affordability is judged by the encounter group against the play chosen in the setup.
		// That play is read only after the unpack check above has passed.
		if (!encounterGroup.CanAffordPlay(order.GroupSetup.PlayDefinition))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The group cannot afford the selected play", new object[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Unlike the other preprocessors here, a null order throws ArgumentNullException instead of
	/// returning false. The order is logged before its faction name is checked.
	/// </summary>
	private bool SwitchFactionPreprocessor(OrderSwitchFaction order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (StaticString.IsNullOrEmpty(order.FactionName))
		{
			global::Game.LogWarning("Order pprerocessor failed because the FactionName is not valid.", new object[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Every GUID in the order must be valid, must be present in the game entity repository, and
	/// must belong to an ILocalManpowerHolder. A null array fails, but an empty array passes.
	/// </summary>
	private bool TransferLocalManpowerPreprocessor(OrderTransferLocalManpower order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The game entity repository cannot be found", new object[0]);
			return false;
		}
		if (order.GUIDs == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The order GUID array is null", new object[0]);
			return false;
		}
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.GUIDs[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is invalid", new object[0]);
				return false;
			}
			IGameEntity gameEntity;
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The entity#{0} is not in the repository", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			// The entity's runtime type is checked, and it goes into the warning so a wrong kind
			// of entity can be identified from the log.
			if (!(gameEntity is ILocalManpowerHolder))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The entity#{0} is not a ILocalManpowerHolder. Type: {1}", new object[]
				{
					gameEntityGUID,
					gameEntity.GetType().ToString()
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks three things in order: the war GUID is valid, the diplomatic war repository can
	/// return the war instance, and that instance contains the order's empire index.
	/// </summary>
	private bool TransferWarPointsPreprocessor(OrderTransferWarPoints order)
	{
		global::Game.AssertNotNull(order);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!order.WarInstanceGUID.IsValid)
		{
			global::Game.LogError("Order preprocessor failed because the GUID is not valid.", new object[0]);
			return false;
		}
		IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		global::Game.AssertNotNull(warRepositoryService);
		WarInstance warInstance = null;
		if (!warRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			global::Game.LogError("Order preprocessor failed because the war instance #{0} could not be found in the repository.", new object[]
			{
				order.WarInstanceGUID
			});
			return false;
		}
		if (!warInstance.Contains(order.EmpireIndex))
		{
			global::Game.LogError("Order preprocessor failed because the war instance #{0} does not contains the empire #{1}.", new object[]
			{
				order.WarInstanceGUID,
				order.EmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks that the context entity exists, that the empire index is in range, and that every
	/// named population event definition exists. Each failure logs a warning prefixed with the
	/// order type.
	/// </summary>
	private bool TriggerPopulationEventPreprocessor(OrderTriggerPopulationEvent order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "[OrderTriggerPopulationEvent] The game entity repository cannot be found", new object[0]);
			return false;
		}
		if (!order.ContextGUID.IsValid)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "[OrderTriggerPopulationEvent] The context GUID is not valid", new object[0]);
			return false;
		}
		IGameEntity gameEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.ContextGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "[OrderTriggerPopulationEvent] The entity with context GUID {0} cannot be found", new object[]
			{
				order.ContextGUID
			});
			return false;
		}
		// The index must lie in [0, Empires.Length). With 8 empires, index 7 passes and index 8
		// fails.
		if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "[OrderTriggerPopulationEvent] The empire index is not valid", new object[0]);
			return false;
		}
		IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "[OrderTriggerPopulationEvent] The population event database cannot be found", new object[0]);
			return false;
		}
		// Every definition name on the order must be found in the database. A single missing name
		// rejects the whole order.
		for (int i = 0; i < order.PopulationEventDefinitions.Length; i++)
		{
			PopulationEventDefinition populationEventDefinition = null;
			if (!database.TryGetValue(order.PopulationEventDefinitions[i], out populationEventDefinition))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "[OrderTriggerPopulationEvent] The population event named {0} cannot be found", new object[]
				{
					order.PopulationEventDefinitions[i]
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Accepts every order of this type without checking it.
	/// </summary>
	private bool UpdateAIDiplomacyTermFeedbackPreprocessor(OrderUpdateAIDiplomacyTermFeedback order)
	{
		return true;
	}

	/// <summary>
	/// Besides resolving the GUID to a ColonizedStarSystem, this fills three arrays on the order.
	/// The first holds the names of the auto improvements for the system's empire and state. The
	/// second holds a freshly generated GUID for each of those names, at the same index. The third
	/// holds the GUIDs of the system's existing colony and outpost improvements.
	/// </summary>
	private bool UpdateAutoImprovementsPreprocessor(OrderUpdateAutoImprovements order)
	{
		global::Game.AssertNotNull(order);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem colonizedStarSystem;
		if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType().ToString(),
				order.GetType().ToString(),
				order.ColonizedStarSystemGUID
			});
			return false;
		}
		Empire empire = colonizedStarSystem.Empire;
		IndustryConstructibleElement[] autoImprovements = ColonizedStarSystem.GetAutoImprovements(empire, colonizedStarSystem.State);
		// When GetAutoImprovements returns null, both add arrays are set to empty arrays. So
		// whenever this method returns true, those arrays are non-null.
		if (autoImprovements != null)
		{
			order.StarSystemImprovementsToAdd = new StaticString[autoImprovements.Length];
			order.StarSystemImprovementsGuidToAdd = new GameEntityGUID[autoImprovements.Length];
			for (int i = 0; i < autoImprovements.Length; i++)
			{
				order.StarSystemImprovementsToAdd[i] = autoImprovements[i].Name;
				// Names and GUIDs are paired by index: the improvement named at index i gets the
				// GUID stored at index i. If a generated GUID is not valid, the method returns
				// false with the arrays only partly filled.
				order.StarSystemImprovementsGuidToAdd[i] = gameEntityRepositoryService.GenerateGUID();
				if (!order.StarSystemImprovementsGuidToAdd[i].IsValid)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
					{
						base.GetType().ToString(),
						order.GetType().ToString()
					});
					return false;
				}
			}
		}
		else
		{
			order.StarSystemImprovementsToAdd = new StaticString[0];
			order.StarSystemImprovementsGuidToAdd = new GameEntityGUID[0];
		}
		// Existing improvements in the colony or outpost subcategory are collected, and their
		// GUIDs go into the removal array in iteration order. This happens whether or not any
		// improvements are added. With no such improvements, the removal array is empty rather
		// than null.
		List<StarSystemImprovement> list = new List<StarSystemImprovement>();
		foreach (StarSystemImprovement starSystemImprovement in colonizedStarSystem.StarSystemImprovements)
		{
			if (starSystemImprovement.StarSystemImprovementDefinition.SubCategory == IndustryConstructibleElement.SubCategoryColony || starSystemImprovement.StarSystemImprovementDefinition.SubCategory == IndustryConstructibleElement.SubCategoryOutpost)
			{
				list.Add(starSystemImprovement);
			}
		}
		order.StarSystemImprovementsGuidToRemove = new GameEntityGUID[list.Count];
		for (int j = 0; j < list.Count; j++)
		{
			order.StarSystemImprovementsGuidToRemove[j] = list[j].GUID;
		}
		return true;
	}

	/// <summary>
	/// Accepts the order only when the coordination request repository returns a request for the
	/// order's GUID, and rejects it on null.
	/// </summary>
	private bool UpdateCoordinationRequestPreprocessor(OrderUpdateCoordinationRequest order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		ICoordinationRequestRepositoryService coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
		global::Game.AssertNotNull(coordinationRequestRepositoryService);
		CoordinationRequest coordinationRequest = coordinationRequestRepositoryService.GetCoordinationRequest(order.CoordinationRequestGUID);
		if (coordinationRequest == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find the Coordination Request Game Entity", new object[]
			{
				base.GetType().ToString(),
				order.GetType().ToString()
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sums NetEmpireMoney over major empires only and stores the total in DustGlobalProduction.
	/// For example, two major empires at 120 and -20 plus one minor empire give 100: the negative
	/// value lowers the sum and the minor empire is skipped. With no major empires the total is 0.
	/// The method always returns true.
	/// </summary>
	private bool UpdateDustInflationPreprocessor(OrderUpdateDustInflation order)
	{
		float totalNetMoney = 0f;
		for (int i = 0; i < this.Game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = this.Game.Empires[i] as MajorEmpire;
			if (majorEmpire != null)
			{
				float netEmpireMoney = majorEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
				totalNetMoney += netEmpireMoney;
			}
		}
		order.DustGlobalProduction = totalNetMoney;
		return true;
	}

	/// <summary>
	/// Asks the pirate service for an estimated spawn based on its current reinforcement stock. The
	/// ship amounts and descriptor names are copied onto the order, and then a fleet GUID and
	/// spawnShipCount ship GUIDs are assigned.
	/// </summary>
	private bool UpdatePiratePhantomGarrisonPreprocessor(OrderUpdatePiratePhantomGarrison order)
	{
		global::Game.AssertNotNull(order);
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		Dictionary<StaticString, int> shipAmountsByName;
		StaticString[] descriptorNames;
		int spawnShipCount;
		if (!piratesManagementService.TryGetEstimatedSpawn(piratesManagementService.PirateReinforcementsStock, out shipAmountsByName, out descriptorNames, out spawnShipCount))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The Pirate service failed to generate fleet spawn data.", new object[0]);
			return false;
		}
		order.ShipAmountsByName = shipAmountsByName;
		order.DescriptorNames = descriptorNames;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		Garrison piratePhantomGarrison = piratesManagementService.PiratePhantomGarrison;
		// When a phantom garrison exists, its fleet GUID is reused and its existing ship GUIDs
		// fill the first slots. For example, with spawnShipCount 5 and a garrison of 3 ships,
		// slots 0 to 2 reuse those ships' GUIDs and slots 3 and 4 get new ones. If the garrison
		// has more ships than spawnShipCount, the extra ships are not listed.
		if (piratePhantomGarrison != null)
		{
			order.FleetGUID = piratePhantomGarrison.GUID;
			order.ShipGUIDs = new GameEntityGUID[spawnShipCount];
			for (int i = 0; i < spawnShipCount; i++)
			{
				if (i < piratePhantomGarrison.Ships.Count)
				{
					order.ShipGUIDs[i] = piratePhantomGarrison.Ships[i].GUID;
				}
				else
				{
					// If a newly generated GUID is not valid, the order is rejected. The ShipGUIDs
					// array is left partly filled.
					order.ShipGUIDs[i] = gameEntityRepositoryService.GenerateGUID();
					if (!order.ShipGUIDs[i].IsValid)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
						{
							base.GetType().ToString(),
							order.GetType().ToString()
						});
						return false;
					}
				}
			}
		}
		else
		{
			// Without a garrison, both the fleet GUID and all spawnShipCount ship GUIDs are newly
			// generated, the ships through the overload that takes a count.
			order.FleetGUID = gameEntityRepositoryService.GenerateGUID();
			order.ShipGUIDs = gameEntityRepositoryService.GenerateGUID(spawnShipCount);
		}
		return true;
	}

	/// <summary>
	/// Rejects an Operations collection that is null or empty. Any non-empty collection passes, and
	/// its entries are not checked.
	/// </summary>
	private bool UpdateVisibilityPreprocessor(OrderUpdateVisibility order)
	{
		if (order.Operations == null || order.Operations.Count == 0)
		{
			return false;
		}
		return true;
	}
}
