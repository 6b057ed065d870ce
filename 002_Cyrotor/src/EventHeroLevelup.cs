/// <summary>
/// Hero event raised on a level-up; it adds no members.
/// </summary>
public class EventHeroLevelup : EventOnHero
{
	public EventHeroLevelup(Empire empire, Hero hero):base(empire, hero)
	{
	}
}
