/*
 * Checks whether an empire's exploration progress, as a whole percentage, reaches a required
 * minimum. Initialize binds the empire and percentage arguments to quest variables before Execute
 * reads them. Execute asks the empire's DepartmentOfTheInterior for the progress ratio at
 * MinimumState and compares the floored percentage with the minimum. MinimumState is the only
 * attribute this class saves.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_ExplorationProgress : QuestExecutionTreeCondition
{
    public QuestExecutionTreeCondition_ExplorationProgress()
    {
        // Matches the DefaultValue attribute below, so a node built in code and an XML entry
        // without MinimumState start from the same state.
        this.MinimumState = EntityExploration.State.Revealed;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument InputEmpire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Percentage")]
    [DefaultValue(null)]
    public QuestInputArgument InputPercentage { get; set; }

    [XmlAttribute(AttributeName = "MinimumState")]
    [DefaultValue(EntityExploration.State.Revealed)]
    public EntityExploration.State MinimumState { get; set; }

    /// <summary>
    /// Both arguments are required. The node is valid only when both bind to their quest variables.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        this.InputPercentage = new QuestInputArgument(this.InputPercentage.VarName, context.RetrieveQuestVariableByName(this.InputPercentage.VarName));
        this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
        return this.InputPercentage.IsValid && this.InputEmpire.IsValid;
    }

    /// <summary>
    /// MinimumState is the only attribute this class adds. It is saved and restored after the base
    /// attributes.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.MinimumState = serializer.SerializeAttribute<EntityExploration.State>("MinimumState", this.MinimumState);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputEmpire = serializer.SerializeElement<QuestInputArgument>("InputEmpire", this.InputEmpire);
        this.InputPercentage = serializer.SerializeElement<QuestInputArgument>("InputPercentage", this.InputPercentage);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire;
        // An empire that cannot be read fails the node before any progress is measured.
        if (!this.InputEmpire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire.", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType()
            });
            return QuestExecutionState.Failure;
        }
        int minimumPercentage = 0;
        if (!this.InputPercentage.TryGetValue<int>(out minimumPercentage))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum percentage !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType()
            });
        }
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        // MinimumState is passed through to the department, so raising it changes which progress
        // the ratio measures.
        float ratio = departmentOfTheInterior.GetNodesExplorationProgressRatio(this.MinimumState);
        // The ratio is scaled and floored before the comparison. A ratio of 0.499 becomes 49 and
        // fails a 50 percent minimum, while exactly 0.5 gives 50 and succeeds.
        int percentage = Mathf.FloorToInt(ratio * 100f);
        if (percentage < minimumPercentage)
        {
            return QuestExecutionState.Failure;
        }
        return QuestExecutionState.Success;
    }
}
