/*
 * Defines an over-time fleet action that moves a fleet through a portal using a movement context.
 * Callers must supply that context, since the action cannot find contexts itself, and automated
 * fleets are allowed. BuildEntityActionContext turns seven positional parameters into an
 * EntityActionContext_Movement. CheckInitiator blocks a fleet at a node where an encounter is
 * being planned, and CheckContext requires enough movement points for the context's cost.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "UsePortalFleetAction"), XmlRootAttribute("UsePortalFleetAction")]
public class UsePortalFleetActionDefinition : FleetActionDefinition
{
    /// <summary>
    /// Holds the same name as this class's XML type and root name.
    /// </summary>
    public static readonly StaticString ActionDefinitionReference = "UsePortalFleetAction";

    public UsePortalFleetActionDefinition()
        : base()
    { }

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

    protected override bool AllowAutomatedFleets
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The initiator is validated before the context; either mismatch logs a warning and returns
    /// null.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        if (!(context is EntityActionContext_Movement))
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Movement");
            return null;
        }

        UsePortalFleetAction entityAction = new UsePortalFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Movement);
        return entityAction;
    }

    /// <summary>
    /// Needs at least seven parameters in this order: two NodePositions, two floats, a double, a
    /// float and a double. The is checks test exact boxed types, so passing 3 where 3f is expected
    /// fails, and only a warning is logged.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length >= 7 &&
            parameters[0] is NodePosition &&
            parameters[1] is NodePosition &&
            parameters[2] is float &&
            parameters[3] is float &&
            parameters[4] is double &&
            parameters[5] is float &&
            parameters[6] is double)
        {
            return new EntityActionContext_Movement((NodePosition)parameters[0], (NodePosition)parameters[1], (float)parameters[2], (float)parameters[3], (double)parameters[4], (float)parameters[5], (double)parameters[6]);
        }

        Game.LogWarning("The parameters did not allow to build a context for {0}.", this.GetType());
        return null;
    }

    /// <summary>
    /// After the base fleet checks, the node from GetGameNode is tested: an
    /// EmpirePlanningEncounterIndex other than -1 fails with EncounterInPreparation, while a null
    /// node passes.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
            return false;

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        GameNode destination = fleet.GetGameNode();
        if (destination != null)
        {
            if (destination.EmpirePlanningEncounterIndex != -1)
            {
                FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A context of the wrong type logs a warning and returns false rather than throwing. The fleet
    /// needs at least as many current movement points as the cost: with 3 points, a cost of 3
    /// passes and 3.5 fails, without a failure flag.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
            return false;

        EntityActionContext_Movement contextMovement = context as EntityActionContext_Movement;
        if (contextMovement == null)
        {
            Game.LogWarning("The context is not a EntityActionContext_Movement");
            return false;
        }

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        if (fleet.CurrentMovementPoints < contextMovement.MovementCost)
        {
            return false;
        }

        return true;
    }
}
