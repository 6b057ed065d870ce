/*
 * Starts a turn's AI phase and gets every client into the turn's main phase before orders are
 * allowed. Begin unlocks the AI service's current state and starts RunAsync, which Run advances
 * once per tick until it finishes and then posts GameServerState_Turn_Main. RunAsync waits for the
 * AI to leave its begin-turn states, tells clients to enter GameClientState_Turn_Begin, waits for
 * them all to reach Turn_Main or Turn_Finished, and only then lets the visibility service accept
 * orders.
 */
using Cyrotor;
using Cyrotor.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;

public class GameServerState_Turn_AI_Begin : GameServerState<GameServerState_Turn_AI_Begin>
{
	private Coroutine coroutine;

	private Cyrotor.WeakReference<IAIService> aiService;

	public GameServerState_Turn_AI_Begin(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.aiService = Services.GetServiceWeakRef<IAIService>();
		this.aiService.Target.UnlockAICurrentState();
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_Main), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		// The wait also ends if the AI service is gone, so a missing service cannot stall the
		// turn.
		while (this.aiService.IsAlive && (this.aiService.Target.CurrentState == AIState.WaitingForBeginTurn || this.aiService.Target.CurrentState == AIState.ExecutingBeginTurn))
		{
			yield return null;
		}
		Diagnostics.Log("End of AI begin turn: {0}", new object[]
		{
			this.aiService.IsAlive ? this.aiService.Target.CurrentState.ToString() : "null"
		});
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Begin));
		this.GameServer.SendMessageToClients(ref message, true);
		while (!base.VerifyGameClientStateSynchronization(new Type[]
		{
			typeof(GameClientState_Turn_Main),
			typeof(GameClientState_Turn_Finished)
		}))
		{
			yield return null;
		}
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		Game.AssertNotNull(visibilityService);
		// Enabled last, after all clients have reached the main or finished state.
		visibilityService.AllowSendOrders(true);
		yield break;
	}
}
