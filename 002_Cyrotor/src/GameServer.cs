/*
 * Runs the authoritative side of a multiplayer game session and gathers desync dumps from its
 * players. The constructor registers the turn states with the inherited state machine, posts the
 * initial state, and builds the connection, order and save queues. Clients report their turn,
 * checksum and dumping method through ProcessClientDiagnosticsInfoMessage, and
 * RefreshSynchronizationState compares each report with the server player's own to derive a
 * session-wide sync state. DownloadDumps then asks clients and the server's own user for dumps of
 * the ended turn. Each dump arrives through SaveUserDump and is counted by OnUserDumpSaved, which
 * hides the progress panel once the expected number of files is on disk.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using ICSharpCode.SharpZipLib.BZip2;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Serialization;
using Base.Simulation.Game.Orders.GameClient;
using Base.Simulation.Game.Orders.GameServer;

// Each attribute pairs an order type with a processor name. OrderRemoveQuestMarkers and
// OrderRemoveQuestMarkersByTarget both carry the name RemoveQuestMarkers, so that name is shared
// by two order types.
[OrderProcessor(typeof(OrderAIClientStateChange), "AIClientStateChange")]
[OrderProcessor(typeof(OrderAchieveVictory), "AchieveVictory")]
[OrderProcessor(typeof(OrderAddExperienceToFleets), "AddExperienceToFleets")]
[OrderProcessor(typeof(OrderAddLevelsToHeroes), "AddLevelsToHeroes")]
[OrderProcessor(typeof(OrderAddQuestMarkers), "AddQuestMarkers")]
[OrderProcessor(typeof(OrderAddTradableQuantity), "AddTradableQuantity")]
[OrderProcessor(typeof(OrderAnswerForceTruce), "AnswerForceTruce")]
[OrderProcessor(typeof(OrderApplyDescriptor), "ApplyDescriptor")]
[OrderProcessor(typeof(OrderApplyNodeEffect), "ApplyNodeEffect")]
[OrderProcessor(typeof(OrderApplyQuestEffect), "ApplyQuestEffect")]
[OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition")]
[OrderProcessor(typeof(OrderBuildMinigameTeam), "BuildMinigameTeam")]
[OrderProcessor(typeof(OrderCancelAttackSystemPirateDiplomaticAction), "CancelAttackSystemPirateDiplomaticAction")]
[OrderProcessor(typeof(OrderCancelFleetMission), "CancelFleetMission")]
[OrderProcessor(typeof(OrderChangeAllianceName), "ChangeAllianceName")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractOptionCount), "ChangeDiplomaticContractOptionCount")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderCheckIfMinorQuestAvailable), "CheckIfMinorQuestAvailable")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
[OrderProcessor(typeof(OrderCreateAlliance), "CreateAlliance")]
[OrderProcessor(typeof(OrderCreateAndInitEncounter), "CreateAndInitEncounter")]
[OrderProcessor(typeof(OrderCreateCoordinationRequest), "CreateCoordinationRequest")]
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateFleetMission), "CreateFleetMission")]
[OrderProcessor(typeof(OrderCreateGroundBattle), "CreateGroundBattle")]
[OrderProcessor(typeof(OrderCreateTeam), "CreateTeam")]
[OrderProcessor(typeof(OrderCreateWarInstance), "CreateWarInstance")]
[OrderProcessor(typeof(OrderDestroyEncounter), "DestroyEncounter")]
[OrderProcessor(typeof(OrderDestroyWarInstance), "DestroyWarInstance")]
[OrderProcessor(typeof(OrderDiplomaticContractAIEvaluation), "DiplomaticContractAIEvaluation")]
[OrderProcessor(typeof(OrderDiscoverCuriosity), "DiscoverCuriosity")]
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderEliminatePirateEmpire), "EliminatePirateEmpire")]
[OrderProcessor(typeof(OrderFinalizeEncounter), "FinalizeEncounter")]
[OrderProcessor(typeof(OrderForceQuestCompletion), "ForceQuestCompletion")]
[OrderProcessor(typeof(OrderGroundBattleSelectAttackerStrategy), "GroundBattleSelectAttackerStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSelectDefenderStrategy), "GroundBattleSelectDefenderStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSetup), "GroundBattleSetup")]
[OrderProcessor(typeof(OrderHealFleets), "HealFleets")]
[OrderProcessor(typeof(OrderInformEmpires), "InformEmpires")]
[OrderProcessor(typeof(OrderJoinAlliance), "JoinAlliance")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderJoinWarInstance), "JoinWarInstance")]
[OrderProcessor(typeof(OrderLeaveAlliance), "LeaveAlliance")]
[OrderProcessor(typeof(OrderMarkEmpireForElimination), "MarkEmpireForElimination")]
[OrderProcessor(typeof(OrderProposeForceTruce), "ProposeForceTruce")]
[OrderProcessor(typeof(OrderPutHeroOnMarket), "PutHeroOnMarket")]
[OrderProcessor(typeof(OrderPutResourceOnMarket), "PutResourceOnMarket")]
[OrderProcessor(typeof(OrderPutShipOnMarket), "PutShipOnMarket")]
[OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName")]
[OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly")]
[OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest")]
[OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity")]
[OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect")]
[OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect")]
[OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance")]
[OrderProcessor(typeof(OrderReplayEncounter), "ReplayEncounter")]
[OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter")]
[OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses")]
[OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet")]
[OrderProcessor(typeof(OrderRevealEntities), "RevealEntities")]
[OrderProcessor(typeof(OrderScaleEncounterSpeed), "ScaleEncounterSpeed")]
[OrderProcessor(typeof(OrderSendEncounterPhaseReport), "SendEncounterPhaseReport")]
[OrderProcessor(typeof(OrderSetEmpirePlanningEncounter), "SetEmpirePlanningEncounter")]
[OrderProcessor(typeof(OrderSetEncounterContendersMode), "SetEncounterContendersMode")]
[OrderProcessor(typeof(OrderSetEncounterContendersState), "SetEncounterContendersState")]
[OrderProcessor(typeof(OrderSetEncounterPhasesDuration), "SetEncounterPhasesDuration")]
[OrderProcessor(typeof(OrderSetEncounterState), "SetEncounterState")]
[OrderProcessor(typeof(OrderSetFleetMinigameTeam), "SetFleetMinigameTeam")]
[OrderProcessor(typeof(OrderSetGroundBattleReplayStatus), "SetGroundBattleReplayStatus")]
[OrderProcessor(typeof(OrderSetInvisibility), "SetInvisibility")]
[OrderProcessor(typeof(OrderSetMarketplaceTaxRate), "SetMarketplaceTaxRate")]
[OrderProcessor(typeof(OrderSpawnAnomaly), "SpawnAnomaly")]
[OrderProcessor(typeof(OrderSpawnPirateFleetForAttack), "SpawnPirateFleetForAttack")]
[OrderProcessor(typeof(OrderSpawnPirateFleets), "SpawnPirateFleets")]
[OrderProcessor(typeof(OrderSpawnPirateLair), "SpawnPirateLair")]
[OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle")]
[OrderProcessor(typeof(OrderStartContextualDiplomaticExchange), "StartContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderStartMarketplaceEvent), "StartMarketplaceEvent")]
[OrderProcessor(typeof(OrderStartMinigame), "StartMinigame")]
[OrderProcessor(typeof(OrderSubmitEncounterGroupSetup), "SubmitEncounterGroupSetup")]
[OrderProcessor(typeof(OrderSwitchFaction), "SwitchFaction")]
[OrderProcessor(typeof(OrderTransferLocalManpower), "TransferLocalManpower")]
[OrderProcessor(typeof(OrderTransferWarPoints), "TransferWarPoints")]
[OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent")]
[OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback")]
[OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements")]
[OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest")]
[OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation")]
[OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison")]
[OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility")]
[OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable {
    // Log, LogError and LogWarning below pass Flags.ServerGame directly rather than this constant.
    private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.ServerGame;

    private Cyrotor.WeakReference<ISynchronizationService> synchronizationService;

    // Names the report directory for the current dump request, together with Game.Turn. A new
    // value is drawn on every DownloadDumps call, so each request writes into a fresh folder.
    private Guid dumpGuid;

    /// Number of dumps transmissions to be performed by the server, initialized when dumps are requested.
    private int dumpFilesToGather;

    // Public and mutable, so other code can set it at any time.
    public bool DebugHaltOrderProcessing;
    // A public field rather than an event, so any holder of the server can replace or clear every
    // subscriber at once.
    public EventHandler<ServerGameClientStateChangeEventArgs> OnGameClientStateChange;
    private bool disposed;

    /// <summary>
    /// Instance of the SteamNetworking interop class.
    /// </summary>
    private SteamNetworkingProxy steamNetworkingProxy;

    /// <summary>
    /// Serial index for the pending orders.
    /// </summary>
    private ulong nextPendingOrderSerial;

    /// <summary>
    /// True if the game is in progress
    /// </summary>
    private bool gameInProgress;

    // Private fields.
    private Cyrotor.WeakReference<Cyrotor.Unity.Steam.ISteamServerService> steamServerService;
    // These services are held through weak references, so callers go through Target, and the
    // object may be gone once the service is released.
    private Cyrotor.WeakReference<IPlayerRepositoryService> playerRepositoryService;
    private Cyrotor.WeakReference<IChatClientService> chatClientService;
    private Cyrotor.WeakReference<IAIService> aiService;
    private Cyrotor.WeakReference<IVictoryManagementService> victoryManagementService;
    // Holds the Steam game server object.
    private SteamGameServer steamGameServer;
    // Save coroutines wait here and are presumably run one after another. The queue is created in
    // the constructor.
    private Queue<Cyrotor.Coroutine> saveGameCoroutineQueue;

    /// <summary>
    /// When a desync is reported, this holds the current turn, so not to notify desync many times during the same turn.
    /// </summary>
    private int lastDesyncNotifTurn = -1;

    // Server encounters keyed by entity GUID, so one GUID maps to at most one encounter.
    private Dictionary<GameEntityGUID, ServerEncounter> serverEncountersByGUID = new Dictionary<GameEntityGUID, ServerEncounter>();

    // Messages for clients wait in FIFO order.
    private Queue<QueuedMessageToClients> messageToClientsQueue = new Queue<QueuedMessageToClients>();
    #region Constructor

    // Timers are created before the states because the states receive this instance and may reach
    // the timers. All states must be registered before PostStateChange, which is only called when
    // an initial state was registered.
    public GameServer(Session session) : base(session) {
        GlobalGameTimer = new GlobalServerGameTimer(this);
        EndTurnGameTimer = new EndTurnServerGameTimer(this);
        FiniteStateMachine.RegisterInitialState(new GameServerState_InitializeServer(this));
        FiniteStateMachine.RegisterState(new GameServerState_LaunchGame(this));
        FiniteStateMachine.RegisterState(new GameServerState_GameLaunchedAndReady(this));

        // The per-turn states run from Begin through AI sync, finish, elections, end and bailiff
        // to Ended. After them come the game-ending checks, the dump, the autosave and the
        // transition states.
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Begin(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_AI_Begin(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Main(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_AI_PrepareSync(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_AI_Sync(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Finished(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_FinishedAndLocked(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Elections(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_End(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Bailiff(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Ended(this));
        FiniteStateMachine.RegisterState(new GameServerState_CheckForGameEndingConditions(this));
        FiniteStateMachine.RegisterState(new GameServerState_DealWithGameEndingConditions(this));
        FiniteStateMachine.RegisterState(new GameServerState_Turn_Dump(this));
        FiniteStateMachine.RegisterState(new GameServerState_Autosave(this));
        FiniteStateMachine.RegisterState(new GameServerState_Transition(this));

        if (FiniteStateMachine.InitialStateType != null) {
            // Passes an empty argument array to the initial state.
            FiniteStateMachine.PostStateChange(FiniteStateMachine.InitialStateType, new object[0]);
        }

        // A local session runs without the Steam networking service: its messages go by pipes.
        ISteamNetworkingService service = Services.GetService<ISteamNetworkingService>();
        // Registration happens only when the networking service exists, so sessions without it
        // never register these client message types.
        if (service != null) {
        service.RegisterMessageClass<GameClientInitiateConnectionMessage>();
        service.RegisterMessageClass<GameClientDownloadGameMessage>();
        service.RegisterMessageClass<GameClientAuthTicketMessage>();
        service.RegisterMessageClass<GameClientLeaveMessage>();
        service.RegisterMessageClass<GameClientDiagnosticsInfoMessage>();
        service.RegisterMessageClass<GameClientDownloadDumpResponseMessage>();
        service.RegisterMessageClass<GameClientDownloadDumpFailureMessage>();
        }

        // Connections are keyed by a 64-bit id.
        GameClientConnections = new Dictionary<ulong, GameClientConnection>();
        saveGameCoroutineQueue = new Queue<Cyrotor.Coroutine>();

        // Order gestion structures
        PendingOrders = new Queue<GameClientPostOrderMessage>();
        PendingOrder = null;

        // The order policy and chat services are expected to be registered before the server is
        // built.
        OrderPolicyService = Services.GetServiceWeakRef<IOrderPolicyService>();
        Assert(OrderPolicyService.IsAlive == true && OrderPolicyService.Target != null);

        chatClientService = Services.GetServiceWeakRef<IChatClientService>();
        Assert(chatClientService.IsAlive == true && chatClientService.Target != null);
    }

    #endregion Constructor

    #region Log

    // Building the StackTrace with a skip count of 1 drops this method's own frame, so the trace
    // starts at the caller.
    public static void Assert(bool condition) {
        if (condition == false) {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void Assert(string format, params object[] args) {
        StackTrace stackTrace = new StackTrace(1, true);
    }

    public static void Assert(bool condition, string format, params object[] args) {
        if (condition == false) {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void AssertNotNull(object objectReference) {
        if (objectReference == null) {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    // Formats with string.Format, so a format string whose braces do not match its arguments
    // throws FormatException instead of logging. The trace skips one frame so the caller's
    // location is reported.
    public static void Log(string format, params object[] args) {
        StackTrace stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(LogType.Log, Cyrotor.Diagnostics.Flags.ServerGame, string.Format(format, args), stackTrace.GetFrames(), false);
    }

    public static void LogError(string format, params object[] args) {
        StackTrace stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(LogType.Error, Cyrotor.Diagnostics.Flags.ServerGame, string.Format(format, args), stackTrace.GetFrames(), false);
    }

    // Forwards the exception as is, without capturing a separate trace here.
    public static void LogException(Exception exception) {
        Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.ServerGame, exception);
    }

    public static void LogWarning(string format, params object[] args) {
        StackTrace stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(LogType.Warning, Cyrotor.Diagnostics.Flags.ServerGame, string.Format(format, args), stackTrace.GetFrames(), false);
    }

    public static void LogDebug(string format, params object[] args) {
    }

    #endregion Log

    #region IGameServer

    // The session-wide state from the latest RefreshSynchronizationState.
    public SynchronizationState SyncState { get; private set; }

    // The state before the latest refresh, so listeners can tell when the state changes.
    public SynchronizationState LastSyncState { get; private set; }

    // Counts down the refreshes in which a checksum mismatch is still reported as a cooling-off
    // state. It is reset on every fully synchronized refresh.
    public int CoolingOffPeriod { get; private set; }

    // The expected count is the number of clients plus one, because the same request also goes to
    // SteamIDUser, the server's own user. For example, two clients give 3 files, and the panel
    // opens at 1 of 3.
    public void DownloadDumps(SteamID[] steamIDUsers) {
        dumpFilesToGather = steamIDUsers.Length + 1;
        // Show Overlay panel
        Gui.GuiService.GetWindow<GameOverlayWindow>().DownloadDumpsOverlayPanel.Show();
        Gui.GuiService.GetWindow<GameOverlayWindow>().DownloadDumpsOverlayPanel.SetProperties(1, dumpFilesToGather);
        // Send download requests
        var downloadDumpRequest = (Message)new GameServerDownloadDumpRequestMessage(this.Game.Turn, "TurnEnded");
        SendMessage(ref downloadDumpRequest, steamIDUsers);
        SendMessage(ref downloadDumpRequest, new SteamID[] { SteamIDUser });
        // The container directory for the game
        dumpGuid = Guid.NewGuid();
        // This directory name is rebuilt from Game.Turn and dumpGuid in SaveUserDump and
        // OnUserDumpSaved. Both values must therefore stay unchanged until every dump has arrived,
        // or later files land in another folder. D3 pads the turn, for example turn 7 gives 007.
        var containderDir = System.IO.Path.Combine(EndlessSpace2Application.DumpFilesDirectory, $"DesyncReport.{Game.Turn:D3}.{dumpGuid.ToString()}");
        Directory.CreateDirectory(containderDir);
        // Opens the new folder with the shell when the network debug option asks for it.
        if (NetworkDebug.Instance.OpenDesyncReport) {
            Process.Start(containderDir);
        }
    }

    #endregion IGameServer

    #region Game Logic

    // Single and local sessions are always reported as synchronized with no cooling-off. Networked
    // sessions compare every graphical player's last diagnostics against the server user's. Any
    // other session mode throws.
    internal void RefreshSynchronizationState() {
        switch (Session.SessionMode) {
            case SessionMode.Single:
            case SessionMode.Local:
                LastSyncState = SynchronizationState.Synchronized;
                SyncState = SynchronizationState.Synchronized;
                if (this.synchronizationService != null) {
                    this.synchronizationService.Target.NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(SyncState, 0));
                }
                break;
            case SessionMode.Private:
            case SessionMode.Protected:
            case SessionMode.Public:
            case SessionMode.Friend:
                // The server user's own GameDiagnosticsInfo is the reference. The lookup returns a
                // player, which is then dereferenced, so the server user must be in the
                // repository.
                GameDiagnosticsInfo serverDiagnostics = playerRepositoryService.Target.GetPlayerBySteamID(SteamIDUser).GameDiagnosticsInfo;
                var graphicalPlayers = from Player p in playerRepositoryService.Target where p.Type == PlayerType.Graphical select p;
                foreach (var player in graphicalPlayers) {
                    SynchronizationState state;
                    // The checks run in a fixed order and the first difference wins: a different
                    // dumping method hides a turn or checksum difference, and a turn difference
                    // hides a checksum one.
                    if (player.GameDiagnosticsInfo.DumpingMethod != serverDiagnostics.DumpingMethod) {
                        state = SynchronizationState.MethodMismatch;
                    } else if (player.GameDiagnosticsInfo.Turn != serverDiagnostics.Turn) {
                        state = SynchronizationState.TurnMismatch;
                    } else if (player.GameDiagnosticsInfo.Checksum != serverDiagnostics.Checksum) {
                        state = SynchronizationState.ChecksumMismatch;
                    } else {
                        state = SynchronizationState.Synchronized;
                    }
                    player.SynchronizationState = state;
                }
                LastSyncState = SyncState;
                // Max takes the highest enum value among the graphical players, so the declaration
                // order of SynchronizationState decides which problem dominates the session state.
                // This query includes the server user, who always compares equal to itself.
                SyncState = (from p in playerRepositoryService.Target where p.Type == PlayerType.Graphical select p).Max(p => p.SynchronizationState);
                switch (SyncState) {
                    case SynchronizationState.Synchronized:
                        // A synchronized refresh refills the grace counter from
                        // GameManager.DumpingCoolingOffPeriod.
                        CoolingOffPeriod = GameManager.DumpingCoolingOffPeriod;
                        break;
                    case SynchronizationState.ChecksumMismatch:
                        // The counter is decremented before it is tested. With a period of 2, the
                        // first mismatch leaves 1 and the second leaves 0, so both report
                        // cooling-off. The third leaves -1 and reports ChecksumMismatch. Method
                        // and turn mismatches leave the counter untouched.
                        if (--CoolingOffPeriod >= 0) {
                            SyncState = SynchronizationState.ChecksumMismatchCoolingOffPeriod;
                        }
                        break;
                }
                // Listeners are notified only when the synchronization service reference is set.
                // Here they get the new state, the previous state and the remaining cooling-off
                // count.
                if (this.synchronizationService != null) {
                    this.synchronizationService.Target.NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(SyncState, LastSyncState, CoolingOffPeriod));
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    // Stores the latest turn, checksum and dumping method for the sending player, replacing any
    // earlier report. RefreshSynchronizationState reads them later. A report from a sender that is
    // not in the repository is logged and discarded.
    private void ProcessClientDiagnosticsInfoMessage(GameClientDiagnosticsInfoMessage message, SteamID steamIDRemote) {
        Log("[Dump] Received GameDiagnosticsInfo turn={0}, client=0x{1:x}, checksum=0x{2}.", message.Turn, steamIDRemote.AccountID, message.Checksum);
        Player player = playerRepositoryService.Target.GetPlayerBySteamID(steamIDRemote);
        if (player != null) {
            player.GameDiagnosticsInfo = new GameDiagnosticsInfo(message.Turn, message.Checksum, message.DumpingMethod);
        } else {
            Network.LogError("Cannot found the player taht emitted this GameDiagnosticsInfo in the repository.");
        }
    }

    /// <summary>
    /// Save a dump to the current game directory.
    /// </summary>
    private void SaveUserDump(string filename, long uncompressedLength, byte[] buffer) {
        try {
            // The container path is made absolute and given exactly one trailing separator before
            // the prefix test. Without that separator, a sibling folder whose name starts with the
            // same text would pass.
            var containderDir = System.IO.Path.Combine(EndlessSpace2Application.DumpFilesDirectory, $"DesyncReport.{Game.Turn:D3}.{dumpGuid.ToString()}");
            var containerFullPath = System.IO.Path.GetFullPath(containderDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            var fullpath = System.IO.Path.GetFullPath(System.IO.Path.Combine(containderDir, filename));
            // For example, a filename of ..\x resolves to the parent folder, fails the prefix test
            // and throws. The catch below then counts that dump as given up.
            if (!fullpath.StartsWith(containerFullPath, StringComparison.Ordinal)) {
                throw new ArgumentException("Dump file name does not resolve inside the report directory.", nameof(filename));
            }
            // Save
            using (var fileStream = File.Create(fullpath)) {
                // The received buffer is BZip2 data, and it is expanded into an array of exactly
                // uncompressedLength bytes.
                var ms = new MemoryStream(buffer);
                var bz = new BZip2InputStream(ms);
                ms.Flush();
                bz.Flush();
                // Uncompress bytes
                var saveBuffer = new byte[uncompressedLength];
                // Only saveBuffer.Length bytes are written to the file, whatever Read returned.
                bz.Read(saveBuffer, 0, saveBuffer.Length);
                bz.Close();
                ms.Close();
                // Save
                fileStream.Write(saveBuffer, 0, saveBuffer.Length);
            }
        } catch (Exception e) {
            Network.LogError("Exception raised while saving user's dump.");
            Network.LogException(e);
            // A failed dump lowers the expected total, so the panel can still close once the
            // remaining files arrive.
            dumpFilesToGather--;
        }
        // The progress check runs after both success and failure.
        this.OnUserDumpSaved();
    }

    // The number of files in the report folder counts the dumps gathered so far. With no path
    // given, the folder is rebuilt from the current turn and dumpGuid.
    private void OnUserDumpSaved(string path = null) {
        if (path == null) {
            path = System.IO.Path.Combine(EndlessSpace2Application.DumpFilesDirectory, $"DesyncReport.{Game.Turn:D3}.{dumpGuid.ToString()}");
        }
        string[] dumpFiles = Directory.GetFiles(path);
        // When exactly two dumps are present and both the tool path and the argument format are
        // configured, they are opened in the merge tool. The format receives the two file paths as
        // {0} and {1}.
        if (dumpFiles.Length == 2) {
            string mergeToolPath = NetworkDebug.Instance.MergeToolPath;
            string mergeArgsFormat = NetworkDebug.Instance.MergeArgsFormat;
            if (!string.IsNullOrEmpty(mergeToolPath) && !string.IsNullOrEmpty(mergeArgsFormat)) {
                string arguments = string.Format(mergeArgsFormat, dumpFiles[0], dumpFiles[1]);
                Process.Start(mergeToolPath, arguments);
            }
        }
        // Once at least the expected number of files exist, the panel hides and the counter resets
        // to 0. Zero then also satisfies this test on any later call.
        if (dumpFiles.Length >= dumpFilesToGather) {
            Gui.GuiService.GetWindow<GameOverlayWindow>().DownloadDumpsOverlayPanel.Hide();
            dumpFilesToGather = 0;
        } else {
            // Update Overlay panel progress
            Gui.GuiService.GetWindow<GameOverlayWindow>().DownloadDumpsOverlayPanel.SetProperties(dumpFiles.Length + 1, dumpFilesToGather);
        }
    }
    #endregion Game Logic
}
