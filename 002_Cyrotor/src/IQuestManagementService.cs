/*
 * Service that runs quests and tutorials: it triggers them from tags, definitions or names, checks
 * prerequisites, evaluates variables and rewards, registers executables and markers, tracks
 * effects by GUID, and locks quest targets. It also exposes a state, a lesser empire and a
 * DatabaseReloaded event. Its execution lock is paired with UnlockExecution, which returns an
 * IEnumerator, whereas LockExecution returns nothing.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface IQuestManagementService : IService
{
	event Action DatabaseReloaded;

	QuestManagerState State { get; }

	LesserEmpire LesserEmpire { get; }

	void ActivateTriggers(QuestExecutable questExecutable);

	void AddEffect(GameEntityGUID guid, ulong questInstanceID, StaticString effectName, QuestEffectContext context);

	/// <summary>
	/// Two prerequisite checks: one over an explicit prerequisite array plus a quest name, one over
	/// a whole definition. Both take the variables and a targets map keyed by StaticString.
	/// </summary>
	bool CheckQuestPrerequisites(QuestPrerequisitesDefinition[] questPrerequisites, List<QuestVariable> variables, Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets, StaticString questName);

	bool CheckQuestPrerequisites(QuestDefinition questDefinition, List<QuestVariable> variables, Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets);

	/// <summary>
	/// picks defaults to 0 and empire to null; any further arguments go through the params array.
	/// </summary>
	void Drop(StaticString droplistName, List<IDroppable> droppables, int picks = 0, Empire empire = null, params object[] parameters);

	/// <summary>
	/// Reward evaluation takes the step name and objective set index to place the reward, and
	/// ignoreDynamicPreviewRewards defaults to false.
	/// </summary>
	QuestReward EvaluateReward(QuestDefinition questDefinition, StaticString stepName, int objectiveSetIndex, QuestRewardItemDefinition rewardDefinition, List<QuestVariableRepository> variableRepositories, Empire empire, QuestReward.State rewardState, bool ignoreDynamicPreviewRewards = false);

	/// <summary>
	/// Takes separate lists for quest variables and global variables, plus lists for pending
	/// instructions and for quest targets to lock; it returns a bool.
	/// </summary>
	bool EvaluateVariables(QuestDefinition questDefinition, Empire[] participants, Empire initiator, IGameEntity context, Empire[] team, QuestVariableDefinition[] questVariableDefinitions, List<QuestVariable> vars, List<QuestVariable> globalVars, List<QuestInstruction> pendingInstructions, List<IQuestTarget> questTargetsToLock);

	QuestEffect GetEffect(GameEntityGUID guid);

	Empire GetBestEmpireForRewardEvaluation(Empire[] candidates);

	IEnumerable<QuestMarker> GetMarkers(ulong questInstanceID, int empireIndex);

	IEnumerable<QuestMarker> GetMarkers(GameEntityGUID targetGameEntityGuid);

	List<Quest> GetQuestsByInstanceId(ulong instanceId);

	Quest GetQuestByInstanceIdAndEmpire(ulong instanceId, int empireIndex);

	bool HandleMinorFactionQuestRequest(Empire initiator, MinorEmpire target, bool onlyCheck = false);

	/// <summary>
	/// Every parameter is optional and defaults to null.
	/// </summary>
	void InitState(Empire[] participants = null, Empire initiator = null, IGameEntity context = null, Empire[] team = null, Empire empire = null);

	/// <summary>
	/// Target locking uses three calls on IQuestTarget: IsQuestTargetFree tests a target, while
	/// LockQuestTarget and UnlockQuestTarget change its lock.
	/// </summary>
	bool IsQuestTargetFree(IQuestTarget target);

	void LockQuestTarget(IQuestTarget target);

	void LockExecution();

	void PostInstructions(QuestExecutable executable);

	/// <summary>
	/// Register and Unregister are each overloaded for QuestExecutable and QuestMarker.
	/// </summary>
	void Register(QuestExecutable questExecutable);

	void Register(QuestMarker questMarker);

	void RemoveEffect(GameEntityGUID guid);

	/// <summary>
	/// Removes effects and markers by quest instance ID, the same ulong key that
	/// GetQuestsByInstanceId uses.
	/// </summary>
	void RemoveEffectsOfQuest(ulong questInstanceID);

	void RemoveMarkersOfQuest(ulong questInstanceID);

	object SerializeVariable(IElementsSerializer serializer, IVersionProvider versionProvider, object value);

	bool TryCancelQuest(Empire empire, StaticString questDefinitionName);

	/// <summary>
	/// force and onlyCheck default to false. The StaticString overload below takes empire indexes
	/// instead, with initiatorIndex defaulting to -1 rather than a null Empire, and it has no
	/// onlyCheck.
	/// </summary>
	bool TryTriggerQuest(QuestDefinition candidate, Tags tags, Empire[] targetEmpires, Empire initiator = null, IGameEntity context = null, QuestTeam[] teams = null, bool force = false, bool onlyCheck = false);

	bool TryTriggerQuest(StaticString questName, int[] targetEmpireIndexes = null, int initiatorIndex = -1, IGameEntity context = null, QuestTeam[] teams = null, bool force = false);

	/// <summary>
	/// Plural form that triggers by tags over the target empires, without a single candidate
	/// definition.
	/// </summary>
	bool TryTriggerQuests(Tags tags, Empire[] targetEmpires, Empire initiator = null, IGameEntity context = null, QuestTeam[] teams = null, bool force = false, bool onlyCheck = false);

	bool TryTriggerTutorials(Tags tags, Empire initiator);

	/// <summary>
	/// Single-tutorial trigger that takes tag keys and an explicit force flag, with no defaults,
	/// unlike TryTriggerTutorials.
	/// </summary>
	bool TryTriggerTutorial(TutorialDefinition definition, Tags tags, StaticString[] keys, Empire initiator, bool force);

	void UnlockQuestTarget(IQuestTarget target);

	System.Collections.IEnumerator UnlockExecution();

	void Unregister(QuestExecutable questExecutable);

	void Unregister(QuestMarker questMarker);
}
