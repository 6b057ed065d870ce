/*
 * Defines a context-free sleep action for a fleet that runs over time. CheckInitiator adds to the
 * fleet base checks the rule that the fleet must be in orbit. BuildEntityAction turns a Fleet
 * initiator into a SleepFleetAction. SleepForThisTurnFleetActionDefinition derives from this class
 * and inherits the same checks.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "SleepFleetAction"), XmlRootAttribute("SleepFleetAction")]
public class SleepFleetActionDefinition : FleetActionDefinition
{
    public SleepFleetActionDefinition()
        : base()
    { }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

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

    /// <summary>
    /// A non-Fleet initiator logs an error and returns null instead of an action.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new SleepFleetAction(entityActionID, this, fleet);
    }

    /// <summary>
    /// The action uses no context, so this always logs an error and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
            return false;

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        // A fleet whose position has no orbit fails with FleetNotInOrbit, after the base fleet
        // checks have passed.
        if (fleet.Position.GetOrbit() == null)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        return true;
    }
}
