/*
 * Checks whether an empire's senate has at least a minimum number of active laws, optionally
 * counting only laws of one named politics. Initialize rebinds the inputs to quest variables, and
 * Execute counts the laws. Read errors in Execute are logged rather than returned at once, and a
 * missing empire or agency leads to Failure.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class QuestExecutionTreeCondition_HasLaws : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Politics"), DefaultValue(null)]
    public QuestInputArgument Politics { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.Politics = serializer.SerializeElement<QuestInputArgument>("Politics", this.Politics);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
    }

    /// <summary>
    /// Politics is optional and is rebound and checked first. Empire and MinimumAmount are always
    /// rebound, so both must be present in the definition, and their validity decides the result.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        if (this.Politics != null)
        {
            this.Politics = new QuestInputArgument(this.Politics.VarName, context.RetrieveQuestVariableByName(this.Politics.VarName));
            if (!this.Politics.IsValid)
            {
                return false;
            }
        }
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));

        return (this.Empire.IsValid && this.MinimumAmount.IsValid);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        // Execution goes on after a failed read. A missing empire is handled by the null check
        // below, which falls through to Failure.
        Empire empire = null;
        int minimumLawCount = -1;

        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        if (!this.MinimumAmount.TryGetValue<int>(out minimumLawCount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        // polName starts as null, so when Politics is absent every active law is counted.
        if (empire != null)
        {
            string polName = null;
            if (this.Politics != null && !this.Politics.TryGetValue<string>(out polName))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Politics !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            }
            var domesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
            if (domesticAffairs != null)
            {
                int matchingLawCount = 0;
                // Counts the laws whose politics name equals polName after conversion to
                // StaticString. For example, three active laws of which two belong to the named
                // politics give a count of 2, and with a minimum of 2 the node returns Success.
                for (int i = 0; i < domesticAffairs.Senate.ActiveLaws.Count; i++)
                {
                    ActiveLaw activeLaw = domesticAffairs.Senate.ActiveLaws[i];
                    if (polName != null && activeLaw.Politics.Name != (Cyrotor.StaticString)polName)
                    {
                        continue;
                    }
                    matchingLawCount++;
                }
                // The comparison is inclusive, and the node succeeds as soon as the count reaches
                // the minimum.
                if (matchingLawCount >= minimumLawCount)
                {
                    return QuestExecutionState.Success;
                }
            }
            else
            {
                Quest.LogWarning("[Quests] in quest {0}, a {1} node provided an empire which has no department of domestic affairs !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            }
        }

        return QuestExecutionState.Failure;
    }
}
