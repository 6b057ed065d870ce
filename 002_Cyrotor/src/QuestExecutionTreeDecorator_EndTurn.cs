/*
 * Reacts to end-of-turn events but always returns Running, so this node never completes by itself.
 */
using Cyrotor.Unity.Event;
public class QuestExecutionTreeDecorator_EndTurn : QuestExecutionTreeDecorator<EventEndTurn>
{
    public QuestExecutionTreeDecorator_EndTurn()
    {
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventEndTurn e)
    {
        return QuestExecutionState.Running;
    }
}
