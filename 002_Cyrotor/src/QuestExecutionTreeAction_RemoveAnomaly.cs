/*
 * Quest tree action that removes an anomaly, named by a definition string, from a set of planets.
 * Initialize binds Planets and AnomalyDefinition to their quest variables and fails unless both
 * are valid. ApplyAction converts the planets to GUIDs and posts one OrderRemoveAnomaly through
 * the player controller registered under the id "server". A failed read of either input only logs
 * an error; in that case the order is skipped and the node still returns Success.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_RemoveAnomaly : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planets")]
	public QuestInputArgument Planets { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_AnomalyDefinition")]
	public QuestInputArgument AnomalyDefinition { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Planets = serializer.SerializeElement<QuestInputArgument>("Planets", this.Planets);
		this.AnomalyDefinition = serializer.SerializeElement<QuestInputArgument>("AnomalyDefinition", this.AnomalyDefinition);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		this.Planets = new QuestInputArgument(this.Planets.VarName, context.RetrieveQuestVariableByName(this.Planets.VarName));
		this.AnomalyDefinition = new QuestInputArgument(this.AnomalyDefinition.VarName, context.RetrieveQuestVariableByName(this.AnomalyDefinition.VarName));
		return this.Planets.IsValid && this.AnomalyDefinition.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		System.Collections.Generic.IEnumerable<Planet> enumerable;
		// A failed read here is logged but does not return; whether the order is sent is decided
		// by the null checks below.
		if (!this.Planets.TryGetEnumerableValue<Planet>(out enumerable))
		{
			global::Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Planets !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		string value;
		if (!this.AnomalyDefinition.TryGetValue<string>(out value))
		{
			global::Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid anomaly definition !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		// Both values must be non-null. For example, two planets and a valid definition give a
		// two-element GUID array in one order. An empty planet set still posts an order with no
		// GUIDs.
		if (enumerable != null && value != null)
		{
			GameEntityGUID[] orbitalObjectIds = enumerable.Select((Planet planet) => planet.GUID).ToArray<GameEntityGUID>();
			global::Cyrotor.Unity.Game.Orders.Order order = new OrderRemoveAnomaly(value, orbitalObjectIds);
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
			Game.AssertNotNull(playerControllerRepositoryControl);
			PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
			Game.AssertNotNull(playerControllerById);
			playerControllerById.PostOrder(order);
		}
		return QuestExecutionState.Success;
	}
}
