/*
 * Handles quest trigger bookkeeping, order posting, participant setup and entity-repository events
 * for the quest manager. When a quest of a subcategory triggers, those empires become ineligible
 * for that subcategory, and for every subcategory sharing a mutual-exclusion definition with it.
 * Entity additions seen by the host become quest events that run through all quest executables
 * right away, or wait in a queue while execution is locked. Entity removals unregister the quest
 * markers bound to that entity. Orders go through the player controller, and OnOrderProcessed logs
 * any order that was not processed.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class QuestManager : GameAncillary, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IQuestDebugInfoProvider, IEnumerable<Quest>, IEnumerable
{
	/// <summary>
	/// Converts a quest variable value for serialization. The manager's registered serializers are
	/// looked up by value type through RegisterSerializer.
	/// </summary>
	public delegate object VariableSerializer(IElementsSerializer serializer, IVersionProvider provider, object source);

	public delegate void OnParticipantVariableFound(QuestVariable variable);

	private static List<Quest> orderedQuests = new List<Quest>();

	private static List<QuestEffect> orderedEffects = new List<QuestEffect>();

	private static List<QuestMarker> orderedMarkers = new List<QuestMarker>();

	/// <summary>
	/// Reserved target names in the $(...) form. Being static readonly, one StaticString instance
	/// of each is shared by every manager.
	/// </summary>
	private static readonly StaticString EmpireTargetName = "$(Empire)";

	private static readonly StaticString ParticipantsTargetName = "$(Participants)";

	private static readonly StaticString InitiatorTargetName = "$(Initiator)";

	private static readonly StaticString ContextTargetName = "$(Context)";

	private static readonly StaticString TeamTargetName = "$(Team)";

	private static readonly StaticString LesserEmpireTargetName = "$(LesserEmpire)";

	private static readonly StaticString PirateEmpireTargetName = "$(PirateEmpire)";

	private static readonly StaticString EmpiresTargetName = "$(Empires)";

	/// <summary>
	/// An early return leaves everything unchanged for subcategories that have no probability
	/// entry. Otherwise each listed empire gets a zero triggering probability and loses eligibility
	/// for the subcategory. Each subcategory in a matching exclusion definition needs an entry in
	/// subcategoriesEligibility, or the dictionary indexer throws.
	/// </summary>
	private void UpdateEligibilityOnQuestTrigger(Empire[] empires, StaticString subCategory)
	{
		if (!this.subCategoryTriggeringProbabilities.ContainsKey(subCategory))
		{
			return;
		}
		for (int i = 0; i < empires.Length; i++)
		{
			Empire empire = empires[i];
			subCategoryTriggeringProbabilities[subCategory][empire.Index] = 0f;
			subcategoriesEligibility[subCategory][empire.Index] = false;
			if (GameManager.Preferences.QuestVerboseMode)
			{
				Quest.Log("[Trigger] quest of subCategory {0} for empire {1} triggered, set its eligibility to false", new object[2] { subCategory, empire });
			}
		}
		// For example, if a definition lists A, B and C and A triggers, then B and C become
		// ineligible for the same empires, but their probabilities are left as they were.
		foreach (QuestTriggeringMutualExclusionDefinition questTriggeringMutualExclusionDefinition in QuestTriggeringMutualExclusionDefinitions)
		{
			if (questTriggeringMutualExclusionDefinition.SubCategories == null || questTriggeringMutualExclusionDefinition.SubCategories.Length <= 0)
			{
				continue;
			}
			bool containsSubCategory = false;
			for (int k = 0; k < questTriggeringMutualExclusionDefinition.SubCategories.Length; k++)
			{
				if (questTriggeringMutualExclusionDefinition.SubCategories[k] == subCategory)
				{
					containsSubCategory = true;
					break;
				}
			}
			if (!containsSubCategory)
			{
				continue;
			}
			// The triggering subcategory is skipped here because the first loop already set it to
			// false.
			for (int l = 0; l < questTriggeringMutualExclusionDefinition.SubCategories.Length; l++)
			{
				StaticString excludedSubCategory = questTriggeringMutualExclusionDefinition.SubCategories[l];
				if (subCategory != excludedSubCategory)
				{
					for (int m = 0; m < empires.Length; m++)
					{
						Empire excludedEmpire = empires[m];
						subcategoriesEligibility[excludedSubCategory][excludedEmpire.Index] = false;
						if (GameManager.Preferences.QuestVerboseMode)
						{
							Quest.Log("[Trigger] quest of subCategory {0} for empire {1} triggered, set {2} subcategory eligibility to false because of mutual exclusion", new object[3] { subCategory, excludedEmpire, excludedSubCategory });
						}
					}
				}
			}
		}
	}

	private void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		// The ticket is discarded. The only follow-up is the OnOrderProcessed callback.
		this.PlayerController.PostOrder(order, out var ticket, OnOrderProcessed);
	}

	private void HandleParticipantVariable(QuestVariable variable)
	{
		// The participant variable must enumerate Empire values. If it does not, the error is
		// logged and the state is not initialized.
		if (!variable.TryGetEnumerableValue<Empire>(out IEnumerable<Empire> value))
		{
			Quest.LogError("[Quests] in multi quest {0}, the participant variable {1} does not contain a list of empires !", new object[2]
			{
				this.State.QuestDefinition,
				variable.Name
			});
			return;
		}
		// The enumeration is materialized once, so InitState receives a fixed array.
		Empire[] participants = value.ToArray();
		this.questManagementService.Target.InitState(participants, this.State.Initiator, this.State.Context);
	}

	private void RegisterSerializer<T>(VariableSerializer variableSerializer)
	{
		// T is used only to form the key typeof(T).
		this.variableSerializers.Add(typeof(T), variableSerializer);
	}

	/// <summary>
	/// Mixes the galaxy seed, the turn shifted into the upper bits, and a counter that grows after
	/// each call. For example, seed 1000 on turn 3 with request id 0 gives 1000 + 196608 + 0 =
	/// 197608, and the next call on that turn gives 197609.
	/// </summary>
	private int GetNextRandomSeed()
	{
		return (int)((this.Game.Galaxy.Seed + (this.endTurnService.Target.Turn << 16)) + this.randomRequestId++);
	}

	/// <summary>
	/// Keeps only MajorEmpire instances that are not eliminated, in Game.Empires order. Other
	/// empire kinds are never included.
	/// </summary>
	private Empire[] GetLivingEmpiresArray()
	{
		List<Empire> livingEmpires = new List<Empire>();
		for (int i = 0; i < this.Game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = this.Game.Empires[i] as MajorEmpire;
			if (majorEmpire != null && !majorEmpire.HasBeenEliminated)
			{
				livingEmpires.Add(majorEmpire);
			}
		}
		return livingEmpires.ToArray();
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		switch (e.Action)
		{
		case GameEntityRepositoryChangeAction.Add:
			// Only the host reacts, and only to non-Quest entities that can still be found in the
			// repository. Quest entities are excluded.
			if (this.isHosting && this.gameEntityRepositoryService.IsAlive && this.gameEntityRepositoryService.Target.TryGetValue((GameEntityGUID)e.GameEntityGuid, out var value) && !(value is Quest))
			{
				QuestEventEntityCreated questEventEntityCreated = new QuestEventEntityCreated(e.GameEntityGuid);
				if (this.executionLocked)
				{
					// While execution is locked, the event is stored instead of run, and nothing
					// executes for it now.
					this.queuedEvents.Add(questEventEntityCreated);
					break;
				}
				// Copying the executable values gives ExecuteQuests a snapshot that later changes
				// to the dictionary do not affect.
				List<QuestExecutable> questExecutables = new List<QuestExecutable>(this.questExecutables.Values);
				this.ExecuteQuests(questExecutables, questEventEntityCreated);
			}
			break;
		case GameEntityRepositoryChangeAction.Remove:
			// Unlike the Add case, removal does not check isHosting, so every instance drops the
			// markers bound to the removed entity.
			if (this.gameEntityRepositoryService.IsAlive)
			{
				ulong gameEntityGuid = e.GameEntityGuid;
				if (this.questMarkersByTarget.ContainsKey(gameEntityGuid))
				{
					List<QuestMarker> targetMarkers = this.questMarkersByTarget[gameEntityGuid];
					for (int i = 0; i < targetMarkers.Count; i++)
					{
						this.gameEntityRepositoryService.Target.Unregister(targetMarkers[i]);
					}
					this.questMarkersByTarget.Remove(gameEntityGuid);
				}
			}
			break;
		}
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		// Only non-Processed results are logged. Processed orders produce no output.
		if (e.Result != PostOrderResponse.Processed)
		{
			Quest.LogError("[Quests] order processing failed : {0}\r\n{1}", new object[2] { e.Result, e.Order });
		}
	}
}
