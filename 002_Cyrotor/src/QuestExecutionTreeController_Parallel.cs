/*
 * Composite node that runs its children side by side on each execution and combines their states
 * according to a completion policy. RunningNodes holds one flag per child, true until that child
 * succeeds, and is serialized so that progress is saved; children whose flag is false are skipped.
 * Reset resets every child and sets all flags back to true.
 */
using System.Linq;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeController_Parallel : QuestExecutionTreeController
{
    [XmlIgnore]
    public bool[] RunningNodes { get; set; }

    [XmlAttribute("CompletionPolicy")]
    public QuestExecutionTreeCompletionPolicy CompletionPolicy { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.CompletionPolicy = serializer.SerializeAttribute<QuestExecutionTreeCompletionPolicy>("CompletionPolicy", this.CompletionPolicy);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.RunningNodes = serializer.SerializeElement<bool>("RunningNodes", this.RunningNodes);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        // Flags are built only when none were loaded, one per child and all true; flags restored
        // from serialization are kept as they are.
        if (this.RunningNodes == null || this.RunningNodes.Length == 0)
        {
            if (this.Children != null)
            {
                this.RunningNodes = new bool[this.Children.Length];
                for (int i = 0; i < this.RunningNodes.Length; i++)
                {
                    this.RunningNodes[i] = true;
                }
            }
        }
        return base.Initialize(context);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        QuestExecutionState returnValue = QuestExecutionState.Running;
        if (this.Children != null)
        {
            for (int i = 0; i < this.Children.Length; i++)
            {
                // Only a Success clears a child's flag, so a child that returned Failure or
                // Running is executed again on the next call.
                if (this.RunningNodes[i])
                {
                    QuestExecutionState state = this.Children[i].Execute(context, e);
                    
                    if (state == QuestExecutionState.Success)
                    {
                        this.RunningNodes[i] = false;
                    }
                    // With First, the first finished child, whether it returned Success or
                    // Failure, decides the result, and later children are not run on this call.
                    if (this.CompletionPolicy == QuestExecutionTreeCompletionPolicy.First)
                    {
                        if (state != QuestExecutionState.Running)
                        {
                            returnValue = state;
                            break;
                        }
                    }
                    else
                    {
                        // With Any, a single Success makes the result Success, but every remaining
                        // child still runs; with All, a single Failure makes the result Failure
                        // while the other children still run.
                        if (this.CompletionPolicy == QuestExecutionTreeCompletionPolicy.Any)
                        {
                            if (state == QuestExecutionState.Success)
                            {
                                returnValue = QuestExecutionState.Success;
                            }
                            continue;
                        }
                        if (this.CompletionPolicy == QuestExecutionTreeCompletionPolicy.All && state == QuestExecutionState.Failure)
                        {
                            returnValue = QuestExecutionState.Failure;
                        }
                    }
                }
            }
            // When no policy has decided and every flag is cleared, each child has succeeded at
            // some point, so the node succeeds. For example, under All with three children
            // returning Success, Running and Running, the flags become false, true and true and
            // the node returns Running until the last two succeed.
            if (returnValue == QuestExecutionState.Running)
            {
                bool allNodeFinished = true;
                for (int j = 0; j < this.RunningNodes.Length; j++)
                {
                    if (this.RunningNodes[j])
                    {
                        allNodeFinished = false;
                        break;
                    }
                }
                if (allNodeFinished)
                {
                    returnValue = QuestExecutionState.Success;
                }
            }
            // When MustReset calls for it, the whole subtree is reset and run again at once with
            // no event.
            if (MustReset(returnValue))
            {
                Reset();
                return Execute(context, null);
            }
        }
        else
        {
            returnValue = QuestExecutionState.Success;
        }
        return returnValue;
    }

    public override void Reset()
    {
        for (int i = 0; i < this.Children.Length; i++)
        {
            this.Children[i].Reset();
            this.RunningNodes[i] = true;
        }
    }
}
