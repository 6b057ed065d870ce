/*
 * A quest tree action that spawns an anomaly of one definition on a list of planets by posting a
 * single OrderSpawnAnomaly to the server player controller. An optional count keeps only the first
 * N input planets. An optional output argument receives that trimmed list for later nodes. The
 * count and output elements are read or written only from serialization version 1, and Initialize
 * binds each present argument to its quest variable.
 */
using Cyrotor;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Base.Simulation.Game.Orders.GameServer;

[SerializationVersion(1)]
public class QuestExecutionTreeAction_SpawnAnomaly : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planets")]
	public QuestInputArgument Planets { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_AnomalyDefinition")]
	public QuestInputArgument AnomalyDefinition { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Count")]
	[DefaultValue(null)]
	public QuestInputArgument InputCount { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planets")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputPlanets { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		Planets				= serializer.SerializeElement("Planets", Planets);
		AnomalyDefinition	= serializer.SerializeElement("AnomalyDefinition", AnomalyDefinition);

		// With a version below 1, both optional elements stay null, so every input planet is used
		// and nothing is output.
		uint version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			InputCount = serializer.SerializeElement("Count", InputCount);
			OutputPlanets = serializer.SerializeElement("OutputPlanets", OutputPlanets);
		}
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
			return false;
		// Optional arguments are bound only when present, and a present one that cannot be bound
		// fails Initialize.
		if (InputCount != null)
		{
			InputCount = new QuestInputArgument(InputCount.VarName, context.RetrieveQuestVariableByName(InputCount.VarName));
			if (!InputCount.IsValid)
				return false;
		}
		if (OutputPlanets != null)
		{
			OutputPlanets = new QuestOutputArgument(OutputPlanets.VarName, context.RetrieveQuestVariableByName(OutputPlanets.VarName));
			if (!OutputPlanets.IsValid)
				return false;
		}

		Planets					= new QuestInputArgument(Planets.VarName, context.RetrieveQuestVariableByName(Planets.VarName));
		AnomalyDefinition	= new QuestInputArgument(AnomalyDefinition.VarName, context.RetrieveQuestVariableByName(AnomalyDefinition.VarName));

		return Planets.IsValid && AnomalyDefinition.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Planet> planets;
		// Either required input that cannot be read is logged by name and returns Failure before
		// any order is built.
		if (!Planets.TryGetEnumerableValue(out planets))
		{
			Quest.LogError(
				"[Quests] in quest {0}, a {1} node has an invalid Input_Planets !",
				context.QuestDefinition.Name,
				GetType().ToString());

			return QuestExecutionState.Failure;
		}
		string anomalyDefinition;
		if (!AnomalyDefinition.TryGetValue(out anomalyDefinition))
		{
			Quest.LogError(
				"[Quests] in quest {0}, a {1} node has an invalid Input_AnomalyDefinition !",
				context.QuestDefinition.Name,
				GetType().ToString());

			return QuestExecutionState.Failure;
		}
		if (planets != null && anomalyDefinition != null)
		{
			// The copy is what gets trimmed, so the collection held by the input variable is left
			// as it was.
			List<Planet> outputPlanets = new List<Planet>(planets);
			if (InputCount != null)
			{
				int number;
				if (!InputCount.TryGetValue(out number))
				{
					Quest.LogError(
						"[Quests] in quest {0}, a {1} node has an invalid Input_Count !",
						context.QuestDefinition.Name,
						GetType().ToString());

					return QuestExecutionState.Failure;
				}
				// A count above the planet total is treated as an error rather than clamped.
				if (number > outputPlanets.Count)
				{
					Quest.LogError(
						"[Quests] in quest {0}, a {1} node has an Input_Count higher than the number of planets in Input_Planets!",
						context.QuestDefinition.Name,
						GetType().ToString());

					return QuestExecutionState.Failure;
				}

				// For example, 5 planets with a count of 2 give outputCount 3, so RemoveRange(2,
				// 3) keeps planets 0 and 1. A count equal to the total removes nothing.
				int outputCount = outputPlanets.Count - number;
				if (outputCount > 0)
				{
					outputPlanets.RemoveRange(number, outputCount);
				}
			}

			// The trimmed list itself is stored in the output variable, so the planets written out
			// match the ones the order targets.
			if (OutputPlanets != null && OutputPlanets.IsValid)
			{
				OutputPlanets.OutputVariable.Object = outputPlanets;
			}

			// One order carries the GUIDs of all selected planets. A count of 0 empties the list,
			// and an order with an empty array is still posted.
			GameEntityGUID[] planetsGUID = outputPlanets.Select((Planet planet) => { return planet.GUID; }).ToArray();
			Cyrotor.Unity.Game.Orders.Order order = new OrderSpawnAnomaly((StaticString)anomalyDefinition, planetsGUID);

			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
			Game.AssertNotNull(playerControllerRepositoryControl);

			PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
			Game.AssertNotNull(serverPlayerController);

			serverPlayerController.PostOrder(order);
		}

		return QuestExecutionState.Success;
	}
}
