/*
 * Base for server-side timers that react to the game server's turn states. Initialize subscribes
 * to state changes, Release unsubscribes and drops the server, and subclasses override OnTurnBegin
 * and OnTurnEnd.
 */
using System;

using Cyrotor.Unity.Framework;

public abstract class ServerGameTimer
{
	protected ServerGameTimer(GameServer gameServer)
	{
		if (gameServer == null)
		{
			throw new ArgumentNullException("gameServer");
		}
		this.GameServer = gameServer;
	}

	protected GameServer GameServer { get; private set; }

	public virtual void Initialize()
	{
		this.GameServer.StateChange += new EventHandler<FiniteStateChangeEventArgs>(GameServer_StateChange);
	}

	/// <summary>
	/// The null check makes a second Release do nothing.
	/// </summary>
	public virtual void Release()
	{
		if (this.GameServer != null)
		{
			this.GameServer.StateChange -= new EventHandler<FiniteStateChangeEventArgs>(GameServer_StateChange);
			this.GameServer = null;
		}
	}

	public virtual void Run()
	{
	}

	protected virtual void OnTurnBegin()
	{
	}

	protected virtual void OnTurnEnd()
	{
	}

	/// <summary>
	/// Turn begin fires on entering the AI turn-begin state, and turn end fires on leaving the
	/// finished state. Other states and actions are ignored.
	/// </summary>
	private void GameServer_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (e.State is GameServerState_Turn_AI_Begin && e.Action == FiniteStateChangeAction.Enter)
		{
			this.OnTurnBegin();
		}
		if (e.State is GameServerState_Turn_Finished && e.Action == FiniteStateChangeAction.Exit)
		{
			this.OnTurnEnd();
		}
	}
}
