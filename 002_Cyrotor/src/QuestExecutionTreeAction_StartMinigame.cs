/*
 * Quest action that starts a named minigame on a set of distinct game nodes. Initialize binds the
 * required name and nodes, and the optional output GUID, to quest variables. ApplyAction reads the
 * inputs and rejects any node position that appears twice. It then generates a GUID for the
 * minigame, stores it in the output variable, and posts an OrderStartMinigame through the
 * controller with id "server". Any input error returns Failure before a GUID is generated or an
 * order is posted.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;

public class QuestExecutionTreeAction_StartMinigame : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinigameName")]
	public QuestInputArgument InputMinigameName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GameNodes")]
	public QuestInputArgument InputGameNodes { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_MinigameGUID")]
	public QuestOutputArgument OutputMinigameGUID { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputMinigameName = serializer.SerializeElement<QuestInputArgument>("InputMinigameName", this.InputMinigameName);
		this.InputGameNodes = serializer.SerializeElement<QuestInputArgument>("InputGameNodes", this.InputGameNodes);
		this.OutputMinigameGUID = serializer.SerializeElement<QuestOutputArgument>("OutputMinigameGUID", this.OutputMinigameGUID);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// The name and the nodes each return false as soon as they fail to bind, before the next
		// argument is touched.
		this.InputMinigameName = new QuestInputArgument(this.InputMinigameName.VarName, context.RetrieveQuestVariableByName(this.InputMinigameName.VarName));
		if (!this.InputMinigameName.IsValid)
		{
			return false;
		}
		this.InputGameNodes = new QuestInputArgument(this.InputGameNodes.VarName, context.RetrieveQuestVariableByName(this.InputGameNodes.VarName));
		if (!this.InputGameNodes.IsValid)
		{
			return false;
		}
		if (this.OutputMinigameGUID != null)
		{
			this.OutputMinigameGUID = new QuestOutputArgument(this.OutputMinigameGUID.VarName, context.RetrieveQuestVariableByName(this.OutputMinigameGUID.VarName));
			if (!this.OutputMinigameGUID.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		string minigameName;
		if (!this.InputMinigameName.TryGetValue<string>(out minigameName))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minigame name !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		IEnumerable<GameNode> enumerable = null;
		if (!this.InputGameNodes.TryGetEnumerableValue<GameNode>(out enumerable))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has invalid game nodes !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// Node positions keep the order of the input. The Contains check scans the list, so
		// checking n nodes takes on the order of n squared comparisons.
		List<NodePosition> nodePositions = new List<NodePosition>();
		foreach (GameNode gameNode in enumerable)
		{
			// A repeated position fails the whole action rather than being dropped. Nodes at
			// positions A, B and A fail on the third node, and nothing is posted.
			if (nodePositions.Contains(gameNode.NodePosition))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has the same node ({2}) multiple times!", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString(),
					gameNode
				});
				return QuestExecutionState.Failure;
			}
			nodePositions.Add(gameNode.NodePosition);
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.AssertNotNull(gameEntityRepositoryService);
		// The GUID is created before the order, so the output variable already holds it when the
		// order is posted.
		GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
		Diagnostics.Assert(gameEntityGUID.IsValid);
		// The IsValid check repeats the one in Initialize, which returns false for an output that
		// fails to bind.
		if (this.OutputMinigameGUID != null && this.OutputMinigameGUID.IsValid)
		{
			this.OutputMinigameGUID.OutputVariable.Object = (ulong)gameEntityGUID;
		}
		// The order carries the positions as an array in input order, with no empire index.
		Cyrotor.Unity.Game.Orders.Order order = new OrderStartMinigame(gameEntityGUID, minigameName, nodePositions.ToArray());
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		Diagnostics.AssertNotNull(playerControllerRepositoryControl);
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		Diagnostics.AssertNotNull(playerControllerById);
		playerControllerById.PostOrder(order);
		return QuestExecutionState.Success;
	}
}
