/*
 * A quest condition that succeeds when enough ships belonging to one empire, docked at one game
 * node, pass a set of optional filters. Initialize rebinds each configured input argument to the
 * quest variable of the same name, and stops at the first one that does not bind. Execute then
 * reads the bound values and walks every fleet of that empire docked at the node. It counts the
 * ships that pass every active filter and compares that count with a threshold. Initialize must
 * run before Execute, because Execute only reads the rebound arguments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Version 1 adds the two military power elements; SerializeElements checks this number before
/// reading or writing them.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeCondition_FleetShipStatsOnNode : QuestExecutionTreeCondition
{
  public QuestExecutionTreeCondition_FleetShipStatsOnNode() : base()
  {
  }

  public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
  }

  public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    // The result of each call is assigned back to its property, so one method handles both
    // directions and the property ends up with whatever the serializer returns for that element
    // name.
    base.SerializeElements(serializer, versionProvider);
    this.Node = serializer.SerializeElement<QuestInputArgument>("Node", this.Node);
    this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
    this.ModuleType = serializer.SerializeElement<QuestInputArgument>("ModuleType", this.ModuleType);
    this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
    this.RoleName = serializer.SerializeElement<QuestInputArgument>("RoleName", this.RoleName);
    this.MinimumManpowerAmount = serializer.SerializeElement<QuestInputArgument>("MinimumManpowerAmount", this.MinimumManpowerAmount);
    this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
    // Data stored at version 0 has no military power elements. This gate skips them, so those
    // properties keep their current value and Execute treats their minimum as zero.
    uint serializationVersionNumber = versionProvider.GetVersionNumber();
    if (serializationVersionNumber >= 1u)
    {
      this.MinimumMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumMilitaryPower", this.MinimumMilitaryPower);
      this.MinimumOffensiveMilitaryPower = serializer.SerializeElement<QuestInputArgument>("MinimumOffensiveMilitaryPower", this.MinimumOffensiveMilitaryPower);
    }
  }

  /// <summary>
  /// Node and Empire are required inputs. Initialize reads their VarName without a null check, so
  /// both must be set before it runs.
  /// </summary>
  [System.Xml.Serialization.XmlElement(ElementName = "Input_Node", Type = typeof(QuestInputArgument))]
  public QuestInputArgument Node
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

  [System.Xml.Serialization.XmlElement(ElementName = "Input_ModuleType", Type = typeof(QuestInputArgument))]
  [DefaultValue(null)]
  public QuestInputArgument ModuleType
  {
    get;
    set;
  }

  [System.Xml.Serialization.XmlElement(ElementName = "Input_ModuleName", Type = typeof(QuestInputArgument))]
  [DefaultValue(null)]
  public QuestInputArgument ModuleName
  {
    get;
    set;
  }

  [DefaultValue(null)]
  [System.Xml.Serialization.XmlElement(ElementName = "Input_RoleName", Type = typeof(QuestInputArgument))]
  public QuestInputArgument RoleName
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

  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumManpowerAmount", Type = typeof(QuestInputArgument))]
  [DefaultValue(null)]
  public QuestInputArgument MinimumManpowerAmount
  {
    get;
    set;
  }

  /// <summary>
  /// MinimumAmount has no DefaultValue attribute, but it is still optional: when it is null,
  /// Execute uses the number of the empire's fleets on the node as the threshold.
  /// </summary>
  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumAmount", Type = typeof(QuestInputArgument))]
  public QuestInputArgument MinimumAmount
  {
    get;
    set;
  }

  /// <summary>
  /// Each optional argument is rebound only if it is present, and any one that fails to bind makes
  /// initialization fail. The two required arguments are rebound last, and they decide the result.
  /// </summary>
  public override bool Initialize(IQuestInitializationContext context)
  {
    if (!base.Initialize(context))
    {
      return false;
    }
    if (this.ModuleType != null)
    {
      // The argument is replaced by a new one built from the same variable name and the variable
      // the context resolves for that name. The XML-loaded object only supplies the name.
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
    // This runs only after every optional argument has bound, so a failure in any of them returns
    // before Node and Empire are touched.
    this.Node = new QuestInputArgument(this.Node.VarName, context.RetrieveQuestVariableByName(this.Node.VarName));
    this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
    return this.Node.IsValid && this.Empire.IsValid;
  }

  /// <summary>
  /// Only a missing empire or node is fatal. Optional inputs that cannot be read are logged and
  /// left at their neutral defaults, and a neutral default disables that filter instead of failing
  /// the condition.
  /// </summary>
  public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
  {
    StaticString moduleCategory = StaticString.Empty;
    StaticString moduleName = StaticString.Empty;
    StaticString roleName = StaticString.Empty;
    Empire empire = null;
    GameNode gameNode = null;
    int minimumManpower = 0;
    int minimumMilitaryPower = 0;
    int minimumOffensiveMilitaryPower = 0;
    // Here -1 means that no amount was supplied. After the fleet loop it is replaced by the fleet
    // count.
    int minimumAmount = -1;
    if (!this.Empire.TryGetValue(out empire))
    {
      Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", new object[]
      {
        context.QuestDefinition.Name,
        base.GetType().ToString()
      });
      return QuestExecutionState.Failure;
    }
    if (!this.Node.TryGetValue(out gameNode))
    {
      Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Node !", new object[]
      {
        context.QuestDefinition.Name,
        base.GetType().ToString()
      });
      return QuestExecutionState.Failure;
    }
    // If the module type cannot be read as a string, moduleCategory stays empty and the
    // module-category filter below is skipped. The error is logged, but execution continues.
    if (this.ModuleType != null)
    {
      string value;
      if (!this.ModuleType.TryGetValue(out value))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module type !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        moduleCategory = (StaticString)value;
      }
    }
    if (this.ModuleName != null)
    {
      string moduleNameValue;
      if (!this.ModuleName.TryGetValue(out moduleNameValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        moduleName = (StaticString)moduleNameValue;
      }
    }
    if (this.RoleName != null)
    {
      string roleNameValue;
      if (!this.RoleName.TryGetValue(out roleNameValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid role name !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        roleName = (StaticString)roleNameValue;
      }
    }
    // If a minimum is missing or cannot be read, it stays 0. The checks below skip a ship only
    // when its value is below the minimum, so a zero minimum lets through any ship whose property
    // is 0 or more.
    if (this.MinimumManpowerAmount != null)
    {
      int manpowerValue = 0;
      if (!this.MinimumManpowerAmount.TryGetValue(out manpowerValue))
      {
        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumManpowerAmount !", new object[]
        {
          context.QuestDefinition.Name,
          base.GetType().ToString()
        });
      }
      else
      {
        minimumManpower = manpowerValue;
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
    // If the amount cannot be read, minimumAmount stays at -1, so the fleet-count fallback
    // applies, exactly as when the argument is absent.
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
    int fleetCount = 0;
    int shipCount = 0;
    for (int i = 0; i < gameNode.DockedEntities.Count; i++)
    {
      Fleet fleet = gameNode.DockedEntities[i];
      // Every fleet of the empire counts toward fleetCount, even when none of its ships passes the
      // filters.
      if (fleet.Empire == empire)
      {
        fleetCount++;
        // The ship sequence includes the hero ship, so a hero can count toward shipCount like any
        // other ship.
        using (IEnumerator<Ship> shipEnumerator = fleet.ShipsIncludingHero.GetEnumerator())
        {
          while (shipEnumerator.MoveNext())
          {
            Ship ship = shipEnumerator.Current;
            // A ship with no design is never counted, whatever the filters say.
            if (ship.ShipDesign != null)
            {
              // Each filter uses continue to move on to the next ship. A ship is counted only if
              // it passes every active filter, and a filter is active only when its value is
              // non-empty.
              if (!StaticString.IsNullOrEmpty(moduleCategory))
              {
                 if (!(ship.GetModuleByCategoryName(moduleCategory) != null))
                 {
                     continue;
                 }
              }
              if (!StaticString.IsNullOrEmpty(moduleName))
              {
                 if (!(ship.GetModuleByName(moduleName) != null))
                 {
                     continue;
                 }
              }
              if (!StaticString.IsNullOrEmpty(roleName))
              {
                 // The role check compares the design role's name with roleName for exact
                 // equality.
                 if (!ship.ShipDesign.Role.Name.Equals(roleName))
                 {
                     continue;
                 }
              }
              // Each property is compared with an int minimum, and equality passes. For example,
              // with a minimum of 50, a ship holding 40 manpower is skipped and a ship holding 50
              // stays.
              if (ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock) < minimumManpower)
              {
                continue;
              }
              if (ship.GetPropertyValue(SimulationProperties.Ship.MilitaryPower) < minimumMilitaryPower)
              {
                continue;
              }
              if (ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower) < minimumOffensiveMilitaryPower)
              {
                continue;
              }
              shipCount++;
            }
          }
        }
      }
    }
    // With no fleet of the empire on the node, the condition fails even when a zero MinimumAmount
    // would otherwise be met.
    if (fleetCount <= 0)
    {
      return QuestExecutionState.Failure;
    }
    // Example: the empire has 3 fleets docked and no amount was given. The threshold becomes 3, so
    // 2 matching ships fail and 3 or more succeed.
    if (minimumAmount < 0)
    {
      minimumAmount = fleetCount;
    }
    if (shipCount < minimumAmount)
    {
      return QuestExecutionState.Failure;
    }
    return QuestExecutionState.Success;
  }
}
