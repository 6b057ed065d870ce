/*
 * Server turn-end step. Each empire's end-of-turn passes run in turn, then the server end-turn
 * hooks for trading, minigames, pirates and ground battles. After that it flushes visibility,
 * waits until every client has processed its orders, and locks quest execution. On completion, or
 * on any exception, clients move to PreResourceCollection and the server moves to Bailiff.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameServerState_Turn_End : GameServerState<GameServerState_Turn_End>
{
    private Coroutine coroutine;

    public GameServerState_Turn_End(GameServer gameServer) :
        base(gameServer)
    { }

    #region Overrides of GameServerState<GameServerState_Turn_End>

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // The exception handler replaces the normal completion path, so a failure still advances
        // the turn.
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), Coroutine_Exception);
    }

    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        // This transition matches Coroutine_Exception, so both paths leave the state the same way.
        if (this.coroutine.IsFinished)
        {
            Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_PreResourceCollection));
            this.GameServer.SendMessageToClients(ref message);
            this.GameServer.PostStateChange(typeof(GameServerState_Turn_Bailiff));
        }
    }

    #endregion

    private IEnumerator RunAsync()
    {
        // Empires run one at a time: each DoPasses is yielded to completion, and the empire is
        // refreshed before the next one starts.
        for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
        {
            Empire empire = this.GameServer.Game.Empires[i];
            yield return empire.DoPasses("GameServerState_Turn_End");
            empire.Refresh();
        }

        IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        // The hooks below all act on behalf of the controller registered under the id "server".
        PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");

        var tradingManagementService = Services.GetService<ITradingManagementService>();
        Game.AssertNotNull(tradingManagementService);
        tradingManagementService.ServerEndTurn(serverPlayerController);

        var minigamesManager = Services.GetService<IMinigamesManagementService>();
        Game.AssertNotNull(minigamesManager);
        minigamesManager.ServerEndTurn(serverPlayerController);

        var piratesManager = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManager);
        piratesManager.ServerEndTurn(serverPlayerController);

        var serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
        Game.AssertNotNull(serverGroundBattleRepositoryService);
        serverGroundBattleRepositoryService.ServerEndTurn(serverPlayerController);

        // Send visibility updates for this turn
        var visibilityService = Services.GetService<IVisibilityService>();
        Game.AssertNotNull(visibilityService);
        visibilityService.ServerFlushUpdateOrder();
        // Visibility orders are flushed first, then further visibility order sending is disabled.
        visibilityService.AllowSendOrders(false);

        // Wait for game clients to process orders
        do
        {
            yield return Coroutine.WaitForNumberOfFrames(4);
        }
        while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization());

        // Lock execution of pending quests
        var questManagementService = Services.GetService<IQuestManagementService>();
        Game.AssertNotNull(questManagementService);
        // Quest execution is locked only after orders have settled.
        questManagementService.LockExecution();
    }

    /// <summary>
    /// Logs the error and skips the remaining steps, including the order waits, then performs the
    /// same transition as Run.
    /// </summary>
    private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
    {
        Game.LogError("An exception was raised when executing {0}. Skipping to next state (without waiting for orders to be processed).", new object[] { this.GetType() });
        Game.LogException(e.Exception);

        Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_PreResourceCollection));
        this.GameServer.SendMessageToClients(ref message);
        this.GameServer.PostStateChange(typeof(GameServerState_Turn_Bailiff));
    }
}
