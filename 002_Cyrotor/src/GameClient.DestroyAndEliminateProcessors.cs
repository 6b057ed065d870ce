/*
 * Coroutine order processors on GameClient that apply one order each to shared game state:
 * creating ground battles, teams and wars; destroying encounters and wars; applying AI contract
 * evaluations; discovering curiosities; eliminating empires; and finalizing encounters and ground
 * battles. Each processor fetches what it needs from Services or the Game, checks the order's
 * GUIDs or indices, changes repository or empire state, and sometimes raises events through
 * IEventService. None of them contains a yield return, so each runs to completion on its first
 * MoveNext. Failed checks stop a processor at that point: some log an error, some return silently,
 * and some throw when the order itself is null.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// The attacker fleet and defender system are both resolved before anything is built, so a
	/// failed lookup logs the missing GUID and leaves no partial battle in the ground battle
	/// repository.
	/// </summary>
	private IEnumerator CreateGroundBattleProcessor(OrderCreateGroundBattle order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		if (!gameEntityRepositoryService.TryGetValue(order.AttackerFleetGUID, out Fleet attackerFleet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.AttackerFleetGUID
			});
			yield break;
		}
		ColonizedStarSystem defenderSystem;
		if (!gameEntityRepositoryService.TryGetValue(order.DefenderColonizedStarSystemGUID, out defenderSystem))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.DefenderColonizedStarSystemGUID
			});
			yield break;
		}
		GroundBattle groundBattle = new GroundBattle(order.GroundBattleGUID, attackerFleet, defenderSystem, order.AttackerStrategy, order.DefenderStrategy, order.CanBeReplayed);
		// The battle is loaded before it is registered or announced to any listener.
		groundBattle.Load();
		IGroundBattleRepositoryService repositoryService = Services.GetService<IGroundBattleRepositoryService>();
		Game.AssertNotNull(repositoryService);
        repositoryService.Register(groundBattle);
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		// One creation event is sent per side's empire, and then an AI event that carries whether
		// the defended system is a home system.
		eventService.Notify(new EventGroundBattleCreated(attackerFleet.Empire, groundBattle));
		eventService.Notify(new EventGroundBattleCreated(defenderSystem.Empire, groundBattle));
		eventService.Notify(new AIEventGroundBattleCreated(groundBattle, groundBattle.DefenderColonizedStarSystem.IsHomeSystem));
		yield break;
	}

	/// <summary>
	/// A null order throws, while an invalid GUID or an unknown GUI element name is logged and ends
	/// the processor before any alliance exists.
	/// </summary>
	private IEnumerator CreateTeamProcessor(OrderCreateTeam order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		if (!order.GUID.IsValid)
		{
			Game.LogError("Order processor failed because the GUID is not valid.", new object[0]);
			yield break;
		}
		IDatabase<AllianceGuiElement> database = Databases.GetDatabase<AllianceGuiElement>(false);
		AllianceGuiElement element;
		if (!database.TryGetValue(order.AllianceGuiElementName, out element))
		{
			LogError("Processor failed because the element '{0}' could not be found in database.", new object[]
			{
				order.AllianceGuiElementName
			});
			yield break;
		}
		Alliance alliance = allianceRepositoryService.CreateAlliance(order.GUID, element, true, true);
		// Each empire lookup runs in its own try block, so a bad index is logged and skipped while
		// the remaining empires still join. For example, indices {0, 9, 2} with four empires add
		// empires 0 and 2.
		for (int i = 0; i < order.EmpireIndices.Length; i++)
		{
			try
			{
				Empire empire = this.Game.Empires[order.EmpireIndices[i]];
				alliance.AddEmpire(empire);
			}
			catch (Exception ex)
			{
				LogError("Processor failed because Empire#{0} could not be safely retrieved. {1}", new object[]
				{
					order.EmpireIndices[i],
					ex
				});
			}
		}
		// The alliance is refreshed once, after all members have been added.
		allianceRepositoryService.RefreshAlliance(alliance);
		// Every ordered pair of distinct members is set to the Team relation, so each direction is
		// set separately. For three members this makes six calls.
		foreach (AllianceEmpire member in alliance)
		{
			foreach (AllianceEmpire otherMember in alliance)
			{
				if (member != otherMember)
				{
					DepartmentOfForeignAffairs memberForeignAffairs = member.Empire.GetAgency<DepartmentOfForeignAffairs>();
					AssertNotNull(memberForeignAffairs);
					memberForeignAffairs.SetDiplomaticRelationState(otherMember.Empire, DiplomaticRelationState.Names.Major.Team, false, null);
				}
			}
		}
	}

	/// <summary>
	/// Builds a war from the attacker and defender descriptors, then applies the order's optional
	/// overrides before announcing the war.
	/// </summary>
	private IEnumerator CreateWarInstanceProcessor(OrderCreateWarInstance order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (!order.GUID.IsValid)
		{
			Game.LogError("Order processor failed because the GUID is not valid.", new object[0]);
			yield break;
		}
		// The service is reached through its control interface with an `as` cast, and the assert
		// catches a service that does not implement it.
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
		Game.AssertNotNull(diplomaticWarRepositoryControl);
		WarInstance warInstance = diplomaticWarRepositoryControl.CreateWarInstance(order.GUID, order.AttackerEmpireDescriptors, order.DefenderEmpireDescriptors);
		// A negative OverrideDuration keeps the duration the repository gave the war, while zero
		// or more replaces it. For example, -1 leaves it unchanged and 0 sets it to 0.
		if (order.OverrideDuration >= 0)
		{
			warInstance.Duration = order.OverrideDuration;
		}
		// Math.Abs lets negative exhaust values through as well. A value of 0 or a group of None
		// skips the transfer.
		if (Math.Abs(order.InitialWarExhaustValue) > float.Epsilon && order.InitialWarExhaustGroup != WarGroup.Role.None)
		{
			warInstance.TransferWarExhaust(order.InitialWarExhaustGroup, order.InitialWarExhaustValue);
		}
		// The compensation dictionaries are optional, and a null one is skipped.
		if (order.AttackerWarExhaustCompensation != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> compensation in order.AttackerWarExhaustCompensation)
			{
				warInstance.AttackerGroup.RecordWarExhaustCompensation(compensation.Key, compensation.Value);
			}
		}
		if (order.DefenderWarExhaustCompensation != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> compensation in order.DefenderWarExhaustCompensation)
			{
				warInstance.DefenderGroup.RecordWarExhaustCompensation(compensation.Key, compensation.Value);
			}
		}
		// Unlike the duration, both truce cooldowns are always overwritten from the order.
		warInstance.AttackerGroup.ForceTruceCooldown = order.OverrideAttackerForceTruceCooldown;
		warInstance.DefenderGroup.ForceTruceCooldown = order.OverrideDefenderForceTruceCooldown;
		IEventService eventService = Services.GetService<IEventService>();
		// The event is raised only after all overrides are applied, so listeners see the war in
		// its final state.
		eventService.Notify(new EventWarStarted(warInstance));
		yield break;
	}

	/// <summary>
	/// Returns silently for an invalid GUID or an unknown encounter.
	/// </summary>
	private IEnumerator DestroyEncounterProcessor(OrderDestroyEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Game.AssertNotNull(encounterRepositoryService);
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
        // Unregistering first means the repository no longer lists the encounter by the time it is
        // disposed.
        encounterRepositoryService.Unregister(encounter);
		encounter.Dispose();
		yield break;
	}

	/// <summary>
	/// A null order throws, while an invalid or unknown war GUID is logged and ends the processor.
	/// </summary>
	private IEnumerator DestroyWarInstanceProcessor(OrderDestroyWarInstance order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		if (!order.WarInstanceGUID.IsValid)
		{
			Game.LogError("Order processor failed because the provided war instance GUID #{0} is not valid.", new object[]
			{
				order.WarInstanceGUID
			});
			yield break;
		}
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance = null;
		if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
		{
			Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", new object[]
			{
				order.WarInstanceGUID
			});
			yield break;
		}
		// This is a direct cast, so a service that does not implement the control interface throws
		// InvalidCastException instead of returning null.
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = (IDiplomaticWarRepositoryControl)diplomaticWarRepositoryService;
		diplomaticWarRepositoryControl.DestroyWarInstance(warInstance, true);
		yield break;
	}

	private IEnumerator DiplomaticContractAIEvaluationProcessor(OrderDiplomaticContractAIEvaluation order)
	{
		Game.Assert(order != null);
		order.Log();
		IGameService gameService = Services.GetService<IGameService>();
		Game game = gameService.Game as Game;
		// Valid indices run from 0 to EmpiresCount - 1. With four empires, index 4 is rejected.
		if (order.EmpireWhichEvaluatesIndex < 0 || order.EmpireWhichEvaluatesIndex >= game.EmpiresCount)
		{
			Game.LogError("Invalid empire index.", new object[0]);
			yield break;
		}
		Empire empire = game.Empires[order.EmpireWhichEvaluatesIndex];
		Game.AssertNotNull(empire);
		if (!order.ContractGUID.IsValid)
		{
			Game.LogError("Contract GUID is not valid.", new object[0]);
			yield break;
		}
		IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
		Game.Assert(diplomaticContractRepositoryService != null);
		DiplomaticContract diplomaticContract;
		if (!diplomaticContractRepositoryService.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			Game.LogError("Can't retrieve the contract {0}.", new object[]
			{
				order.ContractGUID
			});
			yield break;
		}
		// The contract is evaluated through its IDiplomaticContractAIManagement interface, which
		// receives the evaluating empire and every evaluation field carried by the order.
		IDiplomaticContractAIManagement diplomaticContractAIManagement = diplomaticContract;
		diplomaticContractAIManagement.Evaluate(empire, order.OptionIndex, order.Evaluation, order.EvaluationAnnotations, order.EvaluatedTerms, order.SuggestTermsSuccess, order.SuggestedTermsEvaluation, order.SuggestedTerms);
		yield break;
	}

	private IEnumerator DiscoverCuriosityProcessor(OrderDiscoverCuriosity order)
	{
		Game.AssertNotNull(order);
		order.Log();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// The first pass marks every curiosity that resolves as in progress before any of them is
		// discovered, so each Discover call runs with the whole batch already marked.
		for (int index = 0; index < order.CuriosityGUIDs.Length; index++)
		{
			Curiosity curiosity;
			if (gameEntityRepositoryService.TryGetValue<Curiosity>(order.CuriosityGUIDs[index], out curiosity))
			{
				curiosity.MarkAsInProgress();
			}
		}
		// GUIDs that do not resolve are skipped in both passes. An exception from one Discover
		// call is logged, and the remaining curiosities are still discovered with the same empires
		// and seed.
		for (int index = 0; index < order.CuriosityGUIDs.Length; index++)
		{
			Curiosity discoveredCuriosity;
			if (gameEntityRepositoryService.TryGetValue<Curiosity>(order.CuriosityGUIDs[index], out discoveredCuriosity))
			{
				try
				{
					discoveredCuriosity.Discover(order.Empires, order.CuriositySeed);
				}
				catch (Exception ex)
				{
					Game.LogException(ex);
				}
			}
		}
		yield break;
	}

	private IEnumerator EliminateEmpireProcessor(OrderEliminateEmpire order)
	{
		// The index is only asserted here, not guarded with an early return.
		Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		// The flags are updated before the event and the callbacks run, so handlers see the empire
		// as eliminated and no longer marked.
		empire.HasBeenEliminated = true;
		empire.MarkedForElimination = false;
		eventService.Notify(new EventEmpireEliminated(empire));
		// Every empire is called, including the eliminated one itself.
		foreach (global::Empire notifiedEmpire in this.Game.Empires)
		{
			notifiedEmpire.OnEmpireEliminated(empire, false);
		}
		// Only major empires have their lobby slot, indexed by empire.Index, flagged as eliminated
		// and their pending contextual diplomacy exchanges cancelled.
		if (empire is MajorEmpire)
		{
			ISessionService sessionService = Services.GetService<ISessionService>();
			ILobbySlotProvider lobbySlotProvider = sessionService.Session as ILobbySlotProvider;
			lobbySlotProvider[empire.Index].IsEliminated = true;
			IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
			Game.AssertNotNull(contextualDiplomacyService);
			contextualDiplomacyService.CancelExchangesInvolvingEmpire(empire.Index);
		}
		yield break;
	}

	private IEnumerator EliminatePirateEmpireProcessor(OrderEliminatePirateEmpire order)
	{
		Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		// Three guards come before the work: the service must exist, the indexed empire must be
		// the same object as its pirate empire, and that empire must not already be eliminated. A
		// repeated order is therefore logged rather than eliminating twice.
		if (piratesManagementService == null)
		{
			Game.LogError("Processor failed because the IPiratesManagementService is not available.", new object[0]);
			yield break;
		}
		if (piratesManagementService.PirateEmpire != empire)
		{
			Game.LogError("Processor failed because the provided empire is not the pirate empire.", new object[0]);
			yield break;
		}
		if (piratesManagementService.PirateEmpire.HasBeenEliminated)
		{
			Game.LogError("Processor failed because the pirate empire is already eliminated.", new object[0]);
			yield break;
		}
		piratesManagementService.Eliminate();
		yield break;
	}

	/// <summary>
	/// Returns silently for an invalid GUID or an unknown encounter.
	/// </summary>
	private IEnumerator FinalizeEncounterProcessor(OrderFinalizeEncounter order)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Game.AssertNotNull(encounterRepositoryService);
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		Encounter encounter = null;
		if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
		{
			yield break;
		}
		// Escape nodes are updated only for non-simple encounters.
		if (!encounter.IsSimpleEncounter)
		{
			for (int groupIndex = 0; groupIndex < encounter.Groups.Length; groupIndex++)
			{
				EncounterGroup encounterGroup = encounter.Groups[groupIndex];
				// HasRetreated() is part of the loop condition, so a group that has not retreated
				// never has its contenders visited. In a retreated group, every garrison of every
				// contender gets its escape node updated.
				for (int contenderIndex = 0; encounterGroup.HasRetreated() && contenderIndex < encounterGroup.Contenders.Count; contenderIndex++)
				{
					EncounterContender encounterContender = encounterGroup.Contenders[contenderIndex];
					for (int garrisonIndex = 0; garrisonIndex < encounterContender.Garrisons.Length; garrisonIndex++)
					{
						encounterContender.Garrisons[garrisonIndex].UpdateEscapeNode();
					}
				}
			}
		}
		// Every encounter that resolves is marked Finished and its orbit is notified, whether or
		// not it is simple.
		encounter.SetState(EncounterState.Finished);
		encounter.Orbit.OnEncounterFinalized();
		yield break;
	}

	/// <summary>
	/// Returns silently for an invalid or unknown battle, and otherwise passes the order's end
	/// state to Finish.
	/// </summary>
	private IEnumerator FinishGroundBattleProcessor(OrderFinishGroundBattle order)
	{
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		Game.AssertNotNull(groundBattleRepositoryService);
		if (!order.GroundBattleGUID.IsValid)
		{
			yield break;
		}
		GroundBattle groundBattle = null;
		if (!groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle))
		{
			yield break;
		}
		groundBattle.Finish(order.State);
		yield break;
	}

	private IEnumerator GroundBattleReportProcessor(OrderGroundBattleReport order)
	{
		// An invalid GUID ends the processor silently, before any service lookup.
		if (!order.GroundBattleGUID.IsValid)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "The game entity repository cannot be found");
			yield break;
		}
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		Game.AssertNotNull(groundBattleRepositoryService);
		GroundBattle groundBattle;
		// The TryGetValue result is ignored, and the following assert is the only check that the
		// battle was found.
		groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
		Game.AssertNotNull(groundBattle);
		// The report is stored before any loot is paid out.
		groundBattle.SetBattleReport(order.BattleReport);
		// Empty loot skips the treasury lookup. Otherwise each resource entry becomes one transfer
		// of its amount into the attacker empire's treasury. For example, a loot entry of 25 for
		// one resource makes a single transfer of 25.
		if (order.BattleReport.AttackerLoot.Count > 0)
		{
			DepartmentOfTheTreasury attackerTreasury = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(attackerTreasury);
			foreach (KeyValuePair<StaticString, float> lootedResource in order.BattleReport.AttackerLoot)
			{
				attackerTreasury.TryTransferResources(groundBattle.AttackerEmpire, lootedResource.Key, lootedResource.Value);
			}
		}
		yield break;
	}

	/// <summary>
	/// Uses the same lookup pattern as the report processor, then sets the attacker's strategy by
	/// the name given in the order.
	/// </summary>
	private IEnumerator GroundBattleSelectAttackerStrategyProcessor(OrderGroundBattleSelectAttackerStrategy order)
	{
		if (!order.GroundBattleGUID.IsValid)
		{
			yield break;
		}
		IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		Game.AssertNotNull(groundBattleRepositoryService);
		GroundBattle groundBattle;
		groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
		Game.AssertNotNull(groundBattle);
		groundBattle.SetAttackerStrategy(order.AttackerStrategyName);
		yield break;
	}
}
