/*
 * Base for the states of the server ground-battle state machine; every state keeps the battle it
 * drives and logs its type name on entry.
 */
using Cyrotor;

public abstract class ServerGroundBattleState : Cyrotor.Unity.Framework.FiniteState, System.IDisposable
{
	public ServerGroundBattleState(ServerGroundBattle serverGroundBattle)
	{
		this.ServerGroundBattle = serverGroundBattle;
	}

	public ServerGroundBattle ServerGroundBattle { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("Entering state " + this);
	}

	public override string ToString()
	{
		return base.GetType().ToString();
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		// Only an explicit Dispose drops the battle reference and marks the state disposed.
		if (disposing)
		{
			this.ServerGroundBattle = null;
			this.disposed = true;
		}
	}

	protected bool disposed;
}
