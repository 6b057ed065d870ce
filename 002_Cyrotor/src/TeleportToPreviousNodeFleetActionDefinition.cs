/*
 * Defines an instant, context-free fleet action that sends a fleet back to its previous node.
 * CanBeExecuted adds a check on the fleet's previous node position to the inherited checks.
 * BuildEntityAction creates a TeleportToPreviousNodeFleetAction for a Fleet initiator.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "TeleportToPreviousNodeFleetAction"), XmlRootAttribute("TeleportToPreviousNodeFleetAction")]
public class TeleportToPreviousNodeFleetActionDefinition : FleetActionDefinition
{
    public TeleportToPreviousNodeFleetActionDefinition()
        : base()
    { }

    public override bool IsContextNeeded
    {
        get
        {
            return false;
        }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// A non-Fleet initiator logs a warning and returns null instead of an action.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction entityAction = new TeleportToPreviousNodeFleetAction(entityActionID, this, initiator as Fleet);
        return entityAction;
    }

    /// <summary>
    /// The action uses no context, so this always logs an error and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
        return null;
    }

    /// <summary>
    /// Runs the base checks first. For a Fleet, a previous position equal to the current one fails
    /// with NoPreviousPosition, and NodePosition.Invalid fails with DifferentPreviousPositions; a
    /// non-Fleet initiator skips both tests here.
    /// </summary>
    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CanBeExecuted(initiator, context, failureInfos))
            return false;

        Fleet fleet = initiator as Fleet;
        if (fleet != null)
        {
            NodePosition previousPosition = fleet.GetPreviousNodePosition();
            // The equality test runs before the Invalid test, so a fleet whose current and
            // previous positions are both Invalid gets NoPreviousPosition.
            if (previousPosition == fleet.NodePosition)
            {
                FailureInfo.Add(FailureFlags.NoPreviousPosition, failureInfos);
                return false;
            }

            if (previousPosition == NodePosition.Invalid)
            {
                FailureInfo.Add(FailureFlags.DifferentPreviousPositions, failureInfos);
                return false;
            }
        }

        return true;
    }
}
