/*
 * A waiting state that does no work. It holds the "Turn_End" cursor key from Begin until End.
 */
using Cyrotor.Unity.Event;

public class GameClientState_Turn_BeginEventDispatched : GameClientState
{
	public GameClientState_Turn_BeginEventDispatched(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.AddMouseCursorKey("Turn_End");
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.RemoveMouseCursorKey("Turn_End");
	}

	#endregion
}
