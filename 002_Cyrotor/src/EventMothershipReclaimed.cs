/// <summary>
/// Mothership event for a reclaimed mothership; it adds no members.
/// </summary>
public class EventMothershipReclaimed : EventOnMothership
{
    public EventMothershipReclaimed(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Mothership mothership) : base(empire, gameNode, mothership)
    {
	}
}
