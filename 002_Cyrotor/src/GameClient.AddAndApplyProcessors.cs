/*
 * These are client-side order processors. Each one checks an incoming order, looks up the
 * services, databases or entities it names, and then changes game state: it registers quest
 * markers, node effects or quest effects, adds to a tradable's quantity, adds or removes a
 * simulation descriptor, or answers a forced truce. Each processor except AddLevel is a coroutine
 * that logs and ends with yield break at the first failed check. None of them yields a value
 * partway through, so each runs to completion in a single step. Most checks and target lookups run
 * before any state is changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Sets the hero's base experience to the amount the next level requires, then refreshes the
	/// hero so the new experience is in place when UpdateLevel runs. The silent flag is passed
	/// straight through to UpdateLevel.
	/// </summary>
	private void AddLevel(Hero hero, bool silent)
	{
		float nextLevelRequestedExperience = hero.GetPropertyValue(SimulationProperties.Hero.NextLevelRequestedExperience);
		hero.SetPropertyBaseValue(SimulationProperties.Hero.Experience, nextLevelRequestedExperience);
		hero.Refresh(false);
		hero.UpdateLevel(silent);
	}

	private IEnumerator AddQuestMarkersProcessor(OrderAddQuestMarkers order)
	{
		// MarkerGUIDs and BoundTargetGUIDs are parallel arrays, so marker i is bound to target i.
		// For example, 3 markers and 2 targets rejects the whole order before any marker is
		// created.
		if (order.MarkerGUIDs == null || order.BoundTargetGUIDs == null || order.MarkerGUIDs.Length != order.BoundTargetGUIDs.Length)
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "The GUID is not valid");
			yield break;
		}
		if (order.EmpireIndexes == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "The empire indexes are null");
			yield break;
		}
		if (StaticString.IsNullOrEmpty(order.StepName))
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "The step name is empty");
			yield break;
		}
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		global::Game.AssertNotNull(questManagementService);
		for (int i = 0; i < order.MarkerGUIDs.Length; i++)
		{
			// Every marker from one order shares the same empire index array, quest instance, step
			// name, reveal flag and marker type. Only the GUID and the bound target differ per
			// marker. Load and Initialize both run before the marker is registered.
			QuestMarker questMarker = new QuestMarker();
			questMarker.EmpireIndexes = order.EmpireIndexes;
			questMarker.QuestInstanceID = order.QuestInstanceID;
			questMarker.BoundTargetGUID = order.BoundTargetGUIDs[i];
			questMarker.GUID = order.MarkerGUIDs[i];
			questMarker.StepName = order.StepName;
			questMarker.RevealsLocation = order.RevealsLocation;
			questMarker.MarkerType = order.MarkerType;
			questMarker.Load();
			questMarker.Initialize();
			questManagementService.Register(questMarker);
		}
	}

	private IEnumerator AddTradableQuantityProcessor(OrderAddTradableQuantity order)
	{
		ITradingManagementService tradingService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingService);
		// A missing tradable is only logged, and no quantity changes. The coroutine ends the same
		// way in both branches.
		if (!tradingService.TryGetTradableByUID(order.TradableUID, out var tradable))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Tradable #{2}", GetType(), order.GetType(), order.TradableUID);
		}
		else
		{
			tradable.AddQuantity(order.Quantity);
		}
		yield break;
	}

	private IEnumerator AnswerForceTruceProcessor(OrderAnswerForceTruce order)
	{
		global::Game.Assert(!(order == null));
		global::Game.Log(order.ToString());
		// Checks run from cheapest to most involved: GUID validity, then the repository lookup,
		// then a pending force truce, and last the state change itself.
		if (!order.WarInstanteGUID.IsValid)
		{
			global::Game.LogError("Processor failed because the war instance GUID in not valid.");
			yield break;
		}
		IDiplomaticWarRepositoryService diplomaticWarService = Services.GetService<IDiplomaticWarRepositoryService>();
		if (!diplomaticWarService.TryGetWarInstance(order.WarInstanteGUID, out var warInstance))
		{
			global::Game.LogError("Processor failed because WarInstance#{0} could not be found in repository.", order.WarInstanteGUID);
			yield break;
		}
		if (warInstance.ForceTruce == null)
		{
			global::Game.LogError("Processor failed because WarInstance#{0} has no pending force truce.", order.WarInstanteGUID);
			yield break;
		}
		// If the truce refuses the new state, the processor returns before any event is sent or
		// any client effect is applied.
		if (!warInstance.ForceTruce.TryChangeState(order.NewState, false))
		{
			global::Game.LogWarning("Processor failed because WarInstance#{0} already has a force truce running which cannot go to state '{1}'.", order.WarInstanteGUID, order.NewState);
			yield break;
		}
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (eventService != null)
		{
			WarGroup winnerWarGroup = warInstance.WinnerWarGroup;
			WarGroup looserWarGroup = warInstance.LooserWarGroup;
			// ToList materializes the compensations once, so every event built below receives the
			// same two lists.
			List<KeyValuePair<GameEntityGUID, float>> winnerCompensations = winnerWarGroup.EnumerateCompensationsPerEntity().ToList();
			List<KeyValuePair<GameEntityGUID, float>> looserCompensations = looserWarGroup.EnumerateCompensationsPerEntity().ToList();
			// Worked example: loser WarExhaust −50, loser compensation total 30, winner
			// compensation total 10 gives |−50| − (30 − 10) = 30. If the difference exceeded 50,
			// the result would clamp to 0.
			float newLooserWarExhaust = Mathf.Max(Mathf.Abs(looserWarGroup.WarExhaust) - (looserWarGroup.GetTotalWarExhaustCompensation() - winnerWarGroup.GetTotalWarExhaustCompensation()), 0f);
			foreach (WarEmpire winnerEmpire in winnerWarGroup)
			{
				// Every empire on either side gets the same event. The loser's compensations
				// (looserCompensations) come before the winner's.
				eventService.Notify(new EventForceTruceAnswered(winnerEmpire.Empire, warInstance.ForceTruce.Target.Empire, order.NewState, warInstance.ForceTruce.DiplomaticTributes, looserCompensations, winnerCompensations, looserWarGroup.WarExhaust, newLooserWarExhaust));
			}
			foreach (WarEmpire looserEmpire in looserWarGroup)
			{
				eventService.Notify(new EventForceTruceAnswered(looserEmpire.Empire, warInstance.ForceTruce.Target.Empire, order.NewState, warInstance.ForceTruce.DiplomaticTributes, looserCompensations, winnerCompensations, looserWarGroup.WarExhaust, newLooserWarExhaust));
			}
		}
		// This runs whether or not an event service was found. By this point the truce state has
		// already changed, and a failure here is only logged.
		if (!warInstance.ForceTruce.TryApplyClientEffect())
		{
			global::Game.LogError("Processor failed because WarInstance#{0} force truce could not apply its effects..", order.WarInstanteGUID);
		}
	}

	private IEnumerator ApplyDescriptorProcessor(OrderApplyDescriptor order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "The game entity repository cannot be found");
			yield break;
		}
		// All target GUIDs are resolved into simulation objects before any of them is changed. One
		// invalid or unknown target therefore leaves every target untouched.
		IDatabase<SimulationDescriptor> Descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor = null;
		if (!Descriptors.TryGetValue(order.DescriptorName, out descriptor))
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "There is no descriptor named {0} in the database.", order.DescriptorName);
			yield break;
		}
		SimulationObject[] simObjects = new SimulationObject[order.Targets.Length];
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID target = order.Targets[i];
			if (!target.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.gameClient, "One of the targets has an invalid GUID.");
				yield break;
			}
			IGameEntity entity = null;
			if (!gameEntityRepositoryService.TryGetValue(target, out entity))
			{
				Diagnostics.LogError(Diagnostics.Flags.gameClient, "The entity could not be found in the repository");
				yield break;
			}
			SimulationObject simObject = null;
			// A SimulationObjectWrapper is checked first, then ISimulationObjectProvider. An
			// entity that is neither leaves simObject null and aborts the order.
			if (entity is SimulationObjectWrapper)
			{
				simObject = (entity as SimulationObjectWrapper).SimulationObject;
			}
			else if (entity is ISimulationObjectProvider)
			{
				simObject = (entity as ISimulationObjectProvider).SimulationObject;
			}
			if (simObject == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.gameClient, "The entity#{0} is not a simulation object", target);
				yield break;
			}
			simObjects[i] = simObject;
		}
		// Refresh follows each add or remove so the object's values are recomputed with or without
		// the descriptor. An empty Targets array passes every check and changes nothing.
		if (order.Remove)
		{
			for (int l = 0; l < simObjects.Length; l++)
			{
				simObjects[l].RemoveDescriptor(descriptor);
				simObjects[l].Refresh();
			}
			yield break;
		}
		for (int k = 0; k < simObjects.Length; k++)
		{
			simObjects[k].AddDescriptor(descriptor);
			simObjects[k].Refresh();
		}
	}

	private IEnumerator ApplyNodeEffectProcessor(OrderApplyNodeEffect order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.gameClient, "The game entity repository cannot be found");
			yield break;
		}
		// The node effect is registered under the GUID carried by the order, so an invalid GUID is
		// rejected before any lookup.
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.gameClient, "The GUID generation failed.");
			yield break;
		}
		INodeEffectRepositoryService nodeEffectRepositoryService = Services.GetService<INodeEffectRepositoryService>();
		if (nodeEffectRepositoryService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.gameClient, "The node effect repository cannot be found");
			yield break;
		}
		IDatabase<NodeEffectDefinition> databaseService = Databases.GetDatabase<NodeEffectDefinition>(false);
		if (!databaseService.TryGetValue(order.DefinitionName, out var nodeEffectDefinition))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.gameClient, "There is no NodeEffectDefinition named {0} in the database.", order.DefinitionName);
			yield break;
		}
		// Every target must resolve as a GameNode. One failure aborts the order before the
		// NodeEffect exists. An empty Targets array still registers an effect with no nodes.
		GameNode[] array = new GameNode[order.Targets.Length];
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID target = order.Targets[i];
			if (!target.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.gameClient, "One of the targets has an invalid GUID.");
				yield break;
			}
			if (!gameEntityRepositoryService.TryGetValue<GameNode>(target, out var value))
			{
				Diagnostics.LogError(Diagnostics.Flags.gameClient, "The entity could not be found in the repository or is not a game node.");
				yield break;
			}
			array[i] = value;
		}
		NodeEffect item = new NodeEffect(order.GUID, nodeEffectDefinition, array);
		nodeEffectRepositoryService.Register(item);
	}

	private IEnumerator ApplyQuestEffectProcessor(OrderApplyQuestEffect order)
	{
		// The GUID is checked before the database lookup, so a bad GUID never reaches the quest
		// service.
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "The GUID is not valid");
			yield break;
		}
		IDatabase<QuestEffectDefinition> questEffectDatabase = Databases.GetDatabase<QuestEffectDefinition>(false);
		global::Game.AssertNotNull(questEffectDatabase);
		QuestEffectDefinition questEffectDefinition = null;
		// The definition is looked up only to confirm the effect name exists. AddEffect receives
		// the name, not the definition.
		if (!questEffectDatabase.TryGetValue(order.EffectName, out questEffectDefinition))
		{
			Diagnostics.LogError(Diagnostics.Flags.gameClient, "The quest effect named {0} is not in the database.", order.EffectName);
			yield break;
		}
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		global::Game.AssertNotNull(questManagementService);
		questManagementService.AddEffect(order.GUID, order.QuestInstanceId, order.EffectName, order.Context);
	}
}
