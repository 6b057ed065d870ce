/*
 * A quest condition that counts the deposits of one resource category, strategic or luxury, on all
 * planets an empire has colonized. It succeeds when the count falls within an inclusive range.
 * Initialize rebinds the empire and the optional bounds to their quest variables. Execute walks
 * the colonized star systems that the empire's interior agency reports, then each colonized planet
 * in them, then each deposit on that planet.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;
using Cyrotor.Serialization;
using Cyrotor;

public class QuestExecutionTreeCondition_HasDeposits : QuestExecutionTreeCondition
{
  public QuestExecutionTreeCondition_HasDeposits() : base()
  {
  }

  public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    this.ResourceType = serializer.SerializeElement<DepositResourceType>("ResourceType", this.ResourceType);
    this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
    this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
    this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
  }

  /// <summary>
  /// ResourceType is a plain enum value fixed by the quest definition. It is not a quest variable,
  /// so Initialize does not rebind it.
  /// </summary>
  [System.Xml.Serialization.XmlAttribute(AttributeName = "Input_ResourceType")]
  public DepositResourceType ResourceType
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

  [System.Xml.Serialization.XmlElement(ElementName = "Input_MinimumAmount", Type = typeof(QuestInputArgument))]
  public QuestInputArgument MinimumAmount
  {
    get;
    set;
  }

  [System.Xml.Serialization.XmlElement(ElementName = "Input_MaximumAmount", Type = typeof(QuestInputArgument))]
  public QuestInputArgument MaximumAmount
  {
    get;
    set;
  }

  public override bool Initialize(IQuestInitializationContext context)
  {
      if (!base.Initialize(context))
      {
          return false;
      }

      // The arguments are rebound in the order maximum, Empire, minimum, and the first one that
      // fails to bind aborts initialization. Only Empire is required.
      if (this.MaximumAmount != null)
      {
          this.MaximumAmount = new QuestInputArgument(this.MaximumAmount.VarName, context.RetrieveQuestVariableByName(this.MaximumAmount.VarName));
          if (!this.MaximumAmount.IsValid)
          {
              return false;
          }
      }
      this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
      if (!this.Empire.IsValid)
      {
          return false;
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

  public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
  {
      Empire empire = null;
      // These defaults leave both ends of the range open. With no bounds supplied, every count
      // from zero upward succeeds.
      int minimumAmount = int.MinValue;
      int maximumAmount = int.MaxValue;
      if (!this.Empire.TryGetValue(out empire))
      {
          Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
          {
          context.QuestDefinition.Name,
          base.GetType().ToString()
          });
          return QuestExecutionState.Failure;
      }
      // Unlike the fleet conditions, a bound that is present but cannot be read fails the
      // condition instead of falling back to its default.
      if (this.MinimumAmount != null && !this.MinimumAmount.TryGetValue(out minimumAmount))
      {
          Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[]
          {
          context.QuestDefinition.Name,
          base.GetType().ToString()
          });
          return QuestExecutionState.Failure;
      }
      if (this.MaximumAmount != null && !this.MaximumAmount.TryGetValue(out maximumAmount))
      {
          Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum amount !", new object[]
          {
          context.QuestDefinition.Name,
          base.GetType().ToString()
          });
          return QuestExecutionState.Failure;
      }
      // The code asserts that the interior agency and its colonized-system collection exist before
      // iterating over them.
      DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
      Game.AssertNotNull(departmentOfTheInterior);
      IEnumerable<ColonizedStarSystem> colonizedStarSystems = departmentOfTheInterior.ColonizedStarSystems;
      Game.AssertNotNull(colonizedStarSystems);
      int depositCount = 0;
      foreach (ColonizedStarSystem starSystem in colonizedStarSystems)
      {
          for (int i = 0; i < starSystem.PlanetsColonized.Count; i++)
          {
              Planet planet = starSystem.PlanetsColonized[i].Planet;
              for (int j = 0; j < planet.ResourceDeposits.Count; j++)
              {
                  ResourceDeposit resourceDeposit = planet.ResourceDeposits[j];
                  // A deposit is counted only when its resource's type matches the selected
                  // category. Deposits of any other resource type are never counted.
                  if (resourceDeposit.Definition.RelatedResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic && this.ResourceType == DepositResourceType.Strategic)
                  {
                      depositCount++;
                  }
                  else if (resourceDeposit.Definition.RelatedResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury && this.ResourceType == DepositResourceType.Luxury)
                  {
                      depositCount++;
                  }
              }
          }
      }
      // Both bounds are inclusive. For example, with a minimum of 2 and a maximum of 4, a count of
      // 4 succeeds and a count of 5 fails.
      if (depositCount >= minimumAmount && depositCount <= maximumAmount)
      {
          return QuestExecutionState.Success;
      }
      return QuestExecutionState.Failure;
  }

  /// <summary>
  /// The category selects which resource type the deposits must have in order to be counted.
  /// </summary>
  public enum DepositResourceType
  {
    Strategic,
    Luxury
  }
}
