/*
 * Loads saved quests, quest markers and quest executables and re-registers them with the entity
 * repository. Any entry that no longer resolves is dropped. LoadGame also writes per-empire
 * simulation properties from lobby settings and seeds per-empire triggering probabilities for each
 * subcategory. At runtime, a Turn_Begin game-server state posts cleanup orders, raises subcategory
 * probabilities once per new turn and repeatedly tries to trigger quests and tutorials. The host
 * handles raised events directly, or queues them while execution is locked, and Update drains
 * questsPendingExecution pass by pass. Releasing clears the collections and detaches the handlers
 * attached here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using Cyrotor.Serialization;
using Cyrotor.Query;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, Cyrotor.Serialization.ISerializable, Cyrotor.Unity.Framework.IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, Cyrotor.Unity.Framework.IDumpable, IEnumerable<Quest>, IEnumerable
{
	#region GameAncillary
	/// <summary>
	/// Quests whose QuestDefinition is null are removed by GUID. Every other quest is registered
	/// with the entity repository before its own Load runs.
	/// </summary>
	public override IEnumerator Load(Archive archive)
	{
		yield return base.Load(archive);
		// The loop removes entries from this.quests, so it walks a copy of the values; removing
		// from the dictionary while enumerating Values directly would throw
		// InvalidOperationException.
		List<Quest> questsSnapshot = new List<Quest>(this.quests.Values);
		for (int i = 0; i < questsSnapshot.Count; i++)
		{
			Quest quest = questsSnapshot[i];
			if (quest.QuestDefinition != null)
			{
                this.gameEntityRepositoryService.Target.Register(quest);
				quest.Load();
			}
			else
			{
				// The quests dictionary is keyed by ulong, hence the cast of the GUID.
				this.quests.Remove((ulong)quest.GUID);
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs the base load first, then restores markers and, on the host only, global quest
	/// variables and executables, before wiring handlers and per-empire settings.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		foreach (List<QuestMarker> targetMarkers in this.questMarkersByTarget.Values)
		{
			// The list is walked from the end so RemoveAt(k) only shifts entries already visited;
			// with three markers, removing index 2 still leaves indices 1 and 0 valid.
			for (int k = targetMarkers.Count - 1; k >= 0; k--)
			{
				QuestMarker questMarker = targetMarkers[k];
				// A marker whose Load returns false is discarded instead of registered.
				if (questMarker.Load())
				{
                    this.gameEntityRepositoryService.Target.Register(questMarker);
				}
				else
				{
					targetMarkers.RemoveAt(k);
				}
			}
		}
		// Clients skip this block; only the host restores global variables and executables.
		if (this.isHosting)
		{
			foreach (QuestVariableRepository questVariableRepository in this.State.GlobalQuestVariables.Values)
			{
				questVariableRepository.Load();
			}
			if (this.quests != null && this.questExecutables != null)
			{
				// Executables are removed inside the loop, so it iterates a copy of the values.
				List<QuestExecutable> executablesCopy = new List<QuestExecutable>(this.questExecutables.Values);
				for (int j = 0; j < executablesCopy.Count; j++)
				{
					QuestExecutable questExecutable = executablesCopy[j];
					if (questExecutable.QuestDefinition == null)
					{
						this.questExecutables.Remove(questExecutable.QuestInstanceID);
						// The ID is kept so GameServer_StateChange can post an OrderCleanupQuest
						// for it at the next Turn_Begin, after which the list is cleared.
						this.questsPendingCleanup.Add(questExecutable.QuestInstanceID);
					}
					else
					{
						questExecutable.Load();
					}
				}
			}
		}
		// Releasing removes this subscription again.
		this.gameEntityRepositoryService.Target.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
		this.TutorialManagementService = Services.GetService<ITutorialManagementService>();
		if (this.TutorialManagementService != null)
		{
			this.TutorialManagementService.KeyCollectionUpdated += new EventHandler(this.TutorialManagementService_KeyCollectionUpdated);
		}
		else
		{
			Diagnostics.LogError("Failed to retrieve the TutorialManagementService.");
		}
		// At least one lesser empire and one pirate empire are required; an empty sequence makes
		// the [0] index throw IndexOutOfRangeException.
		LesserEmpire[] lesserEmpires = game.EnumerableLesserEmpires.ToArray<LesserEmpire>();
		this.LesserEmpire = lesserEmpires[0];
		PirateEmpire[] pirateEmpires = game.EnumerablePirateEmpires.ToArray<PirateEmpire>();
		this.PirateEmpire = pirateEmpires[0];
		this.UpdateTutorialsVisibility();

		// Random events
		ISessionService sessionService = Services.GetService<ISessionService>();
		global::Game.AssertNotNull(sessionService);
		// Stays 0 when random events are off, when no selected setting item carries the
		// probability key, or when parsing fails. A failed float.TryParse writes 0 to the out
		// value, and if several items carry the key the last one read wins.
		float randomEventsProbability = 0.0f;
		if (sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.WithRandomEvents, false))
		{
			var gameSettingsDatabase = Databases.GetDatabase<GameSettingDefinition>(false);
			if (gameSettingsDatabase != null)
			{
				var gameSettingsService = Services.GetService<IGameSettingService>();
				foreach (var settingDefinition in gameSettingsDatabase.GetValues())
				{
					// For each setting definition, the currently chosen value names the item whose
					// key/value pairs are searched.
					var settingName = gameSettingsService.GetSettingValue(settingDefinition, true);
					var itemDefinition = settingDefinition.GetItemDefinitionByName(settingName);
					if (itemDefinition != null && itemDefinition.KeyValuePairs != null)
					{
						for (int i = 0; i < itemDefinition.KeyValuePairs.Length; i++)
						{
							// PROBABILITY
							if (LobbyData.GameSettings.RandomEventsProbability == itemDefinition.KeyValuePairs[i].Key)
							{
								float.TryParse(itemDefinition.KeyValuePairs[i].Value, out randomEventsProbability);
							}
						}
					}
				}
			}
		}
		// Apply Random Events probability
		foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
		{
			// Only the base value is written here; the empires are refreshed once after all three
			// properties are set.
			majorEmpire.SimulationObject.SetPropertyBaseValue("RandomEventsProbability", randomEventsProbability);

		}

		// Metaplot
		float metaplotProbability = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.MetaplotProbability, false) ? 1f : 0f;
		// Apply Metaplot probability
		foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
		{
			// The metaplot lobby flag maps to 1 when set and 0 otherwise.
			majorEmpire.SimulationObject.SetPropertyBaseValue("MetaplotProbability", metaplotProbability);
		}

		// Multiplayer quests
		float multiplayerQuestsEventsProbability = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.MultiplayerQuestsEventsProbability, false) ? 1f : 0f;
		// Apply multiplayerEvents probability
		foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
		{
			majorEmpire.SimulationObject.SetPropertyBaseValue("MultiplayerQuestsEventsProbability", multiplayerQuestsEventsProbability);
		}
		// Runs after the three base values are written, so each empire is refreshed once with the
		// final set.
		foreach (var majorEmpire in this.Game.EnumerableMajorEmpires.Cast<MajorEmpire>())
		{
			majorEmpire.Refresh(false);
		}

		// Subcategories
		foreach (var questDefinition in QuestDefinitions)
		{
			// Tutorials and definitions without a subcategory take no part in subcategory
			// probabilities.
			if (questDefinition is TutorialDefinition || StaticString.IsNullOrEmpty(questDefinition.SubCategory))
			{
				continue;
			}

			QuestTriggeringProbabilityDefinition triggeringProbabilityDefinition;
			// Leaves triggeringProbabilityDefinition null when the subcategory has no probability
			// definition.
			QuestTriggeringProbabilityDefinitions.TryGetValue(questDefinition.SubCategory, out triggeringProbabilityDefinition);

			// Only subcategories not yet in the table are seeded; an existing entry keeps its
			// stored values, so accumulated probabilities are not reset here.
			if (!subCategoryTriggeringProbabilities.ContainsKey(questDefinition.SubCategory))
			{
				if (triggeringProbabilityDefinition != null)
				{
					// Sized by the total empire count and indexed by empire.Index; only major
					// empires are filled, so other slots stay 0.
					var probabilities = new float[game.EmpiresCount];
					foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
					{
						// The context is cleared and re-registered per empire, so the base
						// probability is evaluated against that empire's simulation object.
						interpreterContext.Clear();
						interpreterContext.Register(InterpreterContext.ContextName, majorEmpire.SimulationObject);
						float key = triggeringProbabilityDefinition.GetBaseProbability(interpreterContext, majorEmpire);
						probabilities[majorEmpire.Index] = key;
					}
					subCategoryTriggeringProbabilities[questDefinition.SubCategory] = probabilities;
				}
			}
			else
			{
				// Subcategory probability has already been stored, might have changed
				if (triggeringProbabilityDefinition == null)
				{
					// A stored subcategory whose probability definition is gone is dropped from
					// the table.
					subCategoryTriggeringProbabilities.Remove(questDefinition.SubCategory);
				}
			}
		}

		// Game speed is read from the first empire only.
		this.cachedGameSpeedMultiplier = this.Game.Empires[0].GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// Runs last, once the subcategory probability table is final.
		this.BuildSubcategoriesEligibility();
		yield break;
	}
	#endregion

	#region GameService
	/// <summary>
	/// Empties the runtime collections, drops definitions and the engine, detaches the handlers
	/// attached by LoadGame and GameServer_StateChange, and then calls the base release.
	/// </summary>
	protected override void Releasing()
	{
		this.DebugClearQuests();
		this.questsPendingExecution.Clear();
		this.QuestTriggeringEvents.Clear();
		this.QuestLinkedEvents.Clear();
		this.questEffects.Clear();
		this.variableSerializers.Clear();
		this.subCategoryTriggeringProbabilities.Clear();
		this.QuestDefinitions = null;
		this.TutorialDefinitions = null;
		this.QuestTriggeringProbabilityDefinitions = null;
		this.QuestTriggeringMutualExclusionDefinitions = null;
		this.Engine = null;

		if (this.TutorialManagementService != null)
		{
			this.TutorialManagementService.KeyCollectionUpdated -= this.TutorialManagementService_KeyCollectionUpdated;
			this.TutorialManagementService = null;
		}

		if (this.EventService != null)
		{
			// Removing a freshly created delegate works because delegates compare equal when their
			// target and method match.
			this.EventService.EventRaised -= new System.EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
			this.EventService = null;
		}

		this.gameEntityRepositoryService.Target.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);

		ISessionService sessionService = Services.GetService<ISessionService>();
		global::Game.AssertNotNull(sessionService);

		// The server state handler is detached only when the session is a concrete Session with a
		// game server.
		Session session = (sessionService.Session as Session);
		if (session != null && session.GameServer != null)
		{
            session.GameServer.StateChange -= this.GameServer_StateChange;
		}
		this.PlayerController = null;
		base.Releasing();
	}
	#endregion

	#region EventRaised
	/// <summary>
	/// Only the host handles events. While executionLocked is set, each event is appended to
	/// queuedEvents in arrival order instead of being handled at once.
	/// </summary>
	protected void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		if (this.isHosting)
		{
			if (this.executionLocked)
			{
				this.queuedEvents.Add(e.RaisedEvent);
			}
			else
			{
				this.HandleEvent(e.RaisedEvent);
			}
		}
	}
	#endregion

	#region Runtime
	/// <summary>
	/// Builds two fresh lists of event types, replacing any previous ones. Some types, such as
	/// EventPlanetColonized and EventTechnologyUnlocked, appear in both lists, so membership in one
	/// list says nothing about the other.
	/// </summary>
	protected void RegisterQuestEvents()
	{
		this.QuestTriggeringEvents = new List<Type>();
		this.QuestTriggeringEvents.Add(typeof(EventBattleReport));
		this.QuestTriggeringEvents.Add(typeof(EventHeroLevelup));
		this.QuestTriggeringEvents.Add(typeof(EventTechnologyUnlocked));
		this.QuestTriggeringEvents.Add(typeof(EventCuriosityDiscovered));
		this.QuestTriggeringEvents.Add(typeof(EventCuriosityDiscoveredWithFleet));
		this.QuestTriggeringEvents.Add(typeof(EventOutpostCreated));
		this.QuestTriggeringEvents.Add(typeof(EventPlanetColonized));
		this.QuestTriggeringEvents.Add(typeof(EventStarSystemNodeRevealed));
		this.QuestTriggeringEvents.Add(typeof(EventSpecialNodeRevealed));
		this.QuestTriggeringEvents.Add(typeof(EventFleetDocked));
		this.QuestTriggeringEvents.Add(typeof(EventConstructionCompleted));
		this.QuestTriggeringEvents.Add(typeof(EventPoliticsUnlocked));
		this.QuestTriggeringEvents.Add(typeof(EventLawActivated));
		this.QuestTriggeringEvents.Add(typeof(EventElectionFinished));
		this.QuestTriggeringEvents.Add(typeof(EventPopulationBoostAvailable));
		this.QuestTriggeringEvents.Add(typeof(EventLuxuryResourceAcquired));
		this.QuestTriggeringEvents.Add(typeof(EventStrategicResourceAcquired));
		this.QuestTriggeringEvents.Add(typeof(EventPirateEmpireEliminated));

		this.QuestLinkedEvents = new List<Type>();
		this.QuestLinkedEvents.Add(typeof(EventConstructionCompleted));
		this.QuestLinkedEvents.Add(typeof(EventTechnologyUnlocked));
		this.QuestLinkedEvents.Add(typeof(EventBeginTurn));
		this.QuestLinkedEvents.Add(typeof(EventEndTurn));
		this.QuestLinkedEvents.Add(typeof(EventPostEndTurn));
		this.QuestLinkedEvents.Add(typeof(EventQuestChoiceMade));
		this.QuestLinkedEvents.Add(typeof(EventColonyEstablished));
		this.QuestLinkedEvents.Add(typeof(EventPlanetColonized));
		this.QuestLinkedEvents.Add(typeof(EventColonizedStarSystemLevelChanged));
		this.QuestLinkedEvents.Add(typeof(EventOutpostCreated));
		this.QuestLinkedEvents.Add(typeof(EventMothershipAttached));
		this.QuestLinkedEvents.Add(typeof(EventStarSystemNodeDiscovered));
		this.QuestLinkedEvents.Add(typeof(EventSpecialNodeDiscovered));
		this.QuestLinkedEvents.Add(typeof(EventCuriosityDiscovered));
		this.QuestLinkedEvents.Add(typeof(EventCuriosityDiscoveredWithFleet));
		this.QuestLinkedEvents.Add(typeof(EventBattleEnded));
		this.QuestLinkedEvents.Add(typeof(EventHeroLevelup));
		this.QuestLinkedEvents.Add(typeof(EventShipLevelup));
		this.QuestLinkedEvents.Add(typeof(EventFleetDocked));
		this.QuestLinkedEvents.Add(typeof(EventShipConstructed));
		this.QuestLinkedEvents.Add(typeof(EventShipDestroyed));
		this.QuestLinkedEvents.Add(typeof(EventShipLayoutChanged));
		this.QuestLinkedEvents.Add(typeof(EventGarrisonCompositionChanged));
		this.QuestLinkedEvents.Add(typeof(EventMinorFactionRelationChanged));
		this.QuestLinkedEvents.Add(typeof(EventFleetHasInterceptedAnEnemy));
		this.QuestLinkedEvents.Add(typeof(EventPopulationGained));
		this.QuestLinkedEvents.Add(typeof(EventPopulationBoostApplied));
		this.QuestLinkedEvents.Add(typeof(EventGroundBattleWon));
		this.QuestLinkedEvents.Add(typeof(EventSystemGainedFromGroundBattle));
		this.QuestLinkedEvents.Add(typeof(EventQuestEffectFinished));
		this.QuestLinkedEvents.Add(typeof(EventGovernmentStarted));
		this.QuestLinkedEvents.Add(typeof(EventAnarchyStarted));
		this.QuestLinkedEvents.Add(typeof(EventLawActivated));
		this.QuestLinkedEvents.Add(typeof(EventForcedLawActivated));
		this.QuestLinkedEvents.Add(typeof(EventDiplomaticRelationChange));
		this.QuestLinkedEvents.Add(typeof(EventDiplomaticContractStateChange));
		this.QuestLinkedEvents.Add(typeof(EventLocalizedNameChanged));
		this.QuestLinkedEvents.Add(typeof(EventTutorialKeysChanged));
		this.QuestLinkedEvents.Add(typeof(EventResearchQueued));
		this.QuestLinkedEvents.Add(typeof(EventConstructionQueued));
		this.QuestLinkedEvents.Add(typeof(EventConstructionProgressed));
		this.QuestLinkedEvents.Add(typeof(EventConstructionCancelled));
		this.QuestLinkedEvents.Add(typeof(EventHeroAssigned));
		this.QuestLinkedEvents.Add(typeof(EventFleetMoveStarted));
		this.QuestLinkedEvents.Add(typeof(EventProbeLaunched));
		this.QuestLinkedEvents.Add(typeof(EventRecipeCreated));
		this.QuestLinkedEvents.Add(typeof(EventLawAbrogated));
		this.QuestLinkedEvents.Add(typeof(EventShipDesignCreated));
		this.QuestLinkedEvents.Add(typeof(EventElectionActionApplied));
		this.QuestLinkedEvents.Add(typeof(EventOutpostActionStarted));
		this.QuestLinkedEvents.Add(typeof(EventPopulationTransferredToSpaceport));
		this.QuestLinkedEvents.Add(typeof(EventMinorEmpireIntegrated));
		this.QuestLinkedEvents.Add(typeof(EventSystemGainedFromInfluence));
		this.QuestLinkedEvents.Add(typeof(EventMinigameFinished));
		this.QuestLinkedEvents.Add(typeof(EventMinigameObjectiveSecured));
		this.QuestLinkedEvents.Add(typeof(EventShipDisbanded));
		this.QuestLinkedEvents.Add(typeof(EventPlanetTerraformed));
		this.QuestLinkedEvents.Add(typeof(EventQuestCompleted));
		this.QuestLinkedEvents.Add(typeof(EventNarrativeEventCompleted));
		this.QuestLinkedEvents.Add(typeof(EventDeedCompleted));
		this.QuestLinkedEvents.Add(typeof(EventPlanetDestroyed));
		this.QuestLinkedEvents.Add(typeof(EventTimeBubbleCreated));
		this.QuestLinkedEvents.Add(typeof(EventHeroRecruited));
		this.QuestLinkedEvents.Add(typeof(EventSystemDecolonized));
		this.QuestLinkedEvents.Add(typeof(EventFleetUsedPortal));

		this.QuestLinkedEvents.Add(typeof(EventTutorial_FleetsSelected));
		this.QuestLinkedEvents.Add(typeof(EventTutorial_IngredientSelectedForRecipe));
		this.QuestLinkedEvents.Add(typeof(EventTutorial_ElectionStepValidated));
		this.QuestLinkedEvents.Add(typeof(EventTutorial_AdvancedBattleSetupElementSelected));
		this.QuestLinkedEvents.Add(typeof(EventTutorial_DisplayedTutorialChanged));
		this.QuestLinkedEvents.Add(typeof(EventTutorial_TechnologySelected));
		this.QuestLinkedEvents.Add(typeof(EventTutorial_SimpleActionExecuted));
		this.QuestLinkedEvents.Add(typeof(EventTutorialPageOpened));
	}

	/// <summary>
	/// Does nothing while execution is locked. Otherwise it repeats passes until no IDs remain
	/// pending, so anything queued during a pass runs in the next one.
	/// </summary>
	protected void Update()
	{
		if (this.executionLocked)
		{
			return;
		}
		while (this.questsPendingExecution.Count > 0)
		{
			List<QuestExecutable> executablesToRun = new List<QuestExecutable>();
			for (int i = 0; i < this.questsPendingExecution.Count; i++)
			{
				// An ID with no matching executable is skipped and lost when the list is cleared.
				ulong key = this.questsPendingExecution[i];
				QuestExecutable item;
				if (this.questExecutables.TryGetValue(key, out item))
				{
					executablesToRun.Add(item);
				}
			}
			// The list is cleared before execution, so IDs added while executing are kept for the
			// next pass rather than wiped.
			this.questsPendingExecution.Clear();
			this.ExecuteQuests(executablesToRun, null);
		}
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Raises each stored per-empire subcategory probability by its refill per turn, capped at the
	/// base probability. For example, stored 0.2, refill 0.1 and base 0.25 gives min(0.3, 0.25) =
	/// 0.25. Subcategories without a definition keep their values.
	/// </summary>
	private void UpdateTriggeringProbabilities()
	{
		MajorEmpire[] empires = this.Game.EnumerableMajorEmpires.ToArray<MajorEmpire>();
		foreach (KeyValuePair<StaticString, float[]> subCategoryProbabilities in subCategoryTriggeringProbabilities)
		{
			QuestTriggeringProbabilityDefinition questTriggeringProbabilityDefinition;
			if (QuestTriggeringProbabilityDefinitions.TryGetValue(subCategoryProbabilities.Key, out questTriggeringProbabilityDefinition))
			{
				for (int i = 0; i < empires.Length; i++)
				{
					MajorEmpire majorEmpire = empires[i];
					this.interpreterContext.Clear();
					this.interpreterContext.Register(InterpreterContext.ContextName, majorEmpire.SimulationObject);
					float probabilityIncreasePerTurn = questTriggeringProbabilityDefinition.GetRefillPerTurn(this.interpreterContext);
					float probability = questTriggeringProbabilityDefinition.GetBaseProbability(interpreterContext, majorEmpire);
					// Writing into the array element does not change the dictionary itself, so
					// enumerating the dictionary stays valid.
					float result = Math.Min(subCategoryProbabilities.Value[majorEmpire.Index] + probabilityIncreasePerTurn, probability);
					subCategoryProbabilities.Value[majorEmpire.Index] = result;
				}
			}
		}
	}

	/// <summary>
	/// Tries to trigger tutorials tagged TutorialKeysChanged for the active player's empire, then
	/// re-evaluates tutorial visibility.
	/// </summary>
	private void TutorialManagementService_KeyCollectionUpdated(object sender, EventArgs e)
	{
		if (GameManager.Preferences.QuestVerboseMode)
		{
			Quest.Log("[Quests] Tutorial keys changed, triggering quests");
		}
		this.questManagementService.Target.TryTriggerTutorials(new Cyrotor.Tags(new object[] { "TutorialKeysChanged" }), this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire);
		this.UpdateTutorialsVisibility();
	}

	/// <summary>
	/// Acts only on Turn_Begin. Cleanup orders are posted on every Turn_Begin, while the
	/// probability, effect and trigger work runs only when the turn number differs from the last
	/// one seen.
	/// </summary>
	private void GameServer_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		int turn = this.endTurnService.Target.Turn;
		this.currentGameServerState = e.State.GetType();
		if (this.currentGameServerState == typeof(GameServerState_Turn_Begin))
		{
			// The event service is looked up and subscribed lazily, on the first Turn_Begin only;
			// Releasing detaches it.
			if (this.EventService == null)
			{
				this.EventService = Services.GetService<IEventService>();
				if (this.EventService != null)
				{
					this.EventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
				}
				else
				{
					Diagnostics.LogError("Failed to retrieve the event service.");
				}
			}

			for (int i = 0; i < this.questsPendingCleanup.Count; i++)
			{
				OrderCleanupQuest order = new OrderCleanupQuest(this.questsPendingCleanup[i]);
				this.PostOrder(order);
			}
			this.questsPendingCleanup.Clear();

			if (turn != this.currentTurn)
			{
				this.currentTurn = turn;
				this.UpdateTriggeringProbabilities();
				this.UpdateQuestEffects();
				if (this.isHosting)
				{
					// The random request counter restarts at 0 each turn.
					this.randomRequestId = 0;
					this.questsCheckedThisTurn.Clear();
					this.ProcessPendingTriggers();
					// Quests are triggered only when at least one living empire exists.
					Empire[] empires = this.GetLivingEmpiresArray();
					if (empires.Length > 0)
					{
						this.RefreshSubcategoriesEligibility();
						if (GameManager.Preferences.QuestVerboseMode)
						{
							Quest.Log("[Trigger] BeginTurn Start");
						}

						bool triggered;
						do
						{
							// Repeats while TryTriggerQuests reports success, so several
							// begin-turn quests can start in one turn.
							triggered = this.questManagementService.Target.TryTriggerQuests(new Cyrotor.Tags(new object[] { QuestDefinition.TagBeginTurn.ConvertToString() }), empires, null, null, null, false, false);
						}
						while (triggered);

						// Triggering Tutorial
						Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;

						do
						{
							triggered = this.questManagementService.Target.TryTriggerTutorials(new Cyrotor.Tags(new object[] { QuestDefinition.TagBeginTurn.ConvertToString() }), empire);
						}
						while (triggered);
						if (GameManager.Preferences.QuestVerboseMode)
						{
							Quest.Log("[Trigger] BeginTurn End");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Activates every pending trigger whose turn has come. The index advances only when nothing is
	/// removed: with [A due on turn 3, B due on turn 5] at turn 4, A is removed, i stays 0, B is
	/// kept, and i becomes 1.
	/// </summary>
	private void ProcessPendingTriggers()
	{
		int i = 0;
		while (i < this.pendingQuestTriggers.Count)
		{
			QuestQuestTrigger questQuestTrigger = this.pendingQuestTriggers[i];
			if (questQuestTrigger.TurnToTrigger <= this.endTurnService.Target.Turn)
			{
				this.pendingQuestTriggers.RemoveAt(i);
				this.ActivateQuestTrigger(questQuestTrigger);
			}
			else
			{
				i++;
			}
		}
	}

	/// <summary>
	/// Only tutorial quests in progress have their visibility updated.
	/// </summary>
	private void UpdateTutorialsVisibility()
	{
		foreach (KeyValuePair<ulong, Quest> questEntry in this.quests)
		{
			Quest value = questEntry.Value;
			if (value.State != QuestState.InProgress)
			{
				continue;
			}
			if (!(value.QuestDefinition is TutorialDefinition))
			{
				continue;
			}
			this.UpdateTutorialVisibility(value);
		}
	}

	/// <summary>
	/// Compares the tutorial's visibility keys against the active keys and changes the journal's
	/// automatic visibility only when it differs from quest.Visible. The owning empire is found by
	/// quest.EmpireIndex.
	/// </summary>
	private void UpdateTutorialVisibility(Quest quest)
	{
		StaticString[] activeKeys = this.TutorialManagementService.ActiveKeys;
		TutorialDefinition tutorialDefinition = quest.QuestDefinition as TutorialDefinition;
		global::Game.AssertNotNull(tutorialDefinition);
		bool keysVisible = tutorialDefinition.CheckVisibilityKeys(activeKeys);
		if (keysVisible && !quest.Visible)
		{
			Empire empire = this.Game.Empires[quest.EmpireIndex];
			global::Game.AssertNotNull(empire);
			DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
			departmentOfInternalAffairs.QuestJournal.SetQuestAutomaticVisible(quest, true);
			return;
		}
		if (!keysVisible && quest.Visible)
		{
			Empire questOwner = this.Game.Empires[quest.EmpireIndex];
			global::Game.AssertNotNull(questOwner);
			DepartmentOfInternalAffairs internalAffairs = questOwner.GetAgency<DepartmentOfInternalAffairs>();
			internalAffairs.QuestJournal.SetQuestAutomaticVisible(quest, false);
		}
	}

	/// <summary>
	/// Runs in two phases. Every executable runs and posts its instructions and orders, and
	/// non-terminating ones activate triggers at once. Terminating ones are completed afterwards,
	/// with triggers activated before they are unregistered.
	/// </summary>
	private void ExecuteQuests(List<QuestExecutable> questsToExecute, GameEvent e)
	{
		List<QuestExecutable> terminatingExecutables = new List<QuestExecutable>();
		for (int i = 0; i < questsToExecute.Count; i++)
		{
			QuestExecutable questExecutable = questsToExecute[i];

			bool terminating = questExecutable.Execute(e);

			this.questManagementService.Target.PostInstructions(questExecutable);
			this.PostOrders(questExecutable);
			if (terminating)
			{
				terminatingExecutables.Add(questExecutable);
			}
			else
			{
				this.questManagementService.Target.ActivateTriggers(questExecutable);
			}
		}
		for (int j = 0; j < terminatingExecutables.Count; j++)
		{
			QuestExecutable terminatingExecutable = terminatingExecutables[j];
			if (this.PlayerController != null)
			{
				// A completion order is posted only when a player controller is set; triggers and
				// unregistering happen either way.
				OrderCompleteQuest order = new OrderCompleteQuest(terminatingExecutable.QuestInstanceID, terminatingExecutable.Quests, terminatingExecutable.States, false);
				this.PostOrder(order);
			}
			this.questManagementService.Target.ActivateTriggers(terminatingExecutable);
			this.questManagementService.Target.Unregister(terminatingExecutable);
		}
	}

	/// <summary>
	/// Posts the executable's orders in list order, then clears them so the same orders are not
	/// posted twice.
	/// </summary>
	private void PostOrders(QuestExecutable executable)
	{
		int count = executable.Orders.Count;
		for (int i = 0; i < count; i++)
		{
			Cyrotor.Unity.Game.Orders.Order order = executable.Orders[i];

			this.PostOrder(order);
		}
		executable.ClearOrders();
	}

	/// <summary>
	/// Returns the first variable with that name, or null when none matches.
	/// </summary>
	private QuestVariable GetQuestVariableByName(StaticString varName)
	{
		QuestVariable result = State.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == varName);
		return result;
	}

	/// <summary>
	/// Only the first object under the named target is checked; it yields false with a default
	/// value when the target is missing or the first object is not a T.
	/// </summary>
	private bool TryGetTarget<T>(StaticString targetName, out T target) where T : SimulationObjectWrapper
	{
		IEnumerable<SimulationObjectWrapper> enumerable;
		if (State.Targets != null && State.Targets.TryGetValue(targetName, out enumerable))
		{
			SimulationObjectWrapper simulationObjectWrapper = enumerable.FirstOrDefault<SimulationObjectWrapper>();
			if (simulationObjectWrapper != null && simulationObjectWrapper is T)
			{
				target = (T)((object)simulationObjectWrapper);
				return true;
			}
		}
		target = default(T);
		return false;
	}

	/// <summary>
	/// No requested tags passes any definition. Requested tags against a definition without tags
	/// fails; otherwise the definition's tags must contain the requested ones.
	/// </summary>
	private bool CheckTags(QuestDefinition questDefinition, Cyrotor.Tags tags)
	{
		if (tags == null || tags.IsNullOrEmpty)
		{
			return true;
		}
		if (questDefinition.Tags == null || questDefinition.Tags.IsNullOrEmpty)
		{
			return false;
		}
		return questDefinition.Tags.Contains(tags);
	}

	/// <summary>
	/// First, every given empire must be eligible for the subcategory; an empty empire array passes
	/// this step. Then, for probabilities below 1, a fresh seed draws an integer scaled by 1/10000.
	/// With probability 0.3, a draw of 2999 gives 0.2999 and passes, while 3001 gives 0.3001 and
	/// fails.
	/// </summary>
	private bool CheckRandom(QuestDefinition candidate, StaticString subCategory, Empire[] empires)
	{
		for (int i = 0; i < empires.Length; i++)
		{
			Empire empire = empires[i];

			// The indexer requires the subcategory to be present in subcategoriesEligibility.
			if (!subcategoriesEligibility[subCategory][empire.Index])
			{
				if (GameManager.Preferences.QuestVerboseMode)
				{
					Quest.Log("[Quests] {0} didn't trigger because subcategory {1} failed its random check for empire {2}", candidate.Name, subCategory, empire);
				}
				return false;
			}
		}

		if (candidate.TriggeringProbability < 1f)
		{
			int randomSeed = this.GetNextRandomSeed();
			Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(randomSeed);
			float draw = random.Next(0, 10001) / 10000f;
			// A probability of 0 fails explicitly, because a draw of exactly 0 would otherwise
			// pass the comparison.
			if (draw > candidate.TriggeringProbability || candidate.TriggeringProbability == 0f)
			{
				Quest.Log("[Quests] {0} didn't trigger because its random check failed", candidate.Name);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A definition without GlobalRepetition always passes. The global cooldown applies unless set
	/// to ForceIgnore, and only when ForceCheck is set or the cooldown is positive. It fails while
	/// nextPossibleGlobalQuestTurn is after the current turn.
	/// </summary>
	private bool CheckGlobalRepetition(QuestDefinition questDefinition, Empire[] empires)
	{
		global::Game.Assert(questDefinition.QuestTriggeringContext.Type != QuestTriggeringContextType.Solo);
		global::Game.AssertNotNull(empires);
		if (questDefinition.GlobalRepetition != null)
		{
			if (questDefinition.GlobalRepetition.GlobalCooldownLiability != GlobalCooldownLiability.ForceIgnore)
			{
				if (questDefinition.GlobalRepetition.GlobalCooldownLiability == GlobalCooldownLiability.ForceCheck || questDefinition.GlobalRepetition.GlobalCooldown > 0)
				{
					if (this.nextPossibleGlobalQuestTurn > this.Game.Turn)
					{
						return false;
					}
				}
			}
			if (questDefinition.GlobalRepetition.NumberOfGlobalQuestConcurrentInstances > 0)
			{
				for (int i = 0; i < empires.Length; i++)
				{
					Empire empire = empires[i];
					// Counts the non-solo executables that list this empire as a participant. With
					// a cap of 1, an empire already in one such quest fails the check.
					int concurrentInstanceCount = this.questExecutables.Count((KeyValuePair<ulong, QuestExecutable> executable) => Array.Exists<Empire>(executable.Value.Participants, (Empire participant) => participant.Index == empire.Index) && executable.Value.QuestDefinition.QuestTriggeringContext.Type != QuestTriggeringContextType.Solo);
					if (concurrentInstanceCount >= questDefinition.GlobalRepetition.NumberOfGlobalQuestConcurrentInstances)
					{
						return false;
					}
				}
			}
		}
		return true;
	}
	#endregion
}
