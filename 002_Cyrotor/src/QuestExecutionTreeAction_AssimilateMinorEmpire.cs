/*
 * Quest tree action that resolves an empire and a minor empire and posts orders between them,
 * choosing one of two paths by the empire's faction affinity. The minor empire must have a home
 * system in its DepartmentOfTheInterior. For an empire with the Vampirilis gameplay affinity, it
 * posts an OrderTransferResource for each nonzero cost of the CreateAllianceEmpireAction
 * definition, then an OrderEntityAction. For any other empire, it posts an
 * OrderSwapColonizedStarSystemOwner for the home system. All orders go through the empire's server
 * player controller.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class QuestExecutionTreeAction_AssimilateMinorEmpire : QuestExecutionTreeAction
{
    #region Fields

    /// <summary>
    /// This name is both the key looked up in the EntityActionDefinition database and the action
    /// name sent in OrderEntityAction.
    /// </summary>
    public static readonly StaticString QuestCreateAllianceEmpireActionName = new StaticString("CreateAllianceEmpireAction");

    #endregion

    #region Properties

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument InputEmpire { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
    public QuestInputArgument InputMinorEmpire { get; set; }

    #endregion

    #region IXmlSerializable Members

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.InputEmpire = serializer.SerializeElement("InputEmpire", this.InputEmpire);
        this.InputMinorEmpire = serializer.SerializeElement("InputMinorEmpire", this.InputMinorEmpire);
    }

    #endregion

    #region QuestExecutionTreeAction Members

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
        this.InputMinorEmpire = new QuestInputArgument(this.InputMinorEmpire.VarName, context.RetrieveQuestVariableByName(this.InputMinorEmpire.VarName));

        // Both arguments are required, and both are rebound without null checks.
        return this.InputEmpire.IsValid && this.InputMinorEmpire.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        if (this.InputEmpire.TryGetValue<Empire>(out empire) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        MinorEmpire minorEmpire = null;
        if (this.InputMinorEmpire.TryGetValue<MinorEmpire>(out minorEmpire) == false)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinorEmpire !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        // The minor empire's DepartmentOfTheInterior supplies the home system used by the check
        // below and by the swap order.
        var doi = minorEmpire.GetAgency<DepartmentOfTheInterior>();

        if (doi.HomeSystem == null)
        {
            // Just silently cancel this hook to prevent a crash
            return QuestExecutionState.Failure;
        }

        Order order;
        // An empire without a Faction or Affinity takes the swap path.
        if (empire.Faction != null && empire.Faction.Affinity != null && empire.Faction.Affinity.Name == FactionTrait.AffinityGameplayVampirilis)
        {
            var entityActionDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
            // The definition is expected to be a CreateAllianceEmpireActionDefinition, because its
            // Costs are read directly below.
            CreateAllianceEmpireActionDefinition robotPartyAction = entityActionDefinitionDatabase.GetValue(QuestCreateAllianceEmpireActionName) as CreateAllianceEmpireActionDefinition;

            Cyrotor.Unity.Framework.InterpreterContext interpreterContext = new Cyrotor.Unity.Framework.InterpreterContext();
            // Cost values are evaluated with StockLocation bound to the empire's simulation
            // object.
            interpreterContext.Register("StockLocation", empire.SimulationObject);

            for (int i = 0; i < robotPartyAction.Costs.Length; i++)
            {
                ICost cost = robotPartyAction.Costs[i];

                float costValue = cost.GetValue(interpreterContext);
                // Zero costs are skipped, so costs of 0 and 25 post a single transfer of 25.
                if (costValue != 0)
                {
                    OrderTransferResource orderTransferResource = new OrderTransferResource(empire.Index, cost.ResourceName, costValue);
                    empire.PlayerControllers.Server.PostOrder(orderTransferResource);
                }
            }

            // The action context pairs the empire, cast to MajorEmpire, with the minor empire.
            order = new OrderEntityAction(empire.Index, QuestCreateAllianceEmpireActionName, empire, new EntityActionContext_EmpireWithRelation(empire as MajorEmpire, minorEmpire));
        }
        else
        {
            // Built from the minor empire's index, its home system and the empire, which is passed
            // twice; the four flags are passed as they are.
            order = new OrderSwapColonizedStarSystemOwner(minorEmpire.Index, doi.HomeSystem, empire, empire, true, false, true, false);
        }

        // Posted after any resource transfers, so on the affinity path the transfers are queued
        // first.
        empire.PlayerControllers.Server.PostOrder(order);
        return QuestExecutionState.Success;
    }

    #endregion
}
