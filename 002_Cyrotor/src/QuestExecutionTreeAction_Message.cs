/*
 * Quest tree action that sends a message reference to a set of empires. Initialize binds
 * InputEmpires to its quest variable and requires it to be valid. ApplyAction reduces the empires
 * to their indexes. It then posts a single OrderInformEmpires, carrying those indexes and the
 * message string, through the player controller registered under the id "server".
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_Message : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
	public QuestInputArgument InputEmpires { get; set; }

	/// <summary>
	/// Not a quest variable: the string is passed to the order exactly as written in the
	/// definition, without resolution.
	/// </summary>
	[XmlAttribute(AttributeName = "Message")]
	public string InputMessageReference { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputEmpires = serializer.SerializeElement<QuestInputArgument>("InputEmpire", this.InputEmpires);
		this.InputMessageReference = serializer.SerializeElement<string>("InputMessageReference", this.InputMessageReference);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// InputEmpires has no null check, so the element must be present.
		this.InputEmpires = new QuestInputArgument(this.InputEmpires.VarName, context.RetrieveQuestVariableByName(this.InputEmpires.VarName));
		return this.InputEmpires.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		System.Collections.Generic.IEnumerable<Empire> enumerable = null;
		if (!this.InputEmpires.TryGetEnumerableValue<Empire>(out enumerable))
		{
			global::Quest.LogError("[Quests] in quest {0} objective {1}, a {2} node has an invalid input empires.", new object[]
			{
				context.QuestDefinition.Name,
				context.CurrentObjective.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// For example, empires with indexes 0 and 3 give the array [0, 3]. An empty set gives an
		// empty array, and the order is still posted.
		int[] empireIndexes = enumerable.Select((Empire empire) => empire.Index).ToArray<int>();
		OrderInformEmpires order = new OrderInformEmpires(empireIndexes, this.InputMessageReference);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		// A null result from this cast, or a missing "server" controller, is reported by the
		// assertions that follow.
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		Game.AssertNotNull(playerControllerRepositoryControl);
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Game.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order);
		return QuestExecutionState.Success;
	}
}
