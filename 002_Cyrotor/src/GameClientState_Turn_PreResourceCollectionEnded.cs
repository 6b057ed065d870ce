/*
 * Holding state entered after the pre-resource-collection passes; it only keeps the "Turn_End"
 * cursor key shown, adding it in Begin and removing it in End.
 */
using Cyrotor;
using Cyrotor.Unity.Session;

public class GameClientState_Turn_PreResourceCollectionEnded : GameClientState
{
	public GameClientState_Turn_PreResourceCollectionEnded(GameClient gameClient) : base(gameClient)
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
		base.RemoveMouseCursorKey("Turn_End");
	}
}
