/*
 * Carries a started war. ToString defers to the war instance, which must not be null.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventWarStarted : GameEvent
{
	public EventWarStarted(WarInstance warInstance)
	{
		this.WarInstance = warInstance;
	}

	public WarInstance WarInstance { get; private set; }

	public override string ToString()
	{
		return this.WarInstance.ToString();
	}
}
