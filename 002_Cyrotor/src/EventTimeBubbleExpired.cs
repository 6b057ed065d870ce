/*
 * Reports a time bubble expiring on a game node. The definition is read from the bubble on each
 * access, so a null bubble throws there.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventTimeBubbleExpired : EventOnGameNode, IEventTimeBubble
{
	public EventTimeBubbleExpired(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, TimeBubble timeBubble) : base(empire, instigator, gameNode)
	{
		this.TimeBubble = timeBubble;
	}

	public TimeBubble TimeBubble { get; private set; }

	#region IEventTimeBubble

	public TimeBubbleDefinition TimeBubbleDefinition
	{
		get { return TimeBubble.Definition; }
	}

	#endregion
}
