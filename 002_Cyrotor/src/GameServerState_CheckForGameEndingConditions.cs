/*
 * Server state that runs between turns. It eliminates empires marked for removal, waits until all
 * orders are settled, then asks the victory service whether anyone won the previous turn. Begin
 * resets the first-win flag and starts the coroutine, and Run ticks it each frame. When the
 * coroutine ends, the state moves to game-end handling if a victory was just recorded, otherwise
 * to the turn dump. If the coroutine throws, the error is logged and the state jumps straight to
 * the turn dump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

public class GameServerState_CheckForGameEndingConditions : GameServerState
{
    private Coroutine coroutine;

    /// <summary>
    /// Set only by RunAsync when a victory is recorded for the first time. Run uses it to choose
    /// the next state.
    /// </summary>
    private bool isGameEndingForFirstTime;

    public GameServerState_CheckForGameEndingConditions(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.isGameEndingForFirstTime = false;
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), Coroutine_Exception);
    }

    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            if (this.isGameEndingForFirstTime)
            {
                this.GameServer.PostStateChange(typeof(GameServerState_DealWithGameEndingConditions), new object[0]);
            }
            else
            {
                this.GameServer.PostStateChange(typeof(GameServerState_Turn_Dump), new object[0]);
            }
        }
    }

    private IEnumerator RunAsync()
    {
        for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
        {
            Empire empire = this.GameServer.Game.Empires[i];
            // Only empires that are still in the game and flagged for elimination get an order,
            // posted through the server-side player controller.
            if (!empire.HasBeenEliminated && empire.MarkedForElimination)
            {
                OrderEliminateEmpire order = new OrderEliminateEmpire(empire.Index);
                empire.PlayerControllers.Server.PostOrder(order);
            }
        }
        // Polls every 4 frames until the server has no pending orders and every client's serial
        // matches the host's. Because allowZero is false, a client at 0 must also match.
        do
        {
            yield return Coroutine.WaitForNumberOfFrames(4u);
        }
        while (this.GameServer.HasPendingOrders || !this.VerifyGameClientOrderProcessingSynchronization(false));
        IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
        Game.AssertNotNull(victoryManagementService);
        // Stops without checking if a win has already been recorded or the turn number is 0 or
        // less.
        if (victoryManagementService.HasAlreadyWon || this.GameServer.Game.Turn <= 0)
        {
            yield break;
        }
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
        Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName = new Dictionary<string, List<int>>();
        try
        {
            // Checks the previous turn's number. An exception is logged, and the method goes on
            // with whatever the dictionary holds.
            victoryManagementService.ServerCheckForVictoryConditions(serverPlayerController, this.GameServer.Game.Turn - 1, victoriousEmpiresPerVictoryConditionName);
        }
        catch (Exception e)
        {
            Game.LogError("An exception was raised when checking VictoryConditions.", new object[0]);
            Game.LogException(e);
        }
        if (victoriousEmpiresPerVictoryConditionName.Count <= 0)
        {
            yield break;
        }
        // Encodes the results as condition names joined by '&', each followed by its winning
        // empire indices separated by commas. Example: "X" won by empires 0 and 3 and "Y" won by
        // empire 1 gives "X,0,3&Y,1".
        StringBuilder stringBuilder = new StringBuilder(1024);
        foreach (KeyValuePair<string, List<int>> keyValuePair in victoriousEmpiresPerVictoryConditionName)
        {
            if (stringBuilder.Length > 0)
            {
                stringBuilder.Append('&');
            }
            stringBuilder.Append(keyValuePair.Key);
            for (int j = 0; j < keyValuePair.Value.Count; j++)
            {
                stringBuilder.Append(',');
                stringBuilder.Append(keyValuePair.Value[j]);
            }
        }
        // Published to the session's lobby data under the read-only victory key. The win is then
        // marked, so later passes stop at the HasAlreadyWon check.
        this.GameServer.Session.SetLobbyData(VictoryConditionDefinition.ReadOnlyVictory, stringBuilder.ToString());
        victoryManagementService.HasAlreadyWon = true;
        this.isGameEndingForFirstTime = true;
        yield break;
    }

    private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
    {
        Game.LogError("An exception was raised when executing {0}. Skipping to next state (without waiting for orders to be processed).", new object[]
        {
            base.GetType()
        });
        Game.LogException(e.Exception);
        this.GameServer.PostStateChange(typeof(GameServerState_Turn_Dump), new object[0]);
    }
}
