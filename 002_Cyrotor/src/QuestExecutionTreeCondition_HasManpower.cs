/*
 * Tests manpower stock against a minimum and an optional maximum, both inclusive. The Location
 * input is tried in turn as an empire, a set of colonized star systems, and a set of ships. An
 * empire is judged by its single stock. A set counts how many of its members fall inside the
 * bounds and needs at least MinimumNumberOfValidLocations of them, which defaults to 1. Initialize
 * must run first so the inputs hold their resolved values; Execute then returns Success or Failure
 * and logs badly typed inputs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeCondition_HasManpower : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
    public QuestInputArgument Location { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumAmount"), DefaultValue(null)]
    public QuestInputArgument MaximumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumNumberOfValidLocations"), DefaultValue(null)]
    public QuestInputArgument MinimumNumberOfValidLocations { get; set; }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Location = serializer.SerializeElement<QuestInputArgument>("Location", this.Location);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
        this.MinimumNumberOfValidLocations = serializer.SerializeElement<QuestInputArgument>("MinimumNumberOfValidLocations", this.MinimumNumberOfValidLocations);
    }

    /// <summary>
    /// The two optional inputs are rebound and checked first, and each causes an early failure.
    /// Location and MinimumAmount are always rebound, so both must be present, and their validity
    /// is checked only at the end.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        this.Location = new QuestInputArgument(this.Location.VarName, context.RetrieveQuestVariableByName(this.Location.VarName));
        this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
        if (this.MaximumAmount != null)
        {
            this.MaximumAmount = new QuestInputArgument(this.MaximumAmount.VarName, context.RetrieveQuestVariableByName(this.MaximumAmount.VarName));
            if (!this.MaximumAmount.IsValid)
            {
                return false;
            }
        }
        if (this.MinimumNumberOfValidLocations != null)
        {
            this.MinimumNumberOfValidLocations = new QuestInputArgument(this.MinimumNumberOfValidLocations.VarName, context.RetrieveQuestVariableByName(this.MinimumNumberOfValidLocations.VarName));
            if (!this.MinimumNumberOfValidLocations.IsValid)
            {
                return false;
            }
        }

        return (this.Location.IsValid && this.MinimumAmount.IsValid);
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        Empire empire = null;
        int minimumAmount = -1;
        int maximumAmount = -1;
        // Without the optional input, a single location inside the bounds is enough for a
        // collection.
        int minimumValidLocations = 1;

        IEnumerable<ColonizedStarSystem> starSystems = null;
        IEnumerable<Ship> ships = null;

        if (!this.MinimumAmount.TryGetValue<int>(out minimumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        // Without MaximumAmount there is no upper bound. maximumAmount is only compared when MaximumAmount
        // is set.
        if (this.MaximumAmount != null && !this.MaximumAmount.TryGetValue<int>(out maximumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumAmount !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        if (this.MinimumNumberOfValidLocations != null)
        {
            int tempValue;
            if (!this.MinimumNumberOfValidLocations.TryGetValue<int>(out tempValue))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumNumberOfValidLocations !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                return QuestExecutionState.Failure;
            }
            minimumValidLocations = tempValue;
        }

        // The empire case takes priority. MinimumNumberOfValidLocations is not used here, since
        // there is only one stock to test.
        if (this.Location.TryGetValue<Empire>(out empire))
        {
            float empireManpowerStock = empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
            if (empireManpowerStock >= minimumAmount)
            {
                if (this.MaximumAmount == null || empireManpowerStock <= maximumAmount)
                {
                    return QuestExecutionState.Success;
                }
            }
        }
        else if (this.Location.TryGetEnumerableValue<ColonizedStarSystem>(out starSystems))
        {
            // Each system whose stock lies in the inclusive range adds one. For example, with
            // minimum 10, maximum 50 and systems at 5, 20 and 60, only one system counts. With the
            // default requirement of 1, that gives Success.
            int validLocations = 0;
            foreach (ColonizedStarSystem starSystem in starSystems)
            {
                float manpowerStock = starSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
                if (manpowerStock >= minimumAmount)
                {
                    if (this.MaximumAmount == null || manpowerStock <= maximumAmount)
                    {
                        validLocations++;
                    }
                }
            }
            if (validLocations >= minimumValidLocations)
            {
                return QuestExecutionState.Success;
            }
        }
        else if (this.Location.TryGetEnumerableValue<Ship>(out ships))
        {
            // Same counting as the star system branch, but it reads each ship's own manpower stock
            // property.
            int validLocations = 0;
            foreach (Ship ship in ships)
            {
                float manpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
                if (manpowerStock >= minimumAmount)
                {
                    if (this.MaximumAmount == null || manpowerStock <= maximumAmount)
                    {
                        validLocations++;
                    }
                }
            }
            if (validLocations >= minimumValidLocations)
            {
                return QuestExecutionState.Success;
            }
        }
        else
        {
            // Reached when Location resolves to none of the three supported types; the node then
            // returns Failure.
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Location !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
        }

        return QuestExecutionState.Failure;
    }
}
