/*
 * Game node event reporting a pirate attack mission, carrying the diplomatic action alongside the
 * node and empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPirateMissionReport : EventOnGameNode
{
    public EventPirateMissionReport(Empire empire, GameNode gameNode, AttackSystemPirateDiplomaticAction pirateAction)
        : base(empire, gameNode)
    {
        PirateAction = pirateAction;
    }

    public AttackSystemPirateDiplomaticAction PirateAction { get; private set; }
}
