/*
 * A quest tree action that spawns one or more curiosities of one definition on planets taken from
 * a shuffled copy of the input list. It posts one OrderSpawnCuriosity per curiosity to the server
 * player controller. Each curiosity gets a newly generated entity GUID, and the collected GUIDs
 * can be written to an optional output variable. An optional empire list is copied into each
 * order, and an optional count defaults to one. Failed input reads are only logged; a failed GUID
 * generation is the only path that returns Failure.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;

[SerializationVersion(1)]
public class QuestExecutionTreeAction_SpawnCuriosity : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
	[DefaultValue(null)]
	public QuestInputArgument InputEmpires { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planets")]
	public QuestInputArgument InputLocations { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Count")]
	[DefaultValue(null)]
	public QuestInputArgument InputCount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_CuriosityDefinition")]
	public QuestInputArgument InputCuriosityDefinition { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_CuriosityGUIDs")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputCuriosityGUIDs { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		InputEmpires		= serializer.SerializeElement("Empire", InputEmpires);
		InputLocations			= serializer.SerializeElement("Location", InputLocations);
		InputCuriosityDefinition			= serializer.SerializeElement("CuriosityDefinition", InputCuriosityDefinition);
		OutputCuriosityGUIDs		= serializer.SerializeElement("CuriosityGUID", OutputCuriosityGUIDs);

		// The count is serialized only from version 1, so older data leaves it null and one
		// curiosity is spawned.
		uint version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			InputCount = serializer.SerializeElement("Count", InputCount);
		}
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
			return false;
		// Empires, count and output are optional and bound only when present; locations and
		// definition are always required.
		if (InputEmpires != null)
		{
			InputEmpires = new QuestInputArgument(InputEmpires.VarName, context.RetrieveQuestVariableByName(InputEmpires.VarName));
			if (!InputEmpires.IsValid)
				return false;
		}
		if (InputCount != null)
		{
			InputCount = new QuestInputArgument(InputCount.VarName, context.RetrieveQuestVariableByName(InputCount.VarName));
			if (!InputCount.IsValid)
				return false;
		}
		if (OutputCuriosityGUIDs != null)
		{
			OutputCuriosityGUIDs = new QuestOutputArgument(OutputCuriosityGUIDs.VarName, context.RetrieveQuestVariableByName(OutputCuriosityGUIDs.VarName));
			if (!OutputCuriosityGUIDs.IsValid)
				return false;
		}
		InputLocations = new QuestInputArgument(InputLocations.VarName, context.RetrieveQuestVariableByName(InputLocations.VarName));
		InputCuriosityDefinition = new QuestInputArgument(InputCuriosityDefinition.VarName, context.RetrieveQuestVariableByName(InputCuriosityDefinition.VarName));

		return InputLocations.IsValid && InputCuriosityDefinition.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Empire> empires = null;

		if (InputEmpires != null)
		{
			if (!InputEmpires.TryGetEnumerableValue(out empires))
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empires !", context.QuestDefinition.Name, GetType().ToString());
		}

		// Failed reads only log. A missing planet list leaves the loop below with nothing to do,
		// and a missing definition is still converted and sent if planets exist.
		if (!InputLocations.TryGetEnumerableValue(out IEnumerable<Planet> planets))
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Planets !", context.QuestDefinition.Name, GetType().ToString());

		if (!InputCuriosityDefinition.TryGetValue(out string definition))
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_CuriosityDefinition !", context.QuestDefinition.Name, GetType().ToString());

		int curiosityCount = 1;
		List<Planet> planetsTemp = new List<Planet>();

		if (InputCount != null)
			if (InputCount.TryGetValue(out int count))
				curiosityCount = count;
			else
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Count !", context.QuestDefinition.Name, GetType().ToString());

		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		Game.AssertNotNull(endTurnService);

		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game.AssertNotNull(gameService);

		Game game = gameService.Game as Game;
		Game.AssertNotNull(gameService);

		// The random source is seeded from the galaxy seed plus the current turn, and the int cast
		// keeps only the low 32 bits. For example, seed 1000 on turn 12 gives 1012.
		Random random = new Random((int)((long)(ulong)game.Galaxy.Seed + endTurnService.Turn));

		if (planets != null)
			planetsTemp.AddRange(planets);
		planetsTemp.Shuffle(random);

		List<ulong> CuriosityGUIDs = new List<ulong>();

		// With no planets, or a count of zero or less, no curiosity is spawned and the output gets
		// an empty list.
		for (int i = 0; i < curiosityCount && planetsTemp.Count > 0; ++i)
		{
			GameEntityGUID CuriosityGUID;

			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);

			CuriosityGUID = gameEntityRepositoryService.GenerateGUID();

			// A zero GUID means generation failed. The action returns Failure at once, so orders
			// from earlier iterations stay posted and the output variable is not written.
			if (CuriosityGUID == GameEntityGUID.Zero)
			{
				Game.LogError("GUID generation failed");

				return QuestExecutionState.Failure;
			}

			CuriosityGUIDs.Add((ulong)CuriosityGUID);

			// planetsTemp never shrinks, so the index wraps around. For example, 5 curiosities on
			// 2 planets go to shuffled planets 0, 1, 0, 1, 0.
			Planet planet = planetsTemp[i % planetsTemp.Count];
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			Order order;

			// The empire enumerable is walked twice, once to size the array and once to fill it
			// with indexes, and this is repeated for each curiosity.
			if (empires != null)
			{
				int count = 0;

				foreach (Empire empire in empires)
				{
					++count;
				}

				int[] guids = new int[count];
				int c = 0;

				foreach (Empire empire in empires)
				{
					guids[c] = empire.Index;
					++c;
				}

				// The issuing empire index comes from the active player controller, not from the
				// input empires. Without input empires, null is passed instead of an array.
				order = new OrderSpawnCuriosity(playerControllerRepositoryService.ActivePlayerController.Empire.Index, planet, (StaticString)definition, CuriosityGUID, guids);
			}
			else
				order = new OrderSpawnCuriosity(playerControllerRepositoryService.ActivePlayerController.Empire.Index, planet, (StaticString)definition, CuriosityGUID, null);

			IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
			Game.AssertNotNull(playerControllerRepositoryControl);
		
			PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
			Game.AssertNotNull(serverPlayerController);
		
			serverPlayerController.PostOrder(order);
		}

		// The output receives the GUIDs as plain ulong values, written only after every order was
		// posted.
		if (OutputCuriosityGUIDs != null && OutputCuriosityGUIDs.IsValid)
				OutputCuriosityGUIDs.OutputVariable.Object = CuriosityGUIDs;

		return QuestExecutionState.Success;
	}
}
