/*
 * Server state that tells clients to handle the end of the game and waits until all of them report
 * that they have done so. It then discards the victory conditions raised this turn and moves to
 * the turn dump.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerState_DealWithGameEndingConditions : GameServerState
{
    private Coroutine coroutine;

    public GameServerState_DealWithGameEndingConditions(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_DealWithGameEndingConditions));
        // Sent on entry, before the wait starts, so clients can move toward the state that
        // RunAsync is polling for.
        this.GameServer.SendMessageToClients(ref message, true);
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
    }

    public override void End(bool abort)
    {
        // Drops the coroutine when the state ends, whether it finished or was aborted.
        this.coroutine = null;
        base.End(abort);
    }

    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_Turn_Dump), new object[0]);
        }
    }

    private IEnumerator RunAsync()
    {
        // Checks once per frame with no time limit. Any authenticated client in another state
        // keeps the wait going.
        while (!this.VerifyGameClientStateSynchronization<GameClientState_DealtWithGameEndingConditions>())
        {
            yield return null;
        }
        IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
        victoryManagementService.ServerDiscardAllVictoryConditionsRaisedThisTurn();
        yield break;
    }
}
