/*
 * Client state for a turn that is finished and locked; while it is active it only shows the
 * "Turn_End" mouse cursor key.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class GameClientState_Turn_FinishedAndLocked : GameClientState
{
	public GameClientState_Turn_FinishedAndLocked(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.AddMouseCursorKey("Turn_End");
	}

	public override void End(bool abort)
	{
		base.End(abort);
		// Removes the key added in Begin, so leaving the state restores the cursor.
		base.RemoveMouseCursorKey("Turn_End");
	}
}
