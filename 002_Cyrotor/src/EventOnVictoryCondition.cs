/*
 * Game-wide event that keeps only the victory condition's name; a null definition throws in the
 * constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventOnVictoryCondition : GameEvent
{
    public EventOnVictoryCondition(VictoryConditionDefinition victoryConditionDefinition)
    {
        this.VictoryType = victoryConditionDefinition.Name;
    }

    public StaticString VictoryType { get; private set; }
}
