/*
 * Starts quests, checks whether they may start, and keeps the bookkeeping for running quests. The
 * trigger entry points all end in the definition-level TryTriggerQuest: the name-based overload,
 * the tag-based pass, and the minor-faction request. That method fills the shared State through
 * InitState, then checks tags, randomness, repetition, prerequisites and variables before calling
 * Trigger. Register records per-name, per-category and per-subcategory occurrence counts and the
 * global cooldown that later repetition checks read. Targets chosen by one quest are locked so
 * that IsQuestTargetFree can refuse them to later quests while State.CheckLockedTargets is set.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
	/// <summary>
	/// Several quests can carry the same instance ID, so this collects every match. It returns null
	/// rather than an empty list when there is none, so callers must null-check.
	/// </summary>
	List<Quest> IQuestManagementService.GetQuestsByInstanceId(ulong instanceId)
	{
		List<Quest> matchingQuests = quests.Values.Where((Quest quest) => quest.QuestInstanceID == instanceId).ToList();
		if (matchingQuests.Count > 0)
		{
			return matchingQuests;
		}
		return null;
	}

	/// <summary>
	/// Linear scan over all quests. Returns the first quest matching both the instance ID and the
	/// empire index, or null.
	/// </summary>
	Quest IQuestManagementService.GetQuestByInstanceIdAndEmpire(ulong instanceId, int empireIndex)
	{
		foreach (KeyValuePair<ulong, Quest> quest in quests)
		{
			Quest value = quest.Value;
			if (value.QuestInstanceID == instanceId && value.EmpireIndex == empireIndex)
			{
				return value;
			}
		}
		return null;
	}

	/// <summary>
	/// Host only. Starts a minor-faction quest for the initiator unless one already runs for this
	/// minor empire with the initiator among its participants. In that case it returns false, so
	/// the same faction never gets a second quest for the same initiator.
	/// </summary>
	bool IQuestManagementService.HandleMinorFactionQuestRequest(Empire initiator, MinorEmpire target, bool onlyCheck)
	{
		if (!isHosting)
		{
			global::Game.LogError("Server-only function");
			return false;
		}
		QuestExecutable questExecutable = null;
		foreach (KeyValuePair<ulong, QuestExecutable> pair in questExecutables)
		{
			QuestExecutable value = pair.Value;
			if (value.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction && value.ContextGUID == target.GUID && value.Participants.Contains(initiator))
			{
				questExecutable = value;
				break;
			}
		}
		// Eligibility is refreshed just before triggering, so subcategory checks see current data.
		// The tag pass then runs with the initiator as the only target empire and the minor empire
		// as context.
		if (questExecutable == null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			global::Game.AssertNotNull(gameService);
			Game game = gameService.Game as global::Game;
			global::Game.AssertNotNull(game);
			Empire[] empires = new Empire[1] { initiator };
			RefreshSubcategoriesEligibility();
			return questManagementService.Target.TryTriggerQuests(new Tags("MinorFactionQuest"), empires, initiator, target, null, force: false, onlyCheck);
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the shared State and its named Targets before each round of checks. A target whose
	/// source is null is removed, so stale entries from an earlier candidate cannot leak into this
	/// one.
	/// </summary>
	void IQuestManagementService.InitState(Empire[] participants, Empire initiator, IGameEntity context, Empire[] team, Empire empire)
	{
		QuestManagerState state = State;
		state.Participants = participants;
		state.Team = team;
		state.Initiator = initiator;
		state.Context = context;
		if (state.Participants != null)
		{
			state.Targets[ParticipantsTargetName] = state.Participants;
		}
		else
		{
			state.Targets.Remove(ParticipantsTargetName);
		}
		// The Empire target is chosen in order: an explicit empire first, then the single
		// participant when there is exactly one. For example, participants [A] with a null empire
		// gives Empire target [A], while two participants and a null empire remove the target.
		if (empire != null)
		{
			state.Targets[EmpireTargetName] = new Empire[1] { empire };
		}
		else if (state.Participants != null && participants.Length == 1)
		{
			state.Targets[EmpireTargetName] = new Empire[1] { state.Participants[0] };
		}
		else
		{
			state.Targets.Remove(EmpireTargetName);
		}
		if (state.Initiator != null)
		{
			state.Targets[InitiatorTargetName] = new Empire[1] { state.Initiator };
		}
		else
		{
			state.Targets.Remove(InitiatorTargetName);
		}
		SimulationObjectWrapper simulationObjectWrapper = null;
		// A context that is not a SimulationObjectWrapper gets no Context target.
		if (state.Context != null)
		{
			simulationObjectWrapper = state.Context as SimulationObjectWrapper;
		}
		if (simulationObjectWrapper != null)
		{
			state.Targets[ContextTargetName] = new SimulationObjectWrapper[1] { simulationObjectWrapper };
		}
		else
		{
			state.Targets.Remove(ContextTargetName);
		}
		if (state.Team != null)
		{
			state.Targets[TeamTargetName] = state.Team;
		}
		else
		{
			state.Targets.Remove(TeamTargetName);
		}
		// Unlike the targets above, the lesser, pirate and major-empires targets are added only
		// when absent. Once set, they persist across later InitState calls.
		if (!state.Targets.ContainsKey(LesserEmpireTargetName))
		{
			state.Targets[LesserEmpireTargetName] = new Empire[1] { LesserEmpire };
		}
		if (!state.Targets.ContainsKey(PirateEmpireTargetName))
		{
			state.Targets[PirateEmpireTargetName] = new Empire[1] { PirateEmpire };
		}
		if (!state.Targets.ContainsKey(EmpiresTargetName))
		{
			List<SimulationObjectWrapper> majorEmpires = new List<SimulationObjectWrapper>();
			// Only MajorEmpire entries are collected, so the Empires target never holds minor,
			// lesser or pirate empires.
			for (int i = 0; i < Game.EmpiresCount; i++)
			{
				if (Game.Empires[i] is MajorEmpire)
				{
					majorEmpires.Add(Game.Empires[i]);
				}
			}
			state.Targets[EmpiresTargetName] = majorEmpires;
		}
	}

	/// <summary>
	/// Locks are honoured only while State.CheckLockedTargets is set; otherwise every target counts
	/// as free. Matching uses Equals, not reference identity.
	/// </summary>
	bool IQuestManagementService.IsQuestTargetFree(IQuestTarget target)
	{
		if (State.CheckLockedTargets)
		{
			for (int i = 0; i < lockedQuestTargets.Count; i++)
			{
				if (target.Equals(lockedQuestTargets[i]))
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] quest {0} requested target {1}, but it is locked !", State.QuestDefinition, target.ToString());
					}
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// On a client this does nothing; only the host sets executionLocked.
	/// </summary>
	void IQuestManagementService.LockExecution()
	{
		if (isHosting)
		{
			executionLocked = true;
		}
	}

	/// <summary>
	/// Equal targets are stored once, so locking the same target twice neither duplicates it nor
	/// logs again.
	/// </summary>
	void IQuestManagementService.LockQuestTarget(IQuestTarget target)
	{
		for (int i = 0; i < lockedQuestTargets.Count; i++)
		{
			if (target.Equals(lockedQuestTargets[i]))
			{
				return;
			}
		}
		if (GameManager.Preferences.QuestVerboseMode)
		{
			Quest.Log("[Quests] quest {0} locked target {1}", State.QuestDefinition, target.ToString());
		}
		lockedQuestTargets.Add(target);
	}

	/// <summary>
	/// An order is posted only when there are instructions and a player controller. The
	/// instructions are cleared in every case, so the same batch is never posted twice.
	/// </summary>
	void IQuestManagementService.PostInstructions(QuestExecutable executable)
	{
		List<QuestInstruction> instructions = executable.Instructions;
		if (instructions != null && instructions.Count > 0 && PlayerController != null)
		{
			OrderUpdateQuests order = new OrderUpdateQuests(executable.Quests, instructions);
			PostOrder(order);
		}
		executable.ClearInstructions();
	}

	/// <summary>
	/// Counts one occurrence of the quest under its name, category and subcategory. Each record is
	/// created on first use.
	/// </summary>
	void IQuestManagementService.Register(QuestExecutable questExecutable)
	{
		global::Game.AssertNotNull(questExecutable);
		global::Game.AssertNotNull(questExecutable.Quests);
		questExecutables.Add(questExecutable.QuestInstanceID, questExecutable);
		if (!questOccurrences.TryGetValue(questExecutable.QuestDefinition.Name, out var occurrence))
		{
			occurrence = new QuestOccurrence();
			questOccurrences.Add(questExecutable.QuestDefinition.Name, occurrence);
		}
		occurrence.LastStartedOnTurn = Game.Turn;
		occurrence.NumberOfOccurrencesThisGame++;
		// An empire index beyond the per-empire counter array is skipped rather than growing the
		// array.
		for (int i = 0; i < questExecutable.Participants.Length; i++)
		{
			if (questExecutable.Participants[i].Index < occurrence.NumberOfOccurrencesForThisEmpireSoFar.Length)
			{
				occurrence.NumberOfOccurrencesForThisEmpireSoFar[questExecutable.Participants[i].Index]++;
			}
		}
		if (!questCategoryOccurrences.TryGetValue(questExecutable.QuestDefinition.Category, out var categoryOccurrence))
		{
			categoryOccurrence = new QuestOccurrence();
			questCategoryOccurrences.Add(questExecutable.QuestDefinition.Category, categoryOccurrence);
		}
		categoryOccurrence.LastStartedOnTurn = Game.Turn;
		categoryOccurrence.NumberOfOccurrencesThisGame++;
		for (int j = 0; j < questExecutable.Participants.Length; j++)
		{
			if (questExecutable.Participants[j].Index < categoryOccurrence.NumberOfOccurrencesForThisEmpireSoFar.Length)
			{
				categoryOccurrence.NumberOfOccurrencesForThisEmpireSoFar[questExecutable.Participants[j].Index]++;
			}
		}
		if (!questSubCategoryOccurrences.TryGetValue(questExecutable.QuestDefinition.SubCategory, out var subCategoryOccurrence))
		{
			subCategoryOccurrence = new QuestOccurrence();
			questSubCategoryOccurrences.Add(questExecutable.QuestDefinition.SubCategory, subCategoryOccurrence);
		}
		subCategoryOccurrence.LastStartedOnTurn = Game.Turn;
		subCategoryOccurrence.NumberOfOccurrencesThisGame++;
		for (int k = 0; k < questExecutable.Participants.Length; k++)
		{
			if (questExecutable.Participants[k].Index < subCategoryOccurrence.NumberOfOccurrencesForThisEmpireSoFar.Length)
			{
				subCategoryOccurrence.NumberOfOccurrencesForThisEmpireSoFar[questExecutable.Participants[k].Index]++;
			}
		}
		// The cooldown scales with game speed and rounds up. For example, a cooldown of 5 at a
		// multiplier of 1.5 gives 7.5, which becomes 8, so no global quest may start before the
		// current turn plus 8.
		if (questExecutable.QuestDefinition.GlobalRepetition != null && questExecutable.QuestDefinition.GlobalRepetition.GlobalCooldown > 0)
		{
			int globalCooldown = (int)Math.Ceiling((double)(questExecutable.QuestDefinition.GlobalRepetition.GlobalCooldown * cachedGameSpeedMultiplier));
			nextPossibleGlobalQuestTurn = endTurnService.Target.Turn + globalCooldown;
		}
	}

	/// <summary>
	/// Markers are grouped by the GUID of the target they are bound to, and are also registered
	/// with the game entity repository. The bound GUID must be valid before the marker is used as a
	/// key.
	/// </summary>
	void IQuestManagementService.Register(QuestMarker questMarker)
	{
		global::Game.AssertNotNull(questMarker);
		global::Game.AssertNotNull(gameEntityRepositoryService);
		global::Game.Assert(questMarker.BoundTargetGUID.IsValid);
		if (!questMarkersByTarget.TryGetValue((ulong)questMarker.BoundTargetGUID, out var value))
		{
			value = new List<QuestMarker>();
			questMarkersByTarget.Add((ulong)questMarker.BoundTargetGUID, value);
		}
		value.Add(questMarker);
        gameEntityRepositoryService.Target.Register(questMarker);
	}

	/// <summary>
	/// Matching markers are gathered first and unregistered afterwards. This way the enumeration of
	/// questMarkersByTarget finishes before any Unregister call runs.
	/// </summary>
	void IQuestManagementService.RemoveMarkersOfQuest(ulong questInstanceID)
	{
		List<QuestMarker> markersToUnregister = new List<QuestMarker>();
		foreach (KeyValuePair<ulong, List<QuestMarker>> item in questMarkersByTarget)
		{
			List<QuestMarker> value = item.Value;
			for (int index = value.Count - 1; index >= 0; index--)
			{
				QuestMarker questMarker = value[index];
				if (questMarker.QuestInstanceID == questInstanceID)
				{
					markersToUnregister.Add(questMarker);
				}
			}
		}
		for (int i = 0; i < markersToUnregister.Count; i++)
		{
			questManagementService.Target.Unregister(markersToUnregister[i]);
		}
	}

	/// <summary>
	/// Serializes an arbitrary quest variable value. The value is preceded by its
	/// assembly-qualified type name, and a null value is written as an empty name.
	/// </summary>
	object IQuestManagementService.SerializeVariable(IElementsSerializer serializer, IVersionProvider versionProvider, object value)
	{
		string typeName = null;
		if (serializer.Mode == global::Cyrotor.Serialization.Serializer.SerializationMode.Write)
		{
			if (value == null)
			{
				typeName = string.Empty;
			}
			else
			{
				Type type = value.GetType();
				typeName = type.AssemblyQualifiedName;
			}
			serializer.SerializeElement("Type", typeName);
		}
		else
		{
			typeName = serializer.SerializeElement("Type", typeName);
		}
		// In both modes an empty type name means a null value, so null is returned without calling
		// any variable serializer.
		if (string.IsNullOrEmpty(typeName))
		{
			return null;
		}
		Type variableType = Type.GetType(typeName);
		// On read, a value-type variable gets a default boxed instance for the serializer to fill.
		if (serializer.Mode == global::Cyrotor.Serialization.Serializer.SerializationMode.Read && variableType.IsValueType)
		{
			value = Activator.CreateInstance(variableType);
		}
		// An exact type match wins. Otherwise the first registered type assignable from the
		// variable type is used, in the dictionary's enumeration order.
		if (!variableSerializers.TryGetValue(variableType, out var variableSerializer))
		{
			foreach (KeyValuePair<Type, VariableSerializer> pair in variableSerializers)
			{
				if (pair.Key.IsAssignableFrom(variableType))
				{
					variableSerializer = pair.Value;
					break;
				}
			}
		}
		// With no serializer found, the error is logged and the value is returned unchanged.
		if (variableSerializer == null)
		{
			Quest.LogError("[Quests] Could not serialize quest variable value of type {0}. Please define a custom serializer for that type.", variableType.ToString());
		}
		else
		{
			value = variableSerializer(serializer, versionProvider, value);
		}
		return value;
	}

	/// <summary>
	/// Decides whether one quest definition starts, and starts it unless onlyCheck is set. force
	/// skips the per-turn, minimum-turn, tag, random, repetition and prerequisite checks, but
	/// variable evaluation still runs and can still fail.
	/// </summary>
	bool IQuestManagementService.TryTriggerQuest(QuestDefinition candidate, Tags tags, Empire[] targetEmpires, Empire initiator, IGameEntity context, QuestTeam[] preMadeTeams, bool force, bool onlyCheck)
	{
		global::Game.AssertNotNull(candidate);
		global::Game.AssertNotNull(targetEmpires);
		global::Game.Assert(targetEmpires.Length > 0);
		if (!force)
		{
			// The name is recorded before the later checks run. A candidate that then fails is not
			// checked again this turn.
			if (candidate.SingleCheckPerTurn)
			{
				if (questsCheckedThisTurn.Contains(candidate.Name))
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger because it was already checked this turn", candidate.Name);
					}
					return false;
				}
				questsCheckedThisTurn.Add(candidate.Name);
			}
			// The minimum turn uses the tutorial level of empire 0 and scales with game speed,
			// rounding up. For example, a minimum of 10 at multiplier 2 gives 20: at turn 18, 19 <
			// 20 fails, and at turn 19 the check passes.
			int tutorialLevel = (int)Game.Empires[0].GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
			int minimumTurn = candidate.GetMinimumTurn(tutorialLevel);
			int scaledMinimumTurn = (int)Math.Ceiling((double)(minimumTurn * cachedGameSpeedMultiplier));
			if (Game.Turn + 1 < scaledMinimumTurn)
			{
				if (GameManager.Preferences.QuestVerboseMode)
				{
					Quest.Log("[Quests] {0} didn't trigger because game turn hasn't reached quest's minimum ({1})", candidate.Name, minimumTurn);
				}
				return false;
			}
		}
		// State is initialised without participants here, so the tag check only sees initiator and
		// context targets.
		State.QuestDefinition = candidate;
		questManagementService.Target.InitState(null, initiator, context, null, null);
		bool passed;
		// Tags are skipped when forced or when no tags are given, as in the name-based overload.
		if (!force && tags != null)
		{
			passed = CheckTags(candidate, tags);
			if (!passed)
			{
				if (GameManager.Preferences.QuestVerboseMode)
				{
					string arg = ((candidate.Tags != null) ? candidate.Tags.ToString() : string.Empty);
					Quest.Log("[Quests] {0} didn't trigger because tags failed. Needed tags: {1}, quest tags: {2}", candidate.Name, tags, arg);
				}
				return false;
			}
		}
		StaticString subCategory = StaticString.Empty;
		if (!StaticString.IsNullOrEmpty(candidate.SubCategory))
		{
			subCategory = candidate.SubCategory;
		}
		switch (candidate.QuestTriggeringContext.Type)
		{
		// Each target empire is tried on its own, in array order. The first empire passing every
		// check triggers the quest and ends the method, so later empires are not tried. If none
		// passes, the method returns false.
		case QuestTriggeringContextType.Solo:
		{
			for (int i = 0; i < targetEmpires.Length; i++)
			{
				Empire empire = targetEmpires[i];
				if (empire.HasBeenEliminated)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger because {1} is eliminated", candidate.Name, empire);
					}
					continue;
				}
				Empire[] participants = new Empire[1] { targetEmpires[i] };
				if (!force && candidate.CheckRandom && !CheckRandom(candidate, subCategory, participants))
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger because subcategory {1} failed its random check for empire {2}", candidate.Name, subCategory, empire);
					}
					continue;
				}
				// Re-initialising with the single participant also makes it the Empire target for
				// repetition, prerequisites and variables.
				questManagementService.Target.InitState(participants, initiator, context, null, null);
				passed = force || CheckRepetition(candidate, empire);
				if (!passed)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger for {1} because repetition failed", candidate.Name, empire.Name);
					}
					continue;
				}
				// These lists are fresh for each empire, so values gathered during a failed
				// attempt are dropped.
				List<QuestVariable> globalVariables = new List<QuestVariable>();
				List<QuestVariable> localVariables = new List<QuestVariable>();
				List<QuestInstruction> instructionList = new List<QuestInstruction>();
				List<IQuestTarget> lockedTargets = new List<IQuestTarget>();
				if (candidate.EvaluatePrerequisitesBeforeVariables)
				{
					passed = force || questManagementService.Target.CheckQuestPrerequisites(candidate, State.QuestVariables, State.Targets);
					if (!passed)
					{
						if (GameManager.Preferences.QuestVerboseMode)
						{
							Quest.Log("[Quests] {0} didn't trigger for {1} because prerequisites failed", candidate.Name, empire.Name);
						}
						continue;
					}
				}
				if (candidate.Variables != null)
				{
					passed = CheckVariables(candidate.Variables.Variables, globalVariables, localVariables, instructionList, lockedTargets, null, null);
					if (!passed)
					{
						if (GameManager.Preferences.QuestVerboseMode)
						{
							Quest.Log("[Quests] {0} didn't trigger for {1} because variables failed", candidate.Name, empire.Name);
						}
						continue;
					}
				}
				if (!candidate.EvaluatePrerequisitesBeforeVariables)
				{
					passed = force || questManagementService.Target.CheckQuestPrerequisites(candidate, State.QuestVariables, State.Targets);
					if (!passed)
					{
						if (GameManager.Preferences.QuestVerboseMode)
						{
							Quest.Log("[Quests] {0} didn't trigger for {1} because prerequisites failed", candidate.Name, empire.Name);
						}
						continue;
					}
				}
				// With onlyCheck the method still returns true, but it locks no targets, adds no
				// static rewards and triggers nothing.
				if (!onlyCheck)
				{
					GetStaticRewards(candidate, instructionList, participants);
					QuestVariable[] globalVariablesToSync = globalVariables.ToArray();
					QuestVariable[] localVariablesToSync = localVariables.ToArray();
					QuestInstruction[] instructions = instructionList.ToArray();
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} triggered for {1}", candidate.Name, empire.Name);
					}
					for (int j = 0; j < lockedTargets.Count; j++)
					{
						questManagementService.Target.LockQuestTarget(lockedTargets[j]);
					}
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Trigger] triggering {0} for Empire {1}", candidate.Name, empire);
					}
					UpdateEligibilityOnQuestTrigger(participants, subCategory);
					Trigger(participants, initiator, context, new Empire[0], candidate, globalVariablesToSync, localVariablesToSync, instructions, null);
				}
				return true;
			}
			break;
		}
		// Multi: one quest instance is shared by all participants, who are checked together.
		case QuestTriggeringContextType.Multi:
		{
			List<QuestVariable> globalVariables = new List<QuestVariable>();
			List<QuestVariable> localVariables = new List<QuestVariable>();
			List<QuestInstruction> instructionList = new List<QuestInstruction>();
			List<QuestTeam> teamList = new List<QuestTeam>();
			List<IQuestTarget> lockedTargets = new List<IQuestTarget>();
			Empire[] participants = null;
			QuestVariableDefinition readParticipantsVariableDefinition = null;
			// The participants variable is looked up by name among the definition's variables. If
			// several share the name, the first is used.
			if (!string.IsNullOrEmpty(candidate.QuestTriggeringContext.ParticipantsVarName) && candidate.Variables != null)
			{
				for (int k = 0; k < candidate.Variables.Variables.Length; k++)
				{
					QuestVariableDefinition questVariableDefinition = candidate.Variables.Variables[k];
					if (questVariableDefinition.VarName == candidate.QuestTriggeringContext.ParticipantsVarName)
					{
						readParticipantsVariableDefinition = questVariableDefinition;
						break;
					}
				}
			}
			string participantsVariableNameFilter = null;
			// A participants variable with a query lets CheckVariables resolve participants
			// through HandleParticipantVariable. Otherwise the target empires are the
			// participants, and a named variable without a query is pre-filled with them.
			if (readParticipantsVariableDefinition != null && readParticipantsVariableDefinition.Query != null)
			{
				participantsVariableNameFilter = readParticipantsVariableDefinition.VarName;
			}
			else
			{
				participants = targetEmpires;
				if (readParticipantsVariableDefinition != null)
				{
					QuestVariable item = new QuestVariable(readParticipantsVariableDefinition.VarName, targetEmpires);
					globalVariables.Add(item);
				}
			}
			questManagementService.Target.InitState(participants, initiator, context, null, null);
			if (candidate.EvaluatePrerequisitesBeforeVariables)
			{
				passed = force || questManagementService.Target.CheckQuestPrerequisites(candidate, State.QuestVariables, State.Targets);
				if (!passed)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger because prerequisites failed", candidate.Name);
					}
					return false;
				}
			}
			if (candidate.Variables != null)
			{
				passed = CheckVariables(candidate.Variables.Variables, globalVariables, localVariables, instructionList, lockedTargets, participantsVariableNameFilter, HandleParticipantVariable);
				if (!passed)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger because shared variables failed", candidate.Name);
					}
					return false;
				}
			}
			// Participants still unknown here come from the evaluated participants variable in
			// State, which must enumerate as empires.
			if (participants == null)
			{
				global::Game.AssertNotNull(readParticipantsVariableDefinition);
				QuestVariable questVariable = State.QuestVariables.FirstOrDefault((QuestVariable variable) => variable.Name == readParticipantsVariableDefinition.VarName);
				global::Game.AssertNotNull(questVariable);
				IEnumerable<Empire> participantEmpires;
				if (!questVariable.TryGetEnumerableValue(out participantEmpires))
				{
					Quest.LogError("[Quests] In quest {0}, the participants variable named {1} does not contain a list of empires !", candidate.Name, questVariable.Name);
					return false;
				}
				participants = participantEmpires.ToArray();
			}
			// Eliminated empires are dropped after variable evaluation. The random and repetition
			// checks therefore only see living participants.
			participants = participants.Where((Empire element) => !element.HasBeenEliminated).ToArray();
			if (participants.Length == 0)
			{
				if (GameManager.Preferences.QuestVerboseMode)
				{
					Quest.Log("[Quests] {0} didn't trigger because all participants are eliminated", candidate.Name);
				}
				return false;
			}
			// The random check covers the whole group at once, so one failure stops the quest for
			// everyone.
			if (!force && candidate.CheckRandom && !CheckRandom(candidate, subCategory, participants))
			{
				return false;
			}
			passed = force || CheckGlobalRepetition(candidate, participants);
			if (!passed)
			{
				if (GameManager.Preferences.QuestVerboseMode)
				{
					Quest.Log("[Quests] {0} didn't trigger because global repetition failed", candidate.Name);
				}
				return false;
			}
			// The loop body is empty. The increment step runs CheckRepetition for participants[l],
			// and the condition stops at the first failure, so passed ends false if any participant
			// fails. With force, passed always stays true.
			for (int l = 0; l < participants.Length && passed; passed = force || CheckRepetition(candidate, participants[l]), l++)
			{
			}
			if (!passed)
			{
				if (GameManager.Preferences.QuestVerboseMode)
				{
					Quest.Log("[Quests] {0} didn't trigger because repetition failed", candidate.Name);
				}
				return false;
			}
			// Team members come from the team's members variable when it is not empty. Otherwise
			// they come from the pre-made team with the same name, and the last matching name wins
			// because the loop has no break. Teams left without members are dropped.
			QuestTriggeringContextMulti questTriggeringContextMulti = candidate.QuestTriggeringContext as QuestTriggeringContextMulti;
			if (questTriggeringContextMulti != null && questTriggeringContextMulti.Distribution != null && questTriggeringContextMulti.Distribution.Teams != null && questTriggeringContextMulti.Distribution.Teams.Length > 0)
			{
				for (int m = 0; m < questTriggeringContextMulti.Distribution.Teams.Length; m++)
				{
					QuestTeam questTeam = questTriggeringContextMulti.Distribution.Teams[m];
					Empire[] members = null;
					if (!string.IsNullOrEmpty(questTeam.MembersVarName))
					{
						QuestVariable membersVariable = State.QuestVariables.FirstOrDefault((QuestVariable variable) => variable.Name == questTeam.MembersVarName);
						if (!membersVariable.IsEmpty())
						{
							if (!membersVariable.TryGetEnumerableValue(out IEnumerable<Empire> memberEmpires))
							{
								Quest.LogError("[Quests] In quest {0}, the team members variable named {1} does not contain a list of empires !", candidate.Name, membersVariable.Name);
								return false;
							}
							members = memberEmpires.ToArray();
						}
					}
					if (members == null && preMadeTeams != null)
					{
						for (int n = 0; n < preMadeTeams.Length; n++)
						{
							QuestTeam preMadeTeam = preMadeTeams[n];
							if (preMadeTeam.Name == questTeam.Name)
							{
								members = preMadeTeam.Members;
							}
						}
					}
					if (members != null)
					{
						QuestTeam clonedTeam = questTeam.Clone() as QuestTeam;
						clonedTeam.Members = members;
						teamList.Add(clonedTeam);
					}
				}
			}
			// When prerequisites run after variables, they also come after participant resolution
			// and team building, so they see the final State.
			if (!candidate.EvaluatePrerequisitesBeforeVariables)
			{
				passed = force || questManagementService.Target.CheckQuestPrerequisites(candidate, State.QuestVariables, State.Targets);
				if (!passed)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0} didn't trigger because prerequisites failed", candidate.Name);
					}
					return false;
				}
			}
			if (!onlyCheck)
			{
				GetStaticRewards(candidate, instructionList, participants);
				QuestTeam[] teams = null;
				if (teamList.Count > 0)
				{
					teams = teamList.ToArray();
				}
				Empire[] otherParticipants;
				// For minor-faction quests, the other participants are all participants except the
				// initiator. The array size assumes the initiator appears exactly once in
				// participants, as the assertion checks. For other categories the array is empty.
				if (candidate.Category == QuestDefinition.CategoryMinorFaction)
				{
					global::Game.AssertNotNull(initiator);
					global::Game.Assert(participants.Contains(initiator));
					otherParticipants = new Empire[participants.Length - 1];
					int count = 0;
					for (int p = 0; p < participants.Length; p++)
					{
						Empire participant = participants[p];
						if (participant != initiator)
						{
							otherParticipants[count] = participant;
							count++;
						}
					}
				}
				else
				{
					otherParticipants = new Empire[0];
				}
				for (int q = 0; q < lockedTargets.Count; q++)
				{
					questManagementService.Target.LockQuestTarget(lockedTargets[q]);
				}
				if (GameManager.Preferences.QuestVerboseMode)
				{
					for (int r = 0; r < participants.Length; r++)
					{
						Quest.Log("[Trigger] triggering {0} for Empire {1}", candidate.Name, participants[r]);
					}
				}
				UpdateEligibilityOnQuestTrigger(participants, subCategory);
				Trigger(participants, initiator, context, otherParticipants, candidate, globalVariables.ToArray(), localVariables.ToArray(), instructionList.ToArray(), teams);
			}
			return true;
		}
		}
		return false;
	}

	/// <summary>
	/// Resolves a quest by name and empire indexes, then runs the definition-level check with no
	/// tags and onlyCheck off. The tag check is therefore skipped.
	/// </summary>
	bool IQuestManagementService.TryTriggerQuest(StaticString questName, int[] targetEmpireIndexes, int initiatorIndex, IGameEntity context, QuestTeam[] teams, bool force)
	{
		Empire[] empires = null;
		Empire initiator = null;
		QuestDefinition questDefinition = QuestDefinitions.GetValue(questName);
		if (questDefinition == null)
		{
			global::Game.LogError("There is no quest definition with the name {0}.", questName);
			return false;
		}
		// Every given index must name a major empire, or the whole call fails. A null or empty
		// index array targets all major empires.
		if (targetEmpireIndexes != null && targetEmpireIndexes.Length > 0)
		{
			empires = new Empire[targetEmpireIndexes.Length];
			for (int i = 0; i < targetEmpireIndexes.Length; i++)
			{
				Empire targetEmpire = Game.Empires[targetEmpireIndexes[i]];
				if (!(targetEmpire is MajorEmpire))
				{
					Quest.LogError("[Quests] tried to trigger quest {0} on a non-major empire!", questName);
					return false;
				}
				empires[i] = targetEmpire;
			}
		}
		else
		{
			empires = Game.EnumerableMajorEmpires.ToArray();
		}
		// A negative initiator index means the quest has no initiator.
		if (initiatorIndex >= 0)
		{
			initiator = Game.Empires[initiatorIndex];
			if (!(initiator is MajorEmpire))
			{
				Quest.LogError("[Quests] tried to initiate quest {0} with a non-major empire!", questName);
				return false;
			}
		}
		return questManagementService.Target.TryTriggerQuest(questDefinition, null, empires, initiator, context, teams, force, onlyCheck: false);
	}

	/// <summary>
	/// Runs one triggering pass over all main quests, grouped by subcategory. It stops at the first
	/// quest that triggers, or that passes when onlyCheck is set.
	/// </summary>
	bool IQuestManagementService.TryTriggerQuests(Tags tags, Empire[] targetEmpires, Empire initiator, IGameEntity context, QuestTeam[] teams, bool force, bool onlyCheck)
	{
		if (GameManager.Preferences.QuestVerboseMode)
		{
			Quest.Log("[Trigger] Starting Quest Triggering Pass, Tags : {0}", tags);
		}
		// Minor empires are removed in place by shifting the later entries left, which changes the
		// caller's array contents. The i-- makes the loop recheck the slot that was just filled.
		// For example, [A, Minor B, C] becomes [A, C, C] with count 2, then is resized locally to
		// [A, C].
		int count = targetEmpires.Length;
		for (int i = 0; i < count; i++)
		{
			if (targetEmpires[i] is MinorEmpire)
			{
				Quest.LogWarning("[Quests] Removing MinorEmpire #{0} from the list of candidates to start quests with tags '{1}'", targetEmpires[i].Index, tags);
				for (int j = i + 1; j < count; j++)
				{
					targetEmpires[j - 1] = targetEmpires[j];
				}
				count--;
				i--;
			}
		}
		if (count > 0)
		{
			if (count != targetEmpires.Length)
			{
				Array.Resize(ref targetEmpires, count);
			}
			// Subcategory order and candidate order are both shuffled from a fresh seed. Which
			// quest gets tried first therefore varies between passes.
			Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(GetNextRandomSeed());
			List<StaticString> subCategories = new List<StaticString>(mainQuestsBySubCategory.Keys);
			subCategories.Shuffle(random);
			List<QuestDefinition> candidates = new List<QuestDefinition>();
			for (int n = 0; n < subCategories.Count; n++)
			{
				candidates.Clear();
				candidates.AddRange(mainQuestsBySubCategory[subCategories[n]]);
				candidates.Shuffle(random);
				for (int k = 0; k < candidates.Count; k++)
				{
					QuestDefinition questDefinition = candidates[k];
					// A failed candidate falls back to its alternate version, and so on down the
					// chain. The candidate's loop ends at the first definition that has no
					// alternate.
					while (true)
					{
						if (questManagementService.Target.TryTriggerQuest(questDefinition, tags, targetEmpires, initiator, context, teams, force, onlyCheck))
						{
							if (GameManager.Preferences.QuestVerboseMode)
							{
								Quest.Log("[Trigger] Ending Quest Triggering Pass");
							}
							return true;
						}
						if (StaticString.IsNullOrEmpty(questDefinition.AlternateVersion))
						{
							break;
						}
						questDefinition = alternateQuests[questDefinition.AlternateVersion];
						global::Game.AssertNotNull(questDefinition);
					}
				}
			}
		}
		if (GameManager.Preferences.QuestVerboseMode)
		{
			Quest.Log("[Trigger] Ending Quest Triggering Pass");
		}
		return false;
	}
}
