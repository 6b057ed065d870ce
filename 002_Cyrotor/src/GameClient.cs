/*
 * Runs the client side of a game session: the class registers order types, drives a
 * connection-and-turn state machine, and applies orders received from the host to local game state
 * through per-order coroutines. The constructor sets up the state machine and posts its initial
 * state. It then registers host message classes when the Steam networking service is present,
 * creates the order history and its read-only view, and hooks into the end-turn service and lobby
 * data changes. The static logging helpers send messages to the shared diagnostics log under the
 * game-core flag. Each processor coroutine checks its order first, writes an error log and stops
 * on bad input, and otherwise changes entities, services or the GUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Steam;
using static Cyrotor.Unity.Time;
using Cyrotor.Unity.Xml;
using UnityEngine;
using Object = UnityEngine.Object;
using Base.Simulation.Game.Orders.GameClient;
using Base.Simulation.Game.Orders.GameServer;

// Each attribute pairs an order type with a name. The processor coroutines shown here are named
// after that name plus "Processor", so AchieveVictory pairs with AchieveVictoryProcessor. Adding
// an order type means adding both an attribute here and a matching coroutine.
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
[OrderProcessor(typeof(OrderApplySimplifiedEncounter), "ApplySimplifiedEncounter")]
[OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition")]
[OrderProcessor(typeof(OrderBeginQuest), "BeginQuest")]
[OrderProcessor(typeof(OrderBuildMinigameTeam), "BuildMinigameTeam")]
[OrderProcessor(typeof(OrderCancelAttackSystemPirateDiplomaticAction), "CancelAttackSystemPirateDiplomaticAction")]
[OrderProcessor(typeof(OrderCancelFleetMission), "CancelFleetMission")]
[OrderProcessor(typeof(OrderChangeAllianceName), "ChangeAllianceName")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractOptionCount), "ChangeDiplomaticContractOptionCount")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderCleanupQuest), "CleanupQuest")]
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
[OrderProcessor(typeof(OrderFinishGroundBattle), "FinishGroundBattle")]
[OrderProcessor(typeof(OrderGroundBattleReport), "GroundBattleReport")]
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
[OrderProcessor(typeof(OrderRefreshGameNodesVisibility), "RefreshGameNodesVisibility")]
[OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName")]
[OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly")]
[OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest")]
[OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity")]
[OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect")]
[OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect")]
[OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance")]
[OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter")]
[OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses")]
[OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet")]
[OrderProcessor(typeof(OrderRevealAround), "RevealAround")]
[OrderProcessor(typeof(OrderRevealEntities), "RevealEntities")]
[OrderProcessor(typeof(OrderScaleEncounterSpeed), "ScaleEncounterSpeed")]
[OrderProcessor(typeof(OrderSendEncounterPhaseReport), "SendEncounterPhaseReport")]
[OrderProcessor(typeof(OrderSetEmpirePlanningEncounter), "SetEmpirePlanningEncounter")]
[OrderProcessor(typeof(OrderSetEncounterContendersMode), "SetEncounterContendersMode")]
[OrderProcessor(typeof(OrderSetEncounterContendersState), "SetEncounterContendersState")]
[OrderProcessor(typeof(OrderSetEncounterPhasesDuration), "SetEncounterPhasesDuration")]
[OrderProcessor(typeof(OrderSetEncounterState), "SetEncounterState")]
[OrderProcessor(typeof(OrderSetFleetMinigameTeam), "SetFleetMinigameTeam")]
[OrderProcessor(typeof(OrderSetInvisibility), "SetInvisibility")]
[OrderProcessor(typeof(OrderSetMarketplaceOwner), "SetMarketplaceOwner")]
[OrderProcessor(typeof(OrderSetMarketplaceTaxRate), "SetMarketplaceTaxRate")]
[OrderProcessor(typeof(OrderSpawnAnomaly), "SpawnAnomaly")]
[OrderProcessor(typeof(OrderSpawnPirateFleetForAttack), "SpawnPirateFleetForAttack")]
[OrderProcessor(typeof(OrderSpawnPirateFleets), "SpawnPirateFleets")]
[OrderProcessor(typeof(OrderSpawnPirateLair), "SpawnPirateLair")]
[OrderProcessor(typeof(OrderStartContextualDiplomaticExchange), "StartContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderStartMarketplaceEvent), "StartMarketplaceEvent")]
[OrderProcessor(typeof(OrderStartMinigame), "StartMinigame")]
[OrderProcessor(typeof(OrderSubmitEncounterGroupSetup), "SubmitEncounterGroupSetup")]
[OrderProcessor(typeof(OrderSwitchFaction), "SwitchFaction")]
[OrderProcessor(typeof(OrderTransferLocalManpower), "TransferLocalManpower")]
[OrderProcessor(typeof(OrderTransferWarPoints), "TransferWarPoints")]
[OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent")]
[OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements")]
[OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest")]
[OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback")]
[OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation")]
[OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison")]
[OrderProcessor(typeof(OrderUpdateQuests), "UpdateQuests")]
[OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility")]
[OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
[OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle")]
public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.GameCore;

	private const int MaxOrderProcessingTicksPerFrame = 20;

	private Cyrotor.WeakReference<IEndTurnService> endTurnService;

	private bool disposed;

	private SteamNetworkingProxy steamNetworkingProxy;

	private uint authTicketHandle;

	private Cyrotor.WeakReference<ISteamClientService> clientService;

	private Cyrotor.WeakReference<IPlayerRepositoryService> playerRepository;

	private Cyrotor.Coroutine orderProcessing;

	// Holds the orders the client keeps as history. The list is created once in the constructor
	// and is exposed to callers only through ReadOnlyOrderHistory.
	private System.Collections.Generic.List<Cyrotor.Unity.Game.Orders.Order> ordersHistory;

	private GameClientConnectionState connectionState = GameClientConnectionState.DisconnectedFromServer;

	private Queue<Cyrotor.Unity.Game.Orders.Order> orderQueue = new Queue<Cyrotor.Unity.Game.Orders.Order>();

	private ulong lastOrderSerial = ulong.MaxValue;

	// The constructor only builds and registers states and subscriptions. Connection work starts
	// when the state machine runs the posted initial state.
	public GameClient(Session session) : base(session)
	{
		// The client gets its own timer types for the global game clock and the end-turn clock,
		// set before any state that could read them is registered.
		this.GlobalGameTimer = new GlobalClientGameTimer();
		this.EndTurnTimer = new EndTurnClientGameTimer();
		// WaitingForServer is the only state registered as initial, so it is the state posted
		// below. Every other state must be registered here before the machine can change to it.
		this.FiniteStateMachine.RegisterInitialState(new GameClientState_WaitingForServer(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_ConnectingToServer(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_ConnectedToServer(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Authentication(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_AuthenticationFailed(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_DisconnectedFromServer(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_DownloadGame(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Release(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_LaunchGame(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_GameLaunched(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_GameLaunchedAndReady(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_BeginEventDispatch(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_BeginEventDispatched(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Begin(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Introduction(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Main(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Finished(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_FinishedAndLocked(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Elections(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_ElectionsFinished(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_PreResourceCollection(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_PreResourceCollectionEnded(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_End(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Ended(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_DealWithGameEndingConditions(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_DealtWithGameEndingConditions(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_ClearEntityActions(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Dump(this));
		this.FiniteStateMachine.RegisterState(new GameClientState_Turn_Dump_Finished(this));
		// The guard only posts the initial state when one has been registered. It passes an empty
		// argument array, so the initial state gets no parameters.
		if (this.FiniteStateMachine.InitialStateType != null)
		{
			this.FiniteStateMachine.PostStateChange(this.FiniteStateMachine.InitialStateType, new object[0]);
		}

		// These message classes are registered once, in the constructor, before any connection
		// state can exchange messages with the host. A local session runs without the Steam
		// networking service: its messages go by pipes.
		ISteamNetworkingService service = Services.GetService<ISteamNetworkingService>();
		if (service != null)
		{
		service.RegisterMessageClass<GameServerInitiateConnectionResponseMessage>();
		service.RegisterMessageClass<GameServerAuthTicketResponseMessage>();
		service.RegisterMessageClass<GameServerLeaveMessage>();
		service.RegisterMessageClass<GameServerDownloadGameResponseMessage>();
		service.RegisterMessageClass<GameServerDownloadGameFailureMessage>();
		service.RegisterMessageClass<GameServerDownloadDumpRequestMessage>();
		service.RegisterMessageClass<GameServerPlayerUpdateMessage>();
		service.RegisterMessageClass<GameServerAIExecutionModeMessage>();
		service.RegisterMessageClass<GameServerUpdateGlobalTimerMessage>();
		service.RegisterMessageClass<GameServerUpdateEndTurnTimerMessage>();
		}
		// AsReadOnly wraps this same list rather than copying it. Orders added to ordersHistory
		// later are visible through ReadOnlyOrderHistory, and callers cannot change the list
		// through that view.
		this.ordersHistory = new System.Collections.Generic.List<Cyrotor.Unity.Game.Orders.Order>();
		this.ReadOnlyOrderHistory = ordersHistory.AsReadOnly();
		// Both calls use endTurnService.Target right away, so the end-turn service must be
		// registered before a GameClient is built. The EndTurnValidated handler and the
		// CanExecuteEndTurn validator tie this client into validating the end of each turn.
		endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		endTurnService.Target.EndTurnValidated += this.EndTurnService_EndTurnValidated;
		endTurnService.Target.RegisterCanExecuteValidator(this.CanExecuteEndTurn);
		OrderPolicyService = Services.GetServiceWeakRef<IOrderPolicyService>();
		// Subscribes to lobby data changes for the life of the session.
		this.Session.LobbyDataChange += this.Session_LobbyDatachange;
	}

	private Cyrotor.WeakReference<IOrderPolicyService> OrderPolicyService { get; set; }

	public static void Assert(bool condition)
	{
		if (condition == false)
		{
			StackTrace callstack = new StackTrace(1, true);
		}
	}

	public static void Assert(string format, params object[] args)
	{
		StackTrace callstack = new StackTrace(1, true);
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		if (condition == false)
		{
			StackTrace callstack = new StackTrace(1, true);
		}
	}

	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			StackTrace callstack = new StackTrace(1, true);
		}
	}

	// StackTrace(1, true) skips this helper's own frame, so the captured frames start at the
	// caller and include file information when it is available. Log, LogError and LogWarning
	// differ only in the LogType they pass.
	public static void Log(string format, params object[] args)
	{
		StackTrace callstack = new StackTrace(1, true);
		// string.Format throws a FormatException when format names a placeholder index that args
		// does not supply. For example, "{1}" with a single argument throws.
		Cyrotor.Diagnostics.LogInternal(LogType.Log, Cyrotor.Diagnostics.Flags.GameCore, string.Format(format, args), callstack.GetFrames(), false, null, 0);
	}

	public static void LogError(string format, params object[] args)
	{
		StackTrace callstack = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Error, Cyrotor.Diagnostics.Flags.GameCore, string.Format(format, args), callstack.GetFrames(), false, null, 0);
	}

	// Unlike the other helpers, this one captures no stack trace of its own, because the exception
	// passed in carries its own trace.
	public static void LogException(Exception exception)
	{
		Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.GameCore, exception);
	}

	public static void LogWarning(string format, params object[] args)
	{
		StackTrace callstack = new StackTrace(1, true);
		Cyrotor.Diagnostics.LogInternal(LogType.Warning, Cyrotor.Diagnostics.Flags.GameCore, string.Format(format, args), callstack.GetFrames(), false, null, 0);
	}

	public static void LogDebug(string format, params object[] args)
	{
	}

	// Passes the requested AI client state to the AI service in one step. The yield break ends the
	// coroutine on its first advance.
	private IEnumerator AIClientStateChangeProcessor(OrderAIClientStateChange order)
	{
		IAIService aiService = Services.GetService<IAIService>();
		global::Game.AssertNotNull(aiService);
		aiService.ChangeAIClientState(order.AIClientState);
		yield break;
	}

	// Marks one or more major empires as victorious and tells the victory service, the event
	// service, the GUI and the Prism game service. EmpireIndexes and VictoryTypes are parallel
	// arrays: entry i gives victory type i to empire i.
	private IEnumerator AchieveVictoryProcessor(OrderAchieveVictory order)
	{
		// Both arrays must be non-null and non-empty, and they must have the same length before
		// any empire is touched.
		if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
		{
			global::Game.LogError("Order preprocessor failed because the Empire index array is not valid.", new object[0]);
			yield break;
		}
		if (order.VictoryTypes == null || order.VictoryTypes.Length == 0)
		{
			global::Game.LogError("Order preprocessor failed because the VictoryTypes array is not valid.", new object[0]);
			yield break;
		}
		if (order.EmpireIndexes.Length != order.VictoryTypes.Length)
		{
			global::Game.LogError("Order preprocessor failed because the empire index and victory type arrays have different sizes.", new object[0]);
			yield break;
		}
		// Range, major-empire and elimination checks happen inside the apply loop. An invalid
		// entry at position 2 stops the coroutine after empires 0 and 1 have already had
		// AchieveVictory called. Nothing after the loop runs in that case.
		for (int i = 0; i < order.EmpireIndexes.Length; i++)
		{
			if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= this.Game.Empires.Length)
			{
				global::Game.LogError("Order preprocessor failed because the Empire index is not valid.", new object[0]);
				yield break;
			}
			MajorEmpire empire = this.Game.Empires[order.EmpireIndexes[i]] as MajorEmpire;
			if (empire == null)
			{
				global::Game.LogError("Order preprocessor failed because the Empire#{0} is not a Major empire", new object[]
				{
					order.EmpireIndexes[i]
				});
				yield break;
			}
			if (empire.HasBeenEliminated)
			{
				global::Game.LogError("Order preprocessor failed because the Empire#{0} is already eliminated", new object[]
				{
					order.EmpireIndexes[i]
				});
				yield break;
			}
			// By this point the index is in range, the empire is a MajorEmpire and it has not been
			// eliminated.
			empire.AchieveVictory(order.VictoryTypes[i]);
		}
		// The assert does not stop execution. The null check below means a missing victory service
		// only skips ClientSetAchievedVictory, and the events, window and Prism call still run.
		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		global::Game.Assert(victoryManagementService != null);
		if (victoryManagementService != null)
		{
			victoryManagementService.ClientSetAchievedVictory(order.VictoryTypes);
		}
		// Every index was checked in the first loop, so the cast and lookup here work on the same
		// validated entries. One EventVictoryAchieved is sent per winning empire, in array order.
		for (int j = 0; j < order.EmpireIndexes.Length; j++)
		{
			MajorEmpire majorEmpire = this.Game.Empires[order.EmpireIndexes[j]] as MajorEmpire;
			IEventService eventService = Services.GetService<IEventService>();
			EventVictoryAchieved gameEvent = new EventVictoryAchieved(majorEmpire, order.VictoryTypes[j]);
			eventService.Notify(gameEvent);
		}
		// The victory window is fetched, bound with no data context and shown with false as its
		// second argument.
		VictoryAchievedModalWindow window = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>(true);
		window.Bind(null);
		Gui.GuiService.ShowWindow(window, false);
		IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
		global::Game.AssertNotNull(prismGameService);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		global::Game.AssertNotNull(playerControllerRepositoryService);
		global::Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);
		global::Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController.Empire);
		// The ending reported to the Prism service depends on whether the local player's empire is
		// among the winners.
		int activePlayer = playerControllerRepositoryService.ActivePlayerController.Empire.Index;
		bool isVictory = false;
		string victoryType = string.Empty;
		// The loop stops at the first entry whose empire is the active player, leaving victoryType
		// set to that entry's type. If no entry matches, victoryType ends as the last type, but
		// the block below then replaces it.
		for (int k = 0; k < order.EmpireIndexes.Length; k++)
		{
			victoryType = (string)order.VictoryTypes[k];
			if (order.EmpireIndexes[k] == activePlayer)
			{
				isVictory = true;
				break;
			}
		}
		// A non-winning local player gets a defeat string. It joins all victory types with no
		// separator, so types X and Y give "Defeat (XY)".
		if (!isVictory)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Defeat (");
			for (int l = 0; l < order.VictoryTypes.Length; l++)
			{
				stringBuilder.Append((string)order.VictoryTypes[l]);
			}
			stringBuilder.Append(")");
			victoryType = stringBuilder.ToString();
		}
		// Reached only when every earlier check passed, so OnGameEnded is called at most once per
		// valid order.
		prismGameService.OnGameEnded(victoryType);
	}

	// Adds order.Amount experience to the ships of each listed fleet, with IncludeHeroShip passed
	// through to decide whether the hero ship is included. The service and the GUID array are
	// checked up front. Each GUID is checked inside the loop.
	private IEnumerator AddExperienceToFleetsProcessor(OrderAddExperienceToFleets order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Orders, "The game entity repository cannot be found");
			yield break;
		}
		if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
		{
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Orders, "There are no fleets to heal");
			yield break;
		}
		// Fleets are resolved and changed one at a time. An invalid GUID, a missing entity or a
		// non-fleet at position 3 stops the coroutine after fleets 0 to 2 have already gained
		// experience.
		for (int i = 0; i < order.FleetGUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.FleetGUIDs[i];
			if (!gameEntityGUID.IsValid)
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Orders, "The fleet GUID is invalid");
				yield break;
			}
			IGameEntity gameEntity;
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Orders, "The fleet could not be found in the repository");
				yield break;
			}
			Fleet fleet = gameEntity as Fleet;
			if (fleet == null)
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Orders, "The entity with GUID {0} is not a fleet", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			// Amount and IncludeHeroShip are passed as they are, with no range check on Amount.
			fleet.AddExperienceToShips(order.Amount, order.IncludeHeroShip);
		}
		yield break;
	}

	// Raises each listed hero by order.Amount levels through AddLevel. It needs the entity
	// repository, a non-empty GUID array and a positive amount.
	private IEnumerator AddLevelsToHeroesProcessor(OrderAddLevelsToHeroes order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			global::Game.LogError("Processor failed because the game entity repository service is not available", new object[0]);
			yield break;
		}
		if (order.HeroGUIDs == null || order.HeroGUIDs.Length == 0)
		{
			global::Game.LogError("Processor failed because there are no hero guids", new object[0]);
			yield break;
		}
		// The check rejects zero and negative amounts only. A fractional amount such as 0.5
		// passes.
		if (order.Amount <= 0f)
		{
			global::Game.LogError("Processor failed because the amount is <= 0", new object[0]);
			yield break;
		}
		// All heroes are looked up before any hero is changed. One missing GUID therefore stops
		// the coroutine with no hero leveled, unlike the fleet processor, which changes fleets as
		// it goes.
		List<Hero> list = new List<Hero>();
		for (int i = 0; i < order.HeroGUIDs.Length; i++)
		{
			Hero item;
			if (gameEntityRepositoryService.TryGetValue<Hero>(order.HeroGUIDs[i], out item) == false)
			{
				global::Game.LogError("Processor failed because the hero#{0} could not be found", new object[]
				{
					order.HeroGUIDs[i]
				});
				yield break;
			}
			list.Add(item);
		}
		// Heroes are leveled in the order their GUIDs appear in the order.
		for (int j = 0; j < list.Count; j++)
		{
			Hero hero = list[j];
			// The int counter is compared with the float amount. With Amount 3, k runs 0, 1, 2, so
			// AddLevel is called three times with true, true, then false on the final call. With
			// Amount 2.5, k also runs 0, 1, 2, but k never equals 1.5, so all three calls pass
			// true.
			for (int k = 0; k < order.Amount; k++)
			{
				this.AddLevel(hero, k != order.Amount - 1f);
			}
		}
		yield break;
	}
}
