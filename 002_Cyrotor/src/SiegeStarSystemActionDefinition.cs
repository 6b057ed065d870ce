/*
 * Defines a siege action that is started by the colonized star system being besieged; it needs no
 * context and runs over time. Two gates decide whether it can run. CheckInitiator rejects a lost
 * system, one already tagged as besieged, or one with allied defensive power in orbit.
 * CanBeExecuted then requires at least one fleet docked at the system's node to pass
 * CheckContender. Fleet prerequisites come from XML elements and are checked for each candidate
 * fleet before the attacking empire's diplomacy is asked whether a siege is allowed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "SiegeStarSystemAction"), XmlRootAttribute("SiegeStarSystemAction")]
public class SiegeStarSystemActionDefinition : StarSystemActionDefinition
{
    /// <summary>
    /// A system whose simulation object carries this tag fails CheckInitiator with SiegeInProgress,
    /// so a second siege cannot start while the tag is present.
    /// </summary>
    public static readonly StaticString BesiegedSystemTag = "BesiegedColonizedStarSystem";

    public SiegeStarSystemActionDefinition()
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
            return true;
        }
    }

    /// <summary>
    /// Read-only view of the XML-loaded array; when it is null, CheckContender skips the
    /// prerequisite step entirely.
    /// </summary>
    public Prerequisite[] PrerequisitesOnFleet
    {
        get
        {
            return this.XmlSerializablePrerequisitesOnFleet;
        }
    }

    /// <summary>
    /// Each element name maps to one prerequisite type, so the XML can mix path, interpreter and
    /// technology prerequisites in one ordered array, each evaluated against the attacking fleet.
    /// </summary>
    [XmlElement(Type = typeof(Cyrotor.Unity.Framework.PathPrerequisite), ElementName = "PathPrerequisiteOnInitiatorFleet")]
    [XmlElement(Type = typeof(Cyrotor.Unity.Framework.InterpreterPrerequisite), ElementName = "InterpreterPrerequisiteOnInitiatorFleet")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisiteOnInitiatorFleet")]
    public Prerequisite[] XmlSerializablePrerequisitesOnFleet
{ get; set; }
    /// <summary>
    /// Only a ColonizedStarSystem can start the siege; any other initiator logs a warning and gets
    /// null instead of an action.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is ColonizedStarSystem))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a ColonizedStarSystem.");
            return null;
        }

        return new SiegeStarSystemAction(entityActionID, this, (ColonizedStarSystem)initiator);
    }

    /// <summary>
    /// Runs the inherited checks first, which include CheckInitiator, then requires at least one
    /// contender; failureInfos reaches only the base checks, so a lack of contenders returns false
    /// without adding a flag.
    /// </summary>
    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CanBeExecuted(initiator, context, failureInfos))
            return false;

        ColonizedStarSystem defendingColony = initiator as ColonizedStarSystem;
        Game.AssertNotNull(defendingColony);

        if (!this.CanFindAnyContender(defendingColony))
            return false;

        return true;
    }

    /// <summary>
    /// Lazily yields each docked fleet at the defender's node that passes CheckContender, in the
    /// node's order; the count is read on every step, so the sequence follows the list as it is
    /// while being enumerated.
    /// </summary>
    public IEnumerable<Fleet> GetContenders(ColonizedStarSystem defendingSystem)
    {
        for (int fleetIndex = 0; fleetIndex < defendingSystem.Node.DockedEntities.Count; fleetIndex++)
        {
            // Get all docked fleets
            Fleet fleet = defendingSystem.Node.DockedEntities[fleetIndex];
            if (this.CheckContender(defendingSystem, fleet))
            {
                yield return fleet;
            }
        }

        yield break;
    }

    /// <summary>
    /// Returns true as soon as one contender is found; with no docked fleets, or none that qualify,
    /// it returns false.
    /// </summary>
    public bool CanFindAnyContender(ColonizedStarSystem defendingSystem)
    {
        foreach (Fleet fleet in this.GetContenders(defendingSystem))
        {
            if (fleet != null && !fleet.Destroyed)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: fleet missing, destroyed or owned by the
    /// defender's empire; fleet automated; any fleet prerequisite failing; foreign affairs refusing
    /// the siege. Only the prerequisite and diplomacy steps record failure details.
    /// </summary>
    public bool CheckContender(ColonizedStarSystem defendingSystem, Fleet attackerFleet, List<FailureInfo> failureInfos = null)
    {
        if (attackerFleet == null || attackerFleet.Destroyed || attackerFleet.Empire == defendingSystem.Empire)
            return false;

        if (attackerFleet.IsAutomated)
            return false;

        if (this.PrerequisitesOnFleet != null)
        {
            // The fleet's simulation object is both the prerequisite target and registered under
            // the interpreter's context name, so interpreter prerequisites can refer to it.
            PrerequisiteContext context = new PrerequisiteContext(attackerFleet.SimulationObject);
            context.InterpreterContext.Register(InterpreterContext.ContextName, attackerFleet.SimulationObject);
            List<StaticString> failureReasons = new List<StaticString>();
            for (int index = 0; index < this.PrerequisitesOnFleet.Length; index++)
            {
                Prerequisite prerequisite = this.PrerequisitesOnFleet[index];
                if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(context, prerequisite, ref failureReasons))
                {
                    // The first failing prerequisite adds its own flags and content and ends the
                    // check; later prerequisites are not evaluated.
                    FailureInfo.AddFlags(prerequisite.Flags, failureInfos, prerequisite.PrerequisiteContent);
                    return false;
                }
            }
        }

        // Diplomacy goes through DisplayedEmpire while the ownership test above used Empire; if
        // that empire has no foreign affairs department, the diplomacy step is skipped and the
        // fleet qualifies.
        DepartmentOfForeignAffairs diplomacyDepartment = attackerFleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if (diplomacyDepartment != null)
        {
            if (!diplomacyDepartment.CanSiege(defendingSystem, failureInfos))
                return false;
        }

        return true;
    }

    /// <summary>
    /// The action has no context, so asking for one logs an error and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
        return null;
    }

    /// <summary>
    /// Runs after the star system base checks. Example: a system tagged as besieged fails with
    /// SiegeInProgress even when no allied fleet is in orbit.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
            return false;

        ColonizedStarSystem ColonizedStarSystem = initiator as ColonizedStarSystem;
        Game.AssertNotNull(ColonizedStarSystem);

        if (ColonizedStarSystem.State == StarSystemState.Lost)
        {
            FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
            return false;
        }

        if (ColonizedStarSystem.SimulationObject.Tags.Contains(SiegeStarSystemActionDefinition.BesiegedSystemTag))
        {
            FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
            return false;
        }

        // Any allied defensive military power above zero in orbit blocks the siege; this case
        // returns false without adding a failure flag.
        if (ColonizedStarSystem.AlliedFleetsInOrbitDefensiveMilitaryPower > 0f)
            return false;

        return true;
    }
}
