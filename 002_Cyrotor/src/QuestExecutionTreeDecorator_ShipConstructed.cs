/*
 * Reacts to ship-constructed events in a quest execution tree: configured inputs act as filters on
 * the new ship, and configured outputs receive the ship, its garrison node and the colony at that
 * node's position. Arguments come from SerializeElements or the XML element attributes, then
 * Initialize rebinds each non-null one to the quest variable named by its VarName, and only after
 * that does Execute read or write them. Execute publishes the outputs first, then checks every
 * configured filter in turn and returns Success only when all of them match; the first mismatch
 * returns Running.
 */
#define UNITY_ASSERTIONS

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

[SerializationVersion(2u)]
public class QuestExecutionTreeDecorator_ShipConstructed : QuestExecutionTreeDecorator<EventShipConstructed>
{
	/// <summary>
	/// Every argument property is null unless configured; a null input means that filter is skipped
	/// in Execute and a null output means nothing is written to it.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Node")]
	[DefaultValue(null)]
	public QuestInputArgument InputNode
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	public QuestInputArgument InputHullName
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ShipDesignName")]
	public QuestInputArgument InputShipDesignName
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RoleName")]
	public QuestInputArgument InputRoleName
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RequiredTag")]
	public QuestInputArgument InputRequiredTag
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Ship")]
	public QuestOutputArgument OutputShip
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
	public QuestOutputArgument OutputNode
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem
	{
		get;
		set;
	}

	public QuestExecutionTreeDecorator_ShipConstructed()
	{
	}

	/// <summary>
	/// Each property is reassigned from the serializer's return value under a key that differs from
	/// its XML element name (InputNode here versus Input_Node in the attribute), so the two naming
	/// schemes must be kept apart when renaming.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputNode = serializer.SerializeElement<QuestInputArgument>("InputNode", this.InputNode);
		this.InputHullName = serializer.SerializeElement<QuestInputArgument>("InputHullName", this.InputHullName);
		this.InputShipDesignName = serializer.SerializeElement<QuestInputArgument>("InputShipDesignName", this.InputShipDesignName);
		this.InputRoleName = serializer.SerializeElement<QuestInputArgument>("InputRoleName", this.InputRoleName);
		this.InputRequiredTag = serializer.SerializeElement<QuestInputArgument>("InputRequiredTag", this.InputRequiredTag);
		this.OutputShip = serializer.SerializeElement<QuestOutputArgument>("OutputShip", this.OutputShip);
		this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
		// OutputColonizedStarSystem is handled only from version 2; for lower versions the
		// property is neither passed to the serializer nor reassigned, so it keeps its current
		// value.
		if (versionProvider.GetVersionNumber() >= 2)
		{
			this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
		}
	}

	/// <summary>
	/// Base initialization runs first and its failure stops everything. Each configured argument is
	/// then replaced by a new one built from its VarName and the quest variable retrieved under
	/// that name; the first one that is not valid returns false and leaves the arguments after it
	/// unbound.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputNode != null)
		{
			this.InputNode = new QuestInputArgument(this.InputNode.VarName, context.RetrieveQuestVariableByName(this.InputNode.VarName));
			if (!this.InputNode.IsValid)
			{
				return false;
			}
		}
		if (this.InputHullName != null)
		{
			this.InputHullName = new QuestInputArgument(this.InputHullName.VarName, context.RetrieveQuestVariableByName(this.InputHullName.VarName));
			if (!this.InputHullName.IsValid)
			{
				return false;
			}
		}
		if (this.InputShipDesignName != null)
		{
			this.InputShipDesignName = new QuestInputArgument(this.InputShipDesignName.VarName, context.RetrieveQuestVariableByName(this.InputShipDesignName.VarName));
			if (!this.InputShipDesignName.IsValid)
			{
				return false;
			}
		}
		if (this.InputRoleName != null)
		{
			this.InputRoleName = new QuestInputArgument(this.InputRoleName.VarName, context.RetrieveQuestVariableByName(this.InputRoleName.VarName));
			if (!this.InputRoleName.IsValid)
			{
				return false;
			}
		}
		if (this.InputRequiredTag != null)
		{
			this.InputRequiredTag = new QuestInputArgument(this.InputRequiredTag.VarName, context.RetrieveQuestVariableByName(this.InputRequiredTag.VarName));
			if (!this.InputRequiredTag.IsValid)
			{
				return false;
			}
		}
		if (this.OutputShip != null)
		{
			this.OutputShip = new QuestOutputArgument(this.OutputShip.VarName, context.RetrieveQuestVariableByName(this.OutputShip.VarName));
			if (!this.OutputShip.IsValid)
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
		if (this.OutputColonizedStarSystem != null)
		{
			this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
			if (!this.OutputColonizedStarSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Outputs are assigned before any filter runs, so even when this returns Running the output
	/// variables already hold this event's ship, node and colony.
	/// </summary>
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventShipConstructed e)
	{
		Ship ship = e.Ship;
		Game.AssertNotNull(ship);
		ShipDesign shipDesign = e.Ship.ShipDesign;
		Game.AssertNotNull(shipDesign);
		if (this.OutputShip != null && this.OutputShip.IsValid)
		{
			this.OutputShip.OutputVariable.Object = ship;
		}
		if (this.OutputNode != null && this.OutputNode.IsValid)
		{
			this.OutputNode.OutputVariable.Object = ship.Garrison.GetGameNode();
		}
		if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			ColonizedStarSystem owner;
			// If the service is missing or no colony sits at the garrison's node position, the
			// output variable keeps whatever it held before.
			if (colonizedStarSystemRepositoryService != null && colonizedStarSystemRepositoryService.TryGetColony(ship.Garrison.NodePosition, out owner))
			{
				this.OutputColonizedStarSystem.OutputVariable.Object = owner;
			}
		}
		if (this.InputNode != null)
		{
			GameNode nodeValue = null;
			// A failed lookup is only logged; the comparison below still runs with the value left
			// in nodeValue.
			if (!this.InputNode.TryGetValue<GameNode>(out nodeValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input node !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Compared with !=, so the input must hold the very node the garrison reports; any
			// other node returns Running and waits for a later event.
			if (ship.Garrison.GetGameNode() != nodeValue)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputShipDesignName != null)
		{
			string shipDesignName = null;
			if (!this.InputShipDesignName.TryGetValue<string>(out shipDesignName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship design name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// A design with no default name never matches, whatever name is configured; otherwise
			// the match is exact and case-sensitive.
			if (string.IsNullOrEmpty(shipDesign.DefaultName) || !shipDesign.DefaultName.Equals(shipDesignName))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputHullName != null)
		{
			string hullName = null;
			if (!this.InputHullName.TryGetValue<string>(out hullName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input hull name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// string.Equals returns false for a null argument, so an input that yields no hull
			// name never matches.
			if (!shipDesign.Hull.Name.Equals(hullName))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputRoleName != null)
		{
			string roleName = null;
			if (!this.InputRoleName.TryGetValue<string>(out roleName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input role name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!shipDesign.Role.Name.Equals(roleName))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputRequiredTag != null)
		{
			string requiredTag = null;
			if (!this.InputRequiredTag.TryGetValue<string>(out requiredTag))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input required tag !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!ship.SimulationObject.Tags.Contains(requiredTag))
			{
				return QuestExecutionState.Running;
			}
		}
		// Reached only when every configured filter matched; with no inputs configured, any
		// constructed ship succeeds.
		return QuestExecutionState.Success;
	}
}
