/*
 * Keeps a fleet parked at its game node while it provides a portal for its empire there. Load adds
 * the empire index to the node's FleetPortalEmpireIndexes and notifies the node, and Release
 * removes it and notifies again, so the node's portal list follows the action's lifetime. While
 * the action is active the ships cannot move, and the action cancels itself if the fleet leaves
 * the node.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.ComponentModel;

public class CreatePortalFleetAction : FleetAction
{
    private GameNode node;
    private int empireIndex;

    public CreatePortalFleetAction(ulong entityActionID, CreatePortalFleetActionDefinition definition, Fleet initiator) : base(entityActionID, definition, initiator, null)
    {
    }

    protected CreatePortalFleetAction()
    {
    }

    public override bool SkipSerialization => false;
    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        ImmobilizeFleet();
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        Game.AssertNotNull(Fleet);
        Fleet.CompositionChanged += Fleet_CompositionChanged;
        // Stored so that Release removes exactly the entry added here.
        empireIndex = Fleet.Empire.Index;
        node = Fleet.GetGameNode();
        Game.AssertNotNull(node);
        node.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
        node.FleetPortalEmpireIndexes.Add(empireIndex);
        node.NotifyFleetPortalsModified();
        return true;
    }

    public override void Release()
    {
        if (Fleet != null)
        {
            Fleet.CompositionChanged -= Fleet_CompositionChanged;
        }
        if (node != null)
        {
            node.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
            node.FleetPortalEmpireIndexes.Remove(empireIndex);
            node.NotifyFleetPortalsModified();
            node = null;
        }
        base.Release();
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();
        ImmobilizeFleet();
    }

    /// <summary>
    /// Setting SpentMovement to float.MaxValue on every ship, hero included, leaves no movement. It
    /// is applied again at client initialization, at each client turn start and whenever the fleet
    /// composition changes, so ships added later are held too.
    /// </summary>
    private void ImmobilizeFleet()
    {
        foreach (Ship item in Fleet.ShipsIncludingHero)
        {
            item.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
        }
    }

    private void Fleet_CompositionChanged(object sender, EventArgs e)
    {
        ImmobilizeFleet();
    }

    private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (State > EntityActionState.InProgress)
        {
            return;
        }
        // Only the removal of this fleet from the node cancels the portal, and the event is
        // ignored once the action is past InProgress.
        if (e.Action == CollectionChangeAction.Remove && e.Element == Fleet)
        {
            CancelAction();
        }
    }
}
