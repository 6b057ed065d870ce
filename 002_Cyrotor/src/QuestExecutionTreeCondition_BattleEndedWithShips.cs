/*
 * Condition node, evaluated on a battle-ended event, that counts the ships in the event empire's
 * encounter group that match an optional hull name and an optional module name, and succeeds when
 * the count reaches a minimum. All three arguments are optional: Initialize rebinds only the ones
 * present to quest variables by name, and Execute reads each one with TryGetValue, falling back to
 * a minimum of one ship and to no hull or module filter. CheckShipData applies both filters to a
 * single ship.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using Cyrotor;

public class QuestExecutionTreeCondition_BattleEndedWithShips : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount"), DefaultValue(null)]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName"), DefaultValue(null)]
    public QuestInputArgument HullName { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName"), DefaultValue(null)]
    public QuestInputArgument ModuleName { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.HullName = serializer.SerializeElement<QuestInputArgument>("HullName", this.HullName);
        this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Each optional argument is checked only when present; a present argument whose variable
        // lookup is invalid fails initialization for the whole node.
        if (this.HullName != null)
        {
            this.HullName = new QuestInputArgument(this.HullName.VarName, context.RetrieveQuestVariableByName(this.HullName.VarName));
            if (!this.HullName.IsValid)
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
        if (this.MinimumAmount != null)
        {
            this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
            if (!this.MinimumAmount.IsValid)
            {
                return false;
            }
        }
        return true;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        // Only an EventBattleEnded carries the encounter this node inspects; any other event, or
        // none, is logged and treated as Failure.
        EventBattleEnded eventBattleEnded = e as EventBattleEnded;
        if (eventBattleEnded == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node is not linked to a Decorator_BattleEnded. It should be.", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
            return QuestExecutionState.Failure;
        }
        Empire empire = eventBattleEnded.Empire as Empire;
        Encounter encounter = eventBattleEnded.Encounter;
        // The group that gets counted is the one holding the contender of the event's empire,
        // looked up by that empire's Index.
        EncounterContender contender = encounter.GetContenderByEmpireIndex(eventBattleEnded.Empire.Index);
        EncounterGroup encounterGroup = contender.Group;
        int minimumAmount;
        if (this.MinimumAmount != null)
        {
            if (!this.MinimumAmount.TryGetValue<int>(out minimumAmount))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
            }
        }
        else
        {
            // Without a MinimumAmount argument, one matching ship is enough.
            minimumAmount = 1;
        }
        if (empire != null)
        {
            // Both filters start empty, which CheckShipData treats as no filter; an argument whose
            // value cannot be read as a string is logged and leaves its filter empty, so that
            // filter then matches every ship.
            StaticString hullNameAccumulator = StaticString.Empty;
            StaticString moduleNameAccumulator = StaticString.Empty;
            if (this.HullName != null)
            {
                string hullName;
                if (!this.HullName.TryGetValue<string>(out hullName))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hull name !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
                }
                else
                {
                    hullNameAccumulator = (StaticString)hullName;
                }
            }
            if (this.ModuleName != null)
            {
                string moduleName;
                if (!this.ModuleName.TryGetValue<string>(out moduleName))
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
					{
						context.QuestDefinition.Name,
						base.GetType().ToString()
					});
                }
                else
                {
                    moduleNameAccumulator = (StaticString)moduleName;
                }
            }
            int amount = 0;
            // Simple encounters are counted from the group's initial ship setups, other encounters
            // from its encounter ships; both kinds are passed to CheckShipData as
            // IEncounterShipRequestedData.
            if (eventBattleEnded.Encounter.IsSimpleEncounter)
            {
                List<EncounterShipSetup> initialSetupShipSetups = encounterGroup.GetInitialSetupShipSetups();
                for (int i = 0; i < initialSetupShipSetups.Count; i++)
                {
                    if (this.CheckShipData(initialSetupShipSetups[i], hullNameAccumulator, moduleNameAccumulator))
                    {
                        amount++;
                    }
                }
            }
            else
            {
                IEnumerable<EncounterShip> encounterShips = encounterGroup.GetEncounterShips();
                foreach (EncounterShip shipData in encounterShips)
                {
                    if (this.CheckShipData(shipData, hullNameAccumulator, moduleNameAccumulator))
                    {
                        amount++;
                    }
                }
            }
            // For example, with only HullName set to H and three ships in the group, two of them
            // on hull H, amount ends at 2, which meets the default minimum of 1 and yields
            // Success.
            if (amount >= minimumAmount)
            {
                return QuestExecutionState.Success;
            }
        }
        // A failed Empire cast or a count below the minimum ends in Failure.
        return QuestExecutionState.Failure;
    }

    /// <summary>
    /// Returns true when the ship passes every non-empty filter. The hull filter needs a design
    /// whose hull name equals it, and the module filter needs a design with at least one slot whose
    /// module definition has that name. A ship without a design fails any non-empty filter but
    /// passes when both filters are empty.
    /// </summary>
    private bool CheckShipData(IEncounterShipRequestedData shipData, StaticString hullName, StaticString moduleName)
    {
        if (!StaticString.IsNullOrEmpty(hullName))
        {
            if (shipData.ShipDesign == null)
            {
                return false;
            }
            if (!shipData.ShipDesign.Hull.Name.Equals(hullName))
            {
                return false;
            }
        }
        if (!StaticString.IsNullOrEmpty(moduleName))
        {
            if (shipData.ShipDesign == null)
            {
                return false;
            }
            bool found = false;
            // Slots with no module definition are skipped, and the scan stops at the first
            // matching module.
            for (int i = 0; i < shipData.ShipDesign.Layout.Slots.Count; i++)
            {
                Slot slot = shipData.ShipDesign.Layout.Slots[i];
                if (slot.ModuleDefinition != null)
                {
                    if (slot.ModuleDefinition.Name.Equals(moduleName))
                    {
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                return false;
            }
        }
        return true;
    }
}
