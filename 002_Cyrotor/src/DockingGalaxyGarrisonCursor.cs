/*
 * A galaxy garrison cursor bound to a dock and a docking slot: activation reads the slot target
 * from parameter index 1 and the dock from index 2. The dock's docked-entity events keep the
 * inherited garrison list matching the fleets in the dock. When a move for one of these fleets
 * gets a path, the cursor remembers that fleet's galaxy fleet and selects it once the entity
 * action order is processed. It also selects that fleet when the node's docking controller is
 * following it during a dock change.
 */
using System;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Xna.Simulation;


public class DockingGalaxyGarrisonCursor : GalaxyGarrisonCursor
{
    // Properties
    public DockingSlotCursorTarget DockingSlotCursorTarget
    {
        get;
        private set;
    }
    
    /// <summary>
    /// The setter moves the docked-entities handler from the old dock to the new one; assigning
    /// null only unsubscribes.
    /// </summary>
    public IDock<Fleet> Dock
    {
        get
        {
            return this.privateDock;
        }
        set
        {
            if (this.privateDock != null)
            {
                this.privateDock.OnDockedEntitiesCollectionChanged -= this.Dock_OnDockedEntitiesCollectionChanged;
            }
            this.privateDock = value;
            if (this.privateDock != null)
            {
                this.privateDock.OnDockedEntitiesCollectionChanged += this.Dock_OnDockedEntitiesCollectionChanged;
            }
        }
    }
    
    // Methods
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);
        if (activate)
        {
            // Parameter index 0 is not read here. Each later index is used only when present and
            // of the expected type; otherwise the previous value is kept.
            if (parameters.Length > 1 && parameters[1] is DockingSlotCursorTarget)
            {
                this.DockingSlotCursorTarget = (parameters[1] as DockingSlotCursorTarget);
            }
            if (parameters.Length > 2 && parameters[2] is IDock<Fleet>)
            {
                this.Dock = (IDock<Fleet>)parameters[2];
            }
        }
        else
        {
            // The slot is unselected through UnselectSilent only while it is still selected;
            // DockingSlotCursorTarget itself is not cleared.
            if (this.DockingSlotCursorTarget != null && this.DockingSlotCursorTarget.Selected)
            {
                CursorTargetService.UnselectSilent(this.DockingSlotCursorTarget);
            }
            this.Dock = null;
        }
    }
    
    protected override GalaxyPath TryToMoveFleet(Fleet fleet, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
    {
        GalaxyPath result = base.TryToMoveFleet(fleet, cursorTargets);
        // A null path means no move was made, and nothing is remembered.
        if (result != null)
        {
            // The loop does not stop at a match, so if several entries held the same fleet the
            // last one would be kept; a match that is not a GalaxyFleet stores null.
            for (int i = 0; i < this.GalaxyGarrisons.Count; i++)
            {
                if (this.GalaxyGarrisons[i].Garrison == fleet)
                {
                    this.departingGalaxyFleetToFollow = (this.GalaxyGarrisons[i] as GalaxyFleet);
                }
            }
        }
        return result;
    }
    
    protected override void OnGoToFleetEntityActionOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        base.OnGoToFleetEntityActionOrderComplete(sender, e);
        OrderEntityAction orderEntityAction = e.Order as OrderEntityAction;
        Game.AssertNotNull(orderEntityAction);
        // Only a processed order whose initiator is the remembered fleet selects it, and the
        // reference is then cleared so the fleet is selected once.
        if (e.Result == PostOrderResponse.Processed)
        {
            Fleet fleet = orderEntityAction.EntityAction.Initiator as Fleet;
            Game.AssertNotNull(fleet);
            if (this.departingGalaxyFleetToFollow != null && this.departingGalaxyFleetToFollow.Fleet == fleet)
            {
                CursorTargetService.Select(this.departingGalaxyFleetToFollow.CursorTarget);
                this.departingGalaxyFleetToFollow = null;
            }
        }
    }
    
    /// <summary>
    /// Keeps base.GalaxyGarrisons in step with the dock. Elements that are not fleets, and fleets
    /// with no GalaxyFleet view, are ignored. Add and Remove are mirrored, and any other action,
    /// such as Refresh, throws NotImplementedException.
    /// </summary>
    private void Dock_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (this.Dock == null)
        {
            return;
        }
        Fleet fleet = e.Element as Fleet;
        if (fleet == null)
        {
            return;
        }
        GalaxyFleet galaxyFleet = GalaxyEntity.GetGalaxyEntity(fleet) as GalaxyFleet;
        if (galaxyFleet == null)
        {
            return;
        }
        if (this.Dock is GameNode)
        {
            GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(this.Dock as GameNode) as GalaxyNode;
            // Selects the remembered fleet when the node's docking controller is following it; the
            // reference is not cleared here.
            if (galaxyNode.FleetDockingController.FollowedGalaxyFleet != null && galaxyNode.FleetDockingController.FollowedGalaxyFleet.Fleet == fleet && galaxyNode.FleetDockingController.FollowedGalaxyFleet == this.departingGalaxyFleetToFollow)
            {
                CursorTargetService.Select(this.departingGalaxyFleetToFollow.CursorTarget);
            }
        }
        if (e.Action == CollectionChangeAction.Add)
        {
            base.GalaxyGarrisons.Add(galaxyFleet);
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            base.GalaxyGarrisons.Remove(galaxyFleet);
        }
        else
        {
            throw new NotImplementedException();
        }
    }
    
    // Fields
    private IDock<Fleet> privateDock;
    /// <summary>
    /// Set by TryToMoveFleet and cleared once the matching order completes.
    /// </summary>
    private GalaxyFleet departingGalaxyFleetToFollow;
}
