/*
 * Fleet action wrapper for launching a probe. On each refresh it recomputes the movement point
 * cost for that fleet from the definition's movement cost.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiLaunchProbeFleetAction : GuiProbeBasedFleetAction
{
    public GuiLaunchProbeFleetAction(LaunchProbeFleetActionDefinition definition) : base(definition)
    {
    }

    public override void RefreshFromFleet(Fleet fleet)
    {
        // Base refresh runs first, and MovementPointCost is then set to the cost for this fleet
        // and action definition.
        base.RefreshFromFleet(fleet);
        LaunchProbeFleetActionDefinition launchProbeFleetActionDefinition = base.EntityActionDefinition as LaunchProbeFleetActionDefinition;
        this.MovementPointCost = launchProbeFleetActionDefinition.MovementCost.GetMovementCost(fleet, base.EntityActionDefinition);
    }
}
