/*
 * Quest tree action that removes an empire from the game by posting an order through that empire's
 * server controller. Initialize binds InputEmpire to its quest variable when it is declared, and
 * otherwise succeeds without it. ApplyAction chooses the order by empire type. Pirate empires are
 * eliminated directly, while any other empire is only marked for elimination.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_EliminateEmpire : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument InputEmpire { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputEmpire = serializer.SerializeElement<QuestInputArgument>("InputEmpire", this.InputEmpire);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// A missing Input_Empire element is not an initialization failure.
		if (this.InputEmpire != null)
		{
			this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
			if (!this.InputEmpire.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire;
		// A value that is not an Empire fails the node; this case is reported with Quest.Log
		// rather than LogError.
		if (!this.InputEmpire.TryGetValue<Empire>(out empire))
		{
			global::Quest.Log("[Quests] in quest {0} objective {1}, a {2} node has an invalid input empire.", new object[]
			{
				context.QuestDefinition.Name,
				context.CurrentObjective.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		if (empire is PirateEmpire)
		{
			Cyrotor.Unity.Game.Orders.Order order = new OrderEliminatePirateEmpire(empire.Index);
			empire.PlayerControllers.Server.PostOrder(order);
		}
		else
		{
			Cyrotor.Unity.Game.Orders.Order markForEliminationOrder = new OrderMarkEmpireForElimination(empire.Index);
			empire.PlayerControllers.Server.PostOrder(markForEliminationOrder);
		}
		return QuestExecutionState.Success;
	}
}
