/*
 * Orders every client into the FinishedAndLocked state and waits, polling once per frame, until
 * all of them report it, then moves on to the Elections state. On leaving, even by abort, it
 * clears server encounters and finished ground battles.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System.Collections;

public class GameServerState_Turn_FinishedAndLocked : GameServerState<GameServerState_Turn_FinishedAndLocked>
{
    private Coroutine coroutine;

    public GameServerState_Turn_FinishedAndLocked(GameServer gameServer) :
        base(gameServer)
    { }

    #region Overrides of GameServerState<GameServerState_Turn_FinishedAndLocked>
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync());
    }

    public override void End(bool abort)
    {
        base.End(abort);
        // This cleanup is in End, so it runs whether the state completes or is aborted.
        Services.GetService<IServerEncounterRepositoryService>().ClearServerEncounters();
        Services.GetService<IServerGroundBattleRepositoryService>().ClearFinishedServerGroundBattles();
    }
    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_Turn_Elections));
        }
    }
    #endregion

    private IEnumerator RunAsync()
    {
        Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_FinishedAndLocked));
        // The message goes out once, from the coroutine's first step; after that it only polls.
        this.GameServer.SendMessageToClients(ref message);
        while (!this.VerifyGameClientStateSynchronization<GameClientState_Turn_FinishedAndLocked>())
        {
            yield return null;
        }
    }
}
