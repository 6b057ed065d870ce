/*
 * Server state after all players finish their turn. It runs every empire's Turn_Finished passes in
 * parallel. It then repeatedly lets the AI act while encounters complete their initial execution,
 * until no orders are pending, no encounters are active, and the AI is waiting for the end of
 * turn. Run also updates encounters and ground battles every frame before moving to
 * FinishedAndLocked.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System.Collections;
using System.Collections.Generic;

public class GameServerState_Turn_Finished : GameServerState<GameServerState_Turn_Finished>
{
    private Coroutine coroutine;

    public GameServerState_Turn_Finished(GameServer gameServer) :
        base(gameServer)
    { }

    #region Overrides of GameServerState<GameServerState_Turn_Finished>

    /// <summary>
    /// Weak references are resolved in Begin. The update methods check IsAlive before using them.
    /// </summary>
    [Ancillary]
    private WeakReference<IServerEncounterRepositoryService> ServerEncounterRepositoryService { get; set; }
    [Ancillary]
    private WeakReference<IServerGroundBattleRepositoryService> ServerGroundBattleRepositoryService { get; set; }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.ServerEncounterRepositoryService = Services.GetServiceWeakRef<IServerEncounterRepositoryService>();
        this.ServerGroundBattleRepositoryService = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync());
    }

    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            // Encounters and ground battles are still updated on the frame the transition is
            // posted.
            this.GameServer.PostStateChange(typeof(GameServerState_Turn_FinishedAndLocked));
        }
        this.UpdateEncounters();
        this.UpdateGroundBattles();
    }

    #endregion

    private IEnumerator RunAsync()
    {
        var coroutines = new List<Coroutine>();

        // Each empire's passes start immediately; coroutines that finish on the first step are
        // never tracked.
        for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
        {
            Empire empire = this.GameServer.Game.Empires[i];
            Coroutine coroutine = Coroutine.StartCoroutine(empire.DoPasses("GameServerState_Turn_Finished"));
            if (!coroutine.IsFinished)
            {
                coroutines.Add(coroutine);
            }
        }

        while (coroutines.Count > 0)
        {
            // Iterating backwards keeps the indices valid while finished coroutines are removed.
            for (int i = coroutines.Count - 1; i >= 0; --i)
            {
                Coroutine coroutine = coroutines[i];
                coroutine.Run();
                if (coroutine.IsFinished)
                {
                    coroutines.RemoveAt(i);
                }
            }
            // Each tracked coroutine advances by one step per frame, until all are done.
            yield return null;
        }

        var aiService = Services.GetService<IAIService>();
        // The pass counter is only used in the log and keeps counting across both loops.
        int pass = 0;

        do
        {
            do
            {
                // it's important to let the AI managers end the turn!
                aiService.UnlockAICurrentState();

                GameServer.Log("[GameServerState_Turn_Finished] Encounter Sync Pass#{0}.", new object[] { pass++ });
                yield return this.WaitForEncountersToEndAsync();

                yield return Coroutine.WaitForNumberOfFrames(4);
                yield return null;

                // The AI is locked again before the repeat condition is checked.
                aiService.LockAICurrentState();
            }
            while (this.GameServer.HasPendingOrders || this.ServerEncounterRepositoryService.Target.ActiveServerEncountersCount > 0);
        }
        // Let AI finish its end turn.
        while (aiService.CurrentState != AIState.WaitingForEndTurn && aiService.CurrentState != AIState.None);

    }

    private void UpdateEncounters()
    {
        if (!this.ServerEncounterRepositoryService.IsAlive)
        {   
            return;
        }

        var encounterEnumerator = this.ServerEncounterRepositoryService.Target.GetEnumerator();
        while (encounterEnumerator.MoveNext())
        {
            ServerEncounter serverEncounter = encounterEnumerator.Current;
            serverEncounter.Update();
        }
    }

    private void UpdateGroundBattles()
    {
        if (!this.ServerGroundBattleRepositoryService.IsAlive)
        {
            return;
        }

        if (this.ServerGroundBattleRepositoryService.Target.ServerGroundBattlesCount > 0)
        {
            var groundBattleEnumerator = this.ServerGroundBattleRepositoryService.Target.GetEnumerator();
            while (groundBattleEnumerator.MoveNext())
            {
                ServerGroundBattle battle = groundBattleEnumerator.Current;
                battle.Update();
            }
        }
    }

    /// <summary>
    /// Waits, polling once per frame, until no encounter is both unfinished and in its initial
    /// execution; null encounters count as done.
    /// </summary>
    private IEnumerator WaitForEncountersToEndAsync()
    {
        bool allEncountersFinished = false;
        while (!allEncountersFinished)
        {
            allEncountersFinished = true;

            foreach (ServerEncounter serverEncounter in this.ServerEncounterRepositoryService.Target)
            {
                if (serverEncounter == null)
                {   
                    continue;
                }

                Encounter encounter = serverEncounter.GetEncounter();
                if (encounter == null)
                {  
                    continue;
                }

                if (encounter.State != EncounterState.Finished && encounter.IsInitialExecution)
                {
                    allEncountersFinished = false;
                    break;
                }
            }

            if (!allEncountersFinished)
            {
                yield return null;
            }
        }
    }
}
