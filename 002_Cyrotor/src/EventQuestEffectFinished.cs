/*
 * Game-wide event raised when a quest effect finishes, carrying that effect.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestEffectFinished : GameEvent
{
    public EventQuestEffectFinished(QuestEffect effect)
    {
        this.Effect = effect;
    }

    public QuestEffect Effect { get; private set; }
}
