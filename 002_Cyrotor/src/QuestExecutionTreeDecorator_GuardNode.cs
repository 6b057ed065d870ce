/*
 * On each end-turn event, searches the input empire's labour department for a guard action that
 * passes the optional node, fleet, fleet GUID and ship filters. It counts the turns in which such
 * a guard exists. Once the count reaches InputDuration, it writes the guarded node into the
 * optional output and succeeds. Initialize must bind the arguments first: the empire is required,
 * and every other argument is skipped when null. The turn counter is serialized with the
 * configuration, so progress survives a save and load. With MustBeInARow set, a turn without a
 * matching guard resets the counter; otherwise the count accumulates across gaps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

public class QuestExecutionTreeDecorator_GuardNode : QuestExecutionTreeDecorator_EndTurn
{
	/// <summary>
	/// Number of end-turn events in which a matching guard was found. It is only reset by a missed
	/// turn under MustBeInARow and is not cleared on success.
	/// </summary>
	private int elapsedTurns = 0;

	public QuestExecutionTreeDecorator_GuardNode()
	{
		// Defaults: one qualifying turn is enough, and gaps between qualifying turns are allowed.
		this.InputDuration = 1;
		this.MustBeInARow = false;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputDuration = serializer.SerializeElement<int>("Duration", this.InputDuration);
		this.MustBeInARow = serializer.SerializeElement<bool>("MustBeInARow", this.MustBeInARow);
		this.InputEmpire = serializer.SerializeElement<QuestInputArgument>("InputEmpire", this.InputEmpire);
		this.InputNode = serializer.SerializeElement<QuestInputArgument>("InputNode", this.InputNode);
		this.InputFleet = serializer.SerializeElement<QuestInputArgument>("InputFleet", this.InputFleet);
		this.InputFleetGUID = serializer.SerializeElement<QuestInputArgument>("InputFleetGUID", this.InputFleetGUID);
		this.InputShip = serializer.SerializeElement<QuestInputArgument>("InputShip", this.InputShip);
		this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
		// Written after the configuration so the counter round-trips with saved progress.
		this.elapsedTurns = serializer.SerializeElement<int>("ElapsedTurns", this.elapsedTurns);
	}

    [XmlElement(Type = typeof(int), ElementName = "Input_Duration", IsNullable = false)]
	[DefaultValue(1)]
	public int InputDuration { get; set; }

	[XmlElement(Type = typeof(bool), ElementName = "MustBeInARow", IsNullable = false)]
	[DefaultValue(false)]
	public bool MustBeInARow { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire", IsNullable = false)]
	public QuestInputArgument InputEmpire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Node", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument InputNode { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUID", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument InputFleetGUID { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument InputFleet { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument InputShip { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OutputNode { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Optional arguments are bound only when present, and the first invalid one fails
		// initialization.
		if (this.InputFleet != null)
		{
			this.InputFleet = new QuestInputArgument(this.InputFleet.VarName, context.RetrieveQuestVariableByName(this.InputFleet.VarName));
			if (!this.InputFleet.IsValid)
			{
				return false;
			}
		}
		if (this.InputFleetGUID != null)
		{
			this.InputFleetGUID = new QuestInputArgument(this.InputFleetGUID.VarName, context.RetrieveQuestVariableByName(this.InputFleetGUID.VarName));
			if (!this.InputFleetGUID.IsValid)
			{
				return false;
			}
		}
		if (this.InputShip != null)
		{
			this.InputShip = new QuestInputArgument(this.InputShip.VarName, context.RetrieveQuestVariableByName(this.InputShip.VarName));
			if (!this.InputShip.IsValid)
			{
				return false;
			}
		}
		if (this.InputNode != null)
		{
			this.InputNode = new QuestOutputArgument(this.InputNode.VarName, context.RetrieveQuestVariableByName(this.InputNode.VarName));
			if (!this.InputNode.IsValid)
			{
				return false;
			}
		}
		if (this.OutputNode != null)
		{
			this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
			if (!this.OutputNode.IsValid)
			{
				return false;
			}
		}
		// Bound without a null check, so every node of this kind must name an empire variable.
		this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
		return this.InputEmpire.IsValid;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventEndTurn e)
	{
		GuardEmpireLocalAction guardLocalAction = null;
		Empire empire;
		if (!this.InputEmpire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType()
			});
			return QuestExecutionState.Failure;
		}
		DepartmentOfLabour departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
		// Walks the actions from last to first, and each passing guard action overwrites
		// guardLocalAction. The lowest-index match therefore wins: with matches at indices 5 and
		// 2, the node ends up with index 2.
		for (int index = departmentOfLabour.EntityActions.Count - 1; index >= 0; index--)
		{
			GuardEmpireLocalAction guardEmpireLocalAction = departmentOfLabour.EntityActions[index] as GuardEmpireLocalAction;
			if (guardEmpireLocalAction != null)
			{
				// Argument reads happen inside the loop, so an unreadable node, fleet, GUID or
				// ship fails the node only when the empire has at least one guard action.
				if (this.InputNode != null)
				{
					GameNode gameNode;
					if (!this.InputNode.TryGetValue<GameNode>(out gameNode))
					{
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input node !", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType()
						});
						return QuestExecutionState.Failure;
					}
					// Node filter: the guard must be on exactly the configured GameNode, compared
					// by reference.
					if (guardEmpireLocalAction.GameNode != gameNode)
					{
						continue;
					}
				}
				Fleet fleet = null;
				if (this.InputFleet != null && !this.InputFleet.TryGetValue<Fleet>(out fleet))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType()
					});
					return QuestExecutionState.Failure;
				}
				ulong fleetGuid = 0uL;
				if (this.InputFleetGUID != null && !this.InputFleetGUID.TryGetValue<ulong>(out fleetGuid))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet GUID !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType()
					});
					return QuestExecutionState.Failure;
				}
				Ship ship = null;
				if (this.InputShip != null && !this.InputShip.TryGetValue<Ship>(out ship))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType()
					});
					return QuestExecutionState.Failure;
				}
				// Fleet-level filtering runs only when at least one of ship, fleet or a non-zero
				// GUID was given; a GUID of 0 disables that filter.
				if (ship != null || fleet != null || fleetGuid != 0uL)
				{
					bool matchingFleetFound = false;
					using (IEnumerator<Fleet> guardingFleets = guardEmpireLocalAction.Fleets.GetEnumerator())
					{
						// A guarding fleet counts only if it satisfies every given filter at once.
						// The flag can only become true, so any single matching fleet is enough.
						while (guardingFleets.MoveNext())
						{
							Fleet guardingFleet = guardingFleets.Current;
							if (fleet != null && guardingFleet != fleet)
							{
								continue;
							}
							if (fleetGuid != 0uL && guardingFleet.GUID != (GameEntityGUID)fleetGuid)
							{
								continue;
							}
							if (ship != null && !guardingFleet.Ships.Contains(ship))
							{
								continue;
							}
							matchingFleetFound = true;
						}
					}
					if (!matchingFleetFound)
					{
						continue;
					}
				}
				guardLocalAction = guardEmpireLocalAction;
			}
		}
		if (guardLocalAction != null)
		{
			// Example: with InputDuration 3 and gaps allowed, the turns guard, miss, guard, guard
			// bring the count to 3 on the fourth turn and succeed. With MustBeInARow, the miss
			// resets the count to 0, so success comes only after three consecutive guarded turns.
			this.elapsedTurns++;
			if (this.elapsedTurns >= this.InputDuration)
			{
				// The output receives the node of the selected guard action, and only on the turn
				// the node succeeds.
				if (this.OutputNode != null && this.OutputNode.IsValid)
				{
					this.OutputNode.OutputVariable.Object = guardLocalAction.GameNode;
				}
				return QuestExecutionState.Success;
			}
		}
		else if (this.MustBeInARow)
		{
			this.elapsedTurns = 0;
		}
		return QuestExecutionState.Running;
	}
}
