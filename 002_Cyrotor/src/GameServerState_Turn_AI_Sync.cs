/*
 * Waits until the AI has finished synchronizing, or its service is gone, then picks the next turn
 * state. If every client is already in GameClientState_Turn_Finished the server moves to
 * GameServerState_Turn_Finished; otherwise it returns to GameServerState_Turn_Main.
 */
using Cyrotor;
using Cyrotor.AI;
using Cyrotor.Unity.Framework;
using System;

public class GameServerState_Turn_AI_Sync : GameServerState<GameServerState_Turn_AI_Sync>
{
	private Cyrotor.WeakReference<IAIService> aiService;

	public GameServerState_Turn_AI_Sync(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.aiService = Services.GetServiceWeakRef<IAIService>();
	}

	public override void Run()
	{
		base.Run();
		// While the AI is alive and still synchronizing, no state change is posted and this check
		// repeats on the next tick.
		if (!this.aiService.IsAlive || this.aiService.Target.IsAISynchronizationFinished)
		{
			if (base.VerifyGameClientStateSynchronization<GameClientState_Turn_Finished>())
			{
				this.GameServer.PostStateChange(typeof(GameServerState_Turn_Finished), new object[0]);
			}
			else
			{
				this.GameServer.PostStateChange(typeof(GameServerState_Turn_Main), new object[0]);
			}
		}
	}
}
