/// <summary>
/// Marker state entered after elections finish. It adds no behaviour of its own.
/// </summary>
public class GameClientState_Turn_ElectionsFinished : GameClientState
{
	public GameClientState_Turn_ElectionsFinished(GameClient gameClient)
		: base(gameClient)
	{
	}
}
