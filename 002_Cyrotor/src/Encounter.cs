/*
 * Models one space battle between groups of empires around a game node. The constructor builds the
 * groups, the arena and any extra arena entities, registers each in a GUID-keyed repository, and
 * subscribes to the global event service. Before the battle, InitFlotillaMatches pairs attacker
 * and defender flotillas slot by slot and lays the pairs out side by side. During playback, phase
 * reports arrive through OnPhaseReportReceived and are replayed as instructions against registered
 * entities. A static type-to-handler table picks the handler for each instruction. Dispose undoes
 * the event subscription, releases ships, groups, arena and reports, and runs only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class Encounter : IGameEntity, IDisposable, IGalaxyEntityMappingOverride, IEncounterEntityRepository
{
	public event EventHandler<EncounterStateChangedEventArgs> StateChanged;

	public event EventHandler<EncounterPhaseReportReceivedEventArgs> PhaseReportReceived;

	public event EventHandler<EncounterPhasesDurationChangedEventArgs> PhasesDurationChanged;

	public event EventHandler<EncounterJumpToPhaseRequestedEventArgs> JumpToPhaseRequested;

	public event EventHandler<EncounterSpeedScaleChangedEventArgs> SpeedScaleChanged;

	public event EventHandler<EncounterBattleAutoStartEventArgs> BattleAutoStart;

	public event EventHandler<EventArgs> WarExhaustTrendDifferenceChange;

	/// <summary>
	/// Fills the two static dispatch tables once per process. ParseReportInstruction looks up the
	/// first table by exact runtime type. ParseReportInstructionEvent looks up the second by event
	/// type. An instruction type missing from these Add calls is skipped silently, while its
	/// sub-instructions are still walked.
	/// </summary>
	static Encounter()
	{
		Encounter.parseReportInstructionDelegates = new Dictionary<Type, Encounter.ParseReportInstructionDelegate>();
		Encounter.parseReportInstructionEventDelegates = new Dictionary<EncounterEventType, Encounter.ParseReportInstructionEventDelegate>();
		Encounter.BattleScale = 1f;
		Encounter.BattleScale = Runtime.Registry.GetValue<float>("Gameplay/Encounter/BattleScale");
		Encounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Descriptor), new Encounter.ParseReportInstructionDelegate(Encounter.ParseReportInstructionDescriptor));
		Encounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_UpdateProperty), new Encounter.ParseReportInstructionDelegate(Encounter.ParseReportInstructionUpdateProperty));
		Encounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_EntityStatus), new Encounter.ParseReportInstructionDelegate(Encounter.ParseReportInstructionEntityStatus));
		Encounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Medal), new Encounter.ParseReportInstructionDelegate(Encounter.ParseReportInstructionMedal));
		Encounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_EmpireReward), new Encounter.ParseReportInstructionDelegate(Encounter.ParseReportInstructionEmpireReward));
		Encounter.parseReportInstructionDelegates.Add(typeof(EncounterReportInstruction_Event), new Encounter.ParseReportInstructionDelegate(Encounter.ParseReportInstructionEvent));
		Encounter.parseReportInstructionEventDelegates.Add(EncounterEventType.PhaseStart, new Encounter.ParseReportInstructionEventDelegate(Encounter.ParseReportInstructionEventPhaseStart));
		Encounter.parseReportInstructionEventDelegates.Add(EncounterEventType.BattleEnd, new Encounter.ParseReportInstructionEventDelegate(Encounter.ParseReportInstructionEventBattleEnd));
	}

	/// <summary>
	/// Order matters here. The groups are built first because ApplyArenaGlobalEffects iterates
	/// Groups. The arena must exist before extra entities are bound to it. Each builder draws a
	/// GUID from the same counter, so group GUIDs come before the arena's. The subscription to the
	/// event service made at the end must be removed in Dispose, or the service keeps this
	/// encounter alive.
	/// </summary>
	public Encounter(GameEntityGUID guid, GameNode orbit, EncounterArenaDefinition arenaDefinition, bool canBeReplayed = false, ulong parentEncounterGUID = 0UL)
	{
		this.GUID = guid;
		Encounter.AssertNotNull(arenaDefinition);
		this.Orbit = orbit;
		this.BuildGroups(arenaDefinition);
		this.State = EncounterState.Setup;
		this.ParentEncounterGUID = parentEncounterGUID;
		this.Arena = new EncounterArena(this.GenerateEncounterEntityGUID(), arenaDefinition, orbit);
		this.Register(this.Arena);
		this.BindArenaAdditionalEntities(this.Arena, orbit);
		this.ApplyArenaGlobalEffects(orbit);
		this.EncounterMode = EncounterMode.Auto;
		IGameService gameService = Services.GetService<IGameService>();
		// GameTurn stays at its default when no game service or no Game instance is available.
		if (gameService != null && gameService.Game is Game)
		{
			this.GameTurn = (gameService.Game as Game).Turn;
		}
		this.IsInitialExecution = true;
		this.CanBeReplayed = canBeReplayed;
		// A phase index of -1 means no phase has started yet; RestoreForPostExecutionWatch resets
		// it to the same value.
		this.CurrentPhaseIndex = -1;
		this.PhaseReports = new List<EncounterPhaseReport>();
		this.ShipsMarkedForDisposal = new List<Ship>();
		this.eventService = Services.GetService<IEventService>();
		this.eventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
	}

	public static void Assert(bool condition)
	{
		if (!condition)
		{
			System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
		}
	}

	public static void Assert(string format, params object[] args)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		if (!condition)
		{
			System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
		}
	}

	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
		}
	}

	/// <summary>
	/// The stack trace skips this frame, so the logged frames start at the caller. format and args
	/// go through string.Format, so braces in a message must be escaped.
	/// </summary>
	public static void Log(string format, params object[] args)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
		Diagnostics.LogInternal(LogType.Log, Encounter.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false);
	}

	public static void LogError(string format, params object[] args)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
		Diagnostics.LogInternal(LogType.Error, Encounter.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false);
	}

	public static void LogException(System.Exception exception)
	{
		Diagnostics.LogException(Encounter.DiagnosticsFlags, exception);
	}

	public static void LogWarning(string format, params object[] args)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(1, true);
		Diagnostics.LogInternal(LogType.Warning, Encounter.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false);
	}

	public GameEntityGUID GUID { get; private set; }

	/// <summary>
	/// The setter does not raise StateChanged; use SetState when listeners must be told.
	/// </summary>
	public EncounterState State { get; set; }

	public EncounterMode EncounterMode { get; set; }

	public bool CanBeReplayed { get; set; }

	public bool IsInitialExecution { get; set; }

	public EncounterGroup[] Groups { get; private set; }

	public GameNode Orbit { get; private set; }

	public EncounterArena Arena { get; private set; }

	public double[] PhasesDuration { get; private set; }

	public double BattlePhasesStartTime { get; private set; }

	public double BattlePhasesTotalTime { get; private set; }

	public int CurrentPhaseIndex { get; set; }

	public int GameTurn { get; private set; }

	public bool HasBeenWatched { get; set; }

	public bool IsSimpleEncounter { get; set; }

	public GameEntityGUID ParentEncounterGUID { get; private set; }

	/// <summary>
	/// Stays null until OnEncounterIsReadyToStart has run InitFlotillaMatches.
	/// </summary>
	public EncounterFlotillaMatch[] FlotillaMatches
	{
		get
		{
			return this.flotillaMatches;
		}
	}

	public float SpeedScaleFactor
	{
		get
		{
			return this.speedScaleFactor;
		}
		// StateChanged fires on every assignment, even when the value is unchanged, and carries
		// the old and the new factor. RestoreForPostExecutionWatch writes the field directly and
		// so raises no event.
		set
		{
			float arg = this.speedScaleFactor;
			this.speedScaleFactor = value;
			if (this.SpeedScaleChanged != null)
			{
				this.SpeedScaleChanged(this, new EncounterSpeedScaleChangedEventArgs(this, arg, value));
			}
		}
	}

	public double BattleAutoStartRemainingTime { get; set; }

	/// <summary>
	/// Filled by EventService_EventRaised with ships destroyed during this encounter; those ships
	/// are disposed only when the encounter is disposed.
	/// </summary>
	public List<Ship> ShipsMarkedForDisposal { get; private set; }

	/// <summary>
	/// Set once a report flagged as last phase arrives; it is never cleared afterwards.
	/// </summary>
	public bool HasReceivedAllPhaseReports { get; private set; }

	public float WarExhaustTrendDifference { get; private set; }

	public void Dispose()
	{
		Encounter.Log("Disposing Encounter {0}", new object[]
		{
			this.GUID
		});
		this.Dispose(true);
	}

	/// <summary>
	/// Spectator groups need no leader. With no non-spectator group at all, the method returns
	/// true.
	/// </summary>
	public bool HaveGroupLeadersJoined()
	{
		bool result = true;
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i].Role != EncounterGroupRole.Spectator)
			{
				if (this.Groups[i].Leader == null)
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Scans groups in array order and then contenders in list order, returning the first whose
	/// empire index matches, or null. The result stays unambiguous only while an empire sits in at
	/// most one group.
	/// </summary>
	public EncounterContender GetContenderByEmpireIndex(int empireIndex)
	{
		for (int i = 0; i < this.Groups.Length; i++)
		{
			for (int j = 0; j < this.Groups[i].Contenders.Count; j++)
			{
				if (this.Groups[i].Contenders[j].Empire.Index == empireIndex)
				{
					return this.Groups[i].Contenders[j];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Resolves the contender of the active local player's empire, and returns null if that empire
	/// is not in this battle.
	/// </summary>
	public EncounterContender GetLocalContender()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		return this.GetContenderByEmpireIndex(playerControllerRepositoryService.ActivePlayerController.Empire.Index);
	}

	/// <summary>
	/// A -1 from the index search fails the range test, so an empire not in the encounter yields
	/// null instead of an exception.
	/// </summary>
	public EncounterGroup GetGroupByEmpireIndex(int empireIndex)
	{
		int groupIndexByEmpireIndex = this.GetGroupIndexByEmpireIndex(empireIndex);
		if (0 <= groupIndexByEmpireIndex && groupIndexByEmpireIndex < this.Groups.Length)
		{
			return this.Groups[groupIndexByEmpireIndex];
		}
		return null;
	}

	public int GetGroupIndexByEmpireIndex(int empireIndex)
	{
		for (int i = 0; i < this.Groups.Length; i++)
		{
			for (int j = 0; j < this.Groups[i].Contenders.Count; j++)
			{
				if (this.Groups[i].Contenders[j].Empire.Index == empireIndex)
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the first group that is neither spectator nor undefined and whose own Index differs
	/// from groupIndex. The test uses the group's Index field, not its array position. With more
	/// than two fighting groups, only the earliest other one is returned.
	/// </summary>
	public EncounterGroup GetEnemyGroup(int groupIndex)
	{
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i].Role != EncounterGroupRole.Spectator)
			{
				if (this.Groups[i].Role != EncounterGroupRole.Undefined)
				{
					if (this.Groups[i].Index != groupIndex)
					{
						return this.Groups[i];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Lazily yields every contender, spectators included, in group order and then contender order.
	/// Groups is read while enumerating, so it must not be replaced or nulled mid-iteration.
	/// </summary>
	public System.Collections.Generic.IEnumerable<EncounterContender> GetContenders()
	{
		int groupIndex = 0;
		int contenderIndex;
		while (groupIndex < this.Groups.Length)
		{
			contenderIndex = 0;
			while (contenderIndex < this.Groups[groupIndex].Contenders.Count)
			{
				yield return this.Groups[groupIndex].Contenders[contenderIndex];
				contenderIndex++;
			}
			groupIndex++;
		}
		yield break;
	}

	/// <summary>
	/// Same lazy order as GetContenders, minus every contender of a spectator group.
	/// </summary>
	public System.Collections.Generic.IEnumerable<EncounterContender> GetActiveContenders()
	{
		int groupIndex = 0;
		while (groupIndex < this.Groups.Length)
		{
			if (this.Groups[groupIndex].Role != EncounterGroupRole.Spectator)
			{
				int contenderIndex = 0;
				while (contenderIndex < this.Groups[groupIndex].Contenders.Count)
				{
					yield return this.Groups[groupIndex].Contenders[contenderIndex];
					contenderIndex++;
				}
			}
			groupIndex++;
		}
		yield break;
	}

	public EncounterGroup GetFirstGroupByRole(EncounterGroupRole role)
	{
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i].Role == role)
			{
				return this.Groups[i];
			}
		}
		return null;
	}

	public System.Collections.Generic.IEnumerable<EncounterGroup> GetGroupsByRole(EncounterGroupRole role)
	{
		int groupIndex = 0;
		while (groupIndex < this.Groups.Length)
		{
			if (this.Groups[groupIndex].Role == role)
			{
				yield return this.Groups[groupIndex];
			}
			groupIndex++;
		}
		yield break;
	}

	/// <summary>
	/// Raises StateChanged only on a real change; setting the current state again does nothing.
	/// </summary>
	public void SetState(EncounterState state)
	{
		if (state != this.State)
		{
			this.State = state;
			this.OnStateChanged(state);
		}
	}

	/// <summary>
	/// The array is stored as given, not copied, so later changes by the caller show through
	/// PhasesDuration. The event fires on every call.
	/// </summary>
	public void SetPhasesDuration(double[] phasesDuration, double battlePhasesStartTime, double battlePhasesTotalDuration)
	{
		this.PhasesDuration = phasesDuration;
		this.BattlePhasesStartTime = battlePhasesStartTime;
		this.BattlePhasesTotalTime = battlePhasesTotalDuration;
		if (this.PhasesDurationChanged != null)
		{
			this.PhasesDurationChanged(this, new EncounterPhasesDurationChangedEventArgs(this.PhasesDuration, battlePhasesStartTime, battlePhasesTotalDuration));
		}
	}

	/// <summary>
	/// Flotilla matches depend on the groups' final flotillas, so this must run after the groups
	/// are set up and before GetFlotillaOpponent or FlotillaMatches are used.
	/// </summary>
	public void OnEncounterIsReadyToStart()
	{
		this.InitFlotillaMatches();
	}

	public void OnJumpToPhase(int targetPhaseIndex)
	{
		if (this.JumpToPhaseRequested != null)
		{
			this.JumpToPhaseRequested(this, new EncounterJumpToPhaseRequestedEventArgs(this, targetPhaseIndex));
		}
	}

	/// <summary>
	/// The report is parsed before listeners are notified, so handlers of PhaseReportReceived
	/// already see entities updated by its instructions. Reports are appended in arrival order.
	/// </summary>
	public void OnPhaseReportReceived(EncounterPhaseReport phaseReport)
	{
		this.ParsePhaseReport(phaseReport);
		this.PhaseReports.Add(phaseReport);
		if (phaseReport.IsLastPhase)
		{
			this.HasReceivedAllPhaseReports = true;
		}
		if (this.PhaseReportReceived != null)
		{
			this.PhaseReportReceived(this, new EncounterPhaseReportReceivedEventArgs(this, phaseReport));
		}
	}

	/// <summary>
	/// Marks the refusing empire's contender as having acknowledged the report by posting an order
	/// through the empire's server controller. The contender is expected to exist;
	/// GetContenderByEmpireIndex returns null for an unknown empire.
	/// </summary>
	public void OnReplayRefusedBy(Empire empire)
	{
		EncounterContender contenderByEmpireIndex = this.GetContenderByEmpireIndex(empire.Index);
		OrderSetEncounterContendersState order = new OrderSetEncounterContendersState(this.GUID, contenderByEmpireIndex.Group.Index, empire.Index, EncounterContenderState.ReportAknowledged);
		empire.PlayerControllers.Server.PostOrder(order);
	}

	/// <summary>
	/// The entity mapping name is always the fixed string Encounter.
	/// </summary>
	public bool TryResolve(out string mappingName)
	{
		mappingName = "Encounter";
		return true;
	}

	/// <summary>
	/// Reports success while giving no interpreter context, so callers must accept a null context.
	/// </summary>
	public bool TryResolve(out InterpreterContext context)
	{
		context = null;
		return true;
	}

	private EncounterFlotillaMatch[] flotillaMatches;

	/// <summary>
	/// Walks the matches and returns the other side of the first match where the flotilla is
	/// attacker or defender. Null slots, left by unmatched or undefined pairs, are skipped. The
	/// result is null if no match contains the flotilla, if matches are not built yet, or if the
	/// opposite side of its match is empty.
	/// </summary>
	public EncounterFlotilla GetFlotillaOpponent(EncounterFlotilla flotilla)
	{
		if (flotilla == null)
		{
			return null;
		}
		if (this.flotillaMatches != null)
		{
			EncounterFlotilla encounterFlotilla = null;
			for (int i = 0; i < this.flotillaMatches.Length; i++)
			{
				if (this.flotillaMatches[i] != null)
				{
					if (this.flotillaMatches[i].Attacker == flotilla)
					{
						encounterFlotilla = this.flotillaMatches[i].Defender;
						break;
					}
					if (this.flotillaMatches[i].Defender == flotilla)
					{
						encounterFlotilla = this.flotillaMatches[i].Attacker;
						break;
					}
				}
			}
			return encounterFlotilla;
		}
		return null;
	}

	/// <summary>
	/// Prefers the previous match and falls back to the next one only for index 0. For a single
	/// match, or an index out of range, it returns null. The returned slot may itself be null.
	/// </summary>
	private EncounterFlotillaMatch GetNearbyMatch(int matchIndex)
	{
		if (matchIndex >= 0 && matchIndex < this.flotillaMatches.Length)
		{
			if (matchIndex > 0)
			{
				return this.flotillaMatches[matchIndex - 1];
			}
			if (matchIndex < this.flotillaMatches.Length - 1)
			{
				return this.flotillaMatches[matchIndex + 1];
			}
		}
		return null;
	}

	/// <summary>
	/// Expects one Attacker and one Defender group; when several share a role, the last one in
	/// array order is used. The slot count is the larger flotilla count of the two roles, so for 3
	/// attacker flotillas against 5 defender flotillas there are 5 slots. Slots 3 and 4 then have
	/// only a defender side.
	/// </summary>
	private void InitFlotillaMatches()
	{
		bool flag = true;
		EncounterGroup attackerGroup = null;
		EncounterGroup defenderGroup = null;
		int slotCount = 0;
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i].Role == EncounterGroupRole.Attacker || this.Groups[i].Role == EncounterGroupRole.Defender)
			{
				if (this.Groups[i].Role == EncounterGroupRole.Attacker)
				{
					attackerGroup = this.Groups[i];
				}
				else
				{
					defenderGroup = this.Groups[i];
				}
				int flotillaCount = this.Groups[i].Flotillas.Length;
				if (flotillaCount > slotCount)
				{
					slotCount = flotillaCount;
				}
			}
		}
		// Slots that end with no match, because neither side was active or no definition fits,
		// stay null in this array.
		this.flotillaMatches = new EncounterFlotillaMatch[slotCount];
		// Gap index that runs from -slotCount/2 upward, using integer division. For slotCount = 5 it starts at
		// -2, so gaps go -40, -20, 0, 20, 40.
		int gapIndex = -slotCount / 2;
		Vector3 widthOffset = Vector3.zero;
		for (int j = 0; j < this.flotillaMatches.Length; j++)
		{
			StaticString attackerRangeName = null;
			StaticString defenderRangeName = null;
			bool hasActiveFlotilla = false;
			// Flotillas are paired by their index within their group, so attacker flotilla j
			// always faces defender flotilla j.
			EncounterFlotilla attackerFlotilla = attackerGroup.GetFlotillaByIndex(j);
			// An inactive flotilla is dropped to null, so it gets no trajectory and takes no part
			// in the match.
			if (attackerFlotilla != null && attackerFlotilla.IsActiveInEncounter)
			{
				attackerRangeName = attackerFlotilla.FlotillaDefinition.OptimalRangeName;
				hasActiveFlotilla |= true;
			}
			else
			{
				attackerFlotilla = null;
			}
			EncounterFlotilla defenderFlotilla = defenderGroup.GetFlotillaByIndex(j);
			if (defenderFlotilla != null && defenderFlotilla.IsActiveInEncounter)
			{
				defenderRangeName = defenderFlotilla.FlotillaDefinition.OptimalRangeName;
				hasActiveFlotilla |= flag;
			}
			else
			{
				defenderFlotilla = null;
			}
			if (hasActiveFlotilla)
			{
				bool invert = false;
				// Either range name may be null when that side is empty. invert is handed on to
				// the match so it can orient the definition between attacker and defender.
				EncounterFlotillaMatchDefinition encounterFlotillaMatchDefinition = EncounterFlotillaMatchDefinition.GetMatchFromFlotillaOptimalRanges(attackerRangeName, defenderRangeName, out invert);
				if (encounterFlotillaMatchDefinition == null)
				{
					Encounter.LogError("The match involving flotillas with ranges {0} and {1} is not defined.", new object[]
					{
						(attackerRangeName != null) ? attackerRangeName.ToString() : "None",
						(defenderRangeName != null) ? defenderRangeName.ToString() : "None"
					});
				}
				else
				{
					this.flotillaMatches[j] = new EncounterFlotillaMatch(encounterFlotillaMatchDefinition, invert, attackerFlotilla, defenderFlotilla);
					Vector3 position = Vector3.zero;
					// The position is the sum of the widths of earlier matches, plus half of this
					// match's width, plus 20 times the gap index. For three matches 10 wide (gapIndex
					// starting at -1), this gives x = -15, 15 and 45. The counters only advance
					// when a match is created, so empty slots leave no space.
					position += widthOffset;
					position += Vector3.right * (this.flotillaMatches[j].Bounds.extents.x + 20 * gapIndex);
					gapIndex++;
					widthOffset += Vector3.right * this.flotillaMatches[j].Bounds.size.x;
					// The trajectories are taken from the match only after SetPosition, so they
					// reflect the final position.
					this.flotillaMatches[j].SetPosition(position, true);
					if (attackerFlotilla != null)
					{
						attackerFlotilla.Trajectory = this.flotillaMatches[j].AttackerTrajectory;
					}
					if (defenderFlotilla != null)
					{
						defenderFlotilla.Trajectory = this.flotillaMatches[j].DefenderTrajectory;
					}
				}
			}
		}
	}

	public List<EncounterPhaseReport> PhaseReports { get; private set; }

	private static Dictionary<Type, Encounter.ParseReportInstructionDelegate> parseReportInstructionDelegates;

	private static Dictionary<EncounterEventType, Encounter.ParseReportInstructionEventDelegate> parseReportInstructionEventDelegates;

	/// <summary>
	/// Walks the instruction tree depth first: the instruction itself is handled before its
	/// sub-instructions, in list order. Handlers are found by exact runtime type, so a subclass of
	/// a registered type finds no handler. Passing false for checkSubInstructions handles only this
	/// node.
	/// </summary>
	public void ParseReportInstruction(EncounterReportInstruction instruction, bool checkSubInstructions = true)
	{
		Encounter.ParseReportInstructionDelegate parseReportInstructionDelegate = null;
		if (Encounter.parseReportInstructionDelegates.TryGetValue(instruction.GetType(), out parseReportInstructionDelegate))
		{
			parseReportInstructionDelegate(instruction, this);
		}
		if (checkSubInstructions)
		{
			for (int i = 0; i < instruction.SubInstructions.Count; i++)
			{
				this.ParseReportInstruction(instruction.SubInstructions[i], true);
			}
		}
	}

	/// <summary>
	/// Resolves the target entity and the named descriptor. Action 0 adds the descriptor, and any
	/// other value removes it. The entity is refreshed afterwards so derived values follow. An
	/// unknown entity is ignored silently, while an unknown descriptor logs a warning.
	/// </summary>
	private static void ParseReportInstructionDescriptor(EncounterReportInstruction instruction, Encounter encounter)
	{
		EncounterReportInstruction_Descriptor encounterReportInstruction_Descriptor = instruction as EncounterReportInstruction_Descriptor;
		EncounterEntity encounterEntity = null;
		if (!encounter.TryGetValue(encounterReportInstruction_Descriptor.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Encounter.AssertNotNull(database);
		SimulationDescriptor descriptor = null;
		if (!database.TryGetValue(encounterReportInstruction_Descriptor.DescriptorName, out descriptor))
		{
			Encounter.LogWarning("The descriptor {0} could not be found in the database.", new object[]
			{
				encounterReportInstruction_Descriptor.DescriptorName
			});
			return;
		}
		if (encounterReportInstruction_Descriptor.Action == 0)
		{
			encounterEntity.SimulationObject.AddDescriptor(descriptor);
		}
		else
		{
			encounterEntity.SimulationObject.RemoveDescriptor(descriptor);
		}
		encounterEntity.Refresh(false);
	}

	/// <summary>
	/// Passes the new value, its delta and the start time to the entity, which applies them.
	/// Instructions for unknown entities are ignored.
	/// </summary>
	private static void ParseReportInstructionUpdateProperty(EncounterReportInstruction instruction, Encounter encounter)
	{
		EncounterReportInstruction_UpdateProperty encounterReportInstruction_UpdateProperty = instruction as EncounterReportInstruction_UpdateProperty;
		EncounterEntity encounterEntity = null;
		if (!encounter.TryGetValue(encounterReportInstruction_UpdateProperty.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		encounterEntity.SetPropertyBaseValue(encounterReportInstruction_UpdateProperty.PropertyName, encounterReportInstruction_UpdateProperty.NewValue, encounterReportInstruction_UpdateProperty.ValueDelta, encounterReportInstruction_UpdateProperty.StartTime);
	}

	private static void ParseReportInstructionEntityStatus(EncounterReportInstruction instruction, Encounter encounter)
	{
		EncounterReportInstruction_EntityStatus encounterReportInstruction_EntityStatus = instruction as EncounterReportInstruction_EntityStatus;
		EncounterEntity encounterEntity = null;
		if (!encounter.TryGetValue(encounterReportInstruction_EntityStatus.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		encounterEntity.SetStatus(encounterReportInstruction_EntityStatus.EntityStatus);
	}

	/// <summary>
	/// The medal is added only when the entity holds medals and the medal name resolves. Every
	/// failed lookup is skipped without logging.
	/// </summary>
	private static void ParseReportInstructionMedal(EncounterReportInstruction instruction, Encounter encounter)
	{
		EncounterReportInstruction_Medal encounterReportInstruction_Medal = instruction as EncounterReportInstruction_Medal;
		EncounterEntity encounterEntity = null;
		if (!encounter.TryGetValue(encounterReportInstruction_Medal.EntityEncounterGUID, out encounterEntity))
		{
			return;
		}
		IMedalHolder medalHolder = encounterEntity as IMedalHolder;
		if (medalHolder == null)
		{
			return;
		}
		IDatabase<MedalDefinition> database = Databases.GetDatabase<MedalDefinition>(false);
		if (database != null)
		{
			MedalDefinition medal;
			if (database.TryGetValue(encounterReportInstruction_Medal.MedalName, out medal))
			{
				medalHolder.AddMedal(medal);
			}
		}
	}

	/// <summary>
	/// The reward is routed by the group GUID carried inside the reward, not by an entity GUID on
	/// the instruction.
	/// </summary>
	private static void ParseReportInstructionEmpireReward(EncounterReportInstruction instruction, Encounter encounter)
	{
		EncounterReportInstruction_EmpireReward encounterReportInstruction_EmpireReward = instruction as EncounterReportInstruction_EmpireReward;
		EncounterEntity encounterEntity = null;
		if (!encounter.TryGetValue(encounterReportInstruction_EmpireReward.Reward.GroupEncounterGUID, out encounterEntity))
		{
			return;
		}
		IEncounterEmpireRewardHolder encounterEmpireRewardHolder = encounterEntity as IEncounterEmpireRewardHolder;
		if (encounterEmpireRewardHolder == null)
		{
			return;
		}
		encounterEmpireRewardHolder.AddReward(encounterReportInstruction_EmpireReward.Reward);
	}

	/// <summary>
	/// Second-level dispatch on the event type; event types without a registered handler do
	/// nothing.
	/// </summary>
	private static void ParseReportInstructionEvent(EncounterReportInstruction instruction, Encounter encounter)
	{
		EncounterReportInstruction_Event encounterReportInstruction_Event = instruction as EncounterReportInstruction_Event;
		Encounter.ParseReportInstructionEventDelegate parseReportInstructionEventDelegate = null;
		if (Encounter.parseReportInstructionEventDelegates.TryGetValue(encounterReportInstruction_Event.EventType, out parseReportInstructionEventDelegate))
		{
			parseReportInstructionEventDelegate(encounterReportInstruction_Event, encounter);
		}
	}

	private static void ParseReportInstructionEventPhaseStart(EncounterReportInstruction_Event instruction, Encounter encounter)
	{
	}

	private static void ParseReportInstructionEventBattleEnd(EncounterReportInstruction_Event instruction, Encounter encounter)
	{
	}

	private void ParsePhaseReport(EncounterPhaseReport phaseReport)
	{
		for (int i = 0; i < phaseReport.Instructions.Count; i++)
		{
			this.ParseReportInstruction(phaseReport.Instructions[i], true);
		}
	}

	/// <summary>
	/// Only recorders flagged AutonomouslyUpdated are kept, and the Contains check keeps a recorder
	/// from being listed twice when its entity registers again.
	/// </summary>
	private void RegisterStatisticsRecorder(IEncounterStatisticsRecorder statisticsRecorder)
	{
		if (statisticsRecorder != null && statisticsRecorder.AutonomouslyUpdated && !this.statisticsRecorders.Contains(statisticsRecorder))
		{
			this.statisticsRecorders.Add(statisticsRecorder);
		}
	}

	private void UnregisterStatisticsRecorder(IEncounterStatisticsRecorder statisticsRecorder)
	{
		if (statisticsRecorder != null && statisticsRecorder.AutonomouslyUpdated)
		{
			this.statisticsRecorders.Remove(statisticsRecorder);
		}
	}

	/// <summary>
	/// Catches up in fixed steps, calling every recorder at each step time up to and including
	/// currentTime. With recordingLastTime 0, a step of 5 and currentTime 12, recorders get 0, 5
	/// and 10, and recordingLastTime ends at 15. A later call with currentTime 14 therefore records
	/// nothing.
	/// </summary>
	private void UpdateStatisticsRecorders(double currentTime)
	{
		while (this.recordingLastTime <= currentTime)
		{
			for (int i = 0; i < this.statisticsRecorders.Count; i++)
			{
				this.statisticsRecorders[i].UpdateRecording(this.recordingLastTime);
			}
			this.recordingLastTime += this.recordingStepDuration;
		}
	}

	private List<IEncounterStatisticsRecorder> statisticsRecorders = new List<IEncounterStatisticsRecorder>();

	private double recordingLastTime;

	/// <summary>
	/// Recording interval, in the same time unit as the currentTime passed to
	/// UpdateStatisticsRecorders.
	/// </summary>
	private double recordingStepDuration = 5.0;

	/// <summary>
	/// Holds every entity created by this encounter, keyed by encounter entity GUID. Report
	/// instructions reach their targets only through this map.
	/// </summary>
	private Dictionary<ulong, EncounterEntity> entitiesByGUID = new Dictionary<ulong, EncounterEntity>();

	/// <summary>
	/// Ships whose Encounter back-reference was set by Register. Dispose clears that reference on
	/// each ship listed here.
	/// </summary>
	private List<Ship> ships = new List<Ship>();

	private ulong nextEncounterEntityGUID = GameEntityGUID.Zero;

	/// <summary>
	/// A GUID already present is not replaced or re-added, but recorder registration still runs. An
	/// EncounterShip also links its Ship back to this encounter. The ship is tracked once even if
	/// several encounter entities wrap the same Ship.
	/// </summary>
	public void Register(EncounterEntity instance)
	{
		if (instance == null)
		{
			return;
		}
		if (!this.entitiesByGUID.ContainsKey(instance.EncounterEntityGUID))
		{
			this.entitiesByGUID.Add(instance.EncounterEntityGUID, instance);
			EncounterShip encounterShip = instance as EncounterShip;
			if (encounterShip != null && encounterShip.Ship != null && !this.ships.Contains(encounterShip.Ship))
			{
				encounterShip.Ship.Encounter = this;
				this.ships.Add(encounterShip.Ship);
			}
		}
		this.RegisterStatisticsRecorder(instance as IEncounterStatisticsRecorder);
	}

	/// <summary>
	/// Removes the entity from the map and the recorder list, but leaves its Ship in the ships list
	/// and its back-reference in place.
	/// </summary>
	public void Unregister(EncounterEntity instance)
	{
		if (instance == null)
		{
			return;
		}
		this.entitiesByGUID.Remove(instance.EncounterEntityGUID);
		this.UnregisterStatisticsRecorder(instance as IEncounterStatisticsRecorder);
	}

	public bool TryGetValue(GameEntityGUID guid, out EncounterEntity encounterEntity)
	{
		return this.entitiesByGUID.TryGetValue(guid, out encounterEntity);
	}

	/// <summary>
	/// Pre-increments the counter, so each call returns one more than the previous call, starting
	/// just above GameEntityGUID.Zero. GUIDs are unique only within this encounter.
	/// </summary>
	public ulong GenerateEncounterEntityGUID()
	{
		return this.nextEncounterEntityGUID += 1UL;
	}

	private float speedScaleFactor = 1f;

	public void StartAutoBattle()
	{
		if (this.BattleAutoStart != null)
		{
			this.BattleAutoStart(this, new EncounterBattleAutoStartEventArgs());
		}
	}

	/// <summary>
	/// Rewinds the encounter so the given empire can watch the battle again by hand. The contender
	/// for empireIndex must exist. The speed factor is reset without raising SpeedScaleChanged.
	/// </summary>
	public void RestoreForPostExecutionWatch(int empireIndex)
	{
		this.IsInitialExecution = false;
		this.EncounterMode = EncounterMode.Manual;
		this.GetContenderByEmpireIndex(empireIndex).EncounterMode = EncounterMode.Manual;
		this.CurrentPhaseIndex = -1;
		this.speedScaleFactor = 1f;
		this.RestoreEntitiesSimulation();
	}

	/// <summary>
	/// Every entity is restored before any is refreshed, so no refresh runs while other entities
	/// still hold end-of-battle values. Ship setups get the restored simulation object and initial
	/// level descriptor name, so a replay starts from the pre-battle ship state.
	/// </summary>
	public void RestoreEntitiesSimulation()
	{
		foreach (KeyValuePair<ulong, EncounterEntity> keyValuePair in this.entitiesByGUID)
		{
			keyValuePair.Value.RestoreToInitialState();
			EncounterShip encounterShip = keyValuePair.Value as EncounterShip;
			if (encounterShip != null)
			{
				EncounterShipSetup encounterShipSetup = this.GetEncounterShipSetup(encounterShip);
				if (encounterShipSetup != null)
				{
					encounterShipSetup.SimulationObject = encounterShip.SimulationObject;
					encounterShipSetup.LevelName = encounterShip.InitialLevelDescriptorName;
				}
			}
		}
		foreach (KeyValuePair<ulong, EncounterEntity> entityEntry in this.entitiesByGUID)
		{
			entityEntry.Value.Refresh(false);
		}
	}

	public override string ToString()
	{
		// Only the first leader is checked here; the loop below skips groups without a leader.
		if (this.Groups == null || this.Groups.Length == 0 || this.Groups[0].Leader == null)
		{
			return "Encounter <not initialized>";
		}
		string text = string.Empty;
		for (int i = 0; i < this.Groups.Length; i++)
		{
			if (this.Groups[i].Leader == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(text))
			{
				text += " and ";
			}
			// Appends each leader's empire as text; with two leaders named A and B the result is
			// Encounter between A and B.
			text += this.Groups[i].Leader.Empire;
		}
		return "Encounter between " + text;
	}

	/// <summary>
	/// Each group is yielded as its own reward holder, in array order.
	/// </summary>
	public System.Collections.Generic.IEnumerable<IEncounterEmpireRewardHolder> GetEmpireRewardHolders()
	{
		int i = 0;
		while (i < this.Groups.Length)
		{
			yield return this.Groups[i];
			i++;
		}
		yield break;
	}

	/// <summary>
	/// Reads the DisableSimpleEncounter and ForceSimpleEncounter preferences. Disable forces false.
	/// Fewer than two groups, or a missing player service, leaves the flag unchanged. Otherwise the
	/// encounter is simple unless Force is off and some group has retreated or is led by a
	/// graphical player. A simple encounter can no longer be replayed, while a non-simple one keeps
	/// its replay flag. This path reads each group's Leader, so leaders must be set.
	/// </summary>
	public void UpdateIsSimpleEncounter()
	{
		if (Cyrotor.Unity.Framework.Application.Preferences.DisableSimpleEncounter)
		{
			this.IsSimpleEncounter = false;
			return;
		}
		if (this.Groups.Length < 2)
		{
			return;
		}
		IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		if (playerRepositoryService == null)
		{
			Diagnostics.LogError("IPlayerRepositoryService is null");
			return;
		}
		this.IsSimpleEncounter = true;
		if (!Cyrotor.Unity.Framework.Application.Preferences.ForceSimpleEncounter)
		{
			for (int i = 0; i < this.Groups.Length; i++)
			{
				EncounterGroup encounterGroup = this.Groups[i];
				Player player = playerRepositoryService.GetPlayerByEmpireIndex(encounterGroup.Leader.Empire.Index);
				if (encounterGroup.HasRetreated() || (player != null && player.Type == PlayerType.Graphical))
				{
					this.IsSimpleEncounter = false;
					break;
				}
			}
		}
		this.CanBeReplayed &= !this.IsSimpleEncounter;
	}

	/// <summary>
	/// The event fires on every call, whether or not the value changed, and carries no data;
	/// listeners read WarExhaustTrendDifference.
	/// </summary>
	public void SetWarExhaustTrendDifference(float value)
	{
		this.WarExhaustTrendDifference = value;
		if (this.WarExhaustTrendDifferenceChange != null)
		{
			this.WarExhaustTrendDifferenceChange(this, new EventArgs());
		}
	}

	private void OnStateChanged(EncounterState state)
	{
		if (this.StateChanged != null)
		{
			this.StateChanged(this, new EncounterStateChangedEventArgs(this, state));
		}
	}

	/// <summary>
	/// Each global descriptor goes to every group. The groups are refreshed once after all
	/// descriptors are added, not once per descriptor.
	/// </summary>
	private void ApplyArenaGlobalEffects(IEncounterGlobalEffectProvider globalEffectProvider)
	{
		foreach (SimulationDescriptor descriptor in globalEffectProvider.GetEncounterGlobalEffectDescriptors())
		{
			for (int i = 0; i < this.Groups.Length; i++)
			{
				this.Groups[i].AddDescriptor(descriptor, true);
			}
		}
		for (int j = 0; j < this.Groups.Length; j++)
		{
			this.Groups[j].Refresh(false);
		}
	}

	/// <summary>
	/// Static spots never take entities from the provider and can only receive their default
	/// entity. For other spots, the first provided definition whose type the spot accepts and that
	/// builds into an entity fills the spot. The default is used only when none did.
	/// </summary>
	private void BindArenaAdditionalEntities(EncounterArena arena, IEncounterEntityProvider additionalEntitiesProvider)
	{
		List<EncounterEntitySpotDefinition> additionalEntitySpots = arena.ArenaDefinition.AdditionalEntitySpots;
		if (additionalEntitySpots == null)
		{
			return;
		}
		for (int i = 0; i < additionalEntitySpots.Count; i++)
		{
			EncounterEntitySpotDefinition encounterEntitySpotDefinition = additionalEntitySpots[i];
			bool isSpotFilled = false;
			if (!encounterEntitySpotDefinition.IsStatic)
			{
				foreach (EncounterEntityDefinition encounterEntityDefinition in additionalEntitiesProvider.GetEncounterEntities())
				{
					if (encounterEntitySpotDefinition.IsEntityTypeValid(encounterEntityDefinition.Type) && this.BuildArenaAdditionalEntity(arena, encounterEntitySpotDefinition, encounterEntityDefinition) != null)
					{
						isSpotFilled = true;
						break;
					}
				}
			}
			if (!isSpotFilled && encounterEntitySpotDefinition.DefaultEntity != null)
			{
				this.BuildArenaAdditionalEntity(arena, encounterEntitySpotDefinition, encounterEntitySpotDefinition.DefaultEntity);
			}
		}
	}

	/// <summary>
	/// Only effect-area definitions produce an entity here; any other definition type returns null,
	/// and the caller then tries its next candidate. A built entity gets its descriptors and a
	/// refresh before it is added to the arena and registered.
	/// </summary>
	private EncounterEntity BuildArenaAdditionalEntity(EncounterArena arena, EncounterEntitySpotDefinition entitySpot, EncounterEntityDefinition additionalEntityDefinition)
	{
		EncounterEntity encounterEntity = null;
		EncounterEntityDefinition_EffectArea encounterEntityDefinition_EffectArea = additionalEntityDefinition as EncounterEntityDefinition_EffectArea;
		if (encounterEntityDefinition_EffectArea != null)
		{
			encounterEntity = new EncounterEffectArea(this.GenerateEncounterEntityGUID(), entitySpot.Radius, encounterEntityDefinition_EffectArea.EntityFilter, entitySpot.Position, arena, encounterEntityDefinition_EffectArea);
		}
		if (encounterEntity != null)
		{
			foreach (SimulationDescriptor descriptor in additionalEntityDefinition.GetDescriptors())
			{
				encounterEntity.AddDescriptor(descriptor, false);
			}
			encounterEntity.Refresh(false);
			arena.AddAdditionalEntity(encounterEntity);
			this.Register(encounterEntity);
		}
		return encounterEntity;
	}

	/// <summary>
	/// A group's array position equals the index given to its constructor, and the playbook comes
	/// from the arena definition at the same index.
	/// </summary>
	private void BuildGroups(EncounterArenaDefinition arenaDefinition)
	{
		int groupsCount = arenaDefinition.GetGroupsCount();
		Encounter.Assert(groupsCount >= 2, "An encounter can't be valid without at least 2 groups (current value = {0})", new object[]
		{
			groupsCount
		});
		this.Groups = new EncounterGroup[groupsCount];
		for (int i = 0; i < groupsCount; i++)
		{
			EncounterPlaybookDefinition playbookByGroupIndex = arenaDefinition.GetPlaybookByGroupIndex(i);
			this.Groups[i] = new EncounterGroup(this.GenerateEncounterEntityGUID(), this, i, playbookByGroupIndex);
			this.Register(this.Groups[i]);
		}
	}

	private bool disposed;

	/// <summary>
	/// Runs its cleanup only when disposing is true, and the disposed flag is set only then, so a
	/// call with false leaves the encounter able to clean up later. Ships still pointing here are
	/// detached before queued destroyed ships are disposed. Removing the handler with a new
	/// delegate works because delegates compare by target and method.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			if (this.ships != null)
			{
				for (int i = 0; i < this.ships.Count; i++)
				{
					Ship ship = this.ships[i];
					if (ship != null && ship.Encounter == this)
					{
						ship.Encounter = null;
					}
				}
				this.ships.Clear();
			}
			if (this.ShipsMarkedForDisposal != null)
			{
				for (int j = 0; j < this.ShipsMarkedForDisposal.Count; j++)
				{
					Ship shipMarkedForDisposal = this.ShipsMarkedForDisposal[j];
					if (shipMarkedForDisposal != null)
					{
						shipMarkedForDisposal.Dispose();
					}
				}
				this.ShipsMarkedForDisposal.Clear();
			}
			if (this.Groups != null)
			{
				for (int k = 0; k < this.Groups.Length; k++)
				{
					this.Groups[k].Dispose();
					this.Groups[k] = null;
				}
				this.Groups = null;
			}
			this.Orbit = null;
			if (this.Arena != null)
			{
				this.Arena.Dispose();
				this.Arena = null;
			}
			if (this.eventService != null)
			{
				this.eventService.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
				this.eventService = null;
			}
			this.entitiesByGUID.Clear();
			this.statisticsRecorders.Clear();
			this.PhasesDuration = null;
			if (this.PhaseReports != null)
			{
				for (int l = 0; l < this.PhaseReports.Count; l++)
				{
					this.PhaseReports[l].Dispose();
				}
				this.PhaseReports.Clear();
			}
			this.disposed = true;
		}
	}

	/// <summary>
	/// Queues a destroyed ship for later disposal only when it belongs to this encounter, is not
	/// already queued, is neither a Mothership nor a HeroShip, and is not indestructible. Ships of
	/// other encounters are ignored.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		EventShipDestroyed eventShipDestroyed = e.RaisedEvent as EventShipDestroyed;
		if (eventShipDestroyed != null && eventShipDestroyed.Ship != null)
		{
			Ship ship = eventShipDestroyed.Ship;
			if (ship.Encounter == this)
			{
				if (!this.ShipsMarkedForDisposal.Contains(ship))
				{
					if (!(ship is Mothership))
					{
						if (!(ship is HeroShip))
						{
							if (!ship.IsIndestructible)
							{
								this.ShipsMarkedForDisposal.Add(ship);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Searches every group's flotilla setups for the ship setup with the same ship GUID and
	/// returns the first found, or null.
	/// </summary>
	private EncounterShipSetup GetEncounterShipSetup(EncounterShip ship)
	{
		for (int i = 0; i < this.Groups.Length; i++)
		{
			EncounterGroup encounterGroup = this.Groups[i];
			for (int j = 0; j < encounterGroup.Setup.FlotillaSetups.Count; j++)
			{
				EncounterFlotillaSetup encounterFlotillaSetup = encounterGroup.Setup.FlotillaSetups[j];
				for (int k = 0; k < encounterFlotillaSetup.ShipSetups.Count; k++)
				{
					EncounterShipSetup encounterShipSetup = encounterFlotillaSetup.ShipSetups[k];
					if (encounterShipSetup.ShipGUID == ship.ShipGUID)
					{
						return encounterShipSetup;
					}
				}
			}
		}
		return null;
	}

	private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Encounter;

	private IEventService eventService;

	/// <summary>
	/// Set by the static constructor from the registry entry Gameplay/Encounter/BattleScale. It is
	/// public and writable, so it is shared by all encounters.
	/// </summary>
	public static float BattleScale;

	/// <summary>
	/// Signature of the handlers in the type-keyed table; the handler casts the instruction to its
	/// own concrete type.
	/// </summary>
	public delegate void ParseReportInstructionDelegate(EncounterReportInstruction instruction, Encounter encounter);

	public delegate void ParseReportInstructionEventDelegate(EncounterReportInstruction_Event instruction, Encounter encounter);
}
