/*
 * A quest condition that compares an empire's current government with a named government type.
 * Initialize rebinds both required inputs, the empire and the type name, to their quest variables.
 * Execute reads them and matches the name against the definition of the government held by the
 * empire's senate.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;

public class QuestExecutionTreeCondition_GovernmentType : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_GovernmentType() : base()
	{
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.GovernmentType = serializer.SerializeElement<QuestInputArgument>("GovernmentType", this.GovernmentType);
	}

	[System.Xml.Serialization.XmlElement(ElementName = "Input_Empire", Type = typeof(QuestInputArgument))]
	public QuestInputArgument Empire
	{
		get;
		set;
	}

	[System.Xml.Serialization.XmlElement(ElementName = "Input_GovernmentType", Type = typeof(QuestInputArgument))]
	public QuestInputArgument GovernmentType
	{
		get;
		set;
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Both inputs are required. They are rebound without a null check, and both must be valid
		// for initialization to succeed.
		this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		this.GovernmentType = new QuestInputArgument(this.GovernmentType.VarName, context.RetrieveQuestVariableByName(this.GovernmentType.VarName));
		return this.Empire.IsValid && this.GovernmentType.IsValid;
	}

	/// <summary>
	/// Fails with a logged error when the empire cannot be read as an Empire or the government type
	/// as a string; otherwise succeeds only when the empire's government is of that type.
	/// </summary>
	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire;
		if (!this.Empire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		string governmentType;
		if (!this.GovernmentType.TryGetValue<string>(out governmentType))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid GovernmentType !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// An empire without a senate fails silently, with no logged error. The match is an exact,
		// case-sensitive string comparison with the government definition's Name.
		Senate senate = empire.GetSenat();
		if (senate == null || senate.Government.Definition.Name != governmentType)
		{
			return QuestExecutionState.Failure;
		}
		return QuestExecutionState.Success;
	}
}
