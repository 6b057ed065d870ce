/*
 * Empire event for a free-cost play deck, carrying no extra data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPlayDeckFreeCost : EmpireEvent
{
    public EventPlayDeckFreeCost(Empire empire)
        : base(empire)
    {
    }
}
