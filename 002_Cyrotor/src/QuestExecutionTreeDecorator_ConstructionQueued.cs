/*
 * Acts as a quest tree node that succeeds when the empire event base class hands it a
 * construction-queued event that passes two optional filters: the queued item's name, and the
 * current length of the construction queue. Serialization stores the two inputs by variable name
 * only. Initialize rebinds each one to the live quest variable before Execute reads it. The
 * inherited EmpireEvent Execute calls the typed Execute here. Only on Success does it then write
 * the output empire, check conditions and advance progression.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
public class QuestExecutionTreeDecorator_ConstructionQueued : QuestExecutionTreeDecorator_EmpireEvent<EventConstructionQueued>
{
    public QuestExecutionTreeDecorator_ConstructionQueued()
    {
    }
    /// <summary>
    /// The base class serializes first, so OutputEmpire is stored before this node's two inputs.
    /// These keys must match those used when loading.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.ConstructionName = serializer.SerializeElement<QuestInputArgument>("ConstructionName", this.ConstructionName);
        this.MinimumAmountInQueue = serializer.SerializeElement<QuestInputArgument>("MinimumAmountInQueue", this.MinimumAmountInQueue);
    }

    /// <summary>
    /// Optional filter. When it is null, any construction passes. A leading '!' turns the filter
    /// into an exclusion of that name.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ConstructionName")]
    [DefaultValue(null)]
    public QuestInputArgument ConstructionName
    {
        get;
        set;
    }

    /// <summary>
    /// Optional integer threshold on the number of entries in the event's construction queue. When
    /// it is null, queue length is ignored.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmountInQueue")]
    [DefaultValue(null)]
    public QuestInputArgument MinimumAmountInQueue
    {
        get;
        set;
    }

    /// <summary>
    /// Replaces each deserialized argument, which holds only a VarName, with one bound to the quest
    /// variable of that name. If any binding is invalid, initialization fails, so Execute can
    /// assume the present arguments are bound.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.ConstructionName != null)
        {
            this.ConstructionName = new QuestInputArgument(this.ConstructionName.VarName, context.RetrieveQuestVariableByName(this.ConstructionName.VarName));
            if (!this.ConstructionName.IsValid)
            {
                return false;
            }
        }
        if (this.MinimumAmountInQueue != null)
        {
            this.MinimumAmountInQueue = new QuestInputArgument(this.MinimumAmountInQueue.VarName, context.RetrieveQuestVariableByName(this.MinimumAmountInQueue.VarName));
            if (!this.MinimumAmountInQueue.IsValid)
            {
                return false;
            }
        }
        return true;
    }

    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventConstructionQueued e)
    {
        // The name filter below reads constructible.Name, so the element must exist.
        IConstructible constructible = e.Construction.ConstructibleElement;
        Game.AssertNotNull(constructible);
        if (this.ConstructionName != null)
        {
            string constructionName = null;
            if (!this.ConstructionName.TryGetValue<string>(out constructionName))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                // A bad input is logged and the node keeps Running rather than failing. The quest
                // just never completes through this node.
                return QuestExecutionState.Running;
            }
            if (string.IsNullOrEmpty(constructionName))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an empty target construction name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                return QuestExecutionState.Running;
            }
            // Example: "!Shipyard" makes a queued Shipyard return Running, while any other name
            // falls through to the queue check. Plain "Shipyard" requires an exact, case-sensitive
            // match.
            if (constructionName[0] == '!')
            {
                if (constructible.Name.Equals(constructionName.Substring(1)))
                {
                    return QuestExecutionState.Running;
                }
            }
            else if (!constructible.Name.Equals(constructionName))
            {
                return QuestExecutionState.Running;
            }
        }
        if (this.MinimumAmountInQueue != null)
        {
            int minAmount = 0;
            if (!this.MinimumAmountInQueue.TryGetValue<int>(out minAmount))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmountInQueue !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                return QuestExecutionState.Running;
            }
            // Example: with a threshold of 3, a queue of length 2 keeps Running, while length 3 or
            // more passes.
            if (e.ConstructionQueue.Length < minAmount)
            {
                return QuestExecutionState.Running;
            }
        }
        // Reached only when every configured filter passed. If neither input is set, any queued
        // construction succeeds.
        return QuestExecutionState.Success;
    }
}
