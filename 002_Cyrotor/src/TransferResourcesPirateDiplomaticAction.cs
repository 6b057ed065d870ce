/*
 * Moves one resource between an empire and the pirate empire as a diplomatic action. The server
 * computes the amount from the definition for the empire and the pirate empire, and the amount is
 * written after the base binary data. The client performs the transfer in ClientInitialize. That
 * step also records the action's costs on the treasury's empire and may start a temporary effect
 * on the pirates. When the empire buys pirate marks, it also adds to the empire's bought total and
 * sends an event.
 */
#region

using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class TransferResourcesPirateDiplomaticAction : PirateDiplomaticAction
{
    #region Constants
    public static readonly StaticString SupportActionDefinitionReference = "SupportPirateAction";
    #endregion

    #region Fields
    /// <summary>
    /// Set in ServerInitialize. Serialize writes it after the base data, and Deserialize reads it
    /// back from the same position.
    /// </summary>
    private float amount;
    #endregion

    #region Constructors and Finalizers
    public TransferResourcesPirateDiplomaticAction(ulong entityActionID, TransferResourcesPirateDiplomaticActionDefinition definition, Empire empire) : base(entityActionID, definition, empire)
    {
    }

    protected TransferResourcesPirateDiplomaticAction()
    {
    }
    #endregion

    #region IEntityAction Members
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.amount);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.amount = reader.ReadSingle();
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        var transferResourcesPirateDiplomaticActionDefinition = this.Definition as TransferResourcesPirateDiplomaticActionDefinition;
        Game.AssertNotNull(transferResourcesPirateDiplomaticActionDefinition);

        var piratesManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);

        this.amount = transferResourcesPirateDiplomaticActionDefinition.GetAmount(this.Empire, piratesManagementService.PirateEmpire);
        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        var transferResourcesPirateDiplomaticActionDefinition = this.Definition as TransferResourcesPirateDiplomaticActionDefinition;
        Game.AssertNotNull(transferResourcesPirateDiplomaticActionDefinition);

        DepartmentOfTheTreasury agency;
        // The pirate treasury is used when the resource goes to the pirates, and the empire's own
        // treasury otherwise. In both cases this.Empire is passed as the other party.
        if (transferResourcesPirateDiplomaticActionDefinition.GiveToPirate)
        {
            agency = this.PirateEmpire.GetAgency<DepartmentOfTheTreasury>();
        }
        else
        {
            agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        }

        Game.AssertNotNull(agency);
        agency.TryTransferResources(this.Empire, transferResourcesPirateDiplomaticActionDefinition.ResourceName, this.amount);
        if (this.computedCosts != null )
        {
            Empire empire = (Empire)agency.Empire;
            for (int index = 0; index < this.computedCosts.Length; index++)
            {
                // The property name joins the cost resource and the transferred resource: a cost
                // in X for resource Y writes XCostOfLastY. A cost is stored only when the
                // treasury's empire already has that property; other costs are skipped.
                StaticString propertyName = (StaticString)string.Format("{0}CostOfLast{1}", this.computedCosts[index].ResourceName, transferResourcesPirateDiplomaticActionDefinition.ResourceName);
                if (empire.HasProperty(propertyName))
                {
                    float value = this.computedCosts[index].Value;
                    empire.SetPropertyBaseValue(propertyName, value);
                }
            }
        }

        if (transferResourcesPirateDiplomaticActionDefinition.TemporaryEffectReference != null)
        {
            DepartmentOfDevelopment pirateDevelopment = this.PirateEmpire.GetAgency<DepartmentOfDevelopment>();
            Game.AssertNotNull(pirateDevelopment);
            // The temporary effect always starts on the pirate empire, whichever way the resource
            // moved.
            pirateDevelopment.StartTemporaryEffect(transferResourcesPirateDiplomaticActionDefinition.TemporaryEffectReference.Name, this.PirateEmpire, new object[0]);
        }

        this.PirateEmpire.Refresh(false);
        if (transferResourcesPirateDiplomaticActionDefinition.ResourceName == DepartmentOfTheTreasury.Resources.PirateMarks)
        {
            if (!transferResourcesPirateDiplomaticActionDefinition.GiveToPirate)
            {
                // The bought total rises by the transferred amount. For example, 30 already bought
                // plus 20 gives 50, after which the empire refreshes and the event is sent.
                float propertyValue = this.Empire.GetPropertyValue(SimulationProperties.Empire.PirateMarksBought);
                this.Empire.SetPropertyBaseValue(SimulationProperties.Empire.PirateMarksBought, propertyValue + this.amount);
                this.Empire.Refresh(false);
                IEventService eventService = Services.GetService<IEventService>();
                Game.AssertNotNull(eventService);
                eventService.Notify(new EventPirateMarkBought(this.Empire));
            }
        }
    }
    #endregion
}
