/*
 * Checks that every ship with a design in a set of fleets meets all configured requirements. These
 * are a module of a given category, a module of a given name, a design role, and a minimum
 * manpower stock. Fleets come from GUIDs resolved through the game entity repository when that
 * input is present and readable, and otherwise from a fleet list. Initialize binds the optional
 * inputs before Execute. In Execute, unreadable requirement values are logged and the requirement
 * is left empty, which disables it. The first ship that misses any requirement fails the node, and
 * having no fleets or ships gives Success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

public class QuestExecutionTreeCondition_FleetShipStats : QuestExecutionTreeCondition
{
    public QuestExecutionTreeCondition_FleetShipStats()
    {
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleets")]
    [DefaultValue(null)]
    public QuestInputArgument Fleets { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUIDs")]
    [DefaultValue(null)]
    public QuestInputArgument FleetGUIDs { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleType")]
    [DefaultValue(null)]
    public QuestInputArgument ModuleType { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
    [DefaultValue(null)]
    public QuestInputArgument ModuleName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RoleName")]
    [DefaultValue(null)]
    public QuestInputArgument RoleName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumManpowerAmount")]
    [DefaultValue(null)]
    public QuestInputArgument MinimumManpowerAmount { get; set; }
    /// <summary>
    /// All six inputs are optional. Each present one is rebound to its quest variable, and any
    /// failed binding returns false.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.ModuleType != null)
        {
            this.ModuleType = new QuestInputArgument(this.ModuleType.VarName, context.RetrieveQuestVariableByName(this.ModuleType.VarName));
            if (!this.ModuleType.IsValid)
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
        if (this.RoleName != null)
        {
            this.RoleName = new QuestInputArgument(this.RoleName.VarName, context.RetrieveQuestVariableByName(this.RoleName.VarName));
            if (!this.RoleName.IsValid)
            {
                return false;
            }
        }
        if (this.MinimumManpowerAmount != null)
        {
            this.MinimumManpowerAmount = new QuestInputArgument(this.MinimumManpowerAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumManpowerAmount.VarName));
            if (!this.MinimumManpowerAmount.IsValid)
            {
                return false;
            }
        }
        if (this.Fleets != null)
        {
            this.Fleets = new QuestInputArgument(this.Fleets.VarName, context.RetrieveQuestVariableByName(this.Fleets.VarName));
            if (!this.Fleets.IsValid)
            {
                return false;
            }
        }
        if (this.FleetGUIDs != null)
        {
            this.FleetGUIDs = new QuestInputArgument(this.FleetGUIDs.VarName, context.RetrieveQuestVariableByName(this.FleetGUIDs.VarName));
            if (!this.FleetGUIDs.IsValid)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Adds no attributes of its own and only defers to the base class.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// Each result is assigned back, so the same calls both write and read the six optional
    /// arguments, including null ones.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Fleets = serializer.SerializeElement<QuestInputArgument>("Fleets", this.Fleets);
        this.FleetGUIDs = serializer.SerializeElement<QuestInputArgument>("FleetGUIDs", this.FleetGUIDs);
        this.ModuleType = serializer.SerializeElement<QuestInputArgument>("ModuleType", this.ModuleType);
        this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
        this.RoleName = serializer.SerializeElement<QuestInputArgument>("RoleName", this.RoleName);
        this.MinimumManpowerAmount = serializer.SerializeElement<QuestInputArgument>("MinimumManpowerAmount", this.MinimumManpowerAmount);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        StaticString moduleType = StaticString.Empty;
        StaticString moduleName = StaticString.Empty;
        StaticString roleName = StaticString.Empty;
        IEnumerable<Fleet> fleets = null;
        IEnumerable<ulong> fleetGUIDs = null;
        int minimumManpowerAmount = 0;
        // GUIDs take priority over the fleet list. If FleetGUIDs exists but cannot be read as
        // ulongs, control falls through to the Fleets branch instead of failing.
        if (this.FleetGUIDs != null && this.FleetGUIDs.TryGetEnumerableValue<ulong>(out fleetGUIDs))
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            List<Fleet> results = new List<Fleet>();
            // A GUID that does not resolve to a Fleet only produces a warning and is skipped. For
            // example, with three GUIDs of which one is missing, the checks run over the two
            // fleets that were found.
            foreach (ulong guid in fleetGUIDs)
            {
                Fleet fleet;
                if (gameEntityRepositoryService.TryGetValue<Fleet>((GameEntityGUID)guid, out fleet))
                {
                    results.Add(fleet);
                }
                else
                {
                    Quest.LogWarning("[Quests] in quest {0}, a {1} node has an invalid fleet GUID (#{2}) : fleet not found in repository.", new object[]
                    {
                        context.QuestDefinition.Name,
                        base.GetType().ToString(),
                        guid
                    });
                }
            }
            fleets = results;
        }
        else if (this.Fleets != null && !this.Fleets.TryGetEnumerableValue<Fleet>(out fleets))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Fleets !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString()
            });
            return QuestExecutionState.Failure;
        }
        // On an unreadable value, the error is logged and execution continues with
        // StaticString.Empty, so that requirement is not applied. The module name, role name and
        // manpower blocks below follow the same pattern.
        if (this.ModuleType != null)
        {
            string typeValue = null;
            if (!this.ModuleType.TryGetValue<string>(out typeValue))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module type !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
            }
            else
            {
                moduleType = (StaticString)typeValue;
            }
        }
        if (this.ModuleName != null)
        {
            string nameValue = null;
            if (!this.ModuleName.TryGetValue<string>(out nameValue))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
            }
            else
            {
                moduleName = (StaticString)nameValue;
            }
        }
        if (this.RoleName != null)
        {
            string roleValue = null;
            if (!this.RoleName.TryGetValue<string>(out roleValue))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid role name !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
            }
            else
            {
                roleName = (StaticString)roleValue;
            }
        }
        // An unreadable or absent minimum leaves minimumManpowerAmount at 0.
        if (this.MinimumManpowerAmount != null)
        {
            int amountValue = 0;
            if (!this.MinimumManpowerAmount.TryGetValue<int>(out amountValue))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumManpowerAmount !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
            }
            else
            {
                minimumManpowerAmount = amountValue;
            }
        }
        // A null fleet sequence, which comes from having no fleet input at all, becomes an empty
        // list. The loop then finds nothing to reject, and the node succeeds.
        using (IEnumerator<Fleet> enumerator = (fleets ?? new List<Fleet>()).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                // Each fleet is handled as a Garrison so its ShipsIncludingHero can be walked.
                // Ships without a design are ignored by every check.
                Garrison garrison = enumerator.Current;
                foreach (Ship ship in garrison.ShipsIncludingHero)
                {
                    if (ship.ShipDesign == null)
                    {
                        continue;
                    }
                    // Any single ship that lacks the module category fails the whole node.
                    // Requirements therefore have to hold for every ship with a design, not just
                    // one of them.
                    if (!StaticString.IsNullOrEmpty(moduleType) && ship.GetModuleByCategoryName(moduleType) == null)
                    {
                        return QuestExecutionState.Failure;
                    }
                    if (!StaticString.IsNullOrEmpty(moduleName) && ship.GetModuleByName(moduleName) == null)
                    {
                        return QuestExecutionState.Failure;
                    }
                    // The role is read from the ship's design, which the null check above
                    // guarantees is present.
                    if (!StaticString.IsNullOrEmpty(roleName) && !ship.ShipDesign.Role.Name.Equals(roleName))
                    {
                        return QuestExecutionState.Failure;
                    }
                    // This check always runs for ships with a design. With no minimum it compares
                    // against 0, and with a minimum of 100, a ship holding 80 manpower fails the
                    // node.
                    if (ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock) < minimumManpowerAmount)
                    {
                        return QuestExecutionState.Failure;
                    }
                }
            }
        }
        return QuestExecutionState.Success;
    }
}
