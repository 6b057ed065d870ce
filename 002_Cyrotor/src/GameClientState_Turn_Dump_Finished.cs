/*
 * Clears the client's order history on entering. This state posts no state change of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

     
using Cyrotor.Unity.Game;
using UnityCoroutine = Cyrotor.Unity.UnityCoroutine;

public class GameClientState_Turn_Dump_Finished : GameClientState
{
	public GameClientState_Turn_Dump_Finished(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		this.GameClient.ClearOrderHistory();
	}

	#endregion
}
