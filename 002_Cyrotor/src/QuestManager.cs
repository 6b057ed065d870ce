/*
 * Holds the quest manager's working state and implements its debug tools, its text and binary
 * dumps, and part of the quest management service: prerequisite checks, droplist picking, reward
 * evaluation, variable evaluation and marker lookup. Several service methods call other service
 * methods through questManagementService.Target instead of calling this instance directly, so
 * whatever that reference resolves to handles those nested calls. DebugReloadDatabase raises
 * DatabaseReloaded and then wipes all runtime quest state through DebugClearQuests. Only after
 * that does it reload the definition databases and rebuild the derived tables. Both dumps copy
 * quests, markers and effects into shared static lists sorted by GUID, so their output does not
 * depend on dictionary order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

[SerializationVersion(1u)]
public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
	/// <summary>
	/// Descriptor names applied to game entities, keyed by the entity GUID value; DebugClearQuests
	/// looks each entity up and removes these descriptors from its simulation object.
	/// </summary>
	private Dictionary<ulong, List<StaticString>> questDescriptorsByTarget = new Dictionary<ulong, List<StaticString>>();

	/// <summary>
	/// Descriptor names keyed by entity GUID value; DebugClearQuests removes them from the research
	/// simulation object of the matching Empire's DepartmentOfScience, and ignores entities that
	/// are not empires.
	/// </summary>
	private Dictionary<ulong, List<StaticString>> technoDescriptors = new Dictionary<ulong, List<StaticString>>();

	private Dictionary<StaticString, List<QuestDefinition>> mainQuestsBySubCategory = new Dictionary<StaticString, List<QuestDefinition>>();

	private Dictionary<StaticString, bool[]> subcategoriesEligibility = new Dictionary<StaticString, bool[]>();

	private Dictionary<StaticString, QuestDefinition> alternateQuests = new Dictionary<StaticString, QuestDefinition>();

	private List<TutorialDefinition> mainTutorials = new List<TutorialDefinition>();

	private List<StaticString> questsCheckedThisTurn = new List<StaticString>();

	/// <summary>
	/// Triggers deferred by ActivateTriggers, each stamped with the turn it should fire on; emptied
	/// by DebugClearQuests.
	/// </summary>
	private List<QuestQuestTrigger> pendingQuestTriggers = new List<QuestQuestTrigger>();

	private List<ulong> questsPendingExecution = new List<ulong>();

	private List<ulong> questsPendingCleanup = new List<ulong>();

	private Dictionary<ulong, QuestEffect> questEffects = new Dictionary<ulong, QuestEffect>();

	private PlayerController playerController;

	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepositoryService;

	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

	/// <summary>
	/// Managed quests; DebugClearQuests releases each one, unregisters it from the entity
	/// repository and then empties the map, and the dumps sort the values by GUID.
	/// </summary>
	private Dictionary<ulong, Quest> quests = new Dictionary<ulong, Quest>();

	private Dictionary<ulong, QuestExecutable> questExecutables = new Dictionary<ulong, QuestExecutable>();

	/// <summary>
	/// Markers grouped by the GUID value of their bound target; GetMarkers(GameEntityGUID) casts
	/// the GUID to ulong to look a group up.
	/// </summary>
	private Dictionary<ulong, List<QuestMarker>> questMarkersByTarget = new Dictionary<ulong, List<QuestMarker>>();

	private Dictionary<StaticString, QuestOccurrence> questOccurrences = new Dictionary<StaticString, QuestOccurrence>();

	private Dictionary<StaticString, QuestOccurrence> questCategoryOccurrences = new Dictionary<StaticString, QuestOccurrence>();

	private Dictionary<StaticString, QuestOccurrence> questSubCategoryOccurrences = new Dictionary<StaticString, QuestOccurrence>();

	/// <summary>
	/// Shared interpreter context; CheckQuestPrerequisites locks on it and clears it before loading
	/// variables, so registrations from one check are not visible to another.
	/// </summary>
	private Cyrotor.Unity.Framework.InterpreterContext interpreterContext = new Cyrotor.Unity.Framework.InterpreterContext();

	private Dictionary<StaticString, float[]> subCategoryTriggeringProbabilities = new Dictionary<StaticString, float[]>();

	private Dictionary<Type, VariableSerializer> variableSerializers = new Dictionary<Type, VariableSerializer>();

	/// <summary>
	/// Droppables without CanHaveDuplicate that Drop has already handed out, used to reject repeats
	/// of the same unique item.
	/// </summary>
	private List<IDroppable> droppedUniqueItems = new List<IDroppable>();

	private List<IQuestTarget> lockedQuestTargets = new List<IQuestTarget>();

	private Cyrotor.WeakReference<IEndTurnService> endTurnService;

	private bool isHosting;

	private int currentTurn = -1;

	private int randomRequestId;

	/// <summary>
	/// Server state type compared in ActivateTriggers; triggers fire immediately only during turn
	/// begin, AI turn begin or the main turn state.
	/// </summary>
	private Type currentGameServerState;

	private Cyrotor.WeakReference<IPositioningService> positioningService;

	private float cachedGameSpeedMultiplier = 1f;

	/// <summary>
	/// Reset to -1 by DebugClearQuests.
	/// </summary>
	private int nextPossibleGlobalQuestTurn = -1;

	/// <summary>
	/// Next quest instance ID to hand out; it starts at 1, and DebugUnlockRewardsFromQuest takes
	/// the current value and then increments it.
	/// </summary>
	private ulong nextInstanceID = 1UL;

	/// <summary>
	/// Service reference through which nested service calls such as Drop, EvaluateReward, InitState
	/// and CheckQuestPrerequisites are routed.
	/// </summary>
	private Cyrotor.WeakReference<IQuestManagementService> questManagementService;

	private bool executionLocked;

	private List<GameEvent> queuedEvents = new List<GameEvent>();

	/// <summary>
	/// Coroutine that notifies DatabaseReloaded subscribers before any state is cleared. Each
	/// database reload is awaited in turn before the next one starts.
	/// </summary>
	public IEnumerator DebugReloadDatabase()
	{
		if (this.PrivateDatabaseReloaded != null)
		{
			this.PrivateDatabaseReloaded();
		}
		// Clearing comes before the reload, so no quest instance, marker or applied descriptor
		// still refers to a definition that is about to be replaced.
		this.DebugClearQuests();
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		global::Game.AssertNotNull(runtimeService);
		yield return base.StartCoroutine(runtimeService.ReloadDatabase(typeof(QuestDefinition)));
		yield return base.StartCoroutine(runtimeService.ReloadDatabase(typeof(TutorialDefinition)));
		yield return base.StartCoroutine(runtimeService.ReloadDatabase(typeof(QuestEffectDefinition)));
		yield return base.StartCoroutine(runtimeService.ReloadDatabase(typeof(QuestTriggeringMutualExclusionDefinition)));
		// Rebuilding runs only after all four reloads have finished, so it reads the new
		// definitions.
		this.DiscriminateQuests();
		this.BuildSubcategoriesEligibility();
		yield break;
	}

	/// <summary>
	/// Resets the manager to an empty state. It releases and unregisters the runtime objects,
	/// clears per-empire journals and strips the descriptors that quests applied to entities and
	/// research.
	/// </summary>
	public void DebugClearQuests()
	{
		Dictionary<ulong, QuestExecutable>.ValueCollection values = this.questExecutables.Values;
		Dictionary<ulong, Quest>.ValueCollection questValues = this.quests.Values;
		// The value collections are live views of the dictionaries, so all three loops must run
		// before the dictionaries are cleared below; clearing first would leave nothing to release
		// or unregister.
		foreach (QuestExecutable questExecutable in values)
		{
			questExecutable.Release();
		}
		foreach (Quest quest in questValues)
		{
			quest.Release();
		}
		foreach (Quest questToUnregister in questValues)
		{
            this.gameEntityRepositoryService.Target.Unregister(questToUnregister);
		}
		// The local variable repository and every per-key global repository are released before
		// the global map is emptied.
		this.State.VariableRepository.Release();
		foreach (KeyValuePair<int, QuestVariableRepository> globalVariablesEntry in this.State.GlobalQuestVariables)
		{
			globalVariablesEntry.Value.Release();
		}
		this.State.GlobalQuestVariables.Clear();
		this.State.Targets.Clear();
		this.pendingQuestTriggers.Clear();
		this.questExecutables.Clear();
		this.quests.Clear();
		this.questMarkersByTarget.Clear();
		this.questOccurrences.Clear();
		this.questCategoryOccurrences.Clear();
		this.questSubCategoryOccurrences.Clear();
		this.droppedUniqueItems.Clear();
		this.lockedQuestTargets.Clear();
		this.nextPossibleGlobalQuestTurn = -1;
		// Each empire that has a DepartmentOfInternalAffairs gets its quest journal emptied;
		// empires without one are skipped.
		if (this.Game != null && this.Game.Empires != null)
		{
			for (int i = 0; i < this.Game.Empires.Length; i++)
			{
				Empire empire = this.Game.Empires[i];
				DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
				if (departmentOfInternalAffairs != null)
				{
					departmentOfInternalAffairs.QuestJournal.ClearQuests();
				}
			}
		}
		// Descriptor removal needs both the entity repository and the descriptor database; if
		// either is missing, the descriptor maps are still cleared at the end, but nothing is
		// removed from the entities.
		IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (entityRepositoryService != null && database != null)
		{
			foreach (KeyValuePair<ulong, List<StaticString>> targetDescriptors in this.questDescriptorsByTarget)
			{
				IGameEntity gameEntity;
				// Entities that cannot be found, or that have an empty name list, are skipped.
				if (entityRepositoryService.TryGetValue((GameEntityGUID)targetDescriptors.Key, out gameEntity) && targetDescriptors.Value.Count > 0)
				{
					SimulationObject simulationObject = null;
					// An entity can expose its simulation object either as a wrapper or as a
					// provider; the wrapper form is checked first.
					SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
					ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
					if (simulationObjectWrapper != null)
					{
						simulationObject = simulationObjectWrapper.SimulationObject;
					}
					else if (simulationObjectProvider != null)
					{
						simulationObject = simulationObjectProvider.SimulationObject;
					}
					if (simulationObject != null)
					{
						SimulationDescriptor descriptor;
						for (int j = 0; j < targetDescriptors.Value.Count; j++)
						{
							// Names with no matching descriptor in the database are skipped
							// without error.
							if (database.TryGetValue(targetDescriptors.Value[j], out descriptor))
							{
								simulationObject.RemoveDescriptor(descriptor);
							}
						}
					}
				}
			}
			foreach (KeyValuePair<ulong, List<StaticString>> technologyDescriptors in this.technoDescriptors)
			{
				IGameEntity technologyEntity;
				if (entityRepositoryService.TryGetValue((GameEntityGUID)technologyDescriptors.Key, out technologyEntity) && technologyDescriptors.Value.Count > 0)
				{
					Empire targetEmpire = technologyEntity as Empire;
					if (targetEmpire != null)
					{
						DepartmentOfScience science = targetEmpire.GetAgency<DepartmentOfScience>();
						if (science != null && science.ResearchSimulationObjectWrapper != null)
						{
							for (int k = 0; k < technologyDescriptors.Value.Count; k++)
							{
								SimulationDescriptor technologyDescriptor;
								if (database.TryGetValue(technologyDescriptors.Value[k], out technologyDescriptor))
								{
									science.ResearchSimulationObjectWrapper.RemoveDescriptor(technologyDescriptor);
								}
							}
						}
					}
				}
			}
		}
		// These maps are emptied whether or not the removal above ran.
		this.questDescriptorsByTarget.Clear();
		this.technoDescriptors.Clear();
		this.alternateQuests.Clear();
		this.mainQuestsBySubCategory.Clear();
		this.mainTutorials.Clear();
		this.subcategoriesEligibility.Clear();
	}

	/// <summary>
	/// Host-only shortcut that grants a quest's rewards to one empire. It posts a begin-quest order
	/// whose instructions add the rewards and move the first step to executing and then to
	/// finished, followed by a completion order requiring the Completed state. The definition must
	/// have at least one step, since Steps[0] supplies the step name.
	/// </summary>
	public void DebugUnlockRewardsFromQuest(QuestDefinition definition, Empire empire)
	{
		if (this.isHosting)
		{
			IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			IEndTurnService turnService = Services.GetService<IEndTurnService>();
			if (entityRepositoryService != null)
			{
				GameEntityGUID gameEntityGUID = entityRepositoryService.GenerateGUID();
				// For example, if nextInstanceID is 5, this quest gets instance 5 and the field
				// becomes 6.
				ulong instanceId = this.nextInstanceID;
				this.nextInstanceID += 1UL;
				int[] areaOfEffectEmpireIndexes = new int[]
				{
					empire.Index
				};
				// The single participant is a freshly generated GUID, not an existing entity.
				GameEntityGUID[] participants = new GameEntityGUID[]
				{
					gameEntityGUID
				};
				QuestState[] requiredState = new QuestState[]
				{
					QuestState.Completed
				};
				// Rewards are gathered from every step and objective set, not only the first step.
				List<QuestReward> rewards = this.DebugGetRewardsFromQuest(definition, empire);
				List<QuestInstruction> executionInstructions = new List<QuestInstruction>
				{
					new QuestInstruction_AddRewards(areaOfEffectEmpireIndexes, rewards.ToArray()),
					new QuestInstruction_UpdateStep(areaOfEffectEmpireIndexes, QuestState.InProgress, QuestStepState.ExecutingObjectives, definition.Steps[0].Name),
					new QuestInstruction_UpdateStep(areaOfEffectEmpireIndexes, QuestState.Completed, QuestStepState.Finished, definition.Steps[0].Name)
				};
				OrderBeginQuest order = new OrderBeginQuest(areaOfEffectEmpireIndexes, participants, definition.Name, definition.Name, instanceId, executionInstructions, GameEntityGUID.Zero, turnService.Turn);
				OrderCompleteQuest completeOrder = new OrderCompleteQuest(instanceId, participants, requiredState, false);
				// The begin order is posted before the completion order, so the instance exists by
				// the time completion is requested.
				empire.PlayerControllers.Server.PostOrder(order);
				empire.PlayerControllers.Server.PostOrder(completeOrder);
			}
		}
	}

	/// <summary>
	/// Collects rewards in step order: for each step, its own rewards come first, then the rewards
	/// of each of its objective sets. Null steps and null objective sets are skipped. With the
	/// empty repository list passed along, a reward that uses DropVar logs an error and yields no
	/// loot.
	/// </summary>
	private List<QuestReward> DebugGetRewardsFromQuest(QuestDefinition definition, Empire empire)
	{
		List<QuestReward> debugRewards = new List<QuestReward>();
		List<QuestVariableRepository> emptyVariableRepositories = new List<QuestVariableRepository>();
		for (int i = 0; i < definition.Steps.Length; i++)
		{
			QuestStepDefinition questStepDefinition = definition.Steps[i];
			if (questStepDefinition != null)
			{
				if (questStepDefinition.Rewards != null)
				{
					for (int j = 0; j < questStepDefinition.Rewards.Length; j++)
					{
						QuestRewardDefinition questRewardDefinition = questStepDefinition.Rewards[j];
						this.DebugEvaluateReward(questRewardDefinition, definition, empire, ref debugRewards, emptyVariableRepositories);
					}
				}
				for (int k = 0; k < questStepDefinition.ObjectiveSets.Length; k++)
				{
					QuestObjectiveSetDefinition questObjectiveSetDefinition = questStepDefinition.ObjectiveSets[k];
					if (questObjectiveSetDefinition != null && questObjectiveSetDefinition.Rewards != null)
					{
						for (int l = 0; l < questObjectiveSetDefinition.Rewards.Length; l++)
						{
							QuestRewardDefinition objectiveSetRewardDefinition = questObjectiveSetDefinition.Rewards[l];
							this.DebugEvaluateReward(objectiveSetRewardDefinition, definition, empire, ref debugRewards, emptyVariableRepositories);
						}
					}
				}
			}
		}
		return debugRewards;
	}

	/// <summary>
	/// Item rewards are evaluated directly, podium rewards are expanded into each of their inner
	/// rewards, and any other reward kind is ignored. Every evaluation uses the first step name,
	/// objective set 0 and the Owned state; null results are dropped.
	/// </summary>
	private void DebugEvaluateReward(QuestRewardDefinition rewardDefinition, QuestDefinition definition, Empire empire, ref List<QuestReward> rewards, List<QuestVariableRepository> dummy)
	{
		QuestRewardItemDefinition questRewardItemDefinition = rewardDefinition as QuestRewardItemDefinition;
		if (questRewardItemDefinition != null)
		{
			QuestReward questReward = this.questManagementService.Target.EvaluateReward(definition, definition.Steps[0].Name, 0, questRewardItemDefinition, dummy, empire, QuestReward.State.Owned, false);
			if (questReward != null)
			{
				rewards.Add(questReward);
			}
		}
		else
		{
			QuestPodiumRewardDefinition questPodiumRewardDefinition = rewardDefinition as QuestPodiumRewardDefinition;
			if (questPodiumRewardDefinition != null && questPodiumRewardDefinition.Rewards != null)
			{
				for (int i = 0; i < questPodiumRewardDefinition.Rewards.Length; i++)
				{
					QuestReward podiumReward = this.questManagementService.Target.EvaluateReward(definition, definition.Steps[0].Name, 0, questPodiumRewardDefinition.Rewards[i], dummy, empire, QuestReward.State.Owned, false);
					if (podiumReward != null)
					{
						rewards.Add(podiumReward);
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills an interpreter context. The simulation object, if given, is registered under the
	/// context name, then each variable is registered under its name with one leading '$' removed,
	/// so "$Count" becomes "Count".
	/// </summary>
	public static void LoadInterpreterVariables(Cyrotor.Unity.Framework.InterpreterContext context, IEnumerable<QuestVariable> variables = null, SimulationObject simulationObject = null)
	{
		if (simulationObject != null)
		{
			context.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, simulationObject);
		}
		if (variables != null)
		{
			foreach (QuestVariable questVariable in variables)
			{
				string variableName = questVariable.Name;
				if (variableName[0] == '$')
				{
					variableName = variableName.Substring(1);
				}
				float floatValue;
				int intValue;
				SimulationObjectWrapper wrapperValue;
				ISimulationObjectProvider providerValue;
				// Types are tried in the order float, int, wrapper, provider, and the first match
				// wins; for wrappers and providers their simulation object is registered. A
				// variable matching none of these is not registered.
				if (questVariable.TryGetValue<float>(out floatValue))
				{
					context.Register((StaticString)variableName, floatValue);
				}
				else if (questVariable.TryGetValue<int>(out intValue))
				{
					context.Register((StaticString)variableName, intValue);
				}
				else if (questVariable.TryGetValue<SimulationObjectWrapper>(out wrapperValue))
				{
					context.Register((StaticString)variableName, wrapperValue.SimulationObject);
				}
				else if (questVariable.TryGetValue<ISimulationObjectProvider>(out providerValue))
				{
					context.Register((StaticString)variableName, providerValue.SimulationObject);
				}
			}
		}
	}

	/// <summary>
	/// Writes one line per quest, then per marker, then per effect, each group sorted by GUID. The
	/// static buffers are shared with DumpAsBytes and cleared at the start of each call.
	/// </summary>
	public void DumpAsText(StringBuilder content, string indent = "")
	{
		QuestManager.orderedQuests.Clear();
		QuestManager.orderedQuests.AddRange(this.quests.Values);
		QuestManager.orderedQuests.Sort((Quest left, Quest right) => left.GUID.CompareTo(right.GUID));
		QuestManager.orderedEffects.Clear();
		QuestManager.orderedEffects.AddRange(this.questEffects.Values);
		QuestManager.orderedEffects.Sort((QuestEffect left, QuestEffect right) => left.GUID.CompareTo(right.GUID));
		for (int i = 0; i < QuestManager.orderedQuests.Count; i++)
		{
			Quest quest = QuestManager.orderedQuests[i];
			try
			{
				// Placeholder {6} is the quest state, which appears before the definition name {3}
				// in the line.
				content.AppendFormat("{0}[Quest#{1}] <{6}> Empire#{2} started:{4} completed:{5} '{3}'\r\n", new object[]
				{
					indent,
					quest.GUID,
					quest.EmpireIndex,
					(quest.QuestDefinition != null) ? quest.QuestDefinition.Name.ToString() : "NULL",
					quest.TurnWhenStarted,
					quest.TurnWhenCompleted,
					quest.State
				});
			}
			catch (Exception exception)
			{
				global::Game.LogException(exception);
			}
		}
		QuestManager.orderedMarkers.Clear();
		foreach (KeyValuePair<ulong, List<QuestMarker>> targetMarkers in this.questMarkersByTarget)
		{
			QuestManager.orderedMarkers.AddRange(targetMarkers.Value);
		}
		QuestManager.orderedMarkers.Sort((QuestMarker left, QuestMarker right) => left.GUID.CompareTo(right.GUID));
		for (int j = 0; j < QuestManager.orderedMarkers.Count; j++)
		{
			QuestMarker questMarker = QuestManager.orderedMarkers[j];
			content.AppendFormat("{0}[QuestMarker#{1}] QuestInstance#{2} Target {3} Empires {4}\r\n", new object[]
			{
				indent,
				questMarker.GUID,
				questMarker.QuestInstanceID,
				questMarker.BoundTargetGUID,
				questMarker.EmpireIndexes
			});
		}
		for (int k = 0; k < QuestManager.orderedEffects.Count; k++)
		{
			QuestEffect questEffect = QuestManager.orderedEffects[k];
			content.AppendFormat("{0}'{1}' duration:{2}, remaining:{3}, target:{4}\r\n", new object[]
			{
				indent,
				questEffect.EffectDefinition.Name,
				questEffect.DurationTurns,
				questEffect.RemainingTurns,
				questEffect.TargetTurn
			});
		}
	}

	/// <summary>
	/// Binary counterpart of DumpAsText with the same ordering. Each quest writes its GUID, empire
	/// index, length-prefixed name (or "NULL"), start turn, completion turn and state as an int.
	/// Each marker writes its GUID, instance ID and target GUID followed by its empire indexes, and
	/// each effect writes its name, duration, remaining turns and target turn.
	/// </summary>
	public byte[] DumpAsBytes()
	{
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			QuestManager.orderedQuests.Clear();
			QuestManager.orderedQuests.AddRange(this.quests.Values);
			QuestManager.orderedQuests.Sort((Quest left, Quest right) => left.GUID.CompareTo(right.GUID));
			QuestManager.orderedEffects.Clear();
			QuestManager.orderedEffects.AddRange(this.questEffects.Values);
			QuestManager.orderedEffects.Sort((QuestEffect left, QuestEffect right) => left.GUID.CompareTo(right.GUID));
			for (int i = 0; i < QuestManager.orderedQuests.Count; i++)
			{
				Quest quest = QuestManager.orderedQuests[i];
				// If a write throws partway through a quest, the fields already written stay in
				// the stream and the exception is logged.
				try
				{
					binaryWriter.Write((ulong)quest.GUID);
					binaryWriter.Write(quest.EmpireIndex);
					binaryWriter.Write((quest.QuestDefinition != null) ? quest.QuestDefinition.Name.ToString() : "NULL");
					binaryWriter.Write(quest.TurnWhenStarted);
					binaryWriter.Write(quest.TurnWhenCompleted);
					binaryWriter.Write((int)quest.State);
				}
				catch (Exception exception)
				{
					global::Game.LogException(exception);
				}
			}
			QuestManager.orderedMarkers.Clear();
			foreach (KeyValuePair<ulong, List<QuestMarker>> targetMarkers in this.questMarkersByTarget)
			{
				QuestManager.orderedMarkers.AddRange(targetMarkers.Value);
			}
			QuestManager.orderedMarkers.Sort((QuestMarker left, QuestMarker right) => left.GUID.CompareTo(right.GUID));
			List<QuestMarker> markers = QuestManager.orderedMarkers;
			for (int j = 0; j < markers.Count; j++)
			{
				QuestMarker questMarker = markers[j];
				binaryWriter.Write((ulong)questMarker.GUID);
				binaryWriter.Write(questMarker.QuestInstanceID);
				binaryWriter.Write((ulong)questMarker.BoundTargetGUID);
				// No count precedes the empire indexes, and no section is preceded by its length.
				for (int k = 0; k < questMarker.EmpireIndexes.Length; k++)
				{
					binaryWriter.Write(questMarker.EmpireIndexes[k]);
				}
			}
			for (int l = 0; l < QuestManager.orderedEffects.Count; l++)
			{
				QuestEffect questEffect = QuestManager.orderedEffects[l];
				binaryWriter.Write((string)questEffect.EffectDefinition.Name);
				binaryWriter.Write(questEffect.DurationTurns);
				binaryWriter.Write(questEffect.RemainingTurns);
				binaryWriter.Write(questEffect.TargetTurn);
			}
		}
		// MemoryStream.ToArray still returns the contents after the writer has disposed the
		// stream.
		byte[] result = memoryStream.ToArray();
		memoryStream.Close();
		return result;
	}

	/// <summary>
	/// Returns the live dictionary, not a copy, so callers see later changes.
	/// </summary>
	Dictionary<StaticString, bool[]> IQuestDebugInfoProvider.SubcategoriesEligibility
	{
		get
		{
			return this.subcategoriesEligibility;
		}
	}

	Dictionary<StaticString, float[]> IQuestDebugInfoProvider.SubCategoryTriggeringProbabilities
	{
		get
		{
			return this.subCategoryTriggeringProbabilities;
		}
	}

	private event Action PrivateDatabaseReloaded;

	/// <summary>
	/// Explicit interface event that forwards subscriptions to the private event raised by
	/// DebugReloadDatabase.
	/// </summary>
	event Action IQuestManagementService.DatabaseReloaded
	{
		add
		{
			this.PrivateDatabaseReloaded += value;
		}
		remove
		{
			this.PrivateDatabaseReloaded -= value;
		}
	}

	public QuestManagerState State { get; private set; }

	/// <summary>
	/// Drains the executable's pending trigger queue. A trigger fires immediately only if its delay
	/// is zero or less and the server is in a turn begin, AI turn begin or main turn state.
	/// Otherwise it is stored with TurnToTrigger set to the current turn plus its delay. For
	/// example, at turn 10 a delay of 2 is stored for turn 12, and a delay of 0 outside those
	/// states is stored for turn 10.
	/// </summary>
	void IQuestManagementService.ActivateTriggers(QuestExecutable questExecutable)
	{
		global::Game.AssertNotNull(questExecutable);
		global::Game.AssertNotNull(questExecutable.Quests);
		if (questExecutable.PendingQuestTriggers != null)
		{
			bool canFireNow = this.currentGameServerState == typeof(GameServerState_Turn_Begin) || this.currentGameServerState == typeof(GameServerState_Turn_AI_Begin) || this.currentGameServerState == typeof(GameServerState_Turn_Main);
			while (questExecutable.PendingQuestTriggers.Count > 0)
			{
				QuestQuestTrigger questQuestTrigger = questExecutable.PendingQuestTriggers.Dequeue();
				if (questQuestTrigger.Delay <= 0 && canFireNow)
				{
					this.ActivateQuestTrigger(questQuestTrigger);
				}
				else
				{
					questQuestTrigger.TurnToTrigger = this.endTurnService.Target.Turn + questQuestTrigger.Delay;
					this.pendingQuestTriggers.Add(questQuestTrigger);
				}
			}
		}
	}

	/// <summary>
	/// A null or empty prerequisite array passes. Otherwise every prerequisite must pass, and the
	/// first failing one returns false without checking the rest. The lock is held across all
	/// checks because they share the one interpreter context loaded with these variables.
	/// </summary>
	bool IQuestManagementService.CheckQuestPrerequisites(QuestPrerequisitesDefinition[] questPrerequisiteArray, List<QuestVariable> variables, Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets, StaticString questName)
	{
		if (questPrerequisiteArray != null && questPrerequisiteArray.Length != 0)
		{
			PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
			object interpreterContextLock = this.interpreterContext;
			lock (interpreterContextLock)
			{
				this.interpreterContext.Clear();
				prerequisiteContext.InterpreterContext = this.interpreterContext;
				QuestManager.LoadInterpreterVariables(this.interpreterContext, variables, null);
				for (int i = 0; i < questPrerequisiteArray.Length; i++)
				{
					QuestPrerequisitesDefinition questPrerequisitesDefinition = questPrerequisiteArray[i];
					if (!questPrerequisitesDefinition.Check(prerequisiteContext, targets, questName))
					{
						return false;
					}
				}
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// Routed through the service reference using the definition's prerequisites and name.
	/// </summary>
	bool IQuestManagementService.CheckQuestPrerequisites(QuestDefinition questDefinition, List<QuestVariable> variables, Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets)
	{
		return this.questManagementService.Target.CheckQuestPrerequisites(questDefinition.QuestPrerequisites, variables, targets, questDefinition.Name);
	}

	/// <summary>
	/// Adds picked droppables to the caller's list. It does nothing if there are no droplists or
	/// the name is null or empty, and it logs an error if the name is not found. A picks value of 0
	/// means the droplist's own Picks count, and a negative value picks nothing.
	/// </summary>
	void IQuestManagementService.Drop(StaticString droplistName, List<IDroppable> droppables, int picks, Empire empire, params object[] parameters)
	{
		if (this.Droplists != null && !StaticString.IsNullOrEmpty(droplistName))
		{
			Droplist dropTable;
			if (this.Droplists.TryGetValue(droplistName, out dropTable))
			{
				if (picks == 0)
				{
					picks = dropTable.Picks;
				}
				for (int i = 0; i < picks; i++)
				{
					Droplist fallback;
					// Each pick gets the caller's parameters and a fresh random seed.
					IDroppable droppable = dropTable.Pick(empire, out fallback, new object[]
					{
						parameters,
						this.GetNextRandomSeed()
					});
					if (droppable != null)
					{
						if (!droppable.CanHaveDuplicate)
						{
							// A unique item that was already dropped is rejected. The same pick is
							// retried from the fallback droplist, which stays in use for all later
							// picks; with no fallback, all remaining picks are abandoned. For
							// example, with 3 picks and a duplicate on the second pick, i steps
							// back to 1 and the retry draws from the fallback.
							if (System.Linq.Enumerable.Any<IDroppable>(this.droppedUniqueItems, (IDroppable dropped) => dropped.Equals(droppable)))
							{
								if (fallback == null)
								{
									break;
								}
								dropTable = fallback;
								i--;
								continue;
							}
							else
							{
								this.droppedUniqueItems.Add(droppable);
							}
						}
						droppables.Add(droppable);
					}
				}
			}
			else
			{
				Quest.LogError("[Quests] could not find droplist named {0}", new object[]
				{
					droplistName
				});
			}
		}
	}

	/// <summary>
	/// A preview of a reward with a nonzero EvaluationMethod is not rolled: it returns null when
	/// dynamic previews are ignored, or otherwise a reward with no loot carrying the preview
	/// localization keys. All other cases gather loot either from a named variable or from the
	/// droplist.
	/// </summary>
	QuestReward IQuestManagementService.EvaluateReward(QuestDefinition questDefinition, StaticString stepName, int objectiveSetIndex, QuestRewardItemDefinition rewardDefinition, List<QuestVariableRepository> variableRepositories, Empire empire, QuestReward.State rewardState, bool ignoreDynamicPreviewRewards)
	{
		if (rewardState == QuestReward.State.Preview && rewardDefinition.EvaluationMethod != 0)
		{
			if (ignoreDynamicPreviewRewards)
			{
				return null;
			}
			return new QuestReward(rewardDefinition.Name, stepName, objectiveSetIndex, new IDroppable[0], rewardDefinition, rewardState, rewardDefinition.PreviewLocalizationKey, rewardDefinition.PreviewDescriptionLocalizationKey);
		}
		else
		{
			int picks = rewardDefinition.Picks;
			List<IDroppable> droppedItems = new List<IDroppable>();
			if (!string.IsNullOrEmpty(rewardDefinition.DropVar))
			{
				QuestVariable questVariable = null;
				// Repositories are searched in order, and the search stops after the first one
				// holding a variable with the DropVar name.
				for (int i = 0; i < variableRepositories.Count; i++)
				{
					if (questVariable != null)
					{
						break;
					}
					questVariable = System.Linq.Enumerable.FirstOrDefault<QuestVariable>(variableRepositories[i].QuestVariables, (QuestVariable var) => var.Name == rewardDefinition.DropVar);
				}
				if (questVariable == null)
				{
					Diagnostics.LogError("DropVar {0} cannot be found for reward of quest {1}", new object[]
					{
						rewardDefinition.DropVar,
						questDefinition.Name
					});
				}
				else
				{
					IEnumerable<IDroppable> enumerable = null;
					// The variable must be enumerable as droppables; if it is not, an error is
					// logged and no loot is added.
					if (!questVariable.TryGetEnumerableValue(out enumerable))
					{
						Diagnostics.LogError("Failed to retrieve droppables of DropVar {0} of quest {1}", new object[]
						{
							rewardDefinition.DropVar,
							questDefinition.Name
						});
					}
					else
					{
						droppedItems.AddRange(enumerable);
					}
				}
			}
			else
			{
				// Without a DropVar, loot comes from the reward's droplist through the service's
				// Drop with the reward's pick count.
				this.questManagementService.Target.Drop(rewardDefinition.Droplist, droppedItems, picks, empire, new object[0]);
			}
			IDroppable[] loot = droppedItems.ToArray();
			string localizationKey = (rewardDefinition.EvaluationMethod != 0 && rewardState == QuestReward.State.Preview) ? rewardDefinition.PreviewLocalizationKey : rewardDefinition.LocalizationKey;
			string descriptionLocalizationKey = (rewardDefinition.EvaluationMethod != 0 && rewardState == QuestReward.State.Preview) ? rewardDefinition.PreviewDescriptionLocalizationKey : rewardDefinition.DescriptionLocalizationKey;
			// A reward with no loot and no localization key is treated as a failed evaluation and
			// returns null; a reward with a key but no loot is still returned.
			if (loot.Length <= 0 && string.IsNullOrEmpty(localizationKey))
			{
				Quest.LogError("[Quests] in quest {0} Failed to evaluate reward {1} for empire {2} !", new object[]
				{
					questDefinition.Name,
					rewardDefinition.Name,
					empire
				});
				return null;
			}
			return new QuestReward(rewardDefinition.Name, stepName, objectiveSetIndex, loot, rewardDefinition, rewardState, localizationKey, descriptionLocalizationKey);
		}
	}

	/// <summary>
	/// Records the definition on the shared state and initializes that state with the participants,
	/// initiator, context and team before CheckVariables evaluates the variable definitions against
	/// it.
	/// </summary>
	bool IQuestManagementService.EvaluateVariables(QuestDefinition questDefinition, Empire[] participants, Empire initiator, IGameEntity context, Empire[] team, QuestVariableDefinition[] questVariableDefinitions, List<QuestVariable> vars, List<QuestVariable> globalVars, List<QuestInstruction> pendingInstructions, List<IQuestTarget> questTargetsToLock)
	{
		this.State.QuestDefinition = questDefinition;
		this.questManagementService.Target.InitState(participants, initiator, context, team, null);
		return this.CheckVariables(questVariableDefinitions, vars, globalVars, pendingInstructions, questTargetsToLock, null, null);
	}

	/// <summary>
	/// Picks the candidate with the highest TechnologyTotalStageUnlocked, skipping empires without
	/// a DepartmentOfScience. Ties keep the earlier candidate, and the result is null for null or
	/// empty input. Because the starting bar is -1, an empire with 0 stages can still be chosen.
	/// For example, stages 3, 5, 5 select the second empire.
	/// </summary>
	Empire IQuestManagementService.GetBestEmpireForRewardEvaluation(Empire[] candidates)
	{
		Empire result = null;
		if (candidates != null)
		{
			int highestStageUnlocked = -1;
			for (int i = 0; i < candidates.Length; i++)
			{
				Empire empire = candidates[i];
				DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
				if (departmentOfScience != null && departmentOfScience.TechnologyTotalStageUnlocked > highestStageUnlocked)
				{
					result = empire;
					highestStageUnlocked = departmentOfScience.TechnologyTotalStageUnlocked;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Lazy iterator over every target's markers, yielding those bound to the given quest instance
	/// whose empire indexes include empireIndex. It reads the dictionary while the caller
	/// enumerates, so changing the dictionary during enumeration makes it throw.
	/// </summary>
	IEnumerable<QuestMarker> IQuestManagementService.GetMarkers(ulong questInstanceID, int empireIndex)
	{
		foreach (List<QuestMarker> markersByTarget in this.questMarkersByTarget.Values)
		{
			int markerIndex = 0;
			while (markerIndex < markersByTarget.Count)
			{
				QuestMarker marker = markersByTarget[markerIndex];
				if (marker.QuestInstanceID == questInstanceID && Array.Exists<int>(marker.EmpireIndexes, (int index) => index == empireIndex))
				{
					yield return markersByTarget[markerIndex];
				}
				markerIndex = markerIndex + 1;
			}
		}
		yield break;
	}

	/// <summary>
	/// Lazily yields every marker bound to the target, or nothing if the target has no marker list.
	/// </summary>
	IEnumerable<QuestMarker> IQuestManagementService.GetMarkers(GameEntityGUID targetGameEntityGuid)
	{
		List<QuestMarker> markersByTarget;
		if (this.questMarkersByTarget.TryGetValue((ulong)targetGameEntityGuid, out markersByTarget))
		{
			int markerIndex = 0;
			while (markerIndex < markersByTarget.Count)
			{
				yield return markersByTarget[markerIndex];
				markerIndex = markerIndex + 1;
			}
		}
		yield break;
	}
}
