/*
 * Turns population of a minor empire into ships given to the major empire. On server
 * initialization it picks a fleet mission for the minor empire and counts the needed ship designs.
 * It then posts an order that creates a fleet for the major empire at the minor's home system
 * node. When that order's ticket is raised, the new ships are tagged with the mercenary ship tag.
 * Last, it posts an order removing the definition's population count from the minor's home system.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;

public class EmpireDiplomaticGivePopulationAsShipAction : EmpireDiplomaticAction
{
    public EmpireDiplomaticGivePopulationAsShipAction()
    {
    }

    public EmpireDiplomaticGivePopulationAsShipAction(ulong entityActionID, EmpireDiplomaticGivePopulationAsShipActionDefinition definition,
        Empire empire, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, empire, context)
    {
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        EmpireDiplomaticGivePopulationAsShipActionDefinition actionDefinition = this.Definition as EmpireDiplomaticGivePopulationAsShipActionDefinition;
        DepartmentOfTheInterior doi = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();

        IMinorManagementService minorfleetMissionService = Cyrotor.Unity.Framework.Services.GetService<IMinorManagementService>();
        // The picked mission decides which ship designs, and how many of each, make up the fleet.
        MinorFleetMissionData minorFleetMissionData = minorfleetMissionService.PickMission(this.Context_Empire.MinorEmpire);

        Dictionary<StaticString, int> amountsByShipDefinition = GetAmountsByShipDesignName(minorFleetMissionData);

        OrderCreateFleetFromShipDesignName orderCreateFleetFromShipDesignName = new OrderCreateFleetFromShipDesignName(
                this.Context_Empire.MajorEmpire.Index,
                doi.HomeSystemNode.NodePosition,
                amountsByShipDefinition);

        Ticket ticket;
        // The order is posted with a ticket callback, so the new ship GUIDs are known only when
        // OnFleetCreated runs; the population order below is posted without waiting for it.
        this.Context_Empire.MinorEmpire.PlayerControllers.Server.PostOrder(orderCreateFleetFromShipDesignName, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnFleetCreated));

        // PopulationCount is negated, so a count of 2 removes two population of the minor
        // faction's major affinity from the home system.
        OrderTransferPopulationOnSystem orderTransferPopulationOnSystem = new OrderTransferPopulationOnSystem(
            this.Context_Empire.MinorEmpire.Index,
            doi.HomeSystem.GUID,
            this.Context_Empire.MinorEmpire.Faction.MajorPopulationAffinity.Affinity,
            -actionDefinition.PopulationCount);
        this.Context_Empire.MinorEmpire.PlayerControllers.Server.PostOrder(orderTransferPopulationOnSystem);

        return true;
    }

    private void OnFleetCreated(object sender, TicketRaisedEventArgs e)
    {
        // The ship GUIDs are read from the completed order carried by the ticket. The mercenary
        // tag is applied to those ships through an order posted via the controller with id
        // "server".
        OrderCreateFleetFromShipDesignName orderCreateFleetFromShipDesignName = e.Order as OrderCreateFleetFromShipDesignName;

        OrderApplyDescriptor order = new OrderApplyDescriptor(TradableShip.MercenaryShipTag, orderCreateFleetFromShipDesignName.ShipGUIDs, false);

        PlayerController playerController = (Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl).GetPlayerControllerById("server");
        playerController.PostOrder(order);
    }

    /// <summary>
    /// Groups the mission's needed ships by design name: three entries of design A and one of
    /// design B give {A: 3, B: 1}. Repeated names are counted, not rejected.
    /// </summary>
    private Dictionary<StaticString, int> GetAmountsByShipDesignName(MinorFleetMissionData data)
    {
        Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
        for (int i = 0; i < data.NeededShips.Length; i++)
        {
            ShipDesignDefinition shipDesignDefinition = data.NeededShips[i];
            if (!dictionary.ContainsKey(shipDesignDefinition.Name))
            {
                dictionary.Add(shipDesignDefinition.Name, 1);
            }
            else
            {
                dictionary[shipDesignDefinition.Name]++;
            }
        }
        return dictionary;
    }
}
