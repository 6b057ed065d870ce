/*
 * Game-wide event announcing the start of a turn and holding its number.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBeginTurn : GameEvent
{
	public int Turn { get; private set; }

	public EventBeginTurn(int turn)
	{
		Turn = turn;
	}
}
