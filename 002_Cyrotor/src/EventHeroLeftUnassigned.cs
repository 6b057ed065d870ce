/// <summary>
/// Hero event for a hero left unassigned; it adds no members.
/// </summary>
public class EventHeroLeftUnassigned : EventOnHero
{
	public EventHeroLeftUnassigned(Cyrotor.Unity.Game.Empire empire, Hero hero):base(empire, hero)
	{
	}
}
