/*
 * Game-wide event with no data, so only its type carries meaning.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventDealtWithGameEndingConditions : GameEvent
{
	public EventDealtWithGameEndingConditions()
	{
	}
}
