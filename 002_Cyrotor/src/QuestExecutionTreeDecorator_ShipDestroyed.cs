/*
 * Reacts to ship-destroyed events: the destroyed ship must match every configured filter on owning
 * empire, GUID, ship object, design name, hull name and role name. Only when all pass is the
 * ship's garrison node written to OutputNode and Success returned. Initialize must have rebound
 * each configured argument to its quest variable before Execute reads it. A mismatch on any filter
 * returns Running and leaves OutputNode untouched, unlike the ship-constructed decorator, which
 * writes its outputs before filtering.
 */
#define UNITY_ASSERTIONS

using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_ShipDestroyed : QuestExecutionTreeDecorator<EventShipDestroyed>
{
	/// <summary>
	/// Named Input_OwnerEmpire by the XML attribute but keyed as InputEmpire in SerializeElements.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OwnerEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument InputEmpire
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ShipGUID")]
	[DefaultValue(null)]
	public QuestInputArgument InputShipGUID
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
	[DefaultValue(null)]
	public QuestInputArgument InputShip
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	[DefaultValue(null)]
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

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputNode
	{
		get;
		set;
	}

	public QuestExecutionTreeDecorator_ShipDestroyed()
	{
	}

	/// <summary>
	/// Keys match the property names, and with no version check every element passes through the
	/// serializer.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputEmpire = serializer.SerializeElement<QuestInputArgument>("InputEmpire", this.InputEmpire);
		this.InputShip = serializer.SerializeElement<QuestInputArgument>("InputShip", this.InputShip);
		this.InputShipGUID = serializer.SerializeElement<QuestInputArgument>("InputShipGUID", this.InputShipGUID);
		this.InputHullName = serializer.SerializeElement<QuestInputArgument>("InputHullName", this.InputHullName);
		this.InputShipDesignName = serializer.SerializeElement<QuestInputArgument>("InputShipDesignName", this.InputShipDesignName);
		this.InputRoleName = serializer.SerializeElement<QuestInputArgument>("InputRoleName", this.InputRoleName);
		this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
	}

	/// <summary>
	/// Base initialization first; then each non-null argument is rebuilt from the quest variable
	/// named by its VarName, and the first one that is not valid returns false before later ones
	/// are rebound.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputEmpire != null)
		{
			this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
			if (!this.InputEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.InputShipGUID != null)
		{
			this.InputShipGUID = new QuestInputArgument(this.InputShipGUID.VarName, context.RetrieveQuestVariableByName(this.InputShipGUID.VarName));
			if (!this.InputShipGUID.IsValid)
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
		if (this.OutputNode != null)
		{
			this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
			if (!this.OutputNode.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventShipDestroyed e)
	{
		Ship ship = e.Ship;
		Game.AssertNotNull(ship);
		ShipDesign shipDesign = e.Ship.ShipDesign;
		Game.AssertNotNull(shipDesign);
		if (this.InputEmpire != null)
		{
			Empire empire = null;
			// A failed lookup is only logged; the comparison below still uses whatever value was
			// left in empire.
			if (!this.InputEmpire.TryGetValue<Empire>(out empire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input empire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!ship.Empire.Equals(empire))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputShipGUID != null)
		{
			ulong shipGuid = 0uL;
			if (!this.InputShipGUID.TryGetValue<ulong>(out shipGuid))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship GUID !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The input must hold the destroyed ship's exact ulong GUID.
			if (!ship.GUID.Equals(shipGuid))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputShip != null)
		{
			Ship inputShip = null;
			if (!this.InputShip.TryGetValue<Ship>(out inputShip))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Matches by GUID rather than by reference, so a different Ship object carrying the
			// same GUID still passes; a null input ship never passes.
			if (inputShip == null || !inputShip.GUID.Equals(ship.GUID))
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
			// A design with no default name never matches; otherwise the names must be equal
			// exactly, including case.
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
			// string.Equals with a null argument returns false, so an unresolved hull name keeps
			// this running.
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
		// Written only after every filter has passed, so a non-matching destruction leaves the
		// output variable as it was.
		if (this.OutputNode != null && this.OutputNode.IsValid)
		{
			this.OutputNode.OutputVariable.Object = ship.Garrison.GetGameNode();
		}
		// With no filters configured, any destroyed ship succeeds.
		return QuestExecutionState.Success;
	}
}
