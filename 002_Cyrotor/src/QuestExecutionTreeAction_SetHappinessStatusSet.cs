/*
 * A quest tree action that posts an OrderSetDefaultHappinessStatusSetDefinition for one empire
 * through that empire's server player controller. Serialization reads both inputs by variable
 * name. Initialize rebinds each input to the quest variable of that name. ApplyAction then reads
 * their current values, so Initialize has to run before ApplyAction.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;

public class QuestExecutionTreeAction_SetHappinessStatusSet : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument	Empire							{ get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HappinessStatusSetDefinitionName")]
	public QuestInputArgument	HappinessStatusSetDefinitionName		{ get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.Empire						= serializer.SerializeElement("Empire", this.Empire);
		HappinessStatusSetDefinitionName	= serializer.SerializeElement("HappinessStatusSetDefinitionName", HappinessStatusSetDefinitionName);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
			return false;

		// Each argument is rebuilt from its stored variable name plus the variable fetched from
		// the context. The node is valid only when both bindings succeed.
		this.Empire						= new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		HappinessStatusSetDefinitionName	= new QuestInputArgument(HappinessStatusSetDefinitionName.VarName, context.RetrieveQuestVariableByName(HappinessStatusSetDefinitionName.VarName));

		return this.Empire.IsValid && HappinessStatusSetDefinitionName.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		string string_statusSetDef = null;
		// The empire is checked first, and the status set name is read only if the empire was
		// found. Either failure is logged by input name and returns Failure without posting an
		// order.
		if (!this.Empire.TryGetValue(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Failure;
		}
		else if (!HappinessStatusSetDefinitionName.TryGetValue(out string_statusSetDef))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_HappinessStatusSetDefinitionName !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Failure;
		}

		// The definition name read as a string is converted to a StaticString before it goes into
		// the order, along with the empire's index.
		OrderSetDefaultHappinessStatusSetDefinition order = new OrderSetDefaultHappinessStatusSetDefinition(empire.Index, (StaticString)string_statusSetDef, true);
		empire.PlayerControllers.Server.PostOrder(order);

		return QuestExecutionState.Success;
	}
}
