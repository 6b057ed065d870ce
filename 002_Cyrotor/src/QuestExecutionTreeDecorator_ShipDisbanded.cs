/*
 * Reacts to ship-disbanded events, which carry the ship, the hangar and a fleet. Each configured
 * input narrows which disbanding counts: the hangar must be one of a listed set, the fleet and
 * ship GUIDs must match, the hangar must hold at least a given number of ships, and the ship must
 * carry a module of a given name or category. Initialize rebinds each configured argument to its
 * quest variable first; Execute returns Running on the first failed filter and, once all pass,
 * stores the ship in OutputShip and returns Success.
 */
#define UNITY_ASSERTIONS

using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_ShipDisbanded : QuestExecutionTreeDecorator<EventShipDisbanded>
{
	/// <summary>
	/// Unlike the other decorators these properties carry no DefaultValue attribute; a null
	/// property still means its filter is skipped.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Hangars")]
	public QuestInputArgument InputHangars
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ShipGUID")]
	public QuestInputArgument InputShipGUID
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUID")]
	public QuestInputArgument InputFleetGUID
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ShipsInHangarsCount")]
	public QuestInputArgument InputShipsInHangarsCount
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	public QuestInputArgument ModuleName
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleCategory")]
	public QuestInputArgument ModuleCategory
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Ship")]
	public QuestOutputArgument OutputShip
	{
		get;
		set;
	}

	public QuestExecutionTreeDecorator_ShipDisbanded()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputHangars = serializer.SerializeElement<QuestInputArgument>("InputHangars", this.InputHangars);
		// The keys InputShip and InputFleet differ from the property names InputShipGUID and
		// InputFleetGUID; the key strings, not the property names, are what the serializer
		// receives.
		this.InputShipGUID = serializer.SerializeElement<QuestInputArgument>("InputShip", this.InputShipGUID);
		this.InputFleetGUID = serializer.SerializeElement<QuestInputArgument>("InputFleet", this.InputFleetGUID);
		this.InputShipsInHangarsCount = serializer.SerializeElement<QuestInputArgument>("InputShipsInHangarsCount", this.InputShipsInHangarsCount);
		this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
		this.ModuleCategory = serializer.SerializeElement<QuestInputArgument>("ModuleCategory", this.ModuleCategory);
		this.OutputShip = serializer.SerializeElement<QuestOutputArgument>("OutputShip", this.OutputShip);
	}

	/// <summary>
	/// Base initialization first; then each non-null argument is rebuilt from the quest variable
	/// named by its VarName, and the first that is not valid returns false.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputHangars != null)
		{
			this.InputHangars = new QuestInputArgument(this.InputHangars.VarName, context.RetrieveQuestVariableByName(this.InputHangars.VarName));
			if (!this.InputHangars.IsValid)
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
		if (this.InputFleetGUID != null)
		{
			this.InputFleetGUID = new QuestInputArgument(this.InputFleetGUID.VarName, context.RetrieveQuestVariableByName(this.InputFleetGUID.VarName));
			if (!this.InputFleetGUID.IsValid)
			{
				return false;
			}
		}
		if (this.InputShipsInHangarsCount != null)
		{
			this.InputShipsInHangarsCount = new QuestInputArgument(this.InputShipsInHangarsCount.VarName, context.RetrieveQuestVariableByName(this.InputShipsInHangarsCount.VarName));
			if (!this.InputShipsInHangarsCount.IsValid)
			{
				return false;
			}
		}
		if (this.ModuleName != null)
		{
			this.ModuleName = new QuestInputArgument(this.ModuleName.VarName, context.RetrieveQuestVariableByName(this.ModuleName.VarName));
			if (!this.ModuleName.IsValid)
			{
				return false;
			}
		}
		if (this.ModuleCategory != null)
		{
			this.ModuleCategory = new QuestInputArgument(this.ModuleCategory.VarName, context.RetrieveQuestVariableByName(this.ModuleCategory.VarName));
			if (!this.ModuleCategory.IsValid)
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
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventShipDisbanded e)
	{
		EventShipDisbanded eventShipDisbanded = e;
		Ship ship = eventShipDisbanded.Ship;
		Hangar hangar = eventShipDisbanded.Hangar;
		Game.AssertNotNull(ship);
		Game.AssertNotNull(hangar);
		if (this.InputHangars != null)
		{
			IEnumerable<Hangar> hangars = null;
			// On a failed lookup the error is logged, and the scan below treats a null sequence as
			// empty, so the filter then fails and the node keeps running.
			if (!this.InputHangars.TryGetEnumerableValue<Hangar>(out hangars))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Hangars !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			bool hangarFound = false;
			foreach (Hangar candidateHangar in hangars ?? new Hangar[0])
			{
				// Hangars are compared with ==, so the event's hangar must be one of the listed
				// hangar objects.
				if (candidateHangar == hangar)
				{
					hangarFound = true;
					break;
				}
			}
			if (!hangarFound)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputFleetGUID != null)
		{
			ulong fleetGuid = 0uL;
			if (!this.InputFleetGUID.TryGetValue<ulong>(out fleetGuid))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_FleetGUID !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Fleet is read straight from the event, and the ulong GUIDs are compared by value.
			if (eventShipDisbanded.Fleet.GUID != fleetGuid)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputShipGUID != null)
		{
			ulong shipGuid = 0uL;
			if (!this.InputShipGUID.TryGetValue<ulong>(out shipGuid))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ShipGUID !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (ship.GUID != shipGuid)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputShipsInHangarsCount != null)
		{
			int shipsInHangarsCount = 0;
			if (!this.InputShipsInHangarsCount.TryGetValue<int>(out shipsInHangarsCount))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ShipsInHangarsCount !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The count is a minimum: with an input of 3, a hangar holding 2 ships returns
			// Running, while 3 or more lets the check pass.
			if (hangar.ShipsCount < shipsInHangarsCount)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.ModuleName != null)
		{
			string name = null;
			if (!this.ModuleName.TryGetValue<string>(out name))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The ship must have a module with this name; a null from GetModuleByName keeps the
			// node running.
			if (ship.GetModuleByName(name) == null)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.ModuleCategory != null)
		{
			string categoryName = null;
			if (!this.ModuleCategory.TryGetValue<string>(out categoryName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module category name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Same rule for categories, looked up on the ship by category name.
			if (ship.GetModuleByCategoryName(categoryName) == null)
			{
				return QuestExecutionState.Running;
			}
		}
		// Set only after all filters pass, so a rejected disbanding never overwrites the output.
		if (this.OutputShip != null && this.OutputShip.IsValid)
		{
			this.OutputShip.OutputVariable.Object = ship;
		}
		return QuestExecutionState.Success;
	}
}
