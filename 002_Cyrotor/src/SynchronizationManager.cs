using System;
using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// The synchronization service: the game server and client tell it the game's synchronization
/// state, and it passes the change on to its listeners (the server, the end-turn window).
/// </summary>
public class SynchronizationManager : Manager, ISynchronizationService
{
	public event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		Services.AddService<ISynchronizationService>(this);
	}

	public void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		if (this.SynchronizationStateChanged != null)
		{
			this.SynchronizationStateChanged(sender, e);
		}
	}
}
