/*
 * Validates player and server orders against the game's server-side services before they proceed,
 * and returns false with a log message at the first check that fails. Most of these methods only
 * check state. Some also change state: the quest-completion preprocessor forces the quest to
 * complete, the ground battle strategy preprocessors set the battle's strategy, and the setup
 * preprocessor sets a time limit on the order. The join and leave alliance preprocessors build war
 * merge or split orders and post them through the player controller registered under the id
 * "server". All of them read services through the shared Services locator, and several index into
 * this.Game.Empires.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using System.Collections;
using System.Collections.Generic;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, System.IDisposable
{
	/// <summary>
	/// Every lookup (both quest services, the executable, the player controller control and the
	/// server controller) is resolved before anything is changed, so a failed lookup leaves the
	/// quest untouched.
	/// </summary>
	private bool ForceQuestCompletionPreprocessor(OrderForceQuestCompletion order)
	{
		IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
		if (questRepositoryService == null)
		{
			global::Game.LogWarning("preprocessor failed because the quest repository service is not available.");
			return false;
		}
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		if (questManagementService == null)
		{
			global::Game.LogWarning("preprocessor failed because the quest management service is not available.");
			return false;
		}
		QuestExecutable questExecutable = questRepositoryService.GetQuestExecutable(order.QuestInstanceID);
		if (questExecutable == null)
		{
			global::Game.LogWarning("preprocessor failed because the quest executable #{0} does not exist.", new object[]
			{
				order.QuestInstanceID
			});
			return false;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		// GetPlayerControllerById is reached through the control interface, so the service is cast
		// to it; a null service also fails the cast and ends up in this branch.
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		if (playerControllerRepositoryControl == null)
		{
			global::Game.LogWarning("preprocessor failed because the player IPlayerControllerRepositoryControl could not be found.");
			return false;
		}
		// The "server" id selects the controller that posts server-generated orders; the alliance
		// preprocessors below use the same id.
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
		if (playerControllerById == null)
		{
			global::Game.LogWarning("preprocessor failed because the server player controller could not be found.");
			return false;
		}
		// Completion is forced first, so the Quests and States passed to OrderCompleteQuest are
		// read after ForceCompletion has run with the winner's empire index.
		questExecutable.ForceCompletion(order.WinnerEmpireIndex);
		questManagementService.PostInstructions(questExecutable);
		OrderCompleteQuest completeOrder = new OrderCompleteQuest(order.QuestInstanceID, questExecutable.Quests, questExecutable.States, order.RemoveMarkers);
		playerControllerById.PostOrder(completeOrder);
		questManagementService.ActivateTriggers(questExecutable);
		// Unregister runs last, after the executable has been used to build the completion order
		// and to activate triggers.
		questManagementService.Unregister(questExecutable);
		return true;
	}

	/// <summary>
	/// An invalid GUID is rejected without logging. Otherwise the battle is resolved through the
	/// weak reference, and the order passes only if the battle accepts the strategy name.
	/// </summary>
	private bool GroundBattleSelectAttackerStrategyPreprocessor(OrderGroundBattleSelectAttackerStrategy order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		WeakReference<IServerGroundBattleRepositoryService> serviceWeakRef = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
		if (serviceWeakRef == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The server ground battle repository cannot be found");
			return false;
		}
		ServerGroundBattle value;
		// Success is judged by whether the out value is null, not by the bool that TryGetValue
		// returns.
		serviceWeakRef.Target.TryGetValue(order.GroundBattleGUID, out value);
		if (value == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The server ground battle cannot be found");
			return false;
		}
		if (!value.SetAttackerStrategy(order.AttackerStrategyName))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "failed to set the attacker strategy");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Follows the same steps as the attacker version, but sets the defender strategy and logs a
	/// missing battle as a warning instead of an error.
	/// </summary>
	private bool GroundBattleSelectDefenderStrategyPreprocessor(OrderGroundBattleSelectDefenderStrategy order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		WeakReference<IServerGroundBattleRepositoryService> serviceWeakRef = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
		if (serviceWeakRef == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The server ground battle repository cannot be found");
			return false;
		}
		ServerGroundBattle value;
		serviceWeakRef.Target.TryGetValue(order.GroundBattleGUID, out value);
		if (value == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "The server ground battle cannot be found");
			return false;
		}
		if (!value.SetDefenderStrategy(order.DefenderStrategyName))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Gameplay, "failed to set the defender strategy");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only an invalid GUID rejects the order. A missing session or a disabled auto-start setting
	/// leaves TimeLimit as it was.
	/// </summary>
	private bool GroundBattleSetupPreprocessor(OrderGroundBattleSetup order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			return false;
		}
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null && sessionService.Session != null)
		{
			bool lobbyData = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleAutoStartTimer, false);
			if (lobbyData)
			{
				// The limit is an absolute game time. For example, Game.Time 120 with a duration
				// of 30 gives a TimeLimit of 150; if the duration setting is absent, its default
				// of 0 makes the limit the current time.
				order.TimeLimit = global::Game.Time + sessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleAutoStartTimerDuration, 0f);
			}
		}
		return true;
	}

	/// <summary>
	/// Only validates. Each GUID must be valid, must resolve to an entity that is a Fleet, and that
	/// fleet's empire must list it in its DepartmentOfDefense. The first fleet that fails rejects
	/// the whole order.
	/// </summary>
	private bool HealFleetsPreprocessor(OrderHealFleets order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The game entity repository cannot be found");
			return false;
		}
		// A null or empty GUID array is rejected outright, so a passing order names at least one
		// fleet.
		if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "There are no fleets to heal");
			return false;
		}
		for (int i = 0; i < order.FleetGUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.FleetGUIDs[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The fleet GUID is invalid");
				return false;
			}
			IGameEntity gameEntity;
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The fleet could not be found in the repository");
				return false;
			}
			Fleet fleet = gameEntity as Fleet;
			if (fleet == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The entity with GUID {0} is not a fleet", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			Empire empire = fleet.Empire;
			if (empire == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The fleet has no empire", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The empire has not defense department", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			// Checks the fleet against its own empire's defense list, not just that the entity
			// exists.
			if (!departmentOfDefense.Fleets.Contains(fleet))
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The fleet is not in the defense department", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Index checks run only after the array and the message reference are known to be non-null.
	/// </summary>
	private bool InformEmpiresPreprocessor(OrderInformEmpires order)
	{
		if (order.EmpireIndexes == null)
		{
			global::Game.LogError("Order preprocessor failed because the Empire indexes array is null.", new object[0]);
			return false;
		}
		if (order.MessageReference == null)
		{
			global::Game.LogError("Order preprocessor failed because the Message Reference is null.", new object[0]);
			return false;
		}
		// An empty index array passes because the loop never runs. With 4 empires, valid indexes
		// are 0 to 3, and either -1 or 4 rejects the order.
		for (int i = 0; i < order.EmpireIndexes.Length; i++)
		{
			if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= this.Game.Empires.Length)
			{
				global::Game.LogError("Order preprocessor failed because one of the Empire indexes is not valid.", new object[0]);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks the alliance, its capacity and the empire, then builds war-merge orders and posts
	/// them from inside the preprocessor.
	/// </summary>
	private bool JoinAlliancePreprocessor(OrderJoinAlliance order)
	{
		global::Game.AssertNotNull(order);
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Alliance GUID is invalid", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		Alliance alliance = null;
		if (!allianceRepositoryService.TryGetAlliance(order.GUID, out alliance))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Alliance #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.GUID
			});
			return false;
		}
		// Capacity is checked before the empire is resolved. For example, an alliance with
		// EmpireCount 3 and MaxEmpireCount 3 rejects any joiner.
		if (alliance.EmpireCount >= alliance.MaxEmpireCount)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Alliance is full (maximum {2} empires)", new object[]
			{
				base.GetType(),
				order.GetType(),
				alliance.MaxEmpireCount
			});
			return false;
		}
		Empire empire = null;
		// An out-of-range EmpireIndex throws here, and the catch turns that into a rejection.
		try
		{
			empire = this.Game.Empires[order.EmpireIndex];
		}
		catch
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.EmpireIndex
			});
			return false;
		}
		if (alliance.Contains(empire))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is already in {3}", new object[]
			{
				base.GetType(),
				order.GetType(),
				empire,
				alliance
			});
			return false;
		}
		// The array is one larger than the current membership, with the joining empire in slot 0
		// and existing members after it in enumeration order. For example, empire 5 joining
		// members 1 and 2 gives [5, 1, 2].
		int[] empireIndexes = new int[alliance.EmpireCount + 1];
		int slotIndex = 0;
		empireIndexes[slotIndex++] = order.EmpireIndex;
		foreach (AllianceEmpire allianceEmpire in alliance)
		{
			empireIndexes[slotIndex++] = allianceEmpire.Empire.Index;
		}
		Queue<Cyrotor.Unity.Game.Orders.Order> queue = new Queue<Cyrotor.Unity.Game.Orders.Order>();
		// Orders are posted only after generation succeeds. If it fails, whatever is in the queue
		// is dropped and nothing is posted.
		if (!WarInstanceHelper.GenerateMergeWarsOrders(empireIndexes, queue))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Wars failed to merge", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)Services.GetService<IPlayerControllerRepositoryService>();
		PlayerController playerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
		AssertNotNull(playerController);
		// Drains the queue in first-in, first-out order, so orders are posted in the order they
		// were generated.
		while (queue.Count > 0)
		{
			playerController.PostOrder(queue.Dequeue());
		}
		return true;
	}

	/// <summary>
	/// Only validates: the encounter must exist, and every contender entry must fit its target
	/// group. Each entry is compared with the encounter as it stands, not with other entries in the
	/// same order.
	/// </summary>
	private bool JoinEncounterPreprocessor(OrderJoinEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		if (encounterRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The game entity repository cannot be found");
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The encounter GUID is not valid");
			return false;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		for (int i = 0; i < order.ContendersData.Count; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = order.ContendersData[i];
			// A group index must lie in the range 0 to Groups.Length - 1. For example, with 2
			// groups only 0 and 1 pass.
			if (0 > encounterContenderJoinData.GroupIndex || encounterContenderJoinData.GroupIndex >= encounter.Groups.Length)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The group index {0} is not valid", new object[]
				{
					encounterContenderJoinData.GroupIndex
				});
				return false;
			}
			EncounterGroup encounterGroup = encounter.Groups[encounterContenderJoinData.GroupIndex];
			// Only an entry with the GroupLeader role conflicts with an existing leader; other
			// roles can join a group that already has one.
			if (encounterContenderJoinData.Role == EncounterContenderRole.GroupLeader && encounterGroup.Leader != null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The group {0} has already a contender flagged as leader", new object[]
				{
					encounterContenderJoinData.GroupIndex
				});
				return false;
			}
			// An empire may appear only once per group; the same empire in a different group is
			// not checked here.
			if (encounterGroup.GetContenderByEmpireIndex(encounterContenderJoinData.EmpireIndex) != null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The empire {0} is already taking part in the group {1}", new object[]
				{
					encounterContenderJoinData.EmpireIndex,
					encounterContenderJoinData.GroupIndex
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Only validates: the war instance must exist, the role must map to a war group, and the
	/// empire must resolve and not already be part of the war instance.
	/// </summary>
	private bool JoinWarInstancePreprocessor(OrderJoinWarInstance order)
	{
		global::Game.AssertNotNull(order);
		if (!order.WarInstanceGUID.IsValid)
		{
			global::Game.LogError("Order preprocessor failed because the provided war instance GUID #{0} is not valid.", new object[]
			{
				order.WarInstanceGUID
			});
			return false;
		}
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance = null;
		if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			global::Game.LogError("Order preprocessor failed because the war instance #{0} could not be found in the repository.", new object[]
			{
				order.WarInstanceGUID
			});
			return false;
		}
		// A role left unset (None) is rejected here, so it is never used to look up a war group.
		if (order.Role == WarGroup.Role.None)
		{
			global::Game.LogError("Order preprocessor failed because role is not set.");
			return false;
		}
		WarGroup warGroup = warInstance.GetWarGroup(order.Role);
		if (warGroup == null)
		{
			global::Game.LogError("Order preprocessor failed because there is no war group corresponding to role '{0}'.", new object[]
			{
				order.Role
			});
			return false;
		}
		Empire empire = null;
		try
		{
			// The index comes from the order's EmpireDescriptor; an out-of-range index throws, and
			// the catch turns that into a rejection.
			empire = this.Game.Empires[order.EmpireDescriptor.EmpireIndex];
		}
		catch
		{
			global::Game.LogError("Order preprocessor failed because the empire could not be retrieved.");
			return false;
		}
		// Membership is tested on the whole war instance, so an empire already in any of its
		// groups is refused.
		if (warInstance.Contains(empire))
		{
			global::Game.LogWarning("Preprocessor failed because the WarInstance#{0} already contains Empire#{1}", new object[]
			{
				warInstance.GUID,
				empire.Index
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each listed empire must resolve and belong to the same alliance. After that, more than one
	/// index is refused, so only a single-empire order reaches the war split.
	/// </summary>
	private bool LeaveAlliancePreprocessor(OrderLeaveAlliance order)
	{
		global::Game.AssertNotNull(order);
		if (order.EmpireIndices == null || order.EmpireIndices.Length <= 0)
		{
			LogWarning("Order preprocessor failed because no empire index have been passed through the order.", new object[0]);
			return false;
		}
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		// A new relation state name is required only when HandleRelationStateChanges is set.
		if (order.HandleRelationStateChanges && StaticString.IsNullOrEmpty(order.NewRelationStateName))
		{
			LogWarning("Order preprocessor failed because the new relation state has not been provided.", new object[0]);
			return false;
		}
		Alliance alliance = null;
		for (int i = 0; i < order.EmpireIndices.Length; i++)
		{
			Empire empire = null;
			try
			{
				empire = this.Game.Empires[order.EmpireIndices[i]];
			}
			catch
			{
				LogWarning("Order preprocessor failed because the empire could not be retrieved.", new object[0]);
				return false;
			}
			if (i == 0)
			{
				// The first empire's alliance becomes the reference, and each later empire's
				// alliance is compared to it by reference.
				alliance = allianceRepositoryService.FindAllianceOf(empire);
				if (alliance == null)
				{
					LogWarning("Order preprocessor failed because the empire is not in an alliance.", new object[0]);
					return false;
				}
			}
			else
			{
				Alliance empireAlliance = allianceRepositoryService.FindAllianceOf(empire);
				if (empireAlliance == null)
				{
					LogWarning("Order preprocessor failed because the empire is not in an alliance.", new object[0]);
					return false;
				}
				if (empireAlliance != alliance)
				{
					LogWarning("Order preprocessor failed because all player do not belong to the same alliance.", new object[0]);
					return false;
				}
			}
		}
		// The count check runs after the loop. For example, [2, 3] with both empires in the same
		// alliance still fails here, while [2] goes on to the split.
		if (order.EmpireIndices.Length > 1)
		{
			LogWarning("Order preprocessor failed because several empires cannot leave an alliance at once.", new object[0]);
			return false;
		}
		int empireIndex = order.EmpireIndices[0];
		Queue<Cyrotor.Unity.Game.Orders.Order> queue = new Queue<Cyrotor.Unity.Game.Orders.Order>();
		// LeaveWars is passed on to the split helper, and the resulting orders are posted through
		// the server controller in the same way as for joining an alliance.
		if (!WarInstanceHelper.GenerateSplitWarsOrders(empireIndex, queue, order.LeaveWars))
		{
			LogWarning("Order preprocessor failed because it could not split wars properly", new object[0]);
			return false;
		}
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)Services.GetService<IPlayerControllerRepositoryService>();
		PlayerController playerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
		AssertNotNull(playerController);
		while (queue.Count > 0)
		{
			playerController.PostOrder(queue.Dequeue());
		}
		return true;
	}
}
