/// <summary>
/// Mothership event for a lost mothership; it adds no members.
/// </summary>
public class EventMothershipLost : EventOnMothership
{
	public EventMothershipLost(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Mothership mothership) : base(empire, gameNode, mothership)
	{
	}
}
