/*
 * Definition of the action that moves a fleet, built as MoveToFleetAction from an
 * EntityActionContext_Movement. The context is assembled from seven typed parameters. The
 * initiator check blocks fleets standing on a node where an encounter is being planned. The
 * context check requires the fleet's current movement points to cover the move's cost. Automated
 * fleets are accepted as initiators.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xna.Simulation;

[XmlRoot("MoveToFleetAction")]
[XmlType("MoveToFleetAction")]
public class MoveToFleetActionDefinition : FleetActionDefinition
{
    /// <summary>
    /// Static reference equal to this definition's XmlType name.
    /// </summary>
    public static readonly StaticString ActionDefinitionReference = (StaticString)"MoveToFleetAction";

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Returns true, so this definition accepts automated fleets.
    /// </summary>
    protected override bool AllowAutomatedFleets
    {
        get
        {
            return true;
        }
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Probe");
            return null;
        }
        if (!(context is EntityActionContext_Movement))
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Movement");
            return null;
        }
        MoveToFleetAction action = new MoveToFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Movement);
        return action;
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Requires at least seven parameters in exactly this order and type: two NodePositions,
        // two floats, a double, a float and a double. Boxed values must match exactly, so a float
        // passed where a double is expected fails the test and returns null.
        if (parameters.Length >= 7 && parameters[0] is NodePosition && parameters[1] is NodePosition && parameters[2] is float && parameters[3] is float && parameters[4] is double && parameters[5] is float && parameters[6] is double)
        {
            return new EntityActionContext_Movement((NodePosition)parameters[0], (NodePosition)parameters[1], (float)parameters[2], (float)parameters[3], (double)parameters[4], (float)parameters[5], (double)parameters[6]);
        }
        Game.LogWarning("The parameters did not allow to build a context for {0}.", GetType());
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
        {
            return false;
        }
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        GameNode gameNode = fleet.GetGameNode();
        // An EmpirePlanningEncounterIndex other than -1 on the fleet's node blocks the move with
        // EncounterInPreparation; a fleet with no node passes.
        if (gameNode != null && gameNode.EmpirePlanningEncounterIndex != -1)
        {
            FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
            return false;
        }
        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        EntityActionContext_Movement movementContext = context as EntityActionContext_Movement;
        if (movementContext == null)
        {
            Game.LogWarning("The context is not a EntityActionContext_Movement");
            return false;
        }
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        // Equal values are enough: 3 movement points pass against a cost of 3, while 2.5 fail. No
        // failure info is added in this case.
        if (fleet.CurrentMovementPoints < movementContext.MovementCost)
        {
            return false;
        }
        return true;
    }
}
