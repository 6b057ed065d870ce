/*
 * Quest action that spawns a star system improvement, given by definition name, in a colonized
 * star system. Initialize binds both required arguments to quest variables. ApplyAction reads
 * them, logs any it cannot read, and posts an OrderSpawnImprovement through the player controller
 * with id "server" only when both values are present. The action returns Success in every case.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;

public class QuestExecutionTreeAction_SpawnImprovement : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ColonizedStarSystem")]
	public QuestInputArgument System { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_StarSystemImprovementDefinition")]
	public QuestInputArgument StarSystemImprovementDefinition { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.System = serializer.SerializeElement<QuestInputArgument>("System", this.System);
		this.StarSystemImprovementDefinition = serializer.SerializeElement<QuestInputArgument>("StarSystemImprovementDefinition", this.StarSystemImprovementDefinition);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Neither argument has a null check. Both must bind for Initialize to succeed.
		this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
		this.StarSystemImprovementDefinition = new QuestInputArgument(this.StarSystemImprovementDefinition.VarName, context.RetrieveQuestVariableByName(this.StarSystemImprovementDefinition.VarName));
		return this.System.IsValid && this.StarSystemImprovementDefinition.IsValid;
	}

	/// <summary>
	/// The order is issued for the empire that owns the system, taken from
	/// colonizedStarSystem.Empire rather than from any quest input.
	/// </summary>
	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		ColonizedStarSystem colonizedStarSystem;
		if (!this.System.TryGetValue<ColonizedStarSystem>(out colonizedStarSystem))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ColonizedStarSystem !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		string text;
		if (!this.StarSystemImprovementDefinition.TryGetValue<string>(out text))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an Input_StarSystemImprovementDefinition !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		// Both values must have been read. Otherwise nothing is ordered, and the errors logged
		// above are the only trace.
		if (colonizedStarSystem != null && text != null)
		{
			Order order = new OrderSpawnImprovement(colonizedStarSystem.Empire.Index, colonizedStarSystem.GUID, text);
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
			Diagnostics.AssertNotNull(playerControllerRepositoryControl);
			// The order goes to the controller registered under the id "server", found through the
			// repository's control interface rather than through an empire.
			PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
			Diagnostics.AssertNotNull(playerControllerById);
			playerControllerById.PostOrder(order);
		}
		return QuestExecutionState.Success;
	}
}
