/*
 * Quest event for a participant being activated, carrying the quest step involved.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestParticipantActivated : EventOnQuest
{
    public EventQuestParticipantActivated(Cyrotor.Unity.Game.Empire empire, Quest quest, QuestStep step)
        : base(empire, quest)
    {
        this.QuestStep = step;
    }

    public QuestStep QuestStep { get; private set; }
}
