/*
 * Condition node that succeeds when the diplomatic relation one empire holds toward another
 * includes an ability with a given name. Initialize rebinds all three arguments to quest variables
 * by name and requires each to be valid. Execute then resolves the empire, its
 * DepartmentOfForeignAffairs, the other empire and the ability name in that order, logging and
 * failing at the first one that is missing.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class QuestExecutionTreeCondition_CheckDiplomaticAbility : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OtherEmpire")]
    public QuestInputArgument OtherEmpire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DiplomaticAbility")]
    public QuestInputArgument DiplomaticAbility { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.OtherEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", this.OtherEmpire);
        this.DiplomaticAbility = serializer.SerializeElement<QuestInputArgument>("DiplomaticAbility", this.DiplomaticAbility);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // All three arguments are dereferenced here, so none may be null before initialization.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.OtherEmpire = new QuestInputArgument(this.OtherEmpire.VarName, context.RetrieveQuestVariableByName(this.OtherEmpire.VarName));
        this.DiplomaticAbility = new QuestInputArgument(this.DiplomaticAbility.VarName, context.RetrieveQuestVariableByName(this.DiplomaticAbility.VarName));
        return this.Empire.IsValid && this.OtherEmpire.IsValid && this.DiplomaticAbility.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        Empire empire = null;
        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]{
                context.QuestDefinition.Name, 
                base.GetType()});
            return QuestExecutionState.Failure;
        }
        // The relation is read from the first empire's side, through its foreign affairs agency.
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
        Empire otherEmpire = null;
        // The other empire is resolved only after the agency check, so a missing agency is
        // reported first even when OtherEmpire is also invalid.
        if (!this.OtherEmpire.TryGetValue<Empire>(out otherEmpire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid OtherEmpire !", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType()
			});
            return QuestExecutionState.Failure;
        }
        string diplomaticAbilityName;
        if (!this.DiplomaticAbility.TryGetValue<string>(out diplomaticAbilityName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid DiplomaticRelationName !", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType()
			});
            return QuestExecutionState.Failure;
        }
        // Game.AssertNotNull marks the relation as expected to be non-null for a valid pair of
        // empires.
        DiplomaticRelation diplomaticRelation = doFA.GetDiplomaticRelation(otherEmpire);
        Game.AssertNotNull(diplomaticRelation);
        // Abilities are matched by name after the requested string is converted to a StaticString.
        // The first match yields Success, and an empty list or no match yields Failure. For
        // example, a relation listing abilities A and B succeeds for B and fails for C.
        for (int i = 0; i < diplomaticRelation.DiplomaticAbilities.Count; i++)
        {
            DiplomaticAbility diplomaticAbility = diplomaticRelation.DiplomaticAbilities[i];
            if (diplomaticAbility.Name == (Cyrotor.StaticString)diplomaticAbilityName)
            {
                return QuestExecutionState.Success;
            }
        }
        return QuestExecutionState.Failure;
    }
}
