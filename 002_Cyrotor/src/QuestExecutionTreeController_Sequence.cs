/*
 * Composite node that runs its children one after another, resuming from a stored index that is
 * serialized as the Index attribute, so progress carries over between events.
 */
using System;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeController_Sequence : QuestExecutionTreeController
{
    [XmlIgnore]
    private int index;

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.index = serializer.SerializeAttribute<int>("Index", this.index);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        QuestExecutionState state = QuestExecutionState.Success;
        if (this.Children != null)
        {
            // Each Success advances to the next child; the first other state stops the loop and
            // leaves the index on that child, so the next call resumes there. For example, with
            // three children where the second returns Running, the index stays at 1 and the result
            // is Running.
            while (this.index >= 0 && this.index < this.Children.Length)
            {
                state = this.Children[this.index].Execute(context, e);
                if (GameManager.Preferences.QuestVerboseMode)
                {
                    string stepName = (string)context.CurrentStepName;
                    string eventString = e != null ? e.ToString() : "no event";
                    Quest.Log("[Quests] {0}'s {1}'s {2} (#{3}) execution for {4} resulted in state {5}", new object[]
					{
						context.QuestDefinition.Name,
						stepName,
						this.Children[this.index].GetType(),
						this.index,
						eventString,
						state
					});
                }
                if (state != QuestExecutionState.Success)
                {
                    break;
                }
                this.index++;
            }
        }
        // An index already past the last child, or a node with no children, leaves the state at
        // Success.
        if (MustReset(state))
        {
            Reset();
            return Execute(context, null);
        }
        return state;
    }

    public override void Reset()
    {
        base.Reset();
        this.index = 0;
    }
}
