/*
 * Waits for a government-started event and succeeds only when the new active government's
 * definition name equals the string in the quest variable bound to GovernmentType.
 * SerializeElements stores the argument, and Initialize must rebind it before Execute can read it.
 * Events with any other government leave the node Running, so it keeps waiting.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Messaging;

public class QuestExecutionTreeDecorator_GovernmentChanged : QuestExecutionTreeDecorator<EventGovernmentStarted>
{
	public QuestExecutionTreeDecorator_GovernmentChanged()
	{
	}
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.GovernmentType = serializer.SerializeElement<QuestInputArgument>("GovernmentType", this.GovernmentType);
	}

	[System.Xml.Serialization.XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GovernmentType", IsNullable = false)]
	public QuestInputArgument GovernmentType { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Replaces the deserialized argument with one bound to the quest variable of the same
		// name. Whether that binding is valid is the result of initialization.
		this.GovernmentType = new QuestInputArgument(this.GovernmentType.VarName, context.RetrieveQuestVariableByName(this.GovernmentType.VarName));
		return this.GovernmentType.IsValid;
	}
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGovernmentStarted e)
	{
		string typeStr = null;
		// A failed read only logs an error. typeStr stays null, and the comparison below still
		// runs against null.
		if (!this.GovernmentType.TryGetValue<string>(out typeStr))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid GovernmentType !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType()
			});
		}

		// Compares names as ordinary strings, so the match is exact and case-sensitive.
		if (e.ActiveGovernment.Definition.Name != typeStr)
		{
			return QuestExecutionState.Running;
		}

		return QuestExecutionState.Success;
	}
}
