/// <summary>
/// Hero event raised on recovery; it adds no members.
/// </summary>
public class EventHeroRecovered : EventOnHero
{
	public EventHeroRecovered(Empire empire, Hero hero):base(empire, hero)
	{
	}
}
