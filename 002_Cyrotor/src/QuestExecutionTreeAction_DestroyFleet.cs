/*
 * Quest tree action that scraps every ship of a set of fleets. The fleets come either directly
 * from a quest variable or from a list of numeric GUIDs resolved through the game entity
 * repository. Initialize binds whichever input is declared, preferring Fleets when both are set.
 * ApplyAction then reads that bound input back, so Initialize must run first. Each resolved fleet
 * gets one OrderScrapShips, posted through its own empire's server controller.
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

public class QuestExecutionTreeAction_DestroyFleet : QuestExecutionTreeAction
{
	/// <summary>
	/// Optional; when set, it takes precedence over FleetGUIDs in both Initialize and ApplyAction.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleets")]
	public QuestInputArgument Fleets { get; set; }

	/// <summary>
	/// Used only when Fleets is absent; it is expected to hold ulong values, which are cast to
	/// GameEntityGUID.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUIDs")]
	public QuestInputArgument FleetGUIDs { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Fleets = serializer.SerializeElement<QuestInputArgument>("Fleet", this.Fleets);
		this.FleetGUIDs = serializer.SerializeElement<QuestInputArgument>("FleetGUID", this.FleetGUIDs);
	}

	/// <summary>
	/// Replaces the deserialized argument, which carries only a variable name, with one bound to
	/// the quest variable of that name. Fails if neither input is declared or if the chosen one is
	/// not valid.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.Fleets != null)
		{
			this.Fleets = new QuestInputArgument(this.Fleets.VarName, context.RetrieveQuestVariableByName(this.Fleets.VarName));
			if (!this.Fleets.IsValid)
			{
				return false;
			}
		}
		else if (this.FleetGUIDs != null)
		{
			this.FleetGUIDs = new QuestInputArgument(this.FleetGUIDs.VarName, context.RetrieveQuestVariableByName(this.FleetGUIDs.VarName));
			if (!this.FleetGUIDs.IsValid)
			{
				return false;
			}
		}
		else
		{
			return false;
		}
		return true;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Fleet> fleetsToScrap;
		if (this.Fleets != null && this.Fleets.IsValid)
		{
			if (!this.Fleets.TryGetEnumerableValue<Fleet>(out fleetsToScrap))
			{
				global::Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Fleets !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Failure;
			}
		}
		else
		{
			// Reached when Fleets is null or invalid; without a usable FleetGUIDs the node fails
			// without logging anything.
			if (this.FleetGUIDs == null || !this.FleetGUIDs.IsValid)
			{
				return QuestExecutionState.Failure;
			}
			IEnumerable<ulong> fleetGuids;
			if (!this.FleetGUIDs.TryGetEnumerableValue<ulong>(out fleetGuids))
			{
				global::Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetGUIDs! {2}", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString(),
					this.FleetGUIDs
				});
				return QuestExecutionState.Failure;
			}
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			List<Fleet> foundFleets = new List<Fleet>();
			// GUIDs that are not in the repository, or that resolve to a non-fleet entity, are
			// logged and skipped. The action can therefore still succeed with fewer fleets, or
			// with none.
			foreach (ulong fleetGuid in fleetGuids)
			{
				IGameEntity item;
				if (!gameEntityRepositoryService.TryGetValue((GameEntityGUID)fleetGuid, out item))
				{
					global::Quest.LogError("[Quests] in quest {0}, {1} node : Entity #{2} could not be found", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString(),
						fleetGuid
					});
				}
				else if (!(item is Fleet))
				{
					global::Quest.LogError("[Quests] in quest {0}, {1} node : Entity #{2} is not a fleet", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString(),
						fleetGuid
					});
				}
				else
				{
					foundFleets.Add(item as Fleet);
				}
			}
			fleetsToScrap = foundFleets;
		}
		foreach (Fleet fleet in fleetsToScrap)
		{
			// Sized from ShipsCount and filled from Ships, so the two are expected to agree. For
			// example, a fleet with 3 ships yields a 3-element GUID array and one scrap order.
			GameEntityGUID[] shipGuids = new GameEntityGUID[fleet.ShipsCount];
			int shipIndex = 0;
			foreach (Ship ship in fleet.Ships)
			{
				shipGuids[shipIndex] = ship.GUID;
				shipIndex++;
			}
			Order order = new OrderScrapShips(fleet.Empire.Index, shipGuids, false, true);
			fleet.Empire.PlayerControllers.Server.PostOrder(order);
		}
		// Success is returned even when no fleet was resolved and no order was posted.
		return QuestExecutionState.Success;
	}
}
