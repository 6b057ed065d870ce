/*
 * A quest condition that succeeds when at least a given number of one empire's fleets, docked at
 * any of a set of nodes, meet fleet-level property minima. It can also publish the matching fleets
 * to an output quest variable. Initialize rebinds the optional inputs and the output first, then
 * the required Nodes and Empire, and aborts on any argument that fails to bind. Execute reads the
 * bound values and collects the qualifying fleets into a new list. It succeeds if the list is long
 * enough, and only then writes the list to the output.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_FleetStatsOnNode : QuestExecutionTreeCondition
{
  public QuestExecutionTreeCondition_FleetStatsOnNode() : base()
  {
  }

  public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
  }

  public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    // Nodes holds a collection of game nodes rather than a single node; Execute reads it with
    // TryGetEnumerableValue.
    this.Nodes = serializer.SerializeElement<QuestInputArgument>("Nodes", this.Nodes);
    this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
    this.MinimumManpowerAmount = serializer.SerializeElement<QuestInputArgument>("MinimumManpowerAmount", this.MinimumManpowerAmount);
    this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
    this.MinimumMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumMilitaryPower", this.MinimumMilitaryPower);
    this.MinimumOffensiveMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumOffensiveMilitaryPower", this.MinimumOffensiveMilitaryPower);
    this.MinimumDefensiveMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumDefensiveMilitaryPower", this.MinimumDefensiveMilitaryPower);
    this.OutputFleets = serializer.SerializeElement<QuestOutputArgument>("OutputFleets", this.OutputFleets);
  }

  [System.Xml.Serialization.XmlElement(ElementName = "Input_Nodes", Type = typeof(QuestInputArgument))]
  public QuestInputArgument Nodes
  {
    get;
    set;
  }

  [System.Xml.Serialization.XmlElement(ElementName = "Input_Empire", Type = typeof(QuestInputArgument))]
  public QuestInputArgument Empire
  {
    get;
    set;
  }

  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumMilitaryPower", Type = typeof(QuestInputArgument))]
  [DefaultValue(null)]
  public QuestInputArgument MinimumMilitaryPower
  {
    get;
    set;
  }

  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumOffensiveMilitaryPower", Type = typeof(QuestInputArgument))]
  [DefaultValue(null)]
  public QuestInputArgument MinimumOffensiveMilitaryPower
  {
    get;
    set;
  }

  [DefaultValue(null)]
  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumDefensiveMilitaryPower", Type = typeof(QuestInputArgument))]
  public QuestInputArgument MinimumDefensiveMilitaryPower
  {
    get;
    set;
  }

  [DefaultValue(null)]
  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumManpowerAmount", Type = typeof(QuestInputArgument))]
  public QuestInputArgument MinimumManpowerAmount
  {
    get;
    set;
  }

  /// <summary>
  /// When MinimumAmount is absent, one qualifying fleet is enough.
  /// </summary>
  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumAmount", Type = typeof(QuestInputArgument))]
  public QuestInputArgument MinimumAmount
  {
    get;
    set;
  }

  /// <summary>
  /// OutputFleets is an optional output. When it is bound, a successful Execute stores the list of
  /// qualifying fleets in its variable.
  /// </summary>
  [DefaultValue(null)]
  [System.Xml.Serialization.XmlElement(ElementName = "Output_Fleets", Type = typeof(QuestOutputArgument))]
  public QuestOutputArgument OutputFleets
  {
    get;
    set;
  }

  /// <summary>
  /// Every optional argument that is present must bind, or initialization fails. Nodes and Empire
  /// are rebound last, without a null check, and decide the result.
  /// </summary>
  public override bool Initialize(IQuestInitializationContext context)
  {
    if (!base.Initialize(context))
    {
      return false;
    }
    if (this.MinimumMilitaryPower != null)
    {
      this.MinimumMilitaryPower = new QuestInputArgument(this.MinimumMilitaryPower.VarName, context.RetrieveQuestVariableByName(this.MinimumMilitaryPower.VarName));
      if (!this.MinimumMilitaryPower.IsValid)
      {
        return false;
      }
    }
    if (this.MinimumOffensiveMilitaryPower != null)
    {
      this.MinimumOffensiveMilitaryPower = new QuestInputArgument(this.MinimumOffensiveMilitaryPower.VarName, context.RetrieveQuestVariableByName(this.MinimumOffensiveMilitaryPower.VarName));
      if (!this.MinimumOffensiveMilitaryPower.IsValid)
      {
        return false;
      }
    }
    if (this.MinimumDefensiveMilitaryPower != null)
    {
      this.MinimumDefensiveMilitaryPower = new QuestInputArgument(this.MinimumDefensiveMilitaryPower.VarName, context.RetrieveQuestVariableByName(this.MinimumDefensiveMilitaryPower.VarName));
      if (!this.MinimumDefensiveMilitaryPower.IsValid)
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
    if (this.MinimumAmount != null)
    {
      this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
      if (!this.MinimumAmount.IsValid)
      {
        return false;
      }
    }
    if (this.OutputFleets != null)
    {
      // The output is rebound to the quest variable of the same name. Execute later assigns to
      // that variable's Object.
      this.OutputFleets = new QuestOutputArgument(this.OutputFleets.VarName, context.RetrieveQuestVariableByName(this.OutputFleets.VarName));
      if (!this.OutputFleets.IsValid)
      {
        return false;
      }
    }
    this.Nodes = new QuestInputArgument(this.Nodes.VarName, context.RetrieveQuestVariableByName(this.Nodes.VarName));
    this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
    return this.Nodes.IsValid && this.Empire.IsValid;
  }

  public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
  {
    Empire empire = null;
    IEnumerable<GameNode> nodes = null;
    int minimumManpower = 0;
    int minimumMilitaryPower = 0;
    int minimumOffensiveMilitaryPower = 0;
    int minimumDefensiveMilitaryPower = 0;
    // The default of 1 means one qualifying fleet satisfies the condition. An explicit 0 makes it
    // succeed even when no fleet qualifies, and in that case the output receives an empty list.
    int minimumAmount = 1;
    // Only a missing empire or an unreadable node collection fails outright. Optional values that
    // cannot be read are logged and keep their defaults.
    if (!this.Empire.TryGetValue(out empire))
    {
      Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[]
      {
        context.QuestDefinition.Name,
        base.GetType().ToString()
      });
      return QuestExecutionState.Failure;
    }
    if (!this.Nodes.TryGetEnumerableValue(out nodes))
    {
      Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Nodes !", new object[]
      {
        context.QuestDefinition.Name,
        base.GetType().ToString()
      });
      return QuestExecutionState.Failure;
    }
    // If the manpower minimum cannot be read, it stays 0, which lets any fleet whose value is 0 or
    // more pass this check.
    if (this.MinimumManpowerAmount != null)
    {
      int value = 0;
      if (!this.MinimumManpowerAmount.TryGetValue(out value))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumManpowerAmount !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        minimumManpower = value;
      }
    }
    if (this.MinimumMilitaryPower != null)
    {
      int militaryPowerValue = 0;
      if (!this.MinimumMilitaryPower.TryGetValue(out militaryPowerValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumMilitaryPower !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        minimumMilitaryPower = militaryPowerValue;
      }
    }
    if (this.MinimumOffensiveMilitaryPower != null)
    {
      int offensiveMilitaryPowerValue = 0;
      if (!this.MinimumOffensiveMilitaryPower.TryGetValue(out offensiveMilitaryPowerValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumOffensiveMilitaryPower !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        minimumOffensiveMilitaryPower = offensiveMilitaryPowerValue;
      }
    }
    if (this.MinimumDefensiveMilitaryPower != null)
    {
      int defensiveMilitaryPowerValue = 0;
      if (!this.MinimumDefensiveMilitaryPower.TryGetValue(out defensiveMilitaryPowerValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumDefensiveMilitaryPower !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        minimumDefensiveMilitaryPower = defensiveMilitaryPowerValue;
      }
    }
    // If the amount cannot be read, it keeps the default of 1 rather than failing the condition.
    if (this.MinimumAmount != null)
    {
      int amountValue = 0;
      if (!this.MinimumAmount.TryGetValue(out amountValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumAmount !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        minimumAmount = amountValue;
      }
    }
    // A new list is built on every call, so each success hands the output variable a fresh list
    // and does not add to an earlier one.
    List<Fleet> fleets = new List<Fleet>();
    // Nodes are not deduplicated. If the same node appears twice in the input, its qualifying
    // fleets are added and counted twice.
    foreach (GameNode node in nodes)
    {
      for (int i = 0; i < node.DockedEntities.Count; i++)
      {
        Fleet fleet = node.DockedEntities[i];
        // Fleets of other empires are ignored. Own fleets are kept only if they meet every
        // minimum, and a value equal to the minimum passes.
        if (fleet.Empire == empire)
        {
          // These checks read each property on the fleet itself. Manpower comes from the Fleet
          // property set and the three military powers from the Garrison property set; individual
          // ships are not inspected.
          if (fleet.GetPropertyValue(SimulationProperties.Fleet.ShipManpowerStock) < minimumManpower)
          {
            continue;
          }
          if (fleet.GetPropertyValue(SimulationProperties.Garrison.MilitaryPower) < minimumMilitaryPower)
          {
            continue;
          }
          if (fleet.GetPropertyValue(SimulationProperties.Garrison.OffensiveMilitaryPower) < minimumOffensiveMilitaryPower)
          {
            continue;
          }
          if (fleet.GetPropertyValue(SimulationProperties.Garrison.DefensiveMilitaryPower) < minimumDefensiveMilitaryPower)
          {
            continue;
          }
          fleets.Add(fleet);
        }
      }
    }
    // Example: with a minimum of 2 and only one qualifying fleet, the condition fails and the
    // output variable is left untouched.
    if (fleets.Count < minimumAmount)
    {
      return QuestExecutionState.Failure;
    }
    // The output is written only after the count check passes, and only when an output argument is
    // bound and valid.
    if (this.OutputFleets != null && this.OutputFleets.IsValid)
    {
      this.OutputFleets.OutputVariable.Object = fleets;
    }
    return QuestExecutionState.Success;
  }
}
