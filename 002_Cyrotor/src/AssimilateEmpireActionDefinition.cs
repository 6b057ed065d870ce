/*
 * Defines the over-time diplomatic action by which an empire assimilates a minor empire.
 * BuildEntityAction needs an Empire initiator and an empire-with-relation context before it
 * creates an AssimilateEmpireAction. After the base checks pass, CanBeExecuted also requires the
 * target's home system to exist and not be under siege.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("AssimilateEmpireAction"), XmlType("AssimilateEmpireAction")]
public class AssimilateEmpireActionDefinition : EmpireDiplomaticActionDefinition
{
    #region Constructors
    public AssimilateEmpireActionDefinition()
        : base()
    {
    }
    #endregion

    #region Properties

    public override bool ActionOverTime
    {
        get { return true; }
    }

    #endregion

    #region Methods
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is Empire))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }
        if (!(context is EntityActionContext_EmpireWithRelation))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }
        EntityAction action = new AssimilateEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

        return action;

    }

    /// <summary>
    /// The base checks run first, so their failure flags are kept, and the home-system checks only
    /// run for contexts that pass them.
    /// </summary>
    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CanBeExecuted(initiator, context, failureInfos))
        {
            return false;
        }
        EntityActionContext_EmpireWithRelation relation = context as EntityActionContext_EmpireWithRelation;
        // Any other context type skips the home-system checks, and the method returns true.
        if (relation != null)
        {
            Empire empire = relation.MinorEmpire;
            // The target's home system is found through its DepartmentOfTheInterior, which is
            // asserted to exist.
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            // A missing home system rejects the action without a failure flag, unlike the siege
            // case below.
            if ((departmentOfTheInterior.HomeSystem == null))
            {
                return false;
            }
            if (departmentOfTheInterior.HomeSystem.IsUnderSiege)
            {
                FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
                return false;
            }
        }
        return true;
    }
    #endregion
}
