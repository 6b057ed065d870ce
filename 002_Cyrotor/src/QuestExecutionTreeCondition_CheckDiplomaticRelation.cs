/*
 * Condition node that checks an empire's diplomatic relation toward another empire against a named
 * relation state. Only Empire is required; OtherEmpire and DiplomaticRelationState are optional
 * and are rebound in Initialize only when present. Execute requires a valid empire with a
 * DepartmentOfForeignAffairs on every path, but compares the relation state only when both
 * optional arguments are present. If either optional argument is missing, the node succeeds as
 * long as the empire checks pass.
 */
using System;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class QuestExecutionTreeCondition_CheckDiplomaticRelation : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OtherEmpire"), DefaultValue(null)]
    public QuestInputArgument OtherEmpire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DiplomaticRelationState"), DefaultValue(null)]
    public QuestInputArgument DiplomaticRelationState { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.OtherEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", this.OtherEmpire);
        this.DiplomaticRelationState = serializer.SerializeElement<QuestInputArgument>("DiplomaticRelationState", this.DiplomaticRelationState);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Empire is dereferenced unconditionally, so it must be present; its validity is checked
        // only after the optional arguments.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        // A present optional argument that resolves to an invalid variable fails initialization at
        // once.
        if (this.OtherEmpire != null)
        {
            this.OtherEmpire = new QuestInputArgument(this.OtherEmpire.VarName, context.RetrieveQuestVariableByName(this.OtherEmpire.VarName));
            if (!this.OtherEmpire.IsValid)
            {
                return false;
            }
        }
        if (this.DiplomaticRelationState != null)
        {
            this.DiplomaticRelationState = new QuestInputArgument(this.DiplomaticRelationState.VarName, context.RetrieveQuestVariableByName(this.DiplomaticRelationState.VarName));
            if (!this.DiplomaticRelationState.IsValid)
            {
                return false;
            }
        }
        return this.Empire.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        Empire empire = null;
        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType()
			});
            return QuestExecutionState.Failure;
        }
        DepartmentOfForeignAffairs doFA = empire.GetAgency<DepartmentOfForeignAffairs>();
        if (doFA == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire (no DepartmentOfForeignAffairs) !", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType()
			});
            return QuestExecutionState.Failure;
        }
        // Without OtherEmpire, no relation is examined and DiplomaticRelationState is ignored, so
        // the node returns Success.
        if (this.OtherEmpire != null)
        {
            Empire otherEmpire = null;
            if (!this.OtherEmpire.TryGetValue<Empire>(out otherEmpire))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid OtherEmpire !", new object[]
			    {
				    context.QuestDefinition.Name, 
				    base.GetType()
			    });
                return QuestExecutionState.Failure;
            }
            // Without a state name, the relation toward OtherEmpire is never read, and a valid
            // OtherEmpire alone is enough for Success.
            if (this.DiplomaticRelationState != null)
            {
                string diplomaticRelationName;
                if (!this.DiplomaticRelationState.TryGetValue<string>(out diplomaticRelationName))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid DiplomaticRelationName !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType()
				    });
                    return QuestExecutionState.Failure;
                }
                DiplomaticRelation diplomaticRelation = doFA.GetDiplomaticRelation(otherEmpire);
                Game.AssertNotNull(diplomaticRelation);
                // The relation's current state name is compared with the requested name as a
                // StaticString. For example, with a requested state S and a current state T the
                // node fails, and with a current state S it succeeds.
                if (diplomaticRelation.State.Name != (Cyrotor.StaticString)diplomaticRelationName)
                {
                    return QuestExecutionState.Failure;
                }
            }
        }
        // Reached when none of the configured checks failed.
        return QuestExecutionState.Success;
    }
}
