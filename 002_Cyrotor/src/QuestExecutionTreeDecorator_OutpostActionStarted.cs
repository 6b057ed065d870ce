/*
 * Quest node with no inputs or outputs of its own that returns Success for every
 * EventOutpostActionStarted passed to Execute.
 */
using Cyrotor.Serialization;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_OutpostActionStarted : QuestExecutionTreeDecorator_EmpireEvent<EventOutpostActionStarted>
{
    public QuestExecutionTreeDecorator_OutpostActionStarted()
    {
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOutpostActionStarted e)
    {
        return QuestExecutionState.Success;
    }
}
