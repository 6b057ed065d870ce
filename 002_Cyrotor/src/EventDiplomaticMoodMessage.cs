/*
 * Event carrying a mood message ID to an empire, with the instigating empire passed to the base
 * event.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventDiplomaticMoodMessage : EmpireEvent
{
	public StaticString MoodMessageID { get; private set; }

	public EventDiplomaticMoodMessage(Empire empire, Empire instigator, StaticString moodMessageID)
		: base(empire, instigator, null)
	{
		this.MoodMessageID = moodMessageID;
	}
}
