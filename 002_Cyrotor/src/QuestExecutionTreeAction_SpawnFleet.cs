/*
 * Quest action node that creates fleets for an empire by posting fleet-creation orders through
 * that empire's server controller. Each fleet is placed at one of a set of game nodes.
 * SerializeElements reads or writes the arguments. Initialize rebuilds each argument against the
 * quest variable of the same name, and it must run before ApplyAction reads the values.
 * ApplyAction builds fleets either from a given list of droppable fleets or from a named droplist,
 * once per batch, and can store the generated fleet GUIDs in an output variable.
 * GenerateActionDescription builds a description from a single location when the base class gives
 * none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Utilities;
using Cyrotor.Xml.Serialization;

/// <summary>
/// SerializeElements reads the droplist name and the count only when the version number is 2 or
/// higher. Data written at a lower version still loads, and those two arguments are simply left
/// untouched.
/// </summary>
[SerializationVersion(2u)]
public class QuestExecutionTreeAction_SpawnFleet : QuestExecutionTreeAction
{
	public QuestExecutionTreeAction_SpawnFleet()
	{
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument InputEmpire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Locations")]
	public QuestInputArgument InputLocations { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DroppableFleet")]
	public QuestInputArgument InputDroppableFleet { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DroplistName")]
	public QuestInputArgument InputDroplistName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Count")]
	public QuestInputArgument InputCount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetName")]
	public QuestInputArgument InputFleetName { get; set; }

	/// <summary>
	/// When this is set, it receives the list of ulong GUIDs of every fleet ordered in one
	/// ApplyAction call.
	/// </summary>
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_FleetGUIDs")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputFleetGUIDs { get; set; }

	/// <summary>
	/// This value is passed unchanged to every fleet-creation order built in ApplyAction.
	/// </summary>
	[XmlAttribute]
	[DefaultValue(false)]
	public bool LockShipsInTheFleet { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The keys used here, such as "Empire" and "Location", differ from the XmlElement names
		// above. Data already written with these keys depends on them staying as they are.
		this.InputEmpire = serializer.SerializeElement<QuestInputArgument>("Empire", this.InputEmpire);
		this.InputLocations = serializer.SerializeElement<QuestInputArgument>("Location", this.InputLocations);
		this.InputDroppableFleet = serializer.SerializeElement<QuestInputArgument>("Fleet", this.InputDroppableFleet);
		this.OutputFleetGUIDs = serializer.SerializeElement<QuestOutputArgument>("OutputFleetGUID", this.OutputFleetGUIDs);
		this.LockShipsInTheFleet = serializer.SerializeElement<bool>("LockShipsInTheFleet", this.LockShipsInTheFleet);
		this.InputFleetName = serializer.SerializeElement<QuestInputArgument>("FleetName", this.InputFleetName);
		// At versions below 2 the droplist name and count are not serialized, so InputCount keeps
		// its current value and ApplyAction falls back to one batch if it is null.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 2u)
		{
			this.InputDroplistName = serializer.SerializeElement<QuestInputArgument>("DroplistName", this.InputDroplistName);
			this.InputCount = serializer.SerializeElement<QuestInputArgument>("Count", this.InputCount);
		}
	}

	/// <summary>
	/// Each present argument is rebuilt from its VarName and the quest variable retrieved under
	/// that name. The method returns false as soon as an optional argument that is present fails to
	/// bind.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// An empire argument with an empty variable name is kept as serialized rather than
		// rebound. ApplyAction falls back to the quest service's LesserEmpire only when the
		// argument is null.
		if (this.InputEmpire != null && !string.IsNullOrEmpty(this.InputEmpire.VarName))
		{
			this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
		}
		// Locations have no null check, unlike the other arguments. Their validity is decided in
		// the final return, together with the empire.
		this.InputLocations = new QuestInputArgument(this.InputLocations.VarName, context.RetrieveQuestVariableByName(this.InputLocations.VarName));
		if (this.InputDroppableFleet != null)
		{
			this.InputDroppableFleet = new QuestInputArgument(this.InputDroppableFleet.VarName, context.RetrieveQuestVariableByName(this.InputDroppableFleet.VarName));
			if (!this.InputDroppableFleet.IsValid)
			{
				return false;
			}
		}
		if (this.InputDroplistName != null)
		{
			this.InputDroplistName = new QuestInputArgument(this.InputDroplistName.VarName, context.RetrieveQuestVariableByName(this.InputDroplistName.VarName));
			if (!this.InputDroplistName.IsValid)
			{
				return false;
			}
		}
		if (this.InputCount != null)
		{
			this.InputCount = new QuestInputArgument(this.InputCount.VarName, context.RetrieveQuestVariableByName(this.InputCount.VarName));
			if (!this.InputCount.IsValid)
			{
				return false;
			}
		}
		if (this.InputFleetName != null)
		{
			this.InputFleetName = new QuestInputArgument(this.InputFleetName.VarName, context.RetrieveQuestVariableByName(this.InputFleetName.VarName));
			if (!this.InputFleetName.IsValid)
			{
				return false;
			}
		}
		if (this.OutputFleetGUIDs != null)
		{
			this.OutputFleetGUIDs = new QuestOutputArgument(this.OutputFleetGUIDs.VarName, context.RetrieveQuestVariableByName(this.OutputFleetGUIDs.VarName));
			if (!this.OutputFleetGUIDs.IsValid)
			{
				return false;
			}
		}
		// The empire and locations are checked last, after every optional argument has bound
		// successfully.
		return (this.InputEmpire == null || this.InputEmpire.IsValid) && this.InputLocations.IsValid;
	}

	/// <summary>
	/// Every unreadable input logs an error and returns Failure before any order is posted. Once
	/// the batch loop starts, an empty drop or a droppable that is not a fleet is only logged and
	/// skipped, and the action still returns Success.
	/// </summary>
	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire;
		IEnumerable<IDroppable> droppedFleets = null;
		// This stays empty unless a fleet name input is given. The same name is passed to every
		// fleet order.
		StaticString fleetName = StaticString.Empty;
		if (this.InputEmpire != null)
		{
			if (!this.InputEmpire.TryGetValue<Empire>(out empire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
		}
		else
		{
			IQuestManagementService questService = Services.GetService<IQuestManagementService>();
			// With no empire argument, fleets are created for the quest service's LesserEmpire.
			empire = questService.LesserEmpire;
		}
		if (this.InputFleetName != null)
		{
			string value;
			if (!this.InputFleetName.TryGetValue<string>(out value))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetName !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			fleetName = value;
		}
		IEnumerable<GameNode> enumerableValue;
		if (!this.InputLocations.TryGetEnumerableValue<GameNode>(out enumerableValue))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Location !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		// This stays null when a droppable fleet list is given, because the list takes priority
		// and InputDroplistName is then not read.
		string droplistName = null;
		if (this.InputDroppableFleet != null)
		{
			if (!this.InputDroppableFleet.TryGetEnumerableValue<IDroppable>(out droppedFleets))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_DroppableFleet !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
		}
		else if (this.InputDroplistName != null)
		{
			string droplistNameValue;
			if (!this.InputDroplistName.TryGetValue<string>(out droplistNameValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_DroplistName !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
			droplistName = droplistNameValue;
		}
		// One batch is the default. The count may be stored as an int or a float, and a float is
		// truncated toward zero: 2.9 gives 2 batches, and zero or a negative count gives none.
		int batchCount = 1;
		if (this.InputCount != null)
		{
			int intCount;
			if (this.InputCount.TryGetValue<int>(out intCount))
			{
				batchCount = intCount;
			}
			else
			{
				float floatCount;
				if (!this.InputCount.TryGetValue<float>(out floatCount))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Count !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
					return QuestExecutionState.Failure;
				}
				batchCount = (int)floatCount;
			}
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(gameEntityRepositoryService != null);
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		Diagnostics.Assert(endTurnService != null);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		Game game = gameService.Game as Game;
		Diagnostics.Assert(gameService != null);
		// The seed is the galaxy seed plus the current turn, added as long and cut to int. For
		// example, seed 1000 on turn 5 gives 1005, so the same galaxy and turn give the same seed.
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)((long)(ulong)game.Galaxy.Seed + endTurnService.Turn));
		List<GameNode> shuffledLocations = new List<GameNode>();
		shuffledLocations.AddRange(enumerableValue);
		shuffledLocations.Shuffle(random);
		// An empty location list fails only when at least one batch is wanted. With no batches the
		// loop never indexes the list, and the modulo by zero below is never reached.
		if (shuffledLocations.Count == 0 && batchCount > 0)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an empty Input_Location !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		List<IDroppable> droppables = new List<IDroppable>();
		Dictionary<StaticString, int> shipAmountsByName = new Dictionary<StaticString, int>();
		List<ulong> fleetGuids = new List<ulong>();
		int locationIndex = 0;
		// The location index moves on once per batch, so all fleets of one batch share a location.
		// With 3 shuffled locations and 5 batches that all drop something, the batches go to
		// locations 0, 1, 2, 0, 1.
		for (int i = 0; i < batchCount; i++)
		{
			// The droppables list is reused across batches. With a fixed fleet list, every batch
			// spawns the same fleets again, while a droplist is dropped anew for each batch.
			droppables.Clear();
			if (droppedFleets != null)
			{
				droppables.AddRange(droppedFleets);
			}
			else
			{
				IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
				// This fills droppables from the named droplist for the target empire.
				questManagementService.Drop(droplistName, droppables, 0, empire, new object[0]);
				if (droppables.Count == 0)
				{
					Quest.LogError("[Quests] in quest {0}, {1} node : the droplist {2} did not drop anything !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString(),
						droplistName
					});
					// A batch that dropped nothing skips the location advance at the end of the
					// loop, so the next batch reuses the same location.
					continue;
				}
			}
			foreach (IDroppable droppable in droppables)
			{
				// Only DroppableFleet entries become orders. Any other droppable type is logged
				// and skipped, and the rest of the batch still spawns.
				DroppableFleet droppableFleet = droppable as DroppableFleet;
				if (droppableFleet == null)
				{
					Quest.LogError("[Quests] in quest {0}, {1} node : a {2} was dropped instead of a fleet !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString(),
						droppable.GetType().ToString()
					});
				}
				else
				{
					// One dictionary is shared by all fleets, so it is cleared before
					// BuildShipAmountsByName fills it for this fleet.
					shipAmountsByName.Clear();
					droppableFleet.BuildShipAmountsByName(shipAmountsByName);
					// The GUID is generated here and recorded before the order is posted, so the
					// output list holds the GUID given to each posted order, in posting order.
					GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
					Diagnostics.Assert(gameEntityGUID.IsValid);
					fleetGuids.Add((ulong)gameEntityGUID);
					GameNode gameNode = shuffledLocations[locationIndex];
					Order order = new OrderCreateFleetFromShipDesignName(empire.Index, gameNode.NodePosition, shipAmountsByName, (ulong)gameEntityGUID, this.LockShipsInTheFleet, fleetName, droppableFleet.HeroDefinitionName);
					empire.PlayerControllers.Server.PostOrder(order);
				}
			}
			// After the last shuffled location, this wraps back to the first.
			locationIndex = (locationIndex + 1) % shuffledLocations.Count;
		}
		if (this.OutputFleetGUIDs != null)
		{
			// The output is set even when no fleet was ordered, in which case the list is empty.
			this.OutputFleetGUIDs.OutputVariable.Object = fleetGuids;
		}
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// The base description is used when there is one. Otherwise a spawn-fleet description is built
	/// from the location's GUID, but only if InputLocations can be read as a single GameNode;
	/// failing that, the method returns null.
	/// </summary>
	public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview)
	{
		QuestActionDescription questActionDescription = base.GenerateActionDescription(context, isPreview);
		GameNode gameNode;
		if (questActionDescription == null && this.InputLocations.TryGetValue<GameNode>(out gameNode))
		{
			questActionDescription = new QuestActionDescription_SpawnFleet(isPreview, this.LocalizationKey, this.ContextLocalizationKey, gameNode.GUID);
		}
		return questActionDescription;
	}
}
