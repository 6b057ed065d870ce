/*
 * Quest tree action that scraps a single ship read from a quest variable. Initialize binds the
 * Ship argument to the variable named by its VarName. ApplyAction wraps that ship's GUID in a
 * one-element array and posts an OrderScrapShips through the owning empire's server controller.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_DestroyShip : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Input_Ship")]
	public QuestInputArgument Ship { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Ship = serializer.SerializeElement<QuestInputArgument>("Ship", this.Ship);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		this.Ship = new QuestInputArgument(this.Ship.VarName, context.RetrieveQuestVariableByName(this.Ship.VarName));
		return this.Ship.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Ship ship;
		// A variable that does not resolve to a Ship fails the node, and no order is posted.
		if (!this.Ship.TryGetValue<Ship>(out ship))
		{
			global::Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		GameEntityGUID[] guids = new GameEntityGUID[]
		{
			ship.GUID
		};
		Order order = new OrderScrapShips(ship.Empire.Index, guids, false, true);
		ship.Empire.PlayerControllers.Server.PostOrder(order);
		return QuestExecutionState.Success;
	}
}
