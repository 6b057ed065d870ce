/*
 * Turns game-side activity into Prism events and hands them to the base manager for sending.
 * BindServices hooks the diagnostics log and the game and event services, and
 * GameService_GameChange then attaches to each game's client, server and entity repository. Some
 * events are registered once under fixed names and reused. Battle events live under a name built
 * from the encounter GUID. They are filled in by Notify and the battle handlers, then sent when
 * that encounter entity leaves the repository. Most other events are created per occurrence and
 * sent at once. Turn-end events go out in one batch when the client enters its turn-ended state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Prism;
using Cyrotor.Unity.Session;
using UnityEngine;
using Time = UnityEngine.Time;

/// <summary>
/// Callers reach this instance through IPrismGameService, which BindServices registers only after
/// both services it polls for are found. Until then, calls from outside cannot resolve it.
/// </summary>
public sealed class PrismGameManager : PrismManager, IPrismGameService, IPrismService, IService
{
    /// <summary>
    /// Found by polling in BindServices. GameChange is subscribed here and unsubscribed in
    /// Releasing.
    /// </summary>
    private IGameService gameService;

    /// <summary>
    /// Found by polling in BindServices. Its EventRaised feeds EventService_EventRaised, the main
    /// source of per-empire events.
    /// </summary>
    private IEventService eventService;

    /// <summary>
    /// Lazily cached copy of the current game, filled by the Game property and cleared when a game
    /// is removed.
    /// </summary>
    private Game game;

    /// <summary>
    /// Lazily cached session, filled by the Session property and cleared when a game is removed so
    /// the next game reads it fresh.
    /// </summary>
    private Session session;

    /// <summary>
    /// Empty until OnNewGameCreated assigns one on the host or SerializeAttributes reads one back.
    /// Reset to empty when a game is removed.
    /// </summary>
    private string gameID = string.Empty;

    /// <summary>
    /// May stay null when the session has no GameServer. Every use of it is null-checked.
    /// </summary>
    private GameServer server;

    private GameClient client;

    private Empire empire;

    /// <summary>
    /// Holds the running turn timer so the GameClient_StateChange branch for leaving the turn-ended
    /// state can stop that same instance.
    /// </summary>
    private IEnumerator computeTurnDuration;

    /// <summary>
    /// Held weakly. Every access checks IsAlive before touching Target, so this manager never keeps
    /// the repository service reachable.
    /// </summary>
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

    /// <summary>
    /// Maps the identifier of each error event still in flight to its message-plus-stack text.
    /// MessageLoggedEventHandler compares against the values to skip duplicates, and
    /// OnErrorEventSent removes the entry.
    /// </summary>
    private Dictionary<string, string> errorsBeingSent = new Dictionary<string, string>();

    public string GameID
    {
        get
        {
            return this.gameID;
        }
    }

    /// <summary>
    /// Resolved on every read, never cached. Returns null when no player controller is active, and
    /// also when the controller's empire is not an Empire.
    /// </summary>
    private Empire Empire
    {
        get
        {
            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            Game.AssertNotNull(playerControllerRepositoryService);
            if (playerControllerRepositoryService.ActivePlayerController == null)
            {
                return null;
            }
            Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController.Empire);
            return playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        }
    }

    /// <summary>
    /// Fetched from gameService on first read after a reset. While gameService.Game is null or not
    /// a Game, this stays null and is fetched again on the next read.
    /// </summary>
    private Game Game
    {
        get
        {
            if (this.game == null)
            {
                this.game = (this.gameService.Game as Game);
            }
            return this.game;
        }
    }

    /// <summary>
    /// Caches the session on first successful read. Asserts that the session service exists before
    /// using it.
    /// </summary>
    private Session Session
    {
        get
        {
            if (this.session == null)
            {
                ISessionService sessionService = Services.GetService<ISessionService>();
                Game.AssertNotNull(sessionService);
                this.session = (sessionService.Session as Session);
            }
            return this.session;
        }
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // Writes gameID out on save and reads it back on load, so a reloaded game keeps the
        // identifier created when the game was first made.
        this.gameID = serializer.SerializeAttribute<string>("gameID", this.gameID);
    }

    /// <summary>
    /// Nothing beyond the base attributes is stored as elements.
    /// </summary>
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
    }

    public override IEnumerator BindServices()
    {
        // The base bindings finish before anything here runs.
        yield return base.BindServices();
        // Diagnostics handlers are attached first, so errors logged while waiting for services
        // below are still reported.
        Diagnostics.MessageLogged += new Diagnostics.MessageLoggedEventHandler(this.MessageLoggedEventHandler);
        Diagnostics.PrismMessageSended += new Diagnostics.PrismMessageEventHandler(this.OnAIPrismPerformanceEvent);
        // Polls once per frame until the game service is registered. This waits with no timeout.
        while (this.gameService == null)
        {
            yield return null;
            this.gameService = Services.GetService<IGameService>();
        }
        this.gameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
        // Same per-frame polling for the event service, which only starts after the game service
        // is found.
        while (this.eventService == null)
        {
            yield return null;
            this.eventService = Services.GetService<IEventService>();
        }
        this.eventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
        // The application start event goes out before this instance is added as IPrismGameService.
        base.SendEvent(PrismApplicationStartEvent.Name, true, null);
        Services.AddService<IPrismGameService>(this);
        yield break;
    }

    /// <summary>
    /// Fills the pre-registered game end event and sends it under its fixed name. Each call
    /// overwrites the previous victory type.
    /// </summary>
    public void OnGameEnded(string victoryType)
    {
        PrismGameEndEvent prismGameEndEvent = base.GetEvent<PrismGameEndEvent>(PrismGameEndEvent.Name);
        prismGameEndEvent.VictoryType = victoryType;
        base.SendEvent(PrismGameEndEvent.Name, true, null);
    }

    /// <summary>
    /// Sends the game start event only when the lobby marks the game as a save. A new game reports
    /// its start through OnNewGameStarted instead, so each game sends exactly one of the two.
    /// </summary>
    public void OnGameLoaded()
    {
        if (this.Session.GetLobbyData<bool>(LobbyData.IsSavedGame, false))
        {
            PrismGameStartEvent prismGameStartEvent = base.GetEvent<PrismGameStartEvent>(PrismGameStartEvent.Name);
            // IsNewGame is sent as text; bool.ToString gives "False" here and "True" in
            // OnNewGameStarted.
            prismGameStartEvent.IsNewGame = false.ToString();
            base.SendEvent(PrismGameStartEvent.Name, true, null);
        }
    }

    public void OnNewGameCreated()
    {
        // Only the host creates a fresh GUID. Other machines keep whatever gameID they already
        // hold.
        if (this.Session.IsHosting)
        {
            this.gameID = Guid.NewGuid().ToString();
        }
    }

    public void OnNewGameStarted()
    {
        PrismGameStartEvent prismGameStartEvent = base.GetEvent<PrismGameStartEvent>(PrismGameStartEvent.Name);
        prismGameStartEvent.IsNewGame = true.ToString();
        base.SendEvent(PrismGameStartEvent.Name, true, null);
    }

    /// <summary>
    /// For the battle cases, context must be the encounter. Its GUID is appended to
    /// PrismBattleEvent.Name to find the event created by EventBattleSetup, so a null context
    /// throws. If that event is not (or no longer) registered, the flag is dropped.
    /// </summary>
    public void Notify(PrismDataType dataType, string data = null, IGameEntity context = null)
    {
        switch (dataType)
        {
            case PrismDataType.BattleWatched:
            {
                string eventName = PrismBattleEvent.Name + context.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(eventName);
                if (battleEvent != null)
                {
                    // Flags are stored as "True" text on the pending battle event. Nothing is sent
                    // here; the whole event goes out later from
                    // GameEntityRepositoryService_RepositoryChange.
                    battleEvent.Watched = true.ToString();
                    return;
                }
                break;
            }
            case PrismDataType.BattleRewatched:
            {
                string eventName = PrismBattleEvent.Name + context.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(eventName);
                if (battleEvent != null)
                {
                    battleEvent.Rewatched = true.ToString();
                    return;
                }
                break;
            }
            case PrismDataType.BattleUsedAdvancedSetup:
            {
                string eventName = PrismBattleEvent.Name + context.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(eventName);
                if (battleEvent != null)
                {
                    battleEvent.UsedAdvancedSetup = true.ToString();
                    return;
                }
                break;
            }
            case PrismDataType.BattleScanviewActivated:
            {
                string eventName = PrismBattleEvent.Name + context.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(eventName);
                if (battleEvent != null)
                {
                    battleEvent.ScanviewActivated = true.ToString();
                    return;
                }
                break;
            }
            case PrismDataType.BattleUsedAdvancedReport:
            {
                string eventName = PrismBattleEvent.Name + context.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(eventName);
                if (battleEvent != null)
                {
                    battleEvent.UsedAdvancedReport = true.ToString();
                    return;
                }
                break;
            }
            case PrismDataType.BattleOverviewActivated:
            {
                string eventName = PrismBattleEvent.Name + context.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(eventName);
                if (battleEvent != null)
                {
                    battleEvent.OverviewActivated = true.ToString();
                    return;
                }
                break;
            }
            case PrismDataType.ScreenOpened:
            {
                // A null identifier creates an event not kept under a fixed name. Elsewhere such
                // events are addressed by their PrismManagerIdentifier.
                PrismScreenOpenedEvent prismScreenOpenedEvent = base.Instantiate<PrismScreenOpenedEvent>(null);
                prismScreenOpenedEvent.ScreenName = data;
                break;
            }
            case PrismDataType.InputAction:
            {
                PrismInputActionEvent prismInputActionEvent = base.Instantiate<PrismInputActionEvent>(null);
                prismInputActionEvent.ActionName = data;
                return;
            }
            default:
                return;
        }
    }

    public void OnTechnologyUnlock(string technologyName, string stageName, bool isStage)
    {
        // Created per unlock under its own identifier, unlike the fixed-name events, so several
        // unlocks never overwrite each other.
        PrismTechnologyUnlockEvent prismTechnologyUnlockEvent = base.Instantiate<PrismTechnologyUnlockEvent>(null);
        prismTechnologyUnlockEvent.Technology = technologyName;
        prismTechnologyUnlockEvent.Stage = stageName;
        prismTechnologyUnlockEvent.IsStage = isStage.ToString();
        base.SendEvent(prismTechnologyUnlockEvent.PrismManagerIdentifier, true, null);
    }

    /// <summary>
    /// Invoked through Diagnostics.PrismMessageSended. Each performance entry becomes its own event
    /// and is sent immediately.
    /// </summary>
    public void OnAIPrismPerformanceEvent(PrismPerformanceEntry prismPerformanceMessage)
    {
        PrismAIPerformanceEvent prismAIPerformanceEvent = base.Instantiate<PrismAIPerformanceEvent>(null);
        prismAIPerformanceEvent.Fill(prismPerformanceMessage);
        base.SendEvent(prismAIPerformanceEvent.PrismManagerIdentifier, true, null);
    }

    /// <summary>
    /// Registers the reusable events under fixed names. GetEvent and SendEvent rely on these names
    /// elsewhere. The base call follows these registrations.
    /// </summary>
    protected override void InitializeEvents()
    {
        base.Instantiate<PrismApplicationStartEvent>(PrismApplicationStartEvent.Name);
        base.Instantiate<PrismApplicationEndEvent>(PrismApplicationEndEvent.Name);
        base.Instantiate<PrismGameStartEvent>(PrismGameStartEvent.Name);
        base.Instantiate<PrismGameEndEvent>(PrismGameEndEvent.Name);
        base.Instantiate<PrismTurnEndEvent>(PrismTurnEndEvent.Name);
        base.Instantiate<PrismGameQuitEvent>(PrismGameQuitEvent.Name);
        base.Instantiate<PrismAIPerformanceEvent>(PrismAIPerformanceEvent.Name);
        base.InitializeEvents();
    }

    protected override void OnApplicationQuit()
    {
        // Coroutines are stopped and isSendingEvents cleared first, so the two end events below go
        // out synchronously rather than through the normal sending path.
        base.StopAllCoroutines();
        this.isSendingEvents = false;
        base.SendEventSynchrone(PrismApplicationEndEvent.Name, false, null);
        base.SendEventSynchrone(PrismDorbetorGameSessionEndEvent.Name, false, null);
    }

    protected override void Releasing()
    {
        // Only the GameChange and MessageLogged handlers are detached here.
        base.Releasing();
        this.gameService.GameChange -= new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
        Diagnostics.MessageLogged -= new Diagnostics.MessageLoggedEventHandler(this.MessageLoggedEventHandler);
    }

    /// <summary>
    /// Measures how long the current turn lasts in whole seconds. It writes the running total into
    /// the shared turn end event every frame until the game's turn number changes or the game goes
    /// away. Example: after frames adding up to 2.6 s, Mathf.RoundToInt stores 3.
    /// </summary>
    private IEnumerator ComputeTurnDurationCoroutine()
    {
        PrismTurnEndEvent turnEndEvent = base.GetEvent<PrismTurnEndEvent>(PrismTurnEndEvent.Name);
        // Resetting at the start keeps a previous turn's duration from carrying over into this
        // one.
        turnEndEvent.TurnDuration = 0;
        float turnEndDurationFloat = 0f;
        // With no game, the turn stays 0 and the loop below exits at once, leaving TurnDuration at
        // 0.
        int currentTurn = 0;
        if (this.Game != null)
        {
            currentTurn = this.Game.Turn;
        }
        while (this.Game != null && currentTurn == this.Game.Turn)
        {
            yield return null;
            turnEndDurationFloat += Time.deltaTime;
            turnEndEvent.TurnDuration = Mathf.RoundToInt(turnEndDurationFloat);
        }
        yield break;
    }

    /// <summary>
    /// Only events of the active player's empire are reported. Events with no empire, events from
    /// other empires, and events raised while no player controller is active are all ignored. The
    /// if-chain order matters: a more general event type checked first would catch its subtypes
    /// before the branches below.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        if (this.Empire == null)
        {
            return;
        }
        EmpireEvent empireEvent = e.RaisedEvent as EmpireEvent;
        if (empireEvent == null || empireEvent.Empire == null || empireEvent.Empire.Index != this.Empire.Index)
        {
            return;
        }
        // Planet-level colonization. The subtype checks set the context; if none of the three
        // matches, ColonizationContext keeps whatever default the event has.
        if (e.RaisedEvent is EventOnColonizedPlanet)
        {
            EventOnColonizedPlanet eventOnColonizedPlanet = e.RaisedEvent as EventOnColonizedPlanet;
            PrismColonizeEvent prismColonizeEvent = base.Instantiate<PrismColonizeEvent>(null);
            prismColonizeEvent.StarSystemName = eventOnColonizedPlanet.ColonizedStarSystem.Name;
            prismColonizeEvent.PlanetName = eventOnColonizedPlanet.ColonizedPlanet.Name;
            if (e.RaisedEvent is EventOutpostCreated)
            {
                prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextOutpost;
            }
            else if (e.RaisedEvent is EventPlanetColonized)
            {
                prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextColony;
            }
            else if (e.RaisedEvent is EventColonizationByQuest)
            {
                prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextQuest;
            }
            base.SendEvent(prismColonizeEvent.PrismManagerIdentifier, true, null);
            return;
        }
        // System-level gains carry no planet, so PlanetName is sent as an empty string.
        if (e.RaisedEvent is EventOnColonizedStarSystem)
        {
            EventOnColonizedStarSystem eventOnColonizedStarSystem = e.RaisedEvent as EventOnColonizedStarSystem;
            PrismColonizeEvent prismColonizeEvent = base.Instantiate<PrismColonizeEvent>(null);
            prismColonizeEvent.StarSystemName = eventOnColonizedStarSystem.ColonizedStarSystem.Name;
            prismColonizeEvent.PlanetName = string.Empty;
            if (e.RaisedEvent is EventSystemBuyout)
            {
                prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextSystemBuyout;
            }
            else if (e.RaisedEvent is EventColonizationByAssimilation)
            {
                prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextMinorFactionAssimilated;
            }
            else if (e.RaisedEvent is EventSystemExchange)
            {
                prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextSystemExchange;
            }
            base.SendEvent(prismColonizeEvent.PrismManagerIdentifier, true, null);
            return;
        }
        if (e.RaisedEvent is EventSystemGainedFromInfluence)
        {
            EventSystemGainedFromInfluence eventSystemGainedFromInfluence = e.RaisedEvent as EventSystemGainedFromInfluence;
            PrismColonizeEvent prismColonizeEvent = base.Instantiate<PrismColonizeEvent>(null);
            prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextInfluence;
            prismColonizeEvent.StarSystemName = eventSystemGainedFromInfluence.ColonizedStarSystem.Name;
            prismColonizeEvent.PlanetName = string.Empty;
            base.SendEvent(prismColonizeEvent.PrismManagerIdentifier, true, null);
            return;
        }
        if (e.RaisedEvent is EventSystemGainedFromGroundBattle)
        {
            EventSystemGainedFromGroundBattle eventSystemGainedFromGroundBattle = e.RaisedEvent as EventSystemGainedFromGroundBattle;
            PrismColonizeEvent prismColonizeEvent = base.Instantiate<PrismColonizeEvent>(null);
            prismColonizeEvent.ColonizationContext = PrismColonizeEvent.ColonizationContextGroundBattle;
            prismColonizeEvent.StarSystemName = eventSystemGainedFromGroundBattle.ColonizedStarSystem.Name;
            prismColonizeEvent.PlanetName = string.Empty;
            base.SendEvent(prismColonizeEvent.PrismManagerIdentifier, true, null);
            return;
        }
        if (e.RaisedEvent is EventProbeLaunched)
        {
            PrismProbeEvent prismProbeEvent = base.Instantiate<PrismProbeEvent>(null);
            prismProbeEvent.Usage = "exploration";
            base.SendEvent(prismProbeEvent.PrismManagerIdentifier, true, null);
            return;
        }
        if (e.RaisedEvent is EventCuriosityDiscovered)
        {
            PrismProbeEvent prismProbeEvent = base.Instantiate<PrismProbeEvent>(null);
            prismProbeEvent.Usage = "curiosity";
            base.SendEvent(prismProbeEvent.PrismManagerIdentifier, true, null);
            return;
        }
        if (e.RaisedEvent is EventTradingCompanyCreated)
        {
            PrismTradingCompanyEvent prismTradingCompanyEvent = base.Instantiate<PrismTradingCompanyEvent>(null);
            base.SendEvent(prismTradingCompanyEvent.PrismManagerIdentifier, true, null);
            return;
        }
        // Only star-system improvements built in a colonized system are reported. Any other
        // constructible or context falls through and sends nothing.
        if (e.RaisedEvent is EventConstructionCompleted)
        {
            EventConstructionCompleted eventConstructionCompleted = e.RaisedEvent as EventConstructionCompleted;
            if (eventConstructionCompleted != null)
            {
                StarSystemImprovementDefinition starSystemImprovementDefinition = eventConstructionCompleted.Constructible as StarSystemImprovementDefinition;
                ColonizedStarSystem colonizedStarSystem = eventConstructionCompleted.Context as ColonizedStarSystem;
                if (colonizedStarSystem != null && starSystemImprovementDefinition != null)
                {
                    PrismConstructionEvent prismConstructionEvent = base.Instantiate<PrismConstructionEvent>(null);
                    float productionCost = 0f;
                    // Adds up only the SystemProduction costs, each after the system's bonuses.
                    // Example: costs of 80.4 and 40.3 production give 120.7, which the int cast
                    // below truncates to 120.
                    for (int i = 0; i < starSystemImprovementDefinition.Costs.Length; i++)
                    {
                        ICost cost = starSystemImprovementDefinition.Costs[i];
                        if (cost.ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                        {
                            productionCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(colonizedStarSystem, starSystemImprovementDefinition, cost);
                        }
                    }
                    prismConstructionEvent.ConstructionName = starSystemImprovementDefinition.Name;
                    prismConstructionEvent.ColonizedStarSystemGUID = colonizedStarSystem.GUID.ToString();
                    prismConstructionEvent.ProductionCost = (int)productionCost;
                    // The system's improvement count at the time this event is handled.
                    prismConstructionEvent.ConstructionIndex = colonizedStarSystem.StarSystemImprovements.Count;
                    base.SendEvent(prismConstructionEvent.PrismManagerIdentifier, true, null);
                    return;
                }
            }
        }
        else if (e.RaisedEvent is EventLawActivated && !(e.RaisedEvent is EventForcedLawActivated))
        {
            EventLawActivated eventLawActivated = e.RaisedEvent as EventLawActivated;
            if (eventLawActivated != null)
            {
                PrismLawVotedEvent prismLawVotedEvent = base.Instantiate<PrismLawVotedEvent>(null);
                prismLawVotedEvent.LawName = eventLawActivated.LawDefinition.Name;
                base.SendEvent(prismLawVotedEvent.PrismManagerIdentifier, true, null);
                return;
            }
        }
        else
        {
            if (e.RaisedEvent is EventBattleSetup)
            {
                // Registers an empty battle event keyed by the encounter GUID. Notify and the
                // battle report fill it, and it is sent when the encounter entity is removed from
                // the repository.
                EventBattleSetup eventBattleSetup = e.RaisedEvent as EventBattleSetup;
                base.Instantiate<PrismBattleEvent>(PrismBattleEvent.Name + eventBattleSetup.Encounter.GUID);
                return;
            }
            if (e.RaisedEvent is EventBattleReport)
            {
                EventBattleReport eventBattleReport = e.RaisedEvent as EventBattleReport;
                string name = PrismBattleEvent.Name + eventBattleReport.Encounter.GUID;
                PrismBattleEvent battleEvent = base.GetEvent<PrismBattleEvent>(name);
                if (battleEvent != null)
                {
                    // Marks the battle as won only when this empire's group has a victory level
                    // above 0; otherwise Won keeps its default.
                    EncounterGroup groupByEmpireIndex = eventBattleReport.Encounter.GetGroupByEmpireIndex(this.Empire.Index);
                    if (groupByEmpireIndex.VictoryLevel > 0)
                    {
                        battleEvent.Won = true.ToString();
                    }
                }
            }
            else if (e.RaisedEvent is EventQuestBegun || e.RaisedEvent is EventNarrativeEventBegun)
            {
                // Narrative events are reported as quest starts too. The as-cast guards against
                // begun events that are not EventOnQuest.
                EventOnQuest eventOnQuest = e.RaisedEvent as EventOnQuest;
                if (eventOnQuest != null)
                {
                    PrismQuestStartedEvent prismQuestStartedEvent = base.Instantiate<PrismQuestStartedEvent>(null);
                    prismQuestStartedEvent.QuestName = eventOnQuest.Quest.QuestDefinition.Name;
                    prismQuestStartedEvent.Category = eventOnQuest.Quest.QuestDefinition.Category;
                    prismQuestStartedEvent.Subcategory = eventOnQuest.Quest.QuestDefinition.SubCategory;
                    prismQuestStartedEvent.QuestId = (ulong)eventOnQuest.Quest.GUID;
                    // Records how many technologies the empire had unlocked when the quest began.
                    DepartmentOfScience departmentOfScience = eventOnQuest.Empire.GetAgency<DepartmentOfScience>();
                    prismQuestStartedEvent.TechnologyCount = departmentOfScience.UnlockedTechnologyCount;
                    base.SendEvent(prismQuestStartedEvent.PrismManagerIdentifier, true, null);
                    return;
                }
            }
            else if (e.RaisedEvent is EventQuestCompleted || e.RaisedEvent is EventNarrativeEventCompleted || e.RaisedEvent is EventDeedCompleted)
            {
                // Completed quests, narrative events and deeds all produce a quest finished event
                // carrying the final quest state and the first step's choice index.
                EventOnQuest eventOnQuest = e.RaisedEvent as EventOnQuest;
                if (eventOnQuest != null)
                {
                    PrismQuestFinishedEvent prismQuestFinishedEvent = base.Instantiate<PrismQuestFinishedEvent>(null);
                    prismQuestFinishedEvent.QuestName = eventOnQuest.Quest.QuestDefinition.Name;
                    prismQuestFinishedEvent.Category = eventOnQuest.Quest.QuestDefinition.Category;
                    prismQuestFinishedEvent.Subcategory = eventOnQuest.Quest.QuestDefinition.SubCategory;
                    prismQuestFinishedEvent.State = eventOnQuest.Quest.State.ToString();
                    prismQuestFinishedEvent.QuestId = (ulong)eventOnQuest.Quest.GUID;
                    prismQuestFinishedEvent.ChoiceIndex = eventOnQuest.Quest.GetFirstStepChoiceIndex();
                    base.SendEvent(prismQuestFinishedEvent.PrismManagerIdentifier, true, null);
                }
            }
        }
    }

    /// <summary>
    /// Drives turn timing and turn-end batching from the client's state machine. A timer starts on
    /// entering turn begin and stops on leaving turn ended. Entering turn ended sends every flagged
    /// event at once. Leaving the release state reports the quit.
    /// </summary>
    private void GameClient_StateChange(object sender, FiniteStateChangeEventArgs eventArgs)
    {
        if (eventArgs.State is GameClientState_Turn_Begin && eventArgs.Action == FiniteStateChangeAction.Enter)
        {
            // A new coroutine instance is created each turn and kept, so StopCoroutine below
            // targets the one that is running.
            this.computeTurnDuration = this.ComputeTurnDurationCoroutine();
            base.StartCoroutine(this.computeTurnDuration);
        }
        else if (eventArgs.State is GameClientState_Turn_Ended && eventArgs.Action == FiniteStateChangeAction.Exit)
        {
            base.StopCoroutine(this.computeTurnDuration);
        }
        else if (eventArgs.State is GameClientState_Turn_Ended && eventArgs.Action == FiniteStateChangeAction.Enter)
        {
            // Collects the keys of every registered game event flagged SendAtTurnEnd, then sends
            // them in one SendEvents call. If none are flagged, nothing is sent.
            List<string> turnEndEventIdentifiers = new List<string>();
            foreach (KeyValuePair<string, PrismEvent> eventEntry in this.events)
            {
                PrismGameEvent prismGameEvent = eventEntry.Value as PrismGameEvent;
                if (prismGameEvent != null && prismGameEvent.SendAtTurnEnd)
                {
                    turnEndEventIdentifiers.Add(eventEntry.Key);
                }
            }
            if (turnEndEventIdentifiers.Count > 0)
            {
                string[] identifiers = turnEndEventIdentifiers.ToArray();
                base.SendEvents(identifiers, true, null);
            }
        }
        else if (eventArgs.State is GameClientState_Release && eventArgs.Action == FiniteStateChangeAction.Exit)
        {
            PrismGameQuitEvent @event = base.GetEvent<PrismGameQuitEvent>(PrismGameQuitEvent.Name);
            @event.GameID = this.GameID;
            // Turn is -1 when no game is available at quit time.
            @event.Turn = ((this.Game != null) ? this.Game.Turn : -1);
            base.SendEvent(PrismGameQuitEvent.Name, false, null);
        }
    }

    /// <summary>
    /// Subscribed and unsubscribed with the server but does nothing.
    /// </summary>
    private void GameServer_StateChange(object sender, FiniteStateChangeEventArgs eventArgs)
    {
    }

    /// <summary>
    /// The work is moved into a coroutine started on this manager.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
    {
        base.StartCoroutine(this.OnGameChangeCoroutine(eventArgs));
    }

    /// <summary>
    /// Remove detaches from the old game's client, server and repository. It clears the cached
    /// game, session and gameID and drops events marked DestroyAfterSending. Add reads the new
    /// session's server and client and attaches to them and to the repository.
    /// </summary>
    private IEnumerator OnGameChangeCoroutine(GameChangeEventArgs eventArgs)
    {
        if (eventArgs.Action == GameChangeAction.Remove)
        {
            if (this.server != null)
            {
                this.server.StateChange -= new EventHandler<FiniteStateChangeEventArgs>(this.GameServer_StateChange);
            }
            if (this.client != null)
            {
                this.client.StateChange -= new EventHandler<FiniteStateChangeEventArgs>(this.GameClient_StateChange);
            }
            // Clearing these caches makes the Game and Session properties fetch fresh objects for
            // the next game. server is only unsubscribed here, not cleared.
            this.client = null;
            this.game = null;
            this.session = null;
            this.gameID = string.Empty;
            // The values are copied first, because removing entries from events while enumerating
            // it directly would throw InvalidOperationException.
            List<PrismEvent> registeredEvents = new List<PrismEvent>(this.events.Values);
            for (int i = 0; i < registeredEvents.Count; i++)
            {
                PrismGameEvent prismGameEvent = registeredEvents[i] as PrismGameEvent;
                if (prismGameEvent != null && prismGameEvent.DestroyAfterSending)
                {
                    this.events.Remove(prismGameEvent.PrismManagerIdentifier);
                }
            }
            if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive)
            {
                this.gameEntityRepositoryService.Target.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_RepositoryChange);
            }
        }
        else if (eventArgs.Action == GameChangeAction.Add)
        {
            // The server is optional and null-checked. The client on the next line is dereferenced
            // directly, so a session with no GameClient throws here.
            this.server = (this.Session.GameServer as GameServer);
            if (this.server != null)
            {
                this.server.StateChange += new EventHandler<FiniteStateChangeEventArgs>(this.GameServer_StateChange);
            }
            this.client = (this.Session.GameClient as GameClient);
            this.client.StateChange += new EventHandler<FiniteStateChangeEventArgs>(this.GameClient_StateChange);
            // Taken as a weak reference; the subscription is made only while the service is alive.
            this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
            if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive)
            {
                this.gameEntityRepositoryService.Target.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_RepositoryChange);
            }
        }
        yield break;
    }

    /// <summary>
    /// Removal of a game entity triggers sending of the battle event named after that entity's
    /// GUID, if one is registered. This is the point where battle events filled since
    /// EventBattleSetup are sent. All other repository actions, and removals with no matching
    /// battle event, are ignored.
    /// </summary>
    private void GameEntityRepositoryService_RepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        GameEntityRepositoryChangeAction action = e.Action;
        if (action != GameEntityRepositoryChangeAction.Remove)
        {
            return;
        }
        if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive)
        {
            string name = PrismBattleEvent.Name + e.GameEntityGuid;
            PrismBattleEvent @event = base.GetEvent<PrismBattleEvent>(name);
            if (@event != null)
            {
                base.SendEvent(name, true, null);
            }
        }
    }

    /// <summary>
    /// Reports errors, exceptions and failed asserts, skipping any whose message-plus-stack text
    /// matches an error still awaiting its send callback. Warnings and plain logs are ignored.
    /// </summary>
    private void MessageLoggedEventHandler(Diagnostics.LogMessage message)
    {
        LogType logType = message.LogType;
        if (logType == LogType.Error || logType == LogType.Exception || logType == LogType.Assert)
        {
            int accessibility = (int)Cyrotor.Unity.Framework.Application.Version.Accessibility;
            // Reporting also depends on the application's accessibility value, cast to int, being
            // non-negative.
            if (accessibility >= 0)
            {
                string stackTrace = message.ComputeStackTrace();
                // The duplicate key is the full, untruncated message plus stack, so two errors
                // that differ only beyond the truncation point are still both sent.
                string b = message.Message + stackTrace;
                bool alreadyBeingSent = false;
                // A linear scan over the values, since the dictionary is keyed by event identifier
                // rather than by text.
                using (Dictionary<string, string>.Enumerator errorEnumerator = this.errorsBeingSent.GetEnumerator())
                {
                    while (errorEnumerator.MoveNext())
                    {
                        if (errorEnumerator.Current.Value == b)
                        {
                            alreadyBeingSent = true;
                            break;
                        }
                    }
                }
                if (!alreadyBeingSent)
                {
                    PrismErrorEvent prismErrorEvent = base.Instantiate<PrismErrorEvent>(null);
                    prismErrorEvent.ErrorMessage = message.Message;
                    // Both the call stack and the message are capped at 65535 characters. Longer
                    // text is cut to its first 65535 characters.
                    if (stackTrace.Length > 65535)
                    {
                        stackTrace = stackTrace.Substring(0, 65535);
                    }
                    if (prismErrorEvent.ErrorMessage.Length > 65535)
                    {
                        prismErrorEvent.ErrorMessage = prismErrorEvent.ErrorMessage.Substring(0, 65535);
                    }
                    prismErrorEvent.CallStack = stackTrace;
                    // Recorded before sending, so a repeat of the same error logged while this one
                    // is in flight is skipped. OnErrorEventSent removes the entry once the send
                    // callback runs.
                    this.errorsBeingSent.Add(prismErrorEvent.PrismManagerIdentifier, b);
                    base.SendEvent(prismErrorEvent.PrismManagerIdentifier, true, new Action<string[]>(this.OnErrorEventSent));
                }
            }
        }
    }

    /// <summary>
    /// Called back with the identifiers of the sent events. Only the first identifier is removed,
    /// which matches the single error event sent per SendEvent above. Null or empty arrays change
    /// nothing.
    /// </summary>
    private void OnErrorEventSent(string[] eventIds)
    {
        if (eventIds != null && eventIds.Length != 0)
        {
            this.errorsBeingSent.Remove(eventIds[0]);
        }
    }
}
