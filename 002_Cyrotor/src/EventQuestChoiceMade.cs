/*
 * Quest event for a choice being made, identifying the step by name and the chosen objective set
 * by an integer index.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestChoiceMade : EventOnQuest
{
    public EventQuestChoiceMade(Cyrotor.Unity.Game.Empire empire, Quest quest, StaticString stepName, int objectiveSetIndex)
        : base(empire, quest)
    {
        this.StepName = stepName;
        this.ObjectiveSetIndex = objectiveSetIndex;
    }

    public StaticString StepName { get; private set; }

    public int ObjectiveSetIndex { get; private set; }
}
