/*
 * Server state for the main turn phase. Every frame it updates active encounters and ground
 * battles. Once all clients report the finished client state, it asks the AI to finish. It moves
 * to GameServerState_Turn_Finished only when all client orders are processed and the AI is ready.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GameServerState_Turn_Main : GameServerState<GameServerState_Turn_Main>
{
    private WeakReference<IAIService> aiService;

    public GameServerState_Turn_Main(GameServer gameServer) :
        base(gameServer)
    { }

    #region Overrides of GameServerState<GameServerState_Turn_Main>

    [Ancillary]
    private WeakReference<IServerEncounterRepositoryService> ServerEncounterRepositoryService { get; set; }
    [Ancillary]
    private WeakReference<IServerGroundBattleRepositoryService> ServerGroundBattleRepositoryService { get; set; }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.aiService = Services.GetServiceWeakRef<IAIService>();
        this.ServerEncounterRepositoryService = Services.GetServiceWeakRef<IServerEncounterRepositoryService>();
        this.ServerGroundBattleRepositoryService = Services.GetServiceWeakRef<IServerGroundBattleRepositoryService>();
    }

    public override void Run()
    {
        base.Run();
        this.UpdateEncounters();
        this.UpdateGroundBattles();

        // While all clients stay finished, AskToFinishTheTurn is called every frame until the
        // transition happens.
        if (this.VerifyGameClientStateSynchronization<GameClientState_Turn_Finished>())
        {
            if (this.aiService.IsAlive)
            {
                this.aiService.Target.AskToFinishTheTurn();
            }
            if (this.VerifyGameClientOrderProcessingSynchronization() && this.VerifyIfAIIsReadyToEndTheTurn())
            {
                this.GameServer.PostStateChange(typeof(GameServerState_Turn_Finished));
            }
        }
    }

    #endregion

    /// <summary>
    /// A missing AI service counts as ready, as do the WaitingForEndTurn and None states.
    /// </summary>
    private bool VerifyIfAIIsReadyToEndTheTurn()
    {
        return !this.aiService.IsAlive || this.aiService.Target.CurrentState == AIState.WaitingForEndTurn || this.aiService.Target.CurrentState == AIState.None;
    }

    private void UpdateEncounters()
    {
        if (!this.ServerEncounterRepositoryService.IsAlive)
        {
            return;
        }

        // The count check skips creating an enumerator when there are no encounters.
        if (this.ServerEncounterRepositoryService.Target.ServerEncountersCount > 0)
        {
            var encounterEnumerator = this.ServerEncounterRepositoryService.Target.GetEnumerator();
            while (encounterEnumerator.MoveNext())
            {
                ServerEncounter serverEncounter = encounterEnumerator.Current;
                serverEncounter.Update();
            }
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
}
