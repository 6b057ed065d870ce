/*
 * Runs the server side of a turn's start and then moves to GameServerState_Turn_AI_Begin. RunAsync
 * first runs each empire's "GameServerState_Turn_Begin" passes, then refreshes influence
 * conversion and calls the begin-turn hook on diplomacy, alliance, minor and pirate services. It
 * waits until orders are drained and processed, tells clients to dispatch begin-turn events, waits
 * for all of them to report GameClientState_Turn_BeginEventDispatched, and drains orders once
 * more. Run advances the coroutine every tick and changes state once it finishes.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;

public class GameServerState_Turn_Begin : GameServerState<GameServerState_Turn_Begin>
{
	private Coroutine coroutine;

	public GameServerState_Turn_Begin(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_AI_Begin), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		int index = 0;
		while (index < this.GameServer.Game.Empires.Length)
		{
			Empire empire = this.GameServer.Game.Empires[index];
			// Empires are handled in index order, and each empire's passes finish before the next
			// starts.
			yield return empire.DoPasses("GameServerState_Turn_Begin");
			index++;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		((IColonizedStarSystemRepositoryControl)colonizedStarSystemRepositoryService).RefreshInfluenceConversion();
		// These three hooks run only when the service also implements its control interface;
		// otherwise each is skipped.
		IDiplomaticContractRepositoryControl diplomacyContractControl = Services.GetService<IDiplomaticContractRepositoryService>() as IDiplomaticContractRepositoryControl;
		if (diplomacyContractControl != null)
		{
			diplomacyContractControl.OnServerBeginTurn();
		}
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
		if (diplomaticWarRepositoryService != null)
		{
			diplomaticWarRepositoryService.OnServerBeginTurn();
		}
		IDiplomacyControl diplomacyControl = Services.GetService<IDiplomacyService>() as IDiplomacyControl;
		if (diplomacyControl != null)
		{
			diplomacyControl.OnServerBeginTurn();
		}
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		GameServer.AssertNotNull(allianceRepositoryService);
		// A direct cast, unlike the checks above: the alliance service is expected to implement
		// the control interface, and the cast throws if it does not.
		IAllianceRepositoryServiceControl allianceRepositoryServiceControl = (IAllianceRepositoryServiceControl)allianceRepositoryService;
		allianceRepositoryServiceControl.OnServerBeginTurn();
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		minorManagementService.OnServerBeginTurn();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		// The pirate manager gets the player controller registered under the id "server".
		PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
		IPiratesManagementService piratesManager = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManager);
		piratesManager.ServerBeginTurn(serverPlayerController);
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization(true));
		// Sent only after the service hooks' orders are drained, so clients dispatch begin-turn
		// events on the updated game.
		Message preBeginMessage = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_BeginEventDispatch));
		this.GameServer.SendMessageToClients(ref preBeginMessage, true);
		while (!base.VerifyGameClientStateSynchronization(new Type[]
		{
			typeof(GameClientState_Turn_BeginEventDispatched)
		}))
		{
			yield return null;
		}
		// A second drain covers orders issued while clients dispatched their events.
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization(false));
		yield break;
	}
}
