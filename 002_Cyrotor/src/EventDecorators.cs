/*
 * Quest-tree decorators that wait for a game event and succeed only when the event passes the
 * node's configured filters. Each class follows the same cycle: SerializeElements reads or writes
 * its input and output arguments by key, Initialize swaps each configured argument for one bound
 * to the quest variable with the same VarName, and Execute is called with an event of the class's
 * type. Execute returns Running while the event fails any filter, so the node keeps waiting for a
 * later event, and returns Success once every configured filter passes, after copying event data
 * into the bound output variables. An argument left null is skipped by all three methods, so an
 * unset filter accepts every event.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Waits for a ship layout change on a ship that carries a given module or module category,
/// optionally limited to one ship or one fleet, and on a match exports the ship and its garrison.
/// </summary>
public class QuestExecutionTreeDecorator_ShipHasModule : QuestExecutionTreeDecorator<EventShipLayoutChanged>
{
	public QuestExecutionTreeDecorator_ShipHasModule()
	{
	}

	/// <summary>
	/// Base elements are handled first, then each argument in this fixed order under the keys given
	/// here. These keys, not the Input_ and Output_ XmlElement names, are what this serializer
	/// uses, so renaming one means data written under the old key no longer loads into the
	/// property.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputShip = serializer.SerializeElement<QuestInputArgument>("InputShip", this.InputShip);
		this.InputFleet = serializer.SerializeElement<QuestInputArgument>("InputFleet", this.InputFleet);
		this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
		this.ModuleCategory = serializer.SerializeElement<QuestInputArgument>("ModuleCategory", this.ModuleCategory);
		this.OutputShip = serializer.SerializeElement<QuestOutputArgument>("OutputShip", this.OutputShip);
		this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
	}

	/// <summary>
	/// These element names apply only when the node goes through XmlSerializer, and they differ
	/// from the keys used in SerializeElements.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
	public QuestInputArgument InputShip { get; set;	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet")]
	public QuestInputArgument InputFleet { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	public QuestInputArgument ModuleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleCategory")]
	public QuestInputArgument ModuleCategory { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Ship")]
	public QuestOutputArgument OutputShip { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Fleet")]
	public QuestOutputArgument OutputFleet { get; set; }

	/// <summary>
	/// Base initialization must succeed first. After loading, each non-null argument is only used
	/// for its VarName; it is rebuilt around the quest variable retrieved by that name. The first
	/// argument that comes out invalid makes the whole node fail to initialize, and any later
	/// arguments are left unbound.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputShip != null)
		{
			this.InputShip = new QuestInputArgument(InputShip.VarName, context.RetrieveQuestVariableByName(this.InputShip.VarName));
			if (!this.InputShip.IsValid)
			{
				return false;
			}
		}
		if (this.InputFleet != null)
		{
			this.InputFleet = new QuestInputArgument(InputFleet.VarName, context.RetrieveQuestVariableByName(this.InputFleet.VarName));
			if (!this.InputFleet.IsValid)
			{
				return false;
			}
		}
		if (this.ModuleName != null)
		{
			this.ModuleName = new QuestInputArgument(ModuleName.VarName, context.RetrieveQuestVariableByName(this.ModuleName.VarName));
			if (!this.ModuleName.IsValid)
			{
				return false;
			}
		}
		if (this.ModuleCategory != null)
		{
			this.ModuleCategory = new QuestInputArgument(ModuleCategory.VarName, context.RetrieveQuestVariableByName(this.ModuleCategory.VarName));
			if (!this.ModuleCategory.IsValid)
			{
				return false;
			}
		}
		if (this.OutputShip != null)
		{
			this.OutputShip = new QuestOutputArgument(OutputShip.VarName, context.RetrieveQuestVariableByName(this.OutputShip.VarName));
			if (!this.OutputShip.IsValid)
			{
				return false;
			}
		}
		if (this.OutputFleet != null)
		{
			this.OutputFleet = new QuestOutputArgument(OutputFleet.VarName, context.RetrieveQuestVariableByName(this.OutputFleet.VarName));
			if (!this.OutputFleet.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Filters run in a fixed order: fleet, ship, module name, module category. The first one that
	/// rejects the event returns Running. Outputs are written only after every filter passes, so a
	/// rejected event leaves the output variables untouched.
	/// </summary>
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventShipLayoutChanged e)
	{
		EventShipLayoutChanged eventShipLayoutChanged = e;
		Ship ship = eventShipLayoutChanged.Ship;

		Game.AssertNotNull(ship);
		if (this.InputFleet != null)
		{
			Fleet fleet;
			if (!this.InputFleet.TryGetValue<Fleet>(out fleet))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid garrison !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// Reference comparison: the ship must be garrisoned in exactly the fleet object held
			// by the quest variable.
			if (ship.Garrison != fleet)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputShip != null)
		{
			Ship shipEvent;
			if (!this.InputShip.TryGetValue<Ship>(out shipEvent))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid ship !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			if (ship != shipEvent)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.ModuleName != null)
		{
			string moduleName = null;
			if (!this.ModuleName.TryGetValue<string>(out moduleName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// Presence test only: any module found under this name on the ship accepts the event,
			// whatever its state.
			if (ship.GetModuleByName(moduleName) == null)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.ModuleCategory != null)
		{
			string moduleCategory = null;
			if (!this.ModuleCategory.TryGetValue<string>(out moduleCategory))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module category name !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// Same presence test against categories, so when both name and category are set the
			// ship needs a match for each.
			if (ship.GetModuleByCategoryName(moduleCategory) == null)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.OutputShip != null 
			&& this.OutputShip.IsValid)
		{
			this.OutputShip.OutputVariable.Object = ship;
		}
		if (this.OutputFleet != null 
			&& this.OutputFleet.IsValid)
		{
			// Exports the ship's garrison, which equals the InputFleet value whenever the fleet
			// filter is set.
			this.OutputFleet.OutputVariable.Object = ship.Garrison;
		}
		return QuestExecutionState.Success;
	}
}

/// <summary>
/// Succeeds when a ship levels up and matches an optional target ship, hull name and minimum level,
/// then exports the ship and its GUID.
/// </summary>
public class QuestExecutionTreeDecorator_ShipLevelUp : QuestExecutionTreeDecorator_EmpireEvent<EventShipLevelup>
{
	public QuestExecutionTreeDecorator_ShipLevelUp()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetShip = serializer.SerializeElement<QuestInputArgument>("TargetShip", this.TargetShip);
		// TargetHullName is stored and read back under the key "TargetHullType", so that key must
		// stay as it is even though the property name differs.
		this.TargetHullName = serializer.SerializeElement<QuestInputArgument>("TargetHullType", this.TargetHullName);
		this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
		this.OutputShip = serializer.SerializeElement<QuestOutputArgument>("OutputShip", this.OutputShip);
		this.OutputShipGUID = serializer.SerializeElement<QuestOutputArgument>("OutputShipGUID", this.OutputShipGUID);
	}

	/// <summary>
	/// DefaultValue(null) lets XmlSerializer omit the element when the argument is null, and a
	/// missing element leaves the filter unset.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
	[DefaultValue(null)]
	public QuestInputArgument TargetShip { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	[DefaultValue(null)]
	public QuestInputArgument TargetHullName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel")]
	[DefaultValue(null)]
	public QuestInputArgument MinimumLevel { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Ship")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputShip { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ShipGUID")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputShipGUID { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetShip != null)
		{
			this.TargetShip = new QuestInputArgument(TargetShip.VarName, context.RetrieveQuestVariableByName(this.TargetShip.VarName));
			if (!this.TargetShip.IsValid)
			{
				return false;
			}
		}
		if (this.TargetHullName != null)
		{
			this.TargetHullName = new QuestInputArgument(TargetHullName.VarName, context.RetrieveQuestVariableByName(this.TargetHullName.VarName));
			if (!this.TargetHullName.IsValid)
			{
				return false;
			}
		}
		if (this.MinimumLevel != null)
		{
			this.MinimumLevel = new QuestInputArgument(MinimumLevel.VarName, context.RetrieveQuestVariableByName(this.MinimumLevel.VarName));
			if (!this.MinimumLevel.IsValid)
			{
				return false;
			}
		}
		if (this.OutputShip != null)
		{
			this.OutputShip = new QuestOutputArgument(OutputShip.VarName, context.RetrieveQuestVariableByName(this.OutputShip.VarName));
			if (!this.OutputShip.IsValid)
			{
				return false;
			}
		}
		if (this.OutputShipGUID != null)
		{
			this.OutputShipGUID = new QuestOutputArgument(OutputShipGUID.VarName, context.RetrieveQuestVariableByName(this.OutputShipGUID.VarName));
			if (!this.OutputShipGUID.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks run in order: target ship, hull name, minimum level. The first mismatch returns
	/// Running and leaves both outputs unchanged.
	/// </summary>
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventShipLevelup e)
	{
		Ship shipEvent = e.Ship;
		Game.AssertNotNull(shipEvent);
		if (this.TargetShip != null)
		{
			Ship ship;
			if (!this.TargetShip.TryGetValue<Ship>(out ship))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target ship !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			if (ship != shipEvent)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetHullName != null)
		{
			string hullName = null;
			if (!this.TargetHullName.TryGetValue<string>(out hullName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hull type !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// A ship with no design can never match a hull filter, so the node keeps Running. The
			// null test comes first so that Hull is not read from a missing design.
			if (shipEvent.ShipDesign == null
				|| !shipEvent.ShipDesign.Hull.Name.Equals(hullName))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.MinimumLevel != null)
		{
			int minimumLevel = 0;
			if (!this.MinimumLevel.TryGetValue<int>(out minimumLevel))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// Inclusive lower bound: with MinimumLevel 3, a ship that reaches level 3 passes,
			// while a level-up to 2 keeps the node Running.
			if (shipEvent.Level < minimumLevel)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.OutputShip != null 
			&& this.OutputShip.IsValid)
		{
			this.OutputShip.OutputVariable.Object = shipEvent;
		}
		if (this.OutputShipGUID != null
			&& this.OutputShipGUID.IsValid)
		{
			// The GUID is stored boxed as a ulong, so code that reads this variable must unbox it
			// as ulong.
			this.OutputShipGUID.OutputVariable.Object = (ulong)shipEvent.GUID;
		}
		
		return QuestExecutionState.Success;
	}
}

/// <summary>
/// Succeeds when a star system is decolonized, optionally only for systems in a target list given
/// either as nodes or as entity GUIDs, and exports the decolonized node.
/// </summary>
public class QuestExecutionTreeDecorator_SystemDecolonized : QuestExecutionTreeDecorator_EmpireEvent<EventSystemDecolonized>
{
	public QuestExecutionTreeDecorator_SystemDecolonized()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetSystems = serializer.SerializeElement<QuestInputArgument>("Systems", this.TargetSystems);
		this.TargetSystemGUIDs = serializer.SerializeElement<QuestInputArgument>("SystemGUIDs", this.TargetSystemGUIDs);
		this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", this.OutputSystem);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Systems")]
	[DefaultValue(null)]
	public QuestInputArgument TargetSystems { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemGUIDs")]
	[DefaultValue(null)]
	public QuestInputArgument TargetSystemGUIDs { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetSystems != null)
		{
			this.TargetSystems = new QuestInputArgument(TargetSystems.VarName, context.RetrieveQuestVariableByName(this.TargetSystems.VarName));
			if (!this.TargetSystems.IsValid)
			{
				return false;
			}
		}
		if (this.TargetSystemGUIDs != null)
		{
			this.TargetSystemGUIDs = new QuestInputArgument(TargetSystemGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetSystemGUIDs.VarName));
			if (!this.TargetSystemGUIDs.IsValid)
			{
				return false;
			}
		}
		if (this.OutputSystem != null)
		{
			this.OutputSystem = new QuestOutputArgument(OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
			if (!this.OutputSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventSystemDecolonized e)
	{
		StarSystemNode nodeEvent = e.StarSystemNode;
		Game.AssertNotNull(nodeEvent);

		// Stays null when neither list is set, and in that case the membership test below is
		// skipped.
		System.Collections.Generic.IEnumerable<StarSystemNode> targetSystems = null;
		// A direct node list takes precedence; TargetSystemGUIDs is consulted only when
		// TargetSystems is null. A list of the wrong type returns Running straight away rather
		// than only logging.
		if (this.TargetSystems != null)
        {
			if (!TargetSystems.TryGetEnumerableValue<StarSystemNode>(out targetSystems))
				{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Systems !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
				return QuestExecutionState.Running;
			}
        } 
		else if (this.TargetSystemGUIDs != null)
        {
			System.Collections.Generic.IEnumerable<ulong> targetGUIDs = null;
			// Built fresh for each event, so the GUIDs are resolved again on every call.
			System.Collections.Generic.List<StarSystemNode> nodeList = new System.Collections.Generic.List<StarSystemNode>();
			if (!TargetSystemGUIDs.TryGetEnumerableValue<ulong>(out targetGUIDs))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_SystemGUIDs !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
				return QuestExecutionState.Running;
			}
			// Without the entity repository the GUIDs cannot be resolved, so the node waits
			// instead of failing.
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService == null)
            {
				return QuestExecutionState.Running;
            }
			foreach (ulong guid in targetGUIDs)
            {
				StarSystemNode node = null;
				// An unresolved GUID is logged and dropped, and the remaining GUIDs still form the
				// list.
				if (!gameEntityRepositoryService.TryGetValue<StarSystemNode>(guid, out node))
                {
					Quest.LogError("[Quests] in quest {0}, a {1} node failed to retrieve entity#{2} !", new object[] { context.QuestDefinition.Name, base.GetType().ToString(), guid });
					continue;
                }
				nodeList.Add(node);
            }
			targetSystems = nodeList;
        }
		// Linear scan by reference that stops at the first match. numSystems counts only up to
		// that match, but it is consulted only when nothing matched, and then it is the full list
		// length.
		if (targetSystems != null)
        {
			bool foundSystem = false;
			int numSystems = 0;
			foreach (StarSystemNode targetSystem in targetSystems)
            {
				++numSystems;
				if (targetSystem == nodeEvent)
                {
					foundSystem = true;
					break;
                }
            }
			// An empty target list, for example when every GUID failed to resolve, gives
			// numSystems 0 and lets any decolonized system pass. Only a non-empty list that lacks
			// the event's node keeps the node Running.
			if (!foundSystem & numSystems > 0)
			{
				return QuestExecutionState.Running;
			}
        }
		if (this.OutputSystem != null
			&& this.OutputSystem.IsValid)
		{
			this.OutputSystem.OutputVariable.Object = nodeEvent;
		}

		return QuestExecutionState.Success;
	}
}

/// <summary>
/// Has no filters of its own: every event of this type that reaches Execute succeeds and exports
/// the gained node and colonized system.
/// </summary>
public class QuestExecutionTreeDecorator_SystemGainedFromInfluence : QuestExecutionTreeDecorator_EmpireEvent<EventSystemGainedFromInfluence>
{
	public QuestExecutionTreeDecorator_SystemGainedFromInfluence()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
		this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
	}

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputNode { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedStarSystem { get; set; }

    public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.OutputNode != null)
        {
			this.OutputNode = new QuestOutputArgument(OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
			if (!this.OutputNode.IsValid)
            {
				return false;
            }
        }
		if (this.OutputColonizedStarSystem != null)
        {
			this.OutputColonizedStarSystem = new QuestOutputArgument(OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
			if (!this.OutputColonizedStarSystem.IsValid)
            {
				return false;
            }
        }
		return true;
	}

	/// <summary>
	/// The event is not inspected, so each call returns Success. Both outputs are assigned straight
	/// from the event without null checks.
	/// </summary>
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventSystemGainedFromInfluence e)
	{
		if (this.OutputNode != null
			&& this.OutputNode.IsValid)
		{
			this.OutputNode.OutputVariable.Object = e.StarSystemNode;
		}
		if (this.OutputColonizedStarSystem != null
			&& this.OutputColonizedStarSystem.IsValid)
		{
			this.OutputColonizedStarSystem.OutputVariable.Object = e.ColonizedStarSystem;
		}
		return QuestExecutionState.Success;
	}
}

/// <summary>
/// Version 1 of the serialized form adds the ColonizedStarSystem output element.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_SystemLevelChanged : QuestExecutionTreeDecorator_EmpireEvent<EventColonizedStarSystemLevelChanged>
{
	public QuestExecutionTreeDecorator_SystemLevelChanged()
	{
	}

	/// <summary>
	/// TargetSystem is stored under "SystemName" and OutputSystem under "ColonizedSystem". When the
	/// provider reports a version below 1, the last element is not read, so
	/// OutputColonizedStarSystem stays null and is skipped by Initialize and Execute.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("SystemName", this.TargetSystem);
		this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
		this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedSystem", this.OutputSystem);

		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedStarSystem", this.OutputColonizedStarSystem);
		}
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
	[DefaultValue(null)]
	public QuestInputArgument TargetSystem { get; set;	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel")]
	[DefaultValue(null)]
	public QuestInputArgument MinimumLevel { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem { get; set;	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem { get; set;	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetSystem != null)
		{
			this.TargetSystem = new QuestInputArgument(TargetSystem.VarName, context.RetrieveQuestVariableByName(this.TargetSystem.VarName));
			if (!this.TargetSystem.IsValid)
			{
				return false;
			}
		}
		if (this.MinimumLevel != null)
		{
			this.MinimumLevel = new QuestInputArgument(MinimumLevel.VarName, context.RetrieveQuestVariableByName(this.MinimumLevel.VarName));
			if (!this.MinimumLevel.IsValid)
			{
				return false;
			}
		}
		if (this.OutputSystem != null)
		{
			this.OutputSystem = new QuestOutputArgument(OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
			if (!this.OutputSystem.IsValid)
			{
				return false;
			}
		}
		if (this.OutputColonizedStarSystem != null)
		{
			this.OutputColonizedStarSystem = new QuestOutputArgument(OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
			if (!this.OutputColonizedStarSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Filters on the target system and then on the minimum level. The first mismatch returns
	/// Running before any output is written.
	/// </summary>
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventColonizedStarSystemLevelChanged e)
	{
		ColonizedStarSystem starSystemEvent = e.ColonizedStarSystem;
		Game.AssertNotNull(starSystemEvent);


		if (this.TargetSystem != null)
		{
			StarSystemNode targetSystem = null;
			if (!this.TargetSystem.TryGetValue<StarSystemNode>(out targetSystem))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// Compares the event system's node with the target by reference, so the TargetSystem
			// variable must hold a StarSystemNode, not the colonized system.
			if (starSystemEvent.Node != targetSystem)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.MinimumLevel != null)
		{
			int minimumLevel = 0;
			if (!this.MinimumLevel.TryGetValue<int>(out minimumLevel))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			// Uses the level carried by the event, with an inclusive bound: with a minimum of 2, a
			// change to level 2 passes and a change to level 1 keeps Running.
			if (e.Level < minimumLevel)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.OutputSystem != null 
			&& this.OutputSystem.IsValid
		)
		{
			// OutputSystem receives the StarSystemNode, while OutputColonizedStarSystem below
			// receives the colonized system itself.
			this.OutputSystem.OutputVariable.Object = starSystemEvent.Node;
		}
		if (this.OutputColonizedStarSystem != null
			&& this.OutputColonizedStarSystem.IsValid
		)
		{
			OutputColonizedStarSystem.OutputVariable.Object = starSystemEvent;
		}
		return QuestExecutionState.Success;
	}
}

/// <summary>
/// Succeeds when an unlocked technology matches optional name, category, subcategory and stage
/// filters. It writes no outputs, and version 1 adds the stage input.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_TechnologyUnlocked : QuestExecutionTreeDecorator_EmpireEvent<EventTechnologyUnlocked>
{
	public QuestExecutionTreeDecorator_TechnologyUnlocked()
	{
	}

	/// <summary>
	/// Below version 1 the stage element is not read, so TechnologyStage stays null and the stage
	/// filter is off.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TechnologyName = serializer.SerializeElement<QuestInputArgument>("TechnologyName", this.TechnologyName);
		this.TechnologyCategory = serializer.SerializeElement<QuestInputArgument>("TechnologyCategory", this.TechnologyCategory);
		this.TechnologySubCategory = serializer.SerializeElement<QuestInputArgument>("TechnologySubCategory", this.TechnologySubCategory);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.TechnologyStage = serializer.SerializeElement<QuestInputArgument>("TechnologyStage", this.TechnologyStage);
		}
	}
   
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TechnologyName")]
	[DefaultValue(null)]
	public QuestInputArgument TechnologyName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TechnologyCategory")]
	[DefaultValue(null)]
	public QuestInputArgument TechnologyCategory { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TechnologySubCategory")]
	[DefaultValue(null)]
	public QuestInputArgument TechnologySubCategory { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TechnologyStage")]
	[DefaultValue(null)]
	public QuestInputArgument TechnologyStage { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TechnologyName != null)
		{
			this.TechnologyName = new QuestInputArgument(TechnologyName.VarName, context.RetrieveQuestVariableByName(this.TechnologyName.VarName));
			if (!this.TechnologyName.IsValid)
			{
				return false;
			}
		}
		if (this.TechnologyCategory != null)
		{
			this.TechnologyCategory = new QuestInputArgument(TechnologyCategory.VarName, context.RetrieveQuestVariableByName(this.TechnologyCategory.VarName));
			if (!this.TechnologyCategory.IsValid)
			{
				return false;
			}
		}
		if (this.TechnologySubCategory != null)
		{
			this.TechnologySubCategory = new QuestInputArgument(TechnologySubCategory.VarName, context.RetrieveQuestVariableByName(this.TechnologySubCategory.VarName));
			if (!this.TechnologySubCategory.IsValid)
			{
				return false;
			}
		}
		if (this.TechnologyStage != null)
		{
			this.TechnologyStage = new QuestInputArgument(TechnologyStage.VarName, context.RetrieveQuestVariableByName(this.TechnologyStage.VarName));
			if (!this.TechnologyStage.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks run in order: name, category, subcategory, stage. Any mismatch returns Running, and
	/// Success means every configured filter matched.
	/// </summary>
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTechnologyUnlocked e)
    {
		TechnologyDefinition technologyEvent = e.TechnologyDefinition;
		Game.AssertNotNull(technologyEvent);
		if (this.TechnologyName != null)
        {
			string technologyName = null;
			if (!TechnologyName.TryGetValue<string>(out technologyName))
            {
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid technology name!", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			if (!technologyEvent.Name.Equals(technologyName))	
            {
				return QuestExecutionState.Running;
			}
        }
		if (this.TechnologyCategory != null)
        {
			// A technology with no category never matches a category filter. Testing this first
			// also keeps Equals from being called on a missing category.
			if (Cyrotor.StaticString.IsNullOrEmpty(technologyEvent.Category))
			{
				return QuestExecutionState.Running;
			}
			string techCategory = null;
			if (!TechnologyCategory.TryGetValue<string>(out techCategory))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid technology category!", new object[] { context.QuestDefinition.Name , base.GetType().ToString()});
			}
			if (!technologyEvent.Category.Equals(techCategory))
            {
				return QuestExecutionState.Running;
            }
        }
		if (this.TechnologySubCategory != null)
        {
			// The subcategory filter compares against QuestRelatedSubCategory, and a technology
			// with an empty or missing value never matches.
			if (string.IsNullOrEmpty(technologyEvent.QuestRelatedSubCategory))
            {
				return QuestExecutionState.Running;
            }
			string techSubCategory = null;
			if (!TechnologySubCategory.TryGetValue<string>(out techSubCategory))
            {
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid technology subcategory!", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
			}
			if (!technologyEvent.QuestRelatedSubCategory.Equals(techSubCategory))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TechnologyStage != null)
        {
			int techStage;
			// The stage may be stored as an int or a float, and a float is truncated toward zero,
			// so 2.0 and 2.9 both select stage 2. Only when neither type can be read is the event
			// rejected outright, unlike the string filters, which just log.
			if (!TechnologyStage.TryGetValue<int>(out techStage))
            {
				float floatTechStage;
				if (!TechnologyStage.TryGetValue<float>(out floatTechStage))
				{
					Game.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TechnologyStage!", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
					return QuestExecutionState.Running;
				}
				techStage = (int)floatTechStage;
			}

			// A technology without a stage never matches a stage filter; otherwise its stage
			// number must equal the requested stage exactly.
			if (technologyEvent.TechnologyStage == null || technologyEvent.TechnologyStage.StageNumber != techStage)
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
    }
}
