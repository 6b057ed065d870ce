/*
 * Runs one server-side ground battle between an attacking fleet and a colonized star system, from
 * troop spawning through turn-by-turn combat to capture or abort. Load subscribes to repository,
 * event and diplomacy notifications, resolves the empires, builds a six-state finite state machine
 * and posts either the restored state or the registered initial one. ComputeSpawnReport, the
 * strategy setters, ComputeBattleReport and the Post*Order methods are public entry points that
 * the registered states receive this instance for. Per-opponent manpower is kept in three parallel
 * arrays that ComputeBattleReport reduces after each turn and the next spawn report reads, so
 * losses carry over between turns. Every abort path goes through Finish, and Dispose detaches all
 * listeners, after which Update does nothing.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AI;

/// <summary>
/// The version number gates fields on load: SerializeAttributes reads the displayed empire GUID
/// only from version 2 saves, and SerializeElements reads the population and total manpower arrays
/// only from version 1 saves.
/// </summary>
[SerializationVersion(2)]
public class ServerGroundBattle : ISerializable, IDisposable
{
	/// <summary>
	/// Set once by Dispose(true) and never cleared; Update checks it so a disposed battle stops
	/// ticking its state machine.
	/// </summary>
	private bool disposed;

	public GroundBattleSpawnReport SpawnReport { get; private set; }

	public GroundBattleBattleReport BattleReport { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	public GameEntityGUID AttackerEmpireGUID { get; private set; }

	/// <summary>
	/// Taken from the fleet's DisplayedEmpire and can differ from AttackerEmpireGUID. The displayed
	/// empire is the one used for diplomacy checks, the attacker population listing and the
	/// major-empire test on the capture reward, while the actual empire is used for troop
	/// properties and elimination checks.
	/// </summary>
	public GameEntityGUID AttackerDisplayedEmpireGUID { get; private set; }

	public GameEntityGUID AttackerFleetGUID { get; private set; }

	public GameEntityGUID DefenderColonizedStarSystemGUID { get; private set; }

	/// <summary>
	/// The getter reports the running state's type, or null while the machine is unbuilt or has no
	/// current state. The setter never touches the running machine; it only stores the type so Load
	/// can post it, which is how a saved state survives a save and load round trip.
	/// </summary>
	public Type State
	{
		get
		{
			if (this.finiteStateMachine != null && this.finiteStateMachine.CurrentState != null)
			{
				return this.finiteStateMachine.CurrentState.GetType();
			}
			return null;
		}
		set
		{
			this.initialState = value;
		}
	}

	public Empire AttackerEmpire { get; private set; }

	public Empire AttackerDisplayedEmpire { get; private set; }

	public Empire DefenderEmpire { get; private set; }

	public StarSystemNode DefenderNode { get; private set; }

	/// <summary>
	/// Set by ComputeSpawnReport to the game turn of the latest spawn.
	/// </summary>
	public int CurrentTurn { get; private set; }

	/// <summary>
	/// Both selection flags are reset by every ComputeSpawnReport, so each turn accepts exactly one
	/// new strategy per side.
	/// </summary>
	public bool IsAttackerStrategySelected { get; private set; }

	public bool IsDefenderStrategySelected { get; private set; }

	public StaticString AttackerStrategyName { get; private set; }

	public StaticString DefenderStrategyName { get; private set; }

	/// <summary>
	/// Cleared as soon as a replay is either accepted or refused.
	/// </summary>
	public bool CanBeReplayed { get; private set; }

	public GroundBattleReplayStatusType AttackerReplayStatus { get; private set; }

	public GroundBattleReplayStatusType DefenderReplayStatus { get; private set; }

	/// <summary>
	/// Keys into the WarPointsRewardDefinition database. The round-won definition must exist or
	/// ComputeBattleReport returns before awarding any war points or loot; the two capture
	/// definitions are skipped silently when missing.
	/// </summary>
	private static readonly StaticString SystemCapturedWarPointsRewardDefinitionName = "SystemCapturedWithGroundBattle";

	private static readonly StaticString HomeSystemCapturedWarPointsRewardDefinitionName = "HomeSystemCapturedWithGroundBattle";

	private static readonly StaticString RoundWonWarPointsRewardDefinitionName = "GroundBattleRoundWon";

	/// <summary>
	/// Indexed by opponent with the attacker at 0 and the defender at 1, matching the order of
	/// opponentEmpires in ComputeBattleReport. Length is GroundBattle.OpponentCount. This total is
	/// reduced by each turn's losses and fed into the next spawn report.
	/// </summary>
	private float[] opponentTotalManpower;

	/// <summary>
	/// Portion of each opponent's manpower that comes from the fleet side; ComputeBattleReport
	/// takes losses from it after population manpower has absorbed its share.
	/// </summary>
	private float[] opponentFleetManpower;

	/// <summary>
	/// Portion of each opponent's manpower that comes from population; only the defender entry is
	/// ever raised by conversions and reduced by losses.
	/// </summary>
	private float[] opponentPopulationManpower;

	/// <summary>
	/// Built lazily by Load and set back to null by Dispose, so members that use it directly expect
	/// Load to have run.
	/// </summary>
	private FiniteStateMachine finiteStateMachine;

	/// <summary>
	/// State type restored from a save through the State setter; when non-null, Load posts it
	/// instead of the machine's registered initial state.
	/// </summary>
	private Type initialState;

	/// <summary>
	/// Used for deserialization; fields are filled by SerializeAttributes and SerializeElements,
	/// and the battle is not usable until Load resolves empires and builds the state machine.
	/// </summary>
	public ServerGroundBattle()
	{
	}

	/// <summary>
	/// Only GUIDs are recorded here; the empires, defender node and state machine are resolved
	/// later by Load. All three manpower arrays start at zero for every opponent.
	/// </summary>
	public ServerGroundBattle(GameEntityGUID guid, Fleet attackerFleet, ColonizedStarSystem defenderSystem, bool canBeReplayed = false)
	{
		this.GUID = guid;
		this.CanBeReplayed = canBeReplayed;
		this.AttackerDisplayedEmpireGUID = attackerFleet.DisplayedEmpire.GUID;
		this.AttackerEmpireGUID = attackerFleet.Empire.GUID;
		this.AttackerFleetGUID = attackerFleet.GUID;
		this.DefenderColonizedStarSystemGUID = defenderSystem.GUID;
		this.opponentTotalManpower = new float[GroundBattle.OpponentCount];
		this.opponentFleetManpower = new float[GroundBattle.OpponentCount];
		this.opponentPopulationManpower = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			this.opponentTotalManpower[i] = 0f;
			this.opponentFleetManpower[i] = 0f;
			this.opponentPopulationManpower[i] = 0f;
		}
	}

	/// <summary>
	/// Each SerializeAttribute call both writes the current value and returns the value to assign,
	/// so one method serves save and load. State is written from the running machine and read back
	/// into initialState.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.AttackerEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerEmpireGUID", this.AttackerEmpireGUID);
		this.AttackerFleetGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerFleetGUID", this.AttackerFleetGUID);
		this.DefenderColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("DefenderColonizedStarSystemGUID", this.DefenderColonizedStarSystemGUID);
		this.State = serializer.SerializeAttribute<Type>("InitialState", this.State);
		this.CurrentTurn = serializer.SerializeAttribute<int>("CurrentTurn", this.CurrentTurn);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Saves older than version 2 have no displayed empire GUID, so the actual attacker empire
		// stands in for it on load.
		if (versionNumber >= 2u)
		{
			this.AttackerDisplayedEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerDisplayedEmpireGUID", this.AttackerDisplayedEmpireGUID);
		}
		else
		{
			this.AttackerDisplayedEmpireGUID = this.AttackerEmpireGUID;
		}
	}

	/// <summary>
	/// Reports and manpower arrays are element data; the fleet manpower array is present in every
	/// version.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.SpawnReport = serializer.SerializeElement<GroundBattleSpawnReport>("SpawnReport", this.SpawnReport);
		this.BattleReport = serializer.SerializeElement<GroundBattleBattleReport>("BattleReport", this.BattleReport);
		this.opponentFleetManpower = serializer.SerializeElement<float>("OpponentFleetManpowers", this.opponentFleetManpower);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.opponentPopulationManpower = serializer.SerializeElement<float>("OpponentPopulationManpower", this.opponentPopulationManpower);
			this.opponentTotalManpower = serializer.SerializeElement<float>("OpponentTotalManpower", this.opponentTotalManpower);
		}
		else
		{
			// Version 0 saves carry no population or total manpower, so zeroed arrays sized by
			// OpponentCount are created to keep indexing valid.
			this.opponentPopulationManpower = new float[GroundBattle.OpponentCount];
			this.opponentTotalManpower = new float[GroundBattle.OpponentCount];
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				this.opponentPopulationManpower[i] = 0f;
				this.opponentTotalManpower[i] = 0f;
			}
		}
	}

	/// <summary>
	/// Must run once after construction or deserialization and before Update. It subscribes to
	/// entity removals, empire elimination events and the displayed attacker's diplomatic changes,
	/// resolves empires, builds the machine, posts the starting state, then aborts at once if the
	/// attacker is eliminated or the system or attacker cannot be resolved.
	/// </summary>
	public void Load()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		gameEntityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
		}
		// When the GUID no longer resolves, AttackerEmpire stays null and the check further down
		// finishes the battle with the system-not-existing reason.
		Empire attackerEmpire = null;
		if (gameEntityRepositoryService.TryGetValue<Empire>(this.AttackerEmpireGUID, out attackerEmpire))
		{
			this.AttackerEmpire = attackerEmpire;
		}
		Empire attackerDisplayedEmpire = null;
		if (gameEntityRepositoryService.TryGetValue<Empire>(this.AttackerDisplayedEmpireGUID, out attackerDisplayedEmpire))
		{
			this.AttackerDisplayedEmpire = attackerDisplayedEmpire;
			// Listening on the displayed empire means a relation change that forbids attacking the
			// system aborts the battle through
			// DepartmentOfForeignAffairs_DiplomaticRelationStateChange.
			DepartmentOfForeignAffairs departmentOfForeignAffairs = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs != null)
			{
				departmentOfForeignAffairs.DiplomaticRelationStateChange += new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
			}
		}
		if (this.finiteStateMachine == null)
		{
			this.finiteStateMachine = new FiniteStateMachine();
			// Setup is the registered initial state, used when no state was restored.
			this.finiteStateMachine.RegisterInitialState(new ServerGroundBattleState_Setup(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_WaitForStrategies(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_Report(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_WaitForNextTurn(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_Finish(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_Finished(this));
		}
		if (this.initialState != null)
		{
			// A battle saved while waiting for strategies restarts from Setup instead; the
			// strategy flags and names are not among the serialized fields, so a resumed wait
			// would have no record of earlier choices.
			if (this.initialState == typeof(ServerGroundBattleState_WaitForStrategies))
			{
				this.initialState = typeof(ServerGroundBattleState_Setup);
			}
			this.finiteStateMachine.PostStateChange(this.initialState, new object[0]);
		}
		else
		{
			this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType, new object[0]);
		}
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		// Based on the restored type, not on the running state, so a freshly created battle
		// (initialState null) is never treated as finishing.
		bool isFinishing = this.initialState == typeof(ServerGroundBattleState_Finish) || this.initialState == typeof(ServerGroundBattleState_Finished);
		// DefenderEmpire and DefenderNode are not serialized; they are taken from the system's
		// owner at load time and stay null when either lookup fails.
		if (this.AttackerEmpire != null && colonizedStarSystem != null)
		{
			this.DefenderEmpire = colonizedStarSystem.Empire;
			this.DefenderNode = colonizedStarSystem.Node;
			// Skipped for a battle restored in Finish or Finished so a saved outcome is not
			// replaced by an abort reason.
			if (this.AttackerEmpire.HasBeenEliminated && !isFinishing)
			{
				this.Finish(GroundBattleState.Aborted_AttackerEliminated);
			}
		}
		else if (!isFinishing)
		{
			this.Finish(GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore);
		}
	}

	/// <summary>
	/// Starts a turn by building a new spawn report from the persistent manpower arrays. On the
	/// first turn there is no battle report, so both previous-result arguments are null; later
	/// turns pass the last report's final manpowers and the last fought round's troop counts.
	/// Asserts that the defender system still exists.
	/// </summary>
	public void ComputeSpawnReport()
	{
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		Game.AssertNotNull(colonizedStarSystem);
		float[] previousFinalManPowers = null;
		int[][] previousFinalTroopCounts = null;
		if (this.BattleReport != null)
		{
			previousFinalManPowers = this.BattleReport.OpponentFinalManPowers;
			previousFinalTroopCounts = new int[GroundBattle.OpponentCount][];
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				previousFinalTroopCounts[i] = new int[GroundBattle.TroopTypeCount];
				for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
				{
					// RoundsCount is trimmed to the last fought round when a battle ends early, so
					// this index always reads the final counts actually reached, not an unfilled
					// trailing round.
					previousFinalTroopCounts[i][j] = this.BattleReport.Rounds[this.BattleReport.RoundsCount - 1].OpponentTroopTypeFinalCounts[i].Array[j];
				}
			}
		}
		this.SpawnReport = GroundBattleSpawnReport.Instantiate(this.AttackerEmpire, this.AttackerDisplayedEmpire, colonizedStarSystem, this.opponentTotalManpower, this.opponentFleetManpower, this.opponentPopulationManpower, previousFinalManPowers, previousFinalTroopCounts);
		// A new spawn reopens strategy selection for both sides.
		this.IsAttackerStrategySelected = false;
		this.IsDefenderStrategySelected = false;
		IGameService gameService = Services.GetService<IGameService>();
		Game.Assert(gameService != null);
		Game game = gameService.Game as Game;
		Game.Assert(game != null);
		this.CurrentTurn = game.Turn;
	}

	/// <summary>
	/// Resolves one turn of fighting into a fresh BattleReport and must run after
	/// ComputeSpawnReport, whose arrays it reads. Steps: apply both strategies to the system, check
	/// surrender, convert defender population into manpower, spawn troops by weight, bombard, fight
	/// up to RoundsCount rounds, spread losses across population and fleet manpower, set the
	/// finished flag, then add war points and pirate loot. It also writes to the persistent
	/// manpower arrays.
	/// </summary>
	public void ComputeBattleReport()
	{
		this.BattleReport = new GroundBattleBattleReport();
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		Game.AssertNotNull(colonizedStarSystem);
		IDatabase<GroundBattleStrategyDefinition> database = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(database);
		GroundBattleStrategyDefinition groundBattleStrategyDefinition;
		// A strategy name missing from the database, including one never chosen, simply adds
		// nothing. The added descriptors stay on the system until ClearDefenderColonizedStarSystem
		// removes them by type.
		if (database.TryGetValue(this.AttackerStrategyName, out groundBattleStrategyDefinition))
		{
			Game.Assert(groundBattleStrategyDefinition.Opponent == GroundBattleOpponent.Attacker);
			for (int i = 0; i < groundBattleStrategyDefinition.EffectDescriptors.Length; i++)
			{
				colonizedStarSystem.AddDescriptor(groundBattleStrategyDefinition.EffectDescriptors[i], false);
			}
		}
		if (database.TryGetValue(this.DefenderStrategyName, out groundBattleStrategyDefinition))
		{
			Game.Assert(groundBattleStrategyDefinition.Opponent == GroundBattleOpponent.Defender);
			for (int j = 0; j < groundBattleStrategyDefinition.EffectDescriptors.Length; j++)
			{
				colonizedStarSystem.AddDescriptor(groundBattleStrategyDefinition.EffectDescriptors[j], false);
			}
		}
		// Refresh makes the property reads below (surrender, round count, conversion rates, damage
		// ranges) include the strategy descriptors just added.
		colonizedStarSystem.Refresh(false);
		// Any positive surrender value counts as surrender.
		this.BattleReport.DefenderSurrendered = (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleDefenderSurrender) > 0f);
		// Lists every population of the displayed attacker empire for the report; nothing below
		// reads this list back.
		DepartmentOfTheInterior departmentOfTheInterior = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfTheInterior>();
		Dictionary<StaticString, Population>.Enumerator enumerator = departmentOfTheInterior.PopulationsByAffinity.GetEnumerator();
		while (enumerator.MoveNext())
		{
			KeyValuePair<StaticString, Population> populationByAffinity = enumerator.Current;
			Population population = populationByAffinity.Value;
			// The affinity key is the mapping name with "Mapping" removed, e.g. "FooMapping"
			// becomes "Foo".
			StaticString affinity = population.PopulationDefinition.AffinityMapping.Name.ToString().Replace("Mapping", string.Empty);
			this.BattleReport.AttackerPopulations.Add(new GroundBattleBattleReportPopulationCount
			{
				Affinity = affinity,
				Count = population.Count
			});
		}
		int destroyedImprovementCount = 0;
		int destroyedPopulationCount = 0;
		int remainingPopulationCount = 0;
		// Only non-invincible defender populations enter the report and the pool that conversions
		// and destruction draw from. TransferPopulation always takes from the front of
		// availablePopulations, so the order returned by GetPopulationsSortedByCount decides which
		// affinity is consumed first.
		List<Population> populationsSortedByCount = Population.GetPopulationsSortedByCount(colonizedStarSystem);
		List<GroundBattleBattleReportPopulationCount> availablePopulations = new List<GroundBattleBattleReportPopulationCount>();
		for (int k = 0; k < populationsSortedByCount.Count; k++)
		{
			Population defenderPopulation = populationsSortedByCount[k];
			if (!defenderPopulation.PopulationDefinition.IsInvincible)
			{
				GroundBattleBattleReportPopulationCount item = new GroundBattleBattleReportPopulationCount
				{
					Affinity = defenderPopulation.PopulationDefinition.AffinityMapping.Name.ToString().Replace("Mapping", string.Empty),
					Count = defenderPopulation.Count
				};
				this.BattleReport.DefenderPopulations.Add(item);
				availablePopulations.Add(item);
				// remainingPopulationCount equals the total of availablePopulations and is kept in
				// step with every transfer, which is what lets later steps cap their counts by it.
				remainingPopulationCount += defenderPopulation.Count;
			}
		}
		// Shared candidate list for bombardment and per-round destruction; a picked improvement is
		// removed so it cannot be destroyed twice in one turn.
		List<ColonizedStarSystem.ImprovementWithProductionCost> destructibleImprovementsOnSystem = colonizedStarSystem.GetDestructibleImprovementsOnSystem();
		string[] opponentNames = Enum.GetNames(typeof(GroundBattleOpponent));
		string[] troopTypeNames = Enum.GetNames(typeof(GroundBattleTroopType));
		// opponentNames[i] is formatted into property names for the empire at opponentEmpires[i],
		// so both must keep the attacker-then-defender order that attackerIndex and defenderIndex
		// also assume.
		Empire[] opponentEmpires = new Empire[]
		{
			this.AttackerEmpire,
			this.DefenderEmpire
		};
		int attackerIndex = 0;
		int defenderIndex = 1;
		// At least one round even when the property is zero or negative; the cast truncates, so
		// 3.7 gives 3 rounds and 0.4 gives 1.
		this.BattleReport.RoundsCount = Math.Max(1, (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleRoundCountPerTurn));
		this.BattleReport.OpponentInitManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentTotalManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentManPowerLimits = new float[opponentNames.Length];
		this.BattleReport.OpponentInitFleetManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentInitPopulationManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
		this.BattleReport.OpponentTroopTypeBombardmentCasualties = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
		this.BattleReport.OpponentFinalManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentFinalFleetManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentFinalPopulationManPowers = new float[opponentNames.Length];
		this.BattleReport.Rounds = new GroundBattleBattleReportRound[this.BattleReport.RoundsCount];
		for (int l = 0; l < this.BattleReport.RoundsCount; l++)
		{
			this.BattleReport.Rounds[l] = new GroundBattleBattleReportRound();
		}
		Cyrotor.WeakReference<IGameService> serviceWeakRef = Services.GetServiceWeakRef<IGameService>();
		Game game = (Game)serviceWeakRef.Target.Game;
		// All random draws in this method come from this one generator seeded by galaxy seed plus
		// turn, so recomputing on the same turn repeats the same outcome. Adding, removing or
		// reordering any draw shifts every later result.
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)game.Galaxy.Seed + game.Turn);
		float permanentConversionManpower = 0f;
		float temporaryConversionManpower = 0f;
		for (int i = 0; i < opponentNames.Length; i++)
		{
			this.BattleReport.OpponentTotalManPowers[i] = this.SpawnReport.OpponentTotalManPowers[i];
			// The per-turn limit is the empire's own maximum plus a system bonus property named
			// for this opponent.
			this.BattleReport.OpponentManPowerLimits[i] = opponentEmpires[i].GetPropertyValue(SimulationProperties.Empire.MaximumManpowerPerGroundBattleTurn);
			this.BattleReport.OpponentManPowerLimits[i] += colonizedStarSystem.GetPropertyValue(string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, opponentNames[i]));
			this.BattleReport.OpponentInitPopulationManPowers[i] = this.opponentPopulationManpower[i];
			this.BattleReport.OpponentTroopTypeInitCounts[i].Array = new int[troopTypeNames.Length];
			for (int j = 0; j < troopTypeNames.Length; j++)
			{
				// Copied from the spawn report; in the non-surrender branch these counts are
				// overwritten by the weight-based spawn below.
				this.BattleReport.OpponentTroopTypeInitCounts[i].Array[j] = this.SpawnReport.OpponentTroopTypeInitCounts[i][j];
			}
		}
		// A surrender skips all fighting: manpower is taken straight from the spawn report without
		// the per-turn limit, final equals initial, and a single round is recorded with unchanged
		// troop counts, zero bombardment casualties and zero damage. Conversion manpower stays
		// zero. IsFinished set here is reassigned later from GetStateFromReport.
		if (this.BattleReport.DefenderSurrendered)
		{
			for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
			{
				this.BattleReport.OpponentInitManPowers[opponentIndex] = this.SpawnReport.OpponentInitManPowers[opponentIndex];
				this.BattleReport.OpponentFinalManPowers[opponentIndex] = this.BattleReport.OpponentInitManPowers[opponentIndex];
			}
			this.BattleReport.RoundsCount = 1;
			this.BattleReport.Rounds = new GroundBattleBattleReportRound[1];
			this.BattleReport.Rounds[0] = new GroundBattleBattleReportRound();
			this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
			this.BattleReport.Rounds[0].OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
			this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[opponentNames.Length];
			for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
			{
				this.BattleReport.OpponentTroopTypeBombardmentCasualties[opponentIndex].Array = new int[troopTypeNames.Length];
				this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[opponentIndex].Array = new int[troopTypeNames.Length];
				this.BattleReport.Rounds[0].OpponentTroopTypeFinalCounts[opponentIndex].Array = new int[troopTypeNames.Length];
				this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages[opponentIndex].Array = new GroundBattleBattleReportUnitDamages[troopTypeNames.Length];
				for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
				{
					this.BattleReport.OpponentTroopTypeBombardmentCasualties[opponentIndex].Array[troopTypeIndex] = 0;
					this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] = this.BattleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex];
					this.BattleReport.Rounds[0].OpponentTroopTypeFinalCounts[opponentIndex].Array[troopTypeIndex] = this.BattleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex];
					this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages[opponentIndex].Array[troopTypeIndex].Array = new float[troopTypeNames.Length];
					for (int targetTroopTypeIndex = 0; targetTroopTypeIndex < troopTypeNames.Length; targetTroopTypeIndex++)
					{
						this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages[opponentIndex].Array[troopTypeIndex].Array[targetTroopTypeIndex] = 0f;
					}
				}
			}
			this.BattleReport.IsFinished = true;
		}
		else
		{
			for (int opponentIndex = 0; opponentIndex < GroundBattle.OpponentCount; opponentIndex++)
			{
				// Only up to the per-turn limit fights; e.g. total 500 with limit 200 puts 200
				// into this turn.
				this.BattleReport.OpponentInitManPowers[opponentIndex] = Math.Min(this.BattleReport.OpponentTotalManPowers[opponentIndex], this.BattleReport.OpponentManPowerLimits[opponentIndex]);
			}
			// Permanent conversion turns population into defender manpower, capped by the
			// populations still available; e.g. a count property of 3 with 2 populations left and
			// rate 10 converts 2 populations for 20 manpower, added to the fighting, population
			// and persistent totals.
			float permanentConversionRate = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerPermanentConversionRate);
			int permanentConversionCount = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationPermanentConversionCount);
			permanentConversionCount = Mathf.Min(permanentConversionCount, remainingPopulationCount);
			permanentConversionManpower = permanentConversionCount * permanentConversionRate;
			this.BattleReport.OpponentInitManPowers[defenderIndex] += permanentConversionManpower;
			this.BattleReport.OpponentInitPopulationManPowers[defenderIndex] += permanentConversionManpower;
			this.opponentTotalManpower[defenderIndex] += permanentConversionManpower;
			this.TransferPopulation(ref availablePopulations, ref this.BattleReport.PermanentlyConvertedPopulations, permanentConversionCount);
			remainingPopulationCount -= permanentConversionCount;
			// Temporary conversion draws only from what permanent conversion left. Its manpower is
			// removed again after the rounds if the defender's survivors cover it; otherwise those
			// populations are moved to the permanent list.
			float temporaryConversionRate = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerTemporaryConversionRate);
			int temporaryConversionCount = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationTemporaryConversionCount);
			temporaryConversionCount = Mathf.Min(temporaryConversionCount, remainingPopulationCount);
			temporaryConversionManpower = temporaryConversionCount * temporaryConversionRate;
			this.BattleReport.OpponentInitManPowers[defenderIndex] += temporaryConversionManpower;
			this.BattleReport.OpponentInitPopulationManPowers[defenderIndex] += temporaryConversionManpower;
			this.opponentTotalManpower[defenderIndex] += temporaryConversionManpower;
			this.TransferPopulation(ref availablePopulations, ref this.BattleReport.TemporaryConvertedPopulations, temporaryConversionCount);
			remainingPopulationCount -= temporaryConversionCount;
			// Each troop type gets the opponent's fighting manpower in proportion to its spawn
			// weight, divided by its manpower cost and floored; e.g. 100 manpower with weights 1
			// and 3 (total 4) gives 25 and 75, and at cost 10 that is 2 and 7 troops.
			for (int opponentIndex = 0; opponentIndex < GroundBattle.OpponentCount; opponentIndex++)
			{
				for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
				{
					string troopTypeName = troopTypeNames[troopTypeIndex];
					float troopTypeWeightRatio = this.SpawnReport.OpponentTroopTypeWeights[opponentIndex][troopTypeIndex] / this.SpawnReport.OpponentTroopTypeTotalWeight[opponentIndex];
					float troopTypeManpower = this.BattleReport.OpponentInitManPowers[opponentIndex] * troopTypeWeightRatio;
					float manpowerCost = this.GetEmpireTroopTypePropertyValue(opponentEmpires[opponentIndex], SimulationProperties.Empire.TroopTypeManpowerCost, troopTypeName);
					this.BattleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] = Mathf.FloorToInt(troopTypeManpower / manpowerCost);
				}
			}
			// Bombardment hits both sides. Each troop type takes one random damage draw between
			// the system's min and max for that opponent, divided by the type's max health times
			// the opponent's health multiplier and floored, capped at the troops present; e.g. 45
			// damage against 20 health gives 2 casualties.
			for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
			{
				string opponentName = opponentNames[opponentIndex];
				Empire empire = opponentEmpires[opponentIndex];
				float maxHealthMultiplier = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleOpponentTroopsMaxHealthMultiplier, opponentName);
				this.BattleReport.OpponentTroopTypeBombardmentCasualties[opponentIndex].Array = new int[troopTypeNames.Length];
				for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
				{
					string troopTypeName = troopTypeNames[troopTypeIndex];
					float maxHealth = this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeMaxHealth, troopTypeName);
					maxHealth *= maxHealthMultiplier;
					float minDamages = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMin, opponentName);
					float maxDamages = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMax, opponentName);
					float damages = this.RandomRange(minDamages, maxDamages, random);
					int casualties = Mathf.FloorToInt(damages / maxHealth);
					int initCount = this.BattleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex];
					this.BattleReport.OpponentTroopTypeBombardmentCasualties[opponentIndex].Array[troopTypeIndex] = Mathf.Min(casualties, initCount);
				}
			}
			// Chance starts from the system property and rises with each attacker troop by that
			// type's bonus. At most one improvement falls to bombardment.
			float improvementDestructionProbability = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentImprovementDestructionProbability);
			for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
			{
				string troopTypeName = troopTypeNames[troopTypeIndex];
				int troopCount = this.BattleReport.OpponentTroopTypeInitCounts[attackerIndex].Array[troopTypeIndex];
				improvementDestructionProbability += troopCount * this.GetEmpireTroopTypePropertyValue(opponentEmpires[attackerIndex], SimulationProperties.Empire.TroopTypeImprovementDestructionProbabilityBonus, troopTypeName);
			}
			// The random value is drawn before the candidate count is checked, so a draw is
			// consumed even when nothing can be destroyed, which keeps the sequence of later draws
			// the same.
			if (this.RandomRange(0f, 1f, random) <= improvementDestructionProbability && destructibleImprovementsOnSystem.Count > 0)
			{
				// Picks uniformly from the remaining candidates and removes the pick so later
				// rounds cannot choose it again.
				ColonizedStarSystem.ImprovementWithProductionCost destroyedImprovement = destructibleImprovementsOnSystem[random.Next(0, destructibleImprovementsOnSystem.Count)];
				destructibleImprovementsOnSystem.Remove(destroyedImprovement);
				this.BattleReport.BombardmentDestroyedImprovementGUID = destroyedImprovement.Improvement.GUID;
				if (destroyedImprovement.Improvement is StarSystemImprovement)
				{
					this.BattleReport.BombardmentDestroyedImprovementName = (destroyedImprovement.Improvement as StarSystemImprovement).StarSystemImprovementDefinition.Name;
				}
				else if (destroyedImprovement.Improvement is PlanetImprovement)
				{
					this.BattleReport.BombardmentDestroyedImprovementName = (destroyedImprovement.Improvement as PlanetImprovement).PlanetImprovementDefinition.Name;
				}
				destroyedImprovementCount++;
			}
			// Bombardment destroys at most one population; with none left the count is 0 and
			// TransferPopulation moves nothing.
			float populationDestructionProbability = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentPopulationDestructionProbability);
			for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
			{
				string troopTypeName = troopTypeNames[troopTypeIndex];
				int troopCount = this.BattleReport.OpponentTroopTypeInitCounts[attackerIndex].Array[troopTypeIndex];
				populationDestructionProbability += troopCount * this.GetEmpireTroopTypePropertyValue(opponentEmpires[attackerIndex], SimulationProperties.Empire.TroopTypePopulationDestructionProbabilityBonus, troopTypeName);
			}
			if (this.RandomRange(0f, 1f, random) <= populationDestructionProbability)
			{
				int destroyedPopulations = Mathf.Min(1, remainingPopulationCount);
				this.TransferPopulation(ref availablePopulations, ref this.BattleReport.BombardmentDestroyedPopulations, destroyedPopulations);
				destroyedPopulationCount += destroyedPopulations;
				remainingPopulationCount -= destroyedPopulations;
			}
			// Cumulative destruction counts are written to the system and refreshed before the
			// rounds, so round-time property reads can reflect them.
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedImprovementCount, (float)destroyedImprovementCount);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedPopulationCount, (float)destroyedPopulationCount);
			colonizedStarSystem.Refresh(false);
			// Round 0 starts from the spawned troops minus bombardment casualties.
			this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
			for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
			{
				this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[opponentIndex].Array = new int[troopTypeNames.Length];
				for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
				{
					this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] = this.BattleReport.OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] - this.BattleReport.OpponentTroopTypeBombardmentCasualties[opponentIndex].Array[troopTypeIndex];
				}
			}
			// In each round every troop type of each side hits every troop type of the other side:
			// troop count times a random value between the type's min and max damage, times its
			// multiplier against the target type. Hits are summed per target type in
			// receivedDamages; with T troop types and two sides that is 2·T·T random draws per
			// round.
			for (int round = 0; round < this.BattleReport.RoundsCount; round++)
			{
				this.BattleReport.Rounds[round].OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[opponentNames.Length];
				float[][] receivedDamages = new float[opponentNames.Length][];
				for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
				{
					Empire empire = opponentEmpires[opponentIndex];
					this.BattleReport.Rounds[round].OpponentTroopTypeInflictedDamages[opponentIndex].Array = new GroundBattleBattleReportUnitDamages[troopTypeNames.Length];
					for (int targetIndex = 0; targetIndex < opponentNames.Length; targetIndex++)
					{
						if (targetIndex != opponentIndex)
						{
							// Allocated on first use so a side that is never targeted keeps a null
							// entry.
							if (receivedDamages[targetIndex] == null)
							{
								receivedDamages[targetIndex] = new float[troopTypeNames.Length];
							}
							for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
							{
								this.BattleReport.Rounds[round].OpponentTroopTypeInflictedDamages[opponentIndex].Array[troopTypeIndex].Array = new float[troopTypeNames.Length];
								for (int targetTroopTypeIndex = 0; targetTroopTypeIndex < troopTypeNames.Length; targetTroopTypeIndex++)
								{
									string troopType1Name = troopTypeNames[troopTypeIndex];
									string troopType2Name = troopTypeNames[targetTroopTypeIndex];
									float minDamages = this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeMinDamages, troopType1Name);
									float maxDamages = this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeMaxDamages, troopType1Name);
									float randomRange = this.RandomRange(minDamages, maxDamages, random);
									float inflictedDamages = this.BattleReport.Rounds[round].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] * randomRange;
									inflictedDamages *= this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, troopType1Name, troopType2Name);
									this.BattleReport.Rounds[round].OpponentTroopTypeInflictedDamages[opponentIndex].Array[troopTypeIndex].Array[targetTroopTypeIndex] = inflictedDamages;
									receivedDamages[targetIndex][targetTroopTypeIndex] += inflictedDamages;
								}
							}
						}
					}
				}
				// The next round's starting counts are allocated here and filled from this round's
				// survivors below.
				this.BattleReport.Rounds[round].OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
				if (round < this.BattleReport.RoundsCount - 1)
				{
					this.BattleReport.Rounds[round + 1].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
				}
				for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
				{
					string opponentName = opponentNames[opponentIndex];
					Empire empire = opponentEmpires[opponentIndex];
					float maxHealthMultiplier = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleOpponentTroopsMaxHealthMultiplier, opponentName);
					// Rebuilt from zero each round as survivors times manpower cost, so after the
					// loop it holds the last fought round's value; e.g. 3 survivors at cost 10
					// plus 1 at cost 25 gives 55.
					this.BattleReport.OpponentFinalManPowers[opponentIndex] = 0f;
					this.BattleReport.Rounds[round].OpponentTroopTypeFinalCounts[opponentIndex].Array = new int[troopTypeNames.Length];
					if (round < this.BattleReport.RoundsCount - 1)
					{
						this.BattleReport.Rounds[round + 1].OpponentTroopTypeInitCounts[opponentIndex].Array = new int[troopTypeNames.Length];
					}
					for (int troopTypeIndex = 0; troopTypeIndex < troopTypeNames.Length; troopTypeIndex++)
					{
						string troopTypeName = troopTypeNames[troopTypeIndex];
						float maxHealth = this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeMaxHealth, troopTypeName);
						maxHealth *= maxHealthMultiplier;
						// Casualties are total received damage over effective max health, floored;
						// survivors never drop below zero.
						int casualties = Mathf.FloorToInt(receivedDamages[opponentIndex][troopTypeIndex] / maxHealth);
						this.BattleReport.Rounds[round].OpponentTroopTypeFinalCounts[opponentIndex].Array[troopTypeIndex] = Mathf.Max(0, this.BattleReport.Rounds[round].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] - casualties);
						float manpowerCost = this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeManpowerCost, troopTypeName);
						this.BattleReport.OpponentFinalManPowers[opponentIndex] += this.BattleReport.Rounds[round].OpponentTroopTypeFinalCounts[opponentIndex].Array[troopTypeIndex] * manpowerCost;
						if (round < this.BattleReport.RoundsCount - 1)
						{
							this.BattleReport.Rounds[round + 1].OpponentTroopTypeInitCounts[opponentIndex].Array[troopTypeIndex] = this.BattleReport.Rounds[round].OpponentTroopTypeFinalCounts[opponentIndex].Array[troopTypeIndex];
						}
					}
				}
				// Each round can also destroy one improvement and one population, using
				// round-specific probabilities and recording the result on that round.
				float roundImprovementDestructionProbability = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleRoundImprovementDestructionProbability);
				if (this.RandomRange(0f, 1f, random) <= roundImprovementDestructionProbability && destructibleImprovementsOnSystem.Count > 0)
				{
					ColonizedStarSystem.ImprovementWithProductionCost roundDestroyedImprovement = destructibleImprovementsOnSystem[random.Next(0, destructibleImprovementsOnSystem.Count)];
					destructibleImprovementsOnSystem.Remove(roundDestroyedImprovement);
					this.BattleReport.Rounds[round].DestroyedImprovementGUID = roundDestroyedImprovement.Improvement.GUID;
					if (roundDestroyedImprovement.Improvement is StarSystemImprovement)
					{
						this.BattleReport.Rounds[round].DestroyedImprovementName = (roundDestroyedImprovement.Improvement as StarSystemImprovement).StarSystemImprovementDefinition.Name;
					}
					else if (roundDestroyedImprovement.Improvement is PlanetImprovement)
					{
						this.BattleReport.Rounds[round].DestroyedImprovementName = (roundDestroyedImprovement.Improvement as PlanetImprovement).PlanetImprovementDefinition.Name;
					}
					destroyedImprovementCount++;
				}
				float roundPopulationDestructionProbability = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleRoundPopulationDestructionProbability);
				if (this.RandomRange(0f, 1f, random) <= roundPopulationDestructionProbability)
				{
					int roundDestroyedPopulations = Mathf.Min(1, remainingPopulationCount);
					this.TransferPopulation(ref availablePopulations, ref this.BattleReport.Rounds[round].DestroyedPopulations, roundDestroyedPopulations);
					destroyedPopulationCount += roundDestroyedPopulations;
					remainingPopulationCount -= roundDestroyedPopulations;
				}
				// The written counts are cumulative over bombardment and all rounds so far.
				colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedImprovementCount, (float)destroyedImprovementCount);
				colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedPopulationCount, (float)destroyedPopulationCount);
				colonizedStarSystem.Refresh(false);
				// The fight stops once either side has no manpower left. Rounds keeps its original
				// length, and entries past the trimmed RoundsCount stay unfilled, so readers must
				// go by RoundsCount.
				if (this.BattleReport.DefenderSurrendered || this.BattleReport.OpponentFinalManPowers[0] <= 0f || this.BattleReport.OpponentFinalManPowers[1] <= 0f)
				{
					this.BattleReport.RoundsCount = round + 1;
					break;
				}
			}
		}
		// Losses are spread per opponent. For the defender, if survivors cover the temporary
		// conversion, it is taken off the survivors and counted as lost; then losses come from
		// population manpower first and the rest from fleet manpower. Example: init 120, final 50,
		// temporary 20, population 30, fleet 40: lost 70 becomes 90 and final 30, population drops
		// to 0 leaving 60, fleet drops from 40 to 0, total falls by 90.
		for (int opponentIndex = 0; opponentIndex < opponentNames.Length; opponentIndex++)
		{
			float initManPower = this.BattleReport.OpponentInitManPowers[opponentIndex];
			float finalManPower = this.BattleReport.OpponentFinalManPowers[opponentIndex];
			float lostManPower = initManPower - finalManPower;
			if (opponentIndex == defenderIndex)
			{
				if (finalManPower >= temporaryConversionManpower)
				{
					this.BattleReport.OpponentFinalManPowers[opponentIndex] -= temporaryConversionManpower;
					lostManPower += temporaryConversionManpower;
				}
				else
				{
					// When survivors cannot cover the temporary manpower, the temporarily
					// converted populations are kept as permanent conversions instead.
					this.BattleReport.PermanentlyConvertedPopulations.AddRange(this.BattleReport.TemporaryConvertedPopulations);
					this.BattleReport.TemporaryConvertedPopulations.Clear();
				}
				float lostPopulationManPower = Math.Min(this.BattleReport.OpponentInitPopulationManPowers[defenderIndex], lostManPower);
				this.BattleReport.OpponentFinalPopulationManPowers[defenderIndex] = this.BattleReport.OpponentInitPopulationManPowers[defenderIndex] - lostPopulationManPower;
				lostManPower -= lostPopulationManPower;
			}
			// The attacker's OpponentFinalPopulationManPowers entry is never written, so its
			// persistent population manpower becomes 0 here.
			this.opponentPopulationManpower[opponentIndex] = this.BattleReport.OpponentFinalPopulationManPowers[opponentIndex];
			this.BattleReport.OpponentInitFleetManPowers[opponentIndex] = this.opponentFleetManpower[opponentIndex];
			// Fleet losses are capped at the fleet's own manpower, so the fleet side never goes
			// negative.
			float lostFleetManPower = Math.Min(this.BattleReport.OpponentInitFleetManPowers[opponentIndex], lostManPower);
			this.BattleReport.OpponentFinalFleetManPowers[opponentIndex] = this.BattleReport.OpponentInitFleetManPowers[opponentIndex] - lostFleetManPower;
			this.opponentFleetManpower[opponentIndex] = this.BattleReport.OpponentFinalFleetManPowers[opponentIndex];
			// Uses final manpower after the temporary deduction above, so the persistent total
			// also loses the temporary conversion.
			this.opponentTotalManpower[opponentIndex] -= this.BattleReport.OpponentInitManPowers[opponentIndex] - this.BattleReport.OpponentFinalManPowers[opponentIndex];
			this.BattleReport.OpponentTotalManPowers[opponentIndex] = this.opponentTotalManpower[opponentIndex];
		}
		GroundBattleState stateFromReport = this.BattleReport.GetStateFromReport();
		// Any state other than Ongoing marks the report finished, including the surrender case.
		this.BattleReport.IsFinished = (stateFromReport != GroundBattleState.Ongoing);
		IDatabase<WarPointsRewardDefinition> warPointsRewardDatabase = Databases.GetDatabase<WarPointsRewardDefinition>(false);
		WarPointsRewardDefinition roundWonDefinition = null;
		// Without the round-won definition no war points or loot are awarded, although the report
		// itself is already complete.
		if (!warPointsRewardDatabase.TryGetValue(ServerGroundBattle.RoundWonWarPointsRewardDefinitionName, out roundWonDefinition))
		{
			Game.LogError("Could not retrieve WarPointsRewardDefinition '{0}'", new object[]
			{
				ServerGroundBattle.RoundWonWarPointsRewardDefinitionName
			});
			return;
		}
		// Minor, major and decisive victories pass RoundVictoryStatus 1, 2 and 3 to the
		// definition; any other result adds nothing. Both sides are scored independently.
		switch (this.BattleReport.GetOpponentResult(GroundBattleOpponent.Attacker))
		{
		case GroundBattleResult.MinorVictory:
			this.BattleReport.AttackerWarPointReward += roundWonDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				1
			});
			break;
		case GroundBattleResult.MajorVictory:
			this.BattleReport.AttackerWarPointReward += roundWonDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				2
			});
			break;
		case GroundBattleResult.DecisiveVictory:
			this.BattleReport.AttackerWarPointReward += roundWonDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				3
			});
			break;
		}
		switch (this.BattleReport.GetOpponentResult(GroundBattleOpponent.Defender))
		{
		case GroundBattleResult.MinorVictory:
			this.BattleReport.DefenderWarPointReward += roundWonDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				1
			});
			break;
		case GroundBattleResult.MajorVictory:
			this.BattleReport.DefenderWarPointReward += roundWonDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				2
			});
			break;
		case GroundBattleResult.DecisiveVictory:
			this.BattleReport.DefenderWarPointReward += roundWonDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				3
			});
			break;
		}
		if (stateFromReport == GroundBattleState.AttackerVictory)
		{
			// Capture war points apply only between two major empires, using the home-system
			// definition when the system is its current owner's home; negative computed values are
			// raised to 0.
			if (this.AttackerDisplayedEmpire is MajorEmpire && this.DefenderEmpire is MajorEmpire)
			{
				StaticString name = (!colonizedStarSystem.IsHomeSystemOfCurrentOwner) ? ServerGroundBattle.SystemCapturedWarPointsRewardDefinitionName : ServerGroundBattle.HomeSystemCapturedWarPointsRewardDefinitionName;
				WarPointsRewardDefinition systemCapturedDefinition = null;
				if (warPointsRewardDatabase.TryGetValue(name, out systemCapturedDefinition))
				{
					this.BattleReport.AttackerWarPointReward += Math.Max(0f, systemCapturedDefinition.ComputeValue(new object[]
					{
						"ColonizedStarSystem",
						colonizedStarSystem.SimulationObject
					}));
				}
			}
			// Capturing a pirate lair sets the attacker's loot from the pirate power level's drop
			// list, replacing any previous value; without a drop list no loot is set.
			if (colonizedStarSystem is PirateLair)
			{
				IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
				Game.AssertNotNull(piratesManagementService);
				Game.AssertNotNull(piratesManagementService.PowerLevel);
				if (piratesManagementService.PowerLevel.Droplist != null)
				{
					Dictionary<StaticString, float> loot = piratesManagementService.PowerLevel.Droplist.GetLoot((PirateLair)colonizedStarSystem, this.AttackerEmpire);
					this.BattleReport.AttackerLoot = loot;
				}
			}
		}
	}

	/// <summary>
	/// Undoes what ComputeBattleReport left on the system: destroyed counts back to 0, both
	/// strategy descriptor types removed, then a refresh. Does nothing when the system no longer
	/// exists.
	/// </summary>
	public void ClearDefenderColonizedStarSystem()
	{
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedImprovementCount, 0f);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedPopulationCount, 0f);
			colonizedStarSystem.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
			colonizedStarSystem.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
			colonizedStarSystem.Refresh(false);
		}
	}

	/// <summary>
	/// Logs then delegates to Dispose(true), which does its work only the first time.
	/// </summary>
	public void Dispose()
	{
		Diagnostics.Log("Disposing #{0} ServerGroundBattle", new object[]
		{
			this.GUID
		});
		this.Dispose(true);
	}

	/// <summary>
	/// True only in the Finished state, not while still in Finish.
	/// </summary>
	public bool IsFinished()
	{
		return this.finiteStateMachine.CurrentState != null && this.finiteStateMachine.CurrentState.GetType() == typeof(ServerGroundBattleState_Finished);
	}

	public void StandBy()
	{
		// Goes through Finish, so it is ignored once the battle is already finishing or finished.
		this.Finish(GroundBattleState.Standy);
	}

	/// <summary>
	/// While unfinished this does nothing and returns false; otherwise the battle is unregistered
	/// from the repository before being disposed.
	/// </summary>
	public bool RemoveIfFinished()
	{
		if (!this.IsFinished())
		{
			return false;
		}
		IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
		Game.AssertNotNull(serverGroundBattleRepositoryService);
		serverGroundBattleRepositoryService.Unregister(this);
		this.Dispose();
		return true;
	}

	/// <summary>
	/// Orders go out through the player controller with id "server". With catchError a ticket
	/// callback logs any response other than Processed; without it the order is posted with no
	/// callback.
	/// </summary>
	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, bool catchError = true)
	{
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		if (catchError)
		{
			Ticket ticket;
			playerControllerById.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderTicketRaised));
		}
		else
		{
			playerControllerById.PostOrder(order);
		}
	}

	/// <summary>
	/// Sends the current BattleReport under this battle's GUID, so ComputeBattleReport must have
	/// run first.
	/// </summary>
	public void PostReportOrder()
	{
		OrderGroundBattleReport order = new OrderGroundBattleReport(this.GUID, this.BattleReport);
		this.PostOrder(order, true);
	}

	/// <summary>
	/// Sends the current SpawnReport under this battle's GUID, so ComputeSpawnReport must have run
	/// first.
	/// </summary>
	public void PostSetupOrder()
	{
		OrderGroundBattleSetup order = new OrderGroundBattleSetup(this.GUID, this.SpawnReport);
		this.PostOrder(order, true);
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	/// <summary>
	/// Accepts only the first attacker choice per spawn and refuses once the battle is Finished;
	/// returns whether the name was stored.
	/// </summary>
	public bool SetAttackerStrategy(StaticString attackerStrategyName)
	{
		if (!this.IsFinished() && !this.IsAttackerStrategySelected)
		{
			this.IsAttackerStrategySelected = true;
			this.AttackerStrategyName = attackerStrategyName;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Accepts only the first defender choice per spawn and refuses once the battle is Finished;
	/// returns whether the name was stored.
	/// </summary>
	public bool SetDefenderStrategy(StaticString defenderStrategyName)
	{
		if (!this.IsFinished() && !this.IsDefenderStrategySelected)
		{
			this.IsDefenderStrategySelected = true;
			this.DefenderStrategyName = defenderStrategyName;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Records one side's answer to a replay. The index is matched against the attacker first, then
	/// the defender; any other empire is logged and ignored. Repeating the current status is a
	/// no-op and Wanted can never be changed. Setting Wanted posts a replay order with false as its
	/// last argument at once; otherwise an order with true is posted only when both sides have
	/// Refused.
	/// </summary>
	public void SetReplayStatus(int empireIndex, GroundBattleReplayStatusType status)
	{
		GroundBattleReplayStatusType currentStatus;
		if (empireIndex == this.AttackerEmpire.Index)
		{
			currentStatus = this.AttackerReplayStatus;
		}
		else
		{
			if (empireIndex != this.DefenderEmpire.Index)
			{
				Diagnostics.LogError("Empire {0} is not involed in ground battle {1}", new object[]
				{
					empireIndex,
					this.GUID
				});
				return;
			}
			currentStatus = this.DefenderReplayStatus;
		}
		if (currentStatus == status)
		{
			return;
		}
		if (currentStatus == GroundBattleReplayStatusType.Wanted)
		{
			Diagnostics.LogError("Replay status for empire {0} cannot be changed for ground battle {1}", new object[]
			{
				empireIndex,
				this.GUID
			});
			return;
		}
		if (empireIndex == this.AttackerEmpire.Index)
		{
			this.AttackerReplayStatus = status;
		}
		else if (empireIndex == this.DefenderEmpire.Index)
		{
			this.DefenderReplayStatus = status;
		}
		if (status == GroundBattleReplayStatusType.Wanted)
		{
			OrderReplayGroundBattle order = new OrderReplayGroundBattle(this.GUID, empireIndex, false);
			this.AttackerEmpire.PlayerControllers.Server.PostOrder(order);
			return;
		}
		if (this.AttackerReplayStatus == GroundBattleReplayStatusType.Refused && this.DefenderReplayStatus == GroundBattleReplayStatusType.Refused)
		{
			OrderReplayGroundBattle refusedOrder = new OrderReplayGroundBattle(this.GUID, empireIndex, true);
			this.AttackerEmpire.PlayerControllers.Server.PostOrder(refusedOrder);
		}
	}

	/// <summary>
	/// Ticks the state machine only while not disposed and after Load has built it.
	/// </summary>
	public void Update()
	{
		if (this.disposed)
		{
			return;
		}
		if (this.finiteStateMachine != null)
		{
			this.finiteStateMachine.Update();
			return;
		}
	}

	/// <summary>
	/// Collects invasion-effect descriptor names from both chosen strategies, sorted by each
	/// effect's own Opponent field rather than by which side chose the strategy, and posts the
	/// capture order through the defender empire's server controller. If the system is gone, only
	/// an error is logged.
	/// </summary>
	public void OnAttackerVictory()
	{
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		if (colonizedStarSystem != null)
		{
			List<StaticString> attackerDescriptorNames = new List<StaticString>();
			List<StaticString> defenderDescriptorNames = new List<StaticString>();
			IDatabase<GroundBattleStrategyDefinition> database = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
			Game.AssertNotNull(database);
			StaticString[] strategyNames = new StaticString[]
			{
				this.AttackerStrategyName,
				this.DefenderStrategyName
			};
			for (int i = 0; i < strategyNames.Length; i++)
			{
				GroundBattleStrategyDefinition groundBattleStrategyDefinition;
				// Strategy names not found in the database, and strategies without invasion
				// effects, contribute no descriptors.
				if (database.TryGetValue(strategyNames[i], out groundBattleStrategyDefinition) && groundBattleStrategyDefinition.InvasionEffects != null)
				{
					for (int j = 0; j < groundBattleStrategyDefinition.InvasionEffects.Length; j++)
					{
						GroundBattleStrategyDefinition.InvasionEffect invasionEffect = groundBattleStrategyDefinition.InvasionEffects[j];
						if (invasionEffect.EffectDescriptors != null)
						{
							for (int k = 0; k < invasionEffect.EffectDescriptors.Length; k++)
							{
								if (invasionEffect.Opponent == GroundBattleOpponent.Attacker)
								{
									attackerDescriptorNames.Add(invasionEffect.EffectDescriptors[k].Name);
								}
								else
								{
									defenderDescriptorNames.Add(invasionEffect.EffectDescriptors[k].Name);
								}
							}
						}
					}
				}
			}
			Order order = new OrderCaptureStarSystemWithGroundBattle(this.DefenderEmpire.Index, colonizedStarSystem, this.AttackerEmpire, this.AttackerDisplayedEmpire, attackerDescriptorNames.ToArray(), defenderDescriptorNames.ToArray());
			this.DefenderEmpire.PlayerControllers.Server.PostOrder(order);
			return;
		}
		Diagnostics.LogError("Ground Battle #{0}: failed to retrieve defender star system #{1}", new object[]
		{
			this.GUID,
			this.DefenderColonizedStarSystemGUID
		});
	}

	public void OnDefenderVictory()
	{
	}

	/// <summary>
	/// Clears this battle's replay flag and posts, through the attacker's server controller, a
	/// creation order for a new battle with a fresh GUID on the same system and fleet, reusing both
	/// strategy names.
	/// </summary>
	public void OnReplayAccepted(int initiatorEmpireIndex)
	{
		this.CanBeReplayed = false;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		GameEntityGUID guid = gameEntityRepositoryService.GenerateGUID();
		OrderCreateGroundBattle order = new OrderCreateGroundBattle(guid, this.TryRetrieveDefenderSystem(), this.AttackerFleetGUID, this.AttackerStrategyName, this.DefenderStrategyName);
		this.AttackerEmpire.PlayerControllers.Server.PostOrder(order);
	}

	/// <summary>
	/// Requires a BattleReport. A finished report moves to Finish with the state it reports; an
	/// unfinished one waits for the next turn.
	/// </summary>
	public void OnReplayRefused()
	{
		this.CanBeReplayed = false;
		if (this.BattleReport.IsFinished)
		{
			GroundBattleState stateFromReport = this.BattleReport.GetStateFromReport();
			this.PostStateChange(typeof(ServerGroundBattleState_Finish), new object[]
			{
				stateFromReport
			});
			return;
		}
		this.PostStateChange(typeof(ServerGroundBattleState_WaitForNextTurn), new object[0]);
	}

	/// <summary>
	/// Posts Finish with the given reason only when the machine has no current state or is in
	/// neither Finish nor Finished, so later abort triggers cannot replace a reason already being
	/// handled.
	/// </summary>
	private void Finish(GroundBattleState state)
	{
		if (this.finiteStateMachine.CurrentState == null || (this.finiteStateMachine.CurrentState.GetType() != typeof(ServerGroundBattleState_Finish) && this.finiteStateMachine.CurrentState.GetType() != typeof(ServerGroundBattleState_Finished)))
		{
			this.finiteStateMachine.PostStateChange(typeof(ServerGroundBattleState_Finish), new object[]
			{
				state
			});
		}
	}

	/// <summary>
	/// Runs its cleanup only once. The handlers are removed with new delegates on the same instance
	/// and method, which compare equal to the ones Load added. The displayed-empire handler is
	/// removed only when that empire was resolved, matching the condition under which Load added
	/// it.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService != null)
				{
					gameEntityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
				}
				IEventService eventService = Services.GetService<IEventService>();
				if (eventService != null)
				{
					eventService.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
				}
				if (this.AttackerDisplayedEmpire != null)
				{
					DepartmentOfForeignAffairs departmentOfForeignAffairs = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
					if (departmentOfForeignAffairs != null)
					{
						departmentOfForeignAffairs.DiplomaticRelationStateChange -= new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
					}
				}
				this.AttackerEmpire = null;
				this.AttackerDisplayedEmpire = null;
				this.DefenderEmpire = null;
				this.DefenderNode = null;
				if (this.finiteStateMachine != null)
				{
					this.finiteStateMachine.Clear();
					this.finiteStateMachine = null;
				}
				this.disposed = true;
			}
			return;
		}
	}

	/// <summary>
	/// The property name is used as a format template with the opponent name as argument {0}.
	/// </summary>
	private float GetColonizedStarSystemOpponentPropertyValue(ColonizedStarSystem colonizedStarSystem, StaticString propertyName, string opponentName)
	{
		return colonizedStarSystem.GetPropertyValue(string.Format(propertyName, opponentName));
	}

	private float GetEmpireTroopTypePropertyValue(Empire opponentEmpire, StaticString propertyName, string troopTypeName)
	{
		return opponentEmpire.GetPropertyValue(string.Format(propertyName, troopTypeName));
	}

	/// <summary>
	/// Two-argument template: {0} is the troop type dealing damage and {1} the troop type receiving
	/// it.
	/// </summary>
	private float GetEmpireTroopTypePropertyValue(Empire opponentEmpire, StaticString propertyName, string troopType1Name, string troopType2Name)
	{
		return opponentEmpire.GetPropertyValue(string.Format(propertyName, troopType1Name, troopType2Name));
	}

	/// <summary>
	/// Only logs a non-processed response; no state change is made here.
	/// </summary>
	private void OnOrderTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			Diagnostics.LogError("An error has been raised by the ground battle. The process is aborted. {0}", new object[]
			{
				e.Result
			});
		}
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		// Removal of the defender system from the repository aborts the battle.
		if (e.Action == GameEntityRepositoryChangeAction.Remove && ((GameEntityGUID)e.GameEntityGuid) == this.DefenderColonizedStarSystemGUID)
		{
			this.Finish(GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore);
		}
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		if (e.RaisedEvent is EventEmpireEliminated)
		{
			// Only elimination of the actual attacker empire aborts; the displayed empire is not
			// compared.
			EventEmpireEliminated eventEmpireEliminated = e.RaisedEvent as EventEmpireEliminated;
			Empire empire = eventEmpireEliminated.EliminatedEmpire as Empire;
			if (empire.GUID == this.AttackerEmpireGUID)
			{
				this.Finish(GroundBattleState.Aborted_AttackerEliminated);
			}
		}
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		// Any diplomatic change of the displayed attacker re-checks whether it can still attack
		// the defender system and aborts if not. DefenderEmpire is set only once Load resolved
		// both sides, so earlier notifications are ignored.
		if (this.AttackerDisplayedEmpire != null && this.DefenderEmpire != null)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
			ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
			if (departmentOfForeignAffairs != null && colonizedStarSystem != null && !departmentOfForeignAffairs.CanAttack(colonizedStarSystem, null, null))
			{
				this.Finish(GroundBattleState.Aborted_DiplomaticRelationChange);
			}
		}
	}

	private float RandomRange(float min, float max, Cyrotor.Utilities.Random random)
	{
		// Linear mapping of the generator's double onto the range; e.g. min 10, max 20 and a draw
		// of 0.25 give 12.5.
		return (float)((double)min + random.NextDouble() * (double)(max - min));
	}

	/// <summary>
	/// Returns null once the stored GUID no longer resolves, for example after the system was
	/// removed; callers either check for null or assert.
	/// </summary>
	private ColonizedStarSystem TryRetrieveDefenderSystem()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem result = null;
		if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(this.DefenderColonizedStarSystemGUID, out result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Moves populationCount single units from the front of the input to the output, merging into
	/// an existing entry of the same affinity or adding a new one, and drops input entries that
	/// reach zero. The count must not exceed the input's total; callers cap it with
	/// remainingPopulationCount. Example: input [A:1, B:3] with count 2 gives output [A:1, B:1] and
	/// input [B:2].
	/// </summary>
	private void TransferPopulation(ref List<GroundBattleBattleReportPopulationCount> inputPopulations, ref List<GroundBattleBattleReportPopulationCount> outputPopulations, int populationCount)
	{
		for (int i = 0; i < populationCount; i++)
		{
			GroundBattleBattleReportPopulationCount inputPopulation = inputPopulations[0];
			StaticString affinity = inputPopulation.Affinity;
			bool isNewAffinity = true;
			for (int j = 0; j < outputPopulations.Count; j++)
			{
				GroundBattleBattleReportPopulationCount outputPopulation = outputPopulations[j];
				if (outputPopulation.Affinity == affinity)
				{
					// The updated entry is assigned back at index j so the list holds the new
					// count.
					outputPopulation.Count++;
					outputPopulations[j] = outputPopulation;
					isNewAffinity = false;
					break;
				}
			}
			if (isNewAffinity)
			{
				outputPopulations.Add(new GroundBattleBattleReportPopulationCount
				{
					Affinity = affinity,
					Count = 1
				});
			}
			// The front entry is shrunk one unit at a time and removed when empty, so the next
			// unit comes from the next affinity in order.
			inputPopulation.Count--;
			if (inputPopulation.Count <= 0)
			{
				inputPopulations.RemoveAt(0);
			}
			else
			{
				inputPopulations[0] = inputPopulation;
			}
		}
	}
}
