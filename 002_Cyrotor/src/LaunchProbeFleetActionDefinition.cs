/*
 * Defines the instant fleet action that launches a probe in a direction. Its context is a vector,
 * built from a Vector3 or from x and z floats; in the float case y is set to zero.
 * GetAvailableContext supplies the default direction (0, 0, 1). CheckInitiator requires an
 * orbiting fleet and then defers to the MovementCost formula read from XML. CheckContext rejects
 * zero-length directions.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlRoot("LaunchProbeFleetAction"), XmlType("LaunchProbeFleetAction")]
public class LaunchProbeFleetActionDefinition : FleetActionDefinition
{

    #region Constructors

    public LaunchProbeFleetActionDefinition()
        : base()
    { }

    #endregion

    #region Properties

    /// <summary>
    /// Read from the MovementCostFormula element; CheckInitiator calls its CheckInitiator as the
    /// last initiator check.
    /// </summary>
    [XmlElement("MovementCostFormula")]
    public FleetActionMovementCost MovementCost { get; set; }

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool ActionOverTime
    {
        get { return false; }
    }

    public override bool ConsiderForIdleFleets
    {
        get { return true; }
    }
    #endregion

    #region methods
    /// <summary>
    /// Throws for a non-fleet initiator; otherwise it builds the default context through the
    /// two-value branch of BuildEntityActionContext, so (0f, 1f) becomes the vector (0, 0, 1).
    /// </summary>
    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
        }
        return BuildEntityActionContext(fleet, 0f, 1f);
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(context is EntityActionContext_Vector))
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Vector");
            return null;
        }
        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction action = new LaunchProbeFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Vector);

        return action;
    }

    /// <summary>
    /// Exactly one Vector3 or exactly two values are accepted. The two values are unboxed as float,
    /// so a boxed int or double there throws an InvalidCastException. Any other parameter count
    /// logs a warning and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length == 1 && parameters[0] is Vector3)
        {
            return new EntityActionContext_Vector((Vector3)parameters[0]);
        }
        else if (parameters.Length == 2)
        {
            float x = (float)parameters[0];
            float z = (float)parameters[1];
            Vector3 direction = new Vector3(x, 0, z);
            return new EntityActionContext_Vector(direction);
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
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

        // Only a fleet in orbit can launch; otherwise FleetNotInOrbit is recorded before the
        // movement cost is consulted.
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        if (!this.MovementCost.CheckInitiator(fleet, this, failureInfos))
        {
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
        EntityActionContext_Vector contextVector = context as EntityActionContext_Vector;
        if (contextVector == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_Vector (type = {0})", new object[] { context.GetType() });
        }

        // Only zero or near-zero vectors fail. Example: (0, 0, 1) has sqrMagnitude 1 and passes,
        // while (0, 0, 0) records DirectionIsInvalid.
        if (Mathf.Abs(contextVector.Vector.sqrMagnitude) <= float.Epsilon)
        {
            FailureInfo.Add(FailureFlags.DirectionIsInvalid, failureInfos);
            return false;
        }
        return true;
    }
    #endregion
}
