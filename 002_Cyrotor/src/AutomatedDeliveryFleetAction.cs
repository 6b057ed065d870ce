/*
 * Drives an automated delivery fleet: once it reaches a colonized star system, it unloads the
 * population and growth stock on its ships into that system and then destroys the fleet. On the
 * server, arrival, end of turn, changes to the docked entities at the node, diplomatic ability
 * changes and refreshes of the destination system all lead to ServerDeliverIFN. That method uses
 * CanDeliver to choose between terminating the action for a full delivery and posting a partial
 * OrderDeliverPopulation. On clients, termination performs the transfer and finalization destroys
 * the ships. The destination's IncomingAutomatedShips value is raised at client initialization and
 * lowered at finalization, and the action cancels itself if the destination is removed or lost.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;

public class AutomatedDeliveryFleetAction : GoToFleetAction
{
    /// <summary>
    /// Set once the server has handled arrival. It is serialized so a reloaded action does not
    /// repeat that handling, and CanDeliver accepts it in place of the base class's arrival flag.
    /// </summary>
    private bool hasReachedDestinationForServer;
    /// <summary>
    /// Game node where the fleet stood when the server began waiting to deliver; it is kept so
    /// Release can unsubscribe from its docking event.
    /// </summary>
    private GameNode reachedNode;
    private IColonizedStarSystemRepositoryService repositoryService;
    private DepartmentOfForeignAffairs departmentOfForeignAffairs;

    public AutomatedDeliveryFleetAction(ulong entityActionID, AutomatedDeliveryFleetActionDefinition definition, Fleet initiator, EntityActionContext_GalaxyPathAndSystem context) : base(entityActionID, definition, initiator, context)
    {
    }

    public AutomatedDeliveryFleetAction()
    {
    }

    public override bool TerminateOnInterception => false;
    public ColonizedStarSystem DestinationSystem { get; private set; }
    /// <summary>
    /// True only while ClientTerminate is transferring cargo; ServerDeliverIFN returns early while
    /// it is set.
    /// </summary>
    public bool IsDelivering { get; set; }
    /// <summary>
    /// Set while a partial delivery order is outstanding so no second one is posted;
    /// OnDeliverPopulationOrderProcessed clears it when the order is not processed.
    /// </summary>
    public bool HasPendingDeliveryOrder { get; set; }
    /// <summary>
    /// Every instance subscribes to repository and destination state events. Refresh, docking and
    /// diplomacy events are hooked only where the fleet's empire has a server player controller. If
    /// the base load fails, nothing is subscribed and false is returned.
    /// </summary>
    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(repositoryService);
        repositoryService.OnColonizedStarSystemCollectionChanged += RepositoryService_OnColonizedStarSystemCollectionChanged;
        DestinationSystem = ((EntityActionContext_GalaxyPathAndSystem)Context).ColonizedStarSystem;
        Game.AssertNotNull(DestinationSystem);
        DestinationSystem.OnStarSystemStateChanged += DestinationSystem_OnStarSystemStateChanged;
        if (Fleet.Empire.PlayerControllers.Server != null)
        {
            DestinationSystem.Refreshed += DestinationSystem_Refreshed;
            // An action restored after arrival re-attaches the node docking trigger and attaches
            // the diplomacy trigger, so later changes still reach ServerDeliverIFN.
            if (hasReachedDestination)
            {
                reachedNode = Fleet.GetGameNode();
                Game.AssertNotNull(reachedNode);
                reachedNode.OnDockedEntitiesCollectionChanged += GameNode_OnDockedEntitiesCollectionChanged;
                departmentOfForeignAffairs = Fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(departmentOfForeignAffairs);
                departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
            }
        }
        return true;
    }

    /// <summary>
    /// Each subscription made in Load or ServerOnDestinationReached is removed and its reference
    /// cleared before the base release. The null checks let this work whichever of them were set
    /// up.
    /// </summary>
    public override void Release()
    {
        if (departmentOfForeignAffairs != null)
        {
            departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
            departmentOfForeignAffairs = null;
        }
        if (reachedNode != null)
        {
            reachedNode.OnDockedEntitiesCollectionChanged -= GameNode_OnDockedEntitiesCollectionChanged;
            reachedNode = null;
        }
        if (DestinationSystem != null)
        {
            DestinationSystem.OnStarSystemStateChanged -= DestinationSystem_OnStarSystemStateChanged;
            DestinationSystem.Refreshed -= DestinationSystem_Refreshed;
            DestinationSystem = null;
        }
        if (repositoryService != null)
        {
            repositoryService.OnColonizedStarSystemCollectionChanged -= RepositoryService_OnColonizedStarSystemCollectionChanged;
            repositoryService = null;
        }
        base.Release();
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();
        Continue();
    }

    /// <summary>
    /// The action retries delivery at every server end of turn, so a fleet waiting for room in the
    /// system delivers once conditions allow.
    /// </summary>
    public override void ServerEndTurn()
    {
        base.ServerEndTurn();
        ServerDeliverIFN();
    }

    /// <summary>
    /// Returns whether delivery is possible now. With entireStock the whole cargo must fit: a fleet
    /// holding 30 growth stock facing 20 free stock fails with SystemPopulationFull. Without
    /// entireStock any free room for a carried resource is enough, so the same fleet facing 5 free
    /// stock passes. A carried amount of zero never blocks a full delivery. Failure reasons go into
    /// failureInfos only for an encounter, a blockade, a siege or a full system; the other early
    /// exits add none.
    /// </summary>
    public bool CanDeliver(bool entireStock, List<FailureInfo> failureInfos = null)
    {
        if (!HasTurnBegun)
        {
            return false;
        }
        // Rejects every state ordered after InProgress in the enum.
        if (State > EntityActionState.InProgress)
        {
            return false;
        }
        // Either arrival flag is enough: the base class's flag or the one the server sets in
        // ServerOnDestinationReached.
        if (!hasReachedDestination && !hasReachedDestinationForServer)
        {
            return false;
        }
        if (Fleet == null || Fleet.Destroyed)
        {
            return false;
        }
        if (Fleet.IsInEncounter)
        {
            FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
            return false;
        }
        Game.AssertNotNull(DestinationSystem);
        if (DestinationSystem.Destroyed)
        {
            return false;
        }
        if (DestinationSystem.IsBeingBlockaded)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
            return false;
        }
        if (DestinationSystem.IsUnderSiege)
        {
            FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
            return false;
        }
        float automatedShipGrowthStock = Fleet.GetPropertyValue(SimulationProperties.Fleet.AutomatedShipGrowthStock);
        // Free capacity is measured separately for growth stock and for population count, and each
        // is compared with what the fleet carries.
        float spaceLeftInSystem = DestinationSystem.MaximumSystemGrowthStock - DestinationSystem.SystemGrowthStock;
        int automatedShipPopulationCount = (int)Fleet.GetPropertyValue(SimulationProperties.Fleet.AutomatedShipPopulationCount);
        int populationSpaceLeftInSystem = DestinationSystem.MaximumPopulationCount - DestinationSystem.PopulationCount;
        if (entireStock)
        {
            if (automatedShipGrowthStock > 0f && automatedShipGrowthStock > spaceLeftInSystem)
            {
                FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
                return false;
            }
            if (automatedShipPopulationCount > 0 && automatedShipPopulationCount > populationSpaceLeftInSystem)
            {
                FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
                return false;
            }
        }
        else
        {
            // A partial delivery succeeds as soon as one carried resource has room; growth stock
            // is checked before population.
            if (automatedShipGrowthStock > 0f && spaceLeftInSystem > 0f)
            {
                return true;
            }
            if (automatedShipPopulationCount > 0 && populationSpaceLeftInSystem > 0)
            {
                return true;
            }
            FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
            return false;
        }
        return true;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // Stored under its own attribute name; reading it back restores the guard used by
        // ServerOnDestinationReached.
        hasReachedDestinationForServer = serializer.SerializeAttribute("HasReachedDestinationForServer", hasReachedDestinationForServer);
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        // Counts this fleet as one more incoming automated ship, and ClientFinalize subtracts the
        // same one, so the pair keeps the value balanced. Refresh recomputes the system with the
        // new base value.
        float incomingAutomatedShips = DestinationSystem.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
        incomingAutomatedShips++;
        DestinationSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.IncomingAutomatedShips, incomingAutomatedShips);
        DestinationSystem.Refresh(false);
    }

    protected override void ClientTerminate()
    {
        // IsDelivering brackets the transfer, so ServerDeliverIFN returns without posting orders
        // if it is reached during it.
        IsDelivering = true;
        Game.AssertNotNull(DestinationSystem);
        DepartmentOfTheInterior destinationInterior = DestinationSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        // Every ship, the hero's included, hands each population group it carries to the
        // destination owner's interior department, then transfers its AutomatedShipGrowthStock as
        // SystemGrowth.
        foreach (Ship ship in Fleet.ShipsIncludingHero)
        {
            if (ship.PopulationOnBoard != null && ship.PopulationOnBoard.Length > 0)
            {
                for (int j = 0; j < ship.PopulationOnBoard.Length; j++)
                {
                    TransitingPopulation transitingPopulation = ship.PopulationOnBoard[j];
                    destinationInterior.TransferPopulationOnStarSystem(DestinationSystem, transitingPopulation.Affinity, transitingPopulation.Count);
                }
            }
            DestinationSystem.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock), true);
        }
        IsDelivering = false;
        base.ClientTerminate();
    }

    protected override void ClientFinalize()
    {
        // Fleet and destination are held in locals before the base finalization runs, and the rest
        // of the method uses those locals.
        Fleet fleet = Fleet;
        ColonizedStarSystem destinationSystem = DestinationSystem;
        base.ClientFinalize();
        // Only a fleet not yet destroyed is torn down. It is marked destroyed, its ships are
        // destroyed from the last index down, its hero's role is cleared and the owner's defense
        // department is told the fleet is empty.
        if (!fleet.Destroyed)
        {
            fleet.MarkAsDestroyed();
            DepartmentOfDefense fleetOwnerDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
            for (int shipIndex = fleet.Ships.Count - 1; shipIndex >= 0; shipIndex--)
            {
                Ship ship = fleet.Ships[shipIndex];
                // Only the ship at index 0, the last one destroyed, passes false as the final
                // DestroyShip argument; all others pass true.
                bool seamless = shipIndex == 0;
                fleetOwnerDefense.DestroyShip(ship, true, true, false, -1, !seamless);
            }
            if (fleet.AssignedHero != null)
            {
                fleet.AssignedHero.SetRole(null);
            }
            fleetOwnerDefense.OnFleetEmptied(fleet);
        }
        // Reverses the increment from ClientInitialize unless the system is gone.
        if (destinationSystem != null && !destinationSystem.Destroyed)
        {
            float incomingAutomatedShips = destinationSystem.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
            incomingAutomatedShips--;
            destinationSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.IncomingAutomatedShips, incomingAutomatedShips);
            destinationSystem.Refresh(false);
        }
    }

    /// <summary>
    /// Runs once per action because of the serialized guard. If the full cargo fits, the action
    /// waits for a termination signal and posts a terminate order, which leads to the transfer in
    /// ClientTerminate. Otherwise it may post a partial delivery order, then hooks the node's
    /// docking changes and the destination's refreshes so ServerDeliverIFN retries when conditions
    /// change.
    /// </summary>
    protected override void ServerOnDestinationReached(PlayerController playerController)
    {
        if (hasReachedDestinationForServer)
        {
            return;
        }
        hasReachedDestinationForServer = true;
        if (CanDeliver(entireStock: true))
        {
            SetAsWaitingForTerminationSignal();
            OrderTerminateEntityAction order = new OrderTerminateEntityAction(playerController.Empire.Index, Id);
            playerController.PostOrder(order);
        }
        else
        {
            if (CanDeliver(entireStock: false))
            {
                HasPendingDeliveryOrder = true;
                var deliverOrder = new OrderDeliverPopulation(FleetEmpireIndex, Fleet.GUID, DestinationSystem.GUID);
                Fleet.Empire.PlayerControllers.Server.PostOrder(deliverOrder, out var _, OnDeliverPopulationOrderProcessed);
            }
            reachedNode = Fleet.GetGameNode();
            Game.AssertNotNull(reachedNode);
            reachedNode.OnDockedEntitiesCollectionChanged += GameNode_OnDockedEntitiesCollectionChanged;
            Game.AssertNotNull(DestinationSystem);
            DestinationSystem.Refreshed += DestinationSystem_Refreshed;
        }
    }

    /// <summary>
    /// Server-side retry point, reached from end of turn and from the event handlers. It does
    /// nothing while a transfer is running or when the last client state is the turn-end state.
    /// Otherwise it prefers a full delivery and falls back to a partial order only when none is
    /// pending.
    /// </summary>
    private void ServerDeliverIFN()
    {
        Game.Assert(!(Fleet.Empire.PlayerControllers.Server == null));
        if (IsDelivering)
        {
            return;
        }
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        IEndTurnControl endTurnControl = endTurnService as IEndTurnControl;
        Game.AssertNotNull(endTurnControl);
        if (endTurnControl.LastGameClientState is GameClientState_Turn_End)
        {
            return;
        }
        if (CanDeliver(entireStock: true))
        {
            SetAsWaitingForTerminationSignal();
            OrderTerminateEntityAction order = new OrderTerminateEntityAction(FleetEmpireIndex, Id);
            Fleet.Empire.PlayerControllers.Server.PostOrder(order);
        }
        else if (!HasPendingDeliveryOrder && CanDeliver(entireStock: false))
        {
            HasPendingDeliveryOrder = true;
            var deliverOrder = new OrderDeliverPopulation(FleetEmpireIndex, Fleet.GUID, DestinationSystem.GUID);
            Fleet.Empire.PlayerControllers.Server.PostOrder(deliverOrder, out var _, OnDeliverPopulationOrderProcessed);
        }
    }

    private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
    {
        // Handlers ignore events once the action is past InProgress, so an ending action posts no
        // further orders.
        if (State > EntityActionState.InProgress)
        {
            return;
        }
        ServerDeliverIFN();
    }

    private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (State > EntityActionState.InProgress)
        {
            return;
        }
        ServerDeliverIFN();
    }

    private void RepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Cancels only when the removed element is this action's destination; other removals are
        // ignored.
        if (e.Action == CollectionChangeAction.Remove && e.Element == DestinationSystem)
        {
            CancelAction();
        }
    }

    private void DestinationSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // Losing the destination system cancels the delivery; other state changes are ignored.
        if (e.State == StarSystemState.Lost)
        {
            CancelAction();
        }
    }

    private void DestinationSystem_Refreshed(object sender)
    {
        if (State > EntityActionState.InProgress)
        {
            return;
        }
        ServerDeliverIFN();
    }

    private void OnDeliverPopulationOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        // A failed or rejected order clears the pending flag so the next trigger can post another;
        // a processed order leaves it set.
        if (e.Result != PostOrderResponse.Processed)
        {
            HasPendingDeliveryOrder = false;
        }
    }
}
