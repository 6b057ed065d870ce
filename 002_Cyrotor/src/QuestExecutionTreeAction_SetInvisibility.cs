/*
 * A quest tree action that sends a single OrderSetInvisibility to the server player controller.
 * The order carries the indexes of the input empires, the Invisible flag and the GUIDs of the
 * target entities. Invisible is an XML attribute, while the two lists are input elements bound to
 * quest variables in Initialize. An input that cannot be read is only logged: no order is posted,
 * but the node still returns Success.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Base.Simulation.Game.Orders.GameServer;

public class QuestExecutionTreeAction_SetInvisibility : QuestExecutionTreeAction
{
	[XmlAttribute(AttributeName = "Invisible")]
	public bool Invisible { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
	public QuestInputArgument Empires { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetEntities")]
	public QuestInputArgument TargetEntities { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		Invisible = serializer.SerializeAttribute("Invisible", Invisible);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		TargetEntities = serializer.SerializeElement("TargetEntities", TargetEntities);
		Empires = serializer.SerializeElement("Empires", Empires);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
			return false;

		TargetEntities = new QuestInputArgument(TargetEntities.VarName, context.RetrieveQuestVariableByName(TargetEntities.VarName));
		Empires = new QuestInputArgument(Empires.VarName, context.RetrieveQuestVariableByName(Empires.VarName));

		return Empires.IsValid && TargetEntities.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Empire> empires = null;
		IEnumerable<IGameEntity> entities = null;

		// Both inputs are tried even if the first fails, so each bad input gets its own log line
		// before the null check below skips the order.
		if (!Empires.TryGetEnumerableValue(out empires))
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empires !", context.QuestDefinition.Name, GetType().ToString());

		if (!TargetEntities.TryGetEnumerableValue(out entities))
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target !", context.QuestDefinition.Name, GetType().ToString());

		if (entities != null && empires != null)
		{
			// Entities are reduced to their GUIDs and empires to their indexes. For example, two
			// entities and three empires give a two-element GUID array and a three-element index
			// array in one order.
			GameEntityGUID[] guids = entities.Select((IGameEntity entity) => entity.GUID).ToArray();
			int[] indexes = empires.Select((Empire empire) => empire.Index).ToArray();

			OrderSetInvisibility order = new OrderSetInvisibility(indexes, Invisible, guids);

			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
			Game.AssertNotNull(playerControllerRepositoryControl);

			// The server controller is looked up by a fixed id. The asserts require that the
			// repository supports lookup by id and that such a controller exists.
			PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
			Game.AssertNotNull(serverPlayerController);

			serverPlayerController.PostOrder(order);
		}

		return QuestExecutionState.Success;
	}
}
