/*
 * A quest tree action that posts an OrderSetMinorRelationPoints built from an empire, a minor
 * empire and an integer point value. The order is sent through the empire's server player
 * controller. The three inputs are read by variable name during serialization, bound to quest
 * variables in Initialize and read as typed values in ApplyAction.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Base.Simulation.Game.Orders.DepartmentOfForeignAffairs;

public class QuestExecutionTreeAction_SetMinorRelationPoints : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument	Empire							{ get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
	public QuestInputArgument	MinorEmpire						{ get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RelationPoints")]
	public QuestInputArgument	RelationPoints						{ get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.Empire						= serializer.SerializeElement("Empire", this.Empire);
		this.MinorEmpire					= serializer.SerializeElement("MinorEmpire", this.MinorEmpire);
		RelationPoints						= serializer.SerializeElement("RelationPoints", RelationPoints);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
			return false;

		// Binding order has no effect on the result here. All three arguments must resolve for
		// Initialize to succeed.
		this.MinorEmpire					= new QuestInputArgument(this.MinorEmpire.VarName, context.RetrieveQuestVariableByName(this.MinorEmpire.VarName));
		this.Empire						= new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		RelationPoints						= new QuestInputArgument(RelationPoints.VarName, context.RetrieveQuestVariableByName(RelationPoints.VarName));

		return this.Empire.IsValid && this.MinorEmpire.IsValid && RelationPoints.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		MinorEmpire minorEmpire = null;
		int relationPoints = 0;
		// Inputs are read in the order empire, minor empire, points. The first one that cannot be
		// read is logged by name and ends the action with Failure, so no order is ever posted with
		// partial data.
		if (!this.Empire.TryGetValue(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Failure;
		}
		else if (!this.MinorEmpire.TryGetValue(out minorEmpire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinorEmpire !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Failure;
		}
		else if (!RelationPoints.TryGetValue(out relationPoints))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_RelationPoints !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Failure;
		}

		// Only the two indexes and the integer reach the order. For example, empire 2, minor
		// empire 7 and 50 points become (2, 7, 50).
		OrderSetMinorRelationPoints order = new OrderSetMinorRelationPoints(empire.Index, minorEmpire.Index, relationPoints);
		empire.PlayerControllers.Server.PostOrder(order);

		return QuestExecutionState.Success;
	}
}
