/// <summary>
/// Quest event raised when a narrative event begins; it adds nothing.
/// </summary>
public class EventNarrativeEventBegun : EventOnQuest
{
	public EventNarrativeEventBegun(Cyrotor.Unity.Game.Empire empire, Quest quest):base(empire, quest)
	{
	}
}
