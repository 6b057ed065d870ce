/*
 * Game event carrying the turn number passed in, fixed at construction.
 */
using Cyrotor.Unity.Event;

public class EventEndTurn : GameEvent
{
	#region Constructor
	public EventEndTurn(int turn)
	{
		Turn = turn;
	}
	#endregion

	#region public Property
	public int Turn { get; private set; }
	#endregion

}
