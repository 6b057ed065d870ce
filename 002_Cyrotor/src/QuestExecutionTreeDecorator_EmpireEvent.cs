/*
 * Base class for quest nodes driven by events that belong to an empire. It adds an optional output
 * that receives the empire of a matching event. Its Execute override filters the incoming
 * GameEvent by type and by the quest initiator. It then delegates to the subclass's typed Execute.
 * Only when that returns Success does it publish the empire, evaluate conditions, and record
 * progression, in that order.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.ComponentModel;
using System.Xml.Serialization;
public abstract class QuestExecutionTreeDecorator_EmpireEvent<T> : QuestExecutionTreeDecorator<T> where T : EmpireEvent
{
    protected QuestExecutionTreeDecorator_EmpireEvent()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Subclasses call this base method first, so OutputEmpire always precedes their own
        // elements.
        OutputEmpire = serializer.SerializeElement<QuestOutputArgument>("OutputEmpire", OutputEmpire);
    }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Empire")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputEmpire
    {
        get;
        set;
    }

    /// <summary>
    /// Binds OutputEmpire, if present, to its quest variable. Subclasses call this first and stop
    /// if it fails.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (OutputEmpire != null)
        {
            this.OutputEmpire = new QuestOutputArgument(this.OutputEmpire.VarName, context.RetrieveQuestVariableByName(OutputEmpire.VarName));
            if (!this.OutputEmpire.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Events of the wrong type, or from outside the initiator filter, keep the node Running
    /// without reaching the subclass.
    /// </summary>
    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        if (e == null)
        {
            return QuestExecutionState.Running;
        }
        T t = e as T;
        if (t == null)
        {
            return QuestExecutionState.Running;
        }
        if (!this.CheckAgainstQuestInitiatorFilter(context, e))
        {
            return QuestExecutionState.Running;
        }
        QuestExecutionState queststate = this.Execute(context, t);
        if (queststate == QuestExecutionState.Success)
        {
            // T is constrained to EmpireEvent, so this cast succeeds whenever t was non-null.
            EmpireEvent empireEvent = e as EmpireEvent;
            Game.AssertNotNull(empireEvent);
            if (this.OutputEmpire != null && this.OutputEmpire.IsValid)
            {
                // The empire is written before CheckConditions runs, so conditions that read this
                // output see the current event's empire.
                this.OutputEmpire.OutputVariable.Object = empireEvent.Empire;
            }
            // CheckConditions can replace Success with another state. In that case progression is
            // not incremented and that state is returned.
            queststate = this.CheckConditions(context, t);
            if (queststate == QuestExecutionState.Success)
            {
                this.IncrementProgression(context, t);
            }
        }
        return queststate;
    }
}
