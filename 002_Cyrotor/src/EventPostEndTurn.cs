/*
 * Game-wide event raised after a turn ends, carrying that turn's number.
 */
using Cyrotor.Unity.Event;

public class EventPostEndTurn : GameEvent
{
    public EventPostEndTurn(int turn)
    {
        Turn = turn;
    }

    public int Turn { get; private set; }
}
