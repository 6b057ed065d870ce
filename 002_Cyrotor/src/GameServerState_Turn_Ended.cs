/*
 * Server state that finalises a turn once every client is in its Turn_Ended state. It clears
 * server encounters, unlocks quest execution, refreshes outposts, and runs the trading and pirate
 * turn-ended hooks. It then runs each empire's passes, distributes heroes and flushes visibility.
 * Between these groups it waits for client orders to drain, and then hands over to the game-ending
 * check.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameServerState_Turn_Ended : GameServerState<GameServerState_Turn_Ended>
{
    private Coroutine coroutine;

    public GameServerState_Turn_Ended(GameServer gameServer) :
        base(gameServer)
    { }

    #region Overrides of GameServerState<GameServerState_Turn_Ended>

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // Encounters are cleared before the coroutine starts, so nothing below sees them.
        this.GameServer.ClearServerEncounters();
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), Coroutine_Exception);
    }

    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_CheckForGameEndingConditions));
        }
    }

    #endregion

    private IEnumerator RunAsync()
    {
        // Polls once per frame until all clients report the Turn_Ended client state.
        while (!this.VerifyGameClientStateSynchronization<GameClientState_Turn_Ended>())
        {
            yield return null;
        }

        var questManagementService = Services.GetService<IQuestManagementService>();
        Game.AssertNotNull(questManagementService);
        // The unlock is yielded, so the steps below run only after it completes.
        yield return questManagementService.UnlockExecution();

        // This drain waits for any orders issued so far to be processed before outposts are
        // refreshed.
        do
        {
            yield return Coroutine.WaitForNumberOfFrames(4);
        }
        while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization());

        var playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        var serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");

        // Make sure outposts state is refreshed
        var colonizedStarSystemRepositoryService = (IColonizedStarSystemRepositoryControl)Services.GetService<IColonizedStarSystemRepositoryService>();
        colonizedStarSystemRepositoryService.ServerRefreshOutpostsState();

        var tradingManagementService = Services.GetService<ITradingManagementService>();
        Game.AssertNotNull(tradingManagementService);
        tradingManagementService.ServerTurnEnded(serverPlayerController);
        var piratesManager = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManager);
        piratesManager.ServerTurnEnded(serverPlayerController);

        // Orders from the trading and pirate hooks are drained before the empire passes run.
        do
        {
            yield return Coroutine.WaitForNumberOfFrames(4);
        }
        while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization());

        // Run the end of turn passes of every empire.
        for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
        {
            Empire empire = this.GameServer.Game.Empires[i];
            // Passes run one empire at a time, each to completion; unlike the turn-end state, no
            // Refresh follows.
            yield return empire.DoPasses("GameServerState_Turn_Ended");
        }

        // dispatch heroes
        this.GameServer.Game.Academy.ServerDistributeHeroes();

        // Sending visibility updates
        var visibilityService = Services.GetService<IVisibilityService>();
        Game.AssertNotNull(visibilityService);
        visibilityService.ServerFlushUpdateOrder();

        do
        {
            // A final drain, so the game-ending check sees the visibility flush processed by
            // clients.
            yield return Coroutine.WaitForNumberOfFrames(4);
        }
        while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization());
    }

    /// <summary>
    /// The remaining steps are skipped and the state moves straight to the game-ending check.
    /// </summary>
    private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
    {
        Game.LogError("An exception was raised when executing {0}. Skipping to next state (without waiting for orders to be processed).", new object[] { this.GetType() });
        Game.LogException(e.Exception);
        this.GameServer.PostStateChange(typeof(GameServerState_CheckForGameEndingConditions));
    }
}
