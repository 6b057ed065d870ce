/*
 * Reports a time bubble created on a game node and exposes its definition. Quests are notified
 * only when the empire receiving the event is also its instigator.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventTimeBubbleCreated : EventOnGameNode, IEventTimeBubble, IConditionalQuestEvent
{
	public EventTimeBubbleCreated(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, TimeBubble timeBubble) : base(empire, instigator, gameNode)
	{
		this.TimeBubble = timeBubble;
	}

	public bool NotifyQuests
	{
		get
		{
			return Empire == Instigator;
		}
	}

	public TimeBubble TimeBubble { get; private set; }

	#region IEventTimeBubble

	public TimeBubbleDefinition TimeBubbleDefinition
	{
		get { return TimeBubble.Definition; }
	}

	#endregion
}
