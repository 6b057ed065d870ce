/*
 * Base definition for diplomatic actions between a major empire and a minor empire, loaded from
 * XML with costs, prerequisites and event names. BuildEntityActionContext turns a MinorEmpire, or
 * its GUID, into an EntityActionContext_EmpireWithRelation. CanBeExecuted and CheckContext run
 * CheckDiplomacyPrerequisites against that context, and BuildEntityAction creates the runtime
 * EmpireDiplomaticAction. Minor luxury costs are cloned and bound to the minor empire's faction on
 * each use, and GetAllCosts appends them after the shared Costs. Derived definitions override the
 * action builder and add their own checks on top of these.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xna.Simulation;

[XmlRoot("EmpireDiplomaticAction")]
[XmlType("EmpireDiplomaticAction")]
public class EmpireDiplomaticActionDefinition : EmpireActionDefinition
{
    /// <summary>
    /// Diplomatic actions resolve at once by default; definitions that run over turns override
    /// this.
    /// </summary>
    [XmlIgnore]
    public override bool ActionOverTime
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Contexts are never enumerated; every call must supply the minor empire, so a context is
    /// always needed.
    /// </summary>
    [XmlIgnore]
    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    [XmlIgnore]
    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    [XmlAttribute("ResultingDiplomaticRelationState")]
    public string ResultingDiplomaticRelationState { get; set; }

    /// <summary>
    /// DefaultValue lets the serializer leave the attribute out when it is false.
    /// </summary>
    [XmlAttribute("RefreshRelationPoint")]
    [DefaultValue(false)]
    public bool RefreshRelationPoint { get; set; }

    [XmlAttribute("HidePanelOnClick")]
    [DefaultValue(false)]
    public bool HidePanelOnClick { get; set; }

    /// <summary>
    /// These costs serve as templates; GetMinorLuxuryCosts clones each one and binds the clone to
    /// the target minor faction before use.
    /// </summary>
    [XmlElement(Type = typeof(CustomAnonymousCost), ElementName = "MinorLuxuryCost")]
    public CustomAnonymousCost[] MinorLuxuryCosts { get; set; }

    /// <summary>
    /// The element name decides which prerequisite subclass is created; all three kinds are checked
    /// directly against the two empires in CheckDiplomacyPrerequisites.
    /// </summary>
    [XmlElement(Type = typeof(EmpireDiplomaticRelationPointsPrerequisite), ElementName = "PointsPrerequisite")]
    [XmlElement(Type = typeof(EmpireDiplomaticRelationStatePrerequisite), ElementName = "StatePrerequisite")]
    [XmlElement(Type = typeof(EmpireDiplomaticBestRelationPrerequisite), ElementName = "BestRelationPrerequisite")]
    public EmpireDiplomaticRelationPrerequisite[] DiplomacyPrerequisites { get; set; }

    /// <summary>
    /// Evaluated against the minor empire's relation wrapper for the initiating major empire.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "RelationPathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "RelationInterpreterPrerequisite")]
    public Prerequisite[] RelationPrerequisites { get; set; }

    /// <summary>
    /// Evaluated against the minor empire's simulation object, which also has OwnershipType and
    /// IsOwner registered.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "MinorEmpirePathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "MinorEmpireInterpreterPrerequisite")]
    public Prerequisite[] MinorEmpirePrerequisites { get; set; }

    [XmlElement("PopulationEventOnSelf")]
    public string[] PopulationEventsOnSelf { get; set; }

    [XmlElement("ScoreProviderEventOnSelf")]
    public string ScoreProviderEventOnSelf { get; set; }

    [XmlElement("PopulationEventOnTarget")]
    public string[] PopulationEventsOnTarget { get; set; }

    [XmlElement("ScoreProviderEventOnTarget")]
    public string ScoreProviderEventOnTarget { get; set; }

    [XmlElement("TemporaryEffect")]
    public string TemporaryEffect { get; set; }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // An empty array matters: CheckDiplomacyPrerequisites returns true at once for a null
        // list, which would also skip the IsKnown, relation and minor empire checks.
        if (DiplomacyPrerequisites == null)
        {
            DiplomacyPrerequisites = new EmpireDiplomaticRelationPrerequisite[0];
        }
    }

    /// <summary>
    /// The base version supplies no extra data and returns an empty array, not null.
    /// </summary>
    public virtual object[] GetAdditionalInfo(Empire initiator, Empire target)
    {
        return new object[0];
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // parameters[0] may be the MinorEmpire itself or its GUID as a boxed ulong, which is
        // resolved through the entity repository. If neither gives an empire, the context is still
        // built with a null minor empire, and CanBeExecuted then refuses it.
        if (parameters.Length > 0)
        {
            MinorEmpire minorEmpire = parameters[0] as MinorEmpire;
            if (minorEmpire == null && parameters[0] is ulong)
            {
                GameEntityGUID guid = (GameEntityGUID)(ulong)parameters[0];
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                gameEntityRepositoryService.TryGetValue<MinorEmpire>(guid, out minorEmpire);
            }
            return new EntityActionContext_EmpireWithRelation(initiator as MajorEmpire, minorEmpire);
        }
        // Only an empty parameter list reaches this point and returns null.
        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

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
        EmpireDiplomaticAction action = new EmpireDiplomaticAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
        return action;
    }

    public virtual bool CheckDiplomacyPrerequisites(Empire empire, Empire otherEmpire, List<FailureInfo> failureInfos = null)
    {
        // Returns true without any checks when either empire or the diplomacy prerequisite list is
        // missing.
        if (empire == null || otherEmpire == null || DiplomacyPrerequisites == null)
        {
            return true;
        }
        // empire is treated as the major empire and otherEmpire as the minor empire. The IsKnown
        // ability must exist between them first; without it the method returns false and adds no
        // failure info.
        MinorEmpire minorEmpire = otherEmpire as MinorEmpire;
        MajorEmpire majorEmpire = empire as MajorEmpire;
        // The remaining groups are all evaluated even after one fails, so failureInfos collects
        // every reason, not just the first.
        bool failed = false;
        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(majorEmpire, minorEmpire, DiplomaticAbilityDefinition.Names.IsKnown))
        {
            return false;
        }
        if (RelationPrerequisites != null)
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
            if (departmentOfForeignAffairs != null)
            {
                // The relation wrapper is used both as the prerequisite root and as the object
                // registered under InterpreterContext.ContextName.
                SimulationObject relationSimulationObject = (SimulationObject)departmentOfForeignAffairs.GetMinorRelationSimulationWrapper(majorEmpire);
                PrerequisiteContext relationContext = new PrerequisiteContext(relationSimulationObject);
                relationContext.Register(InterpreterContext.ContextName, relationSimulationObject);
                if (!CheckPrerequisites(relationContext, RelationPrerequisites, failureInfos))
                {
                    failed = true;
                }
            }
        }
        if (MinorEmpirePrerequisites != null)
        {
            SimulationObject minorSimulationObject = minorEmpire.SimulationObject;
            PrerequisiteContext minorContext = new PrerequisiteContext(minorSimulationObject);
            minorContext.Register(InterpreterContext.ContextName, minorSimulationObject);
            // OwnershipType is registered as its integer value, and IsOwner as 1 or 0, so
            // prerequisites can compare them as numbers; IsOwner is 1 only when the minor's owner
            // is the initiating empire.
            minorContext.Register((StaticString)"OwnershipType", (int)minorEmpire.OwnershipType);
            minorContext.Register((StaticString)"IsOwner", minorEmpire.Owner == empire ? 1 : 0);
            if (!CheckPrerequisites(minorContext, MinorEmpirePrerequisites, failureInfos))
            {
                failed = true;
            }
        }
        for (int index = 0; index < DiplomacyPrerequisites.Length; index++)
        {
            EmpireDiplomaticRelationPrerequisite prerequisite = DiplomacyPrerequisites[index];
            // A failing prerequisite adds its own flags, with its StringValue, only when it
            // defines flags, but it marks the check as failed either way.
            if (!prerequisite.Check(empire, otherEmpire))
            {
                if (prerequisite.Flags != null)
                {
                    FailureInfo.AddFlags(prerequisite.Flags, failureInfos, prerequisite.StringValue);
                }
                failed = true;
            }
        }
        return !failed;
    }

    /// <summary>
    /// Puts the shared Costs first and the faction-bound luxury costs after them; for example, 2
    /// Costs and 1 luxury cost give a 3-element array with the luxury cost at index 2. Null arrays
    /// count as empty, so the result is never null.
    /// </summary>
    public ICost[] GetAllCosts(MinorEmpire minorEmpire)
    {
        ICost[] minorLuxuryCosts = GetMinorLuxuryCosts(minorEmpire);
        int costsCount = Costs != null ? Costs.Length : 0;
        int minorLuxuryCostsCount = minorLuxuryCosts != null ? minorLuxuryCosts.Length : 0;
        ICost[] allCosts = new ICost[costsCount + minorLuxuryCostsCount];
        if (costsCount > 0)
        {
            Array.ConstrainedCopy(Costs, 0, allCosts, 0, costsCount);
        }
        if (minorLuxuryCostsCount > 0)
        {
            Array.ConstrainedCopy(minorLuxuryCosts, 0, allCosts, costsCount, minorLuxuryCostsCount);
        }
        return allCosts;
    }

    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        // A null context skips every relation check and goes straight to the base checks.
        if (context != null)
        {
            EntityActionContext_EmpireWithRelation relationContext = context as EntityActionContext_EmpireWithRelation;
            Game.AssertNotNull(relationContext);
            // A missing minor empire, or one in the Integration ownership state, is refused
            // outright.
            if (relationContext.MinorEmpire == null || relationContext.MinorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
            {
                return false;
            }
            // A prerequisite failure stops here only when one of its flags is Discard. Other
            // failures fall through, and the Clear below removes the infos they added before the
            // base checks fill the list again.
            if (!CheckDiplomacyPrerequisites(initiator as Empire, relationContext.MinorEmpire, failureInfos) && FailureInfo.ContainsFlag((StaticString)"Discard", failureInfos))
            {
                return false;
            }
        }
        FailureInfo.Clear(failureInfos);
        if (!base.CanBeExecuted(initiator, context, failureInfos))
        {
            return false;
        }
        if (context != null)
        {
            EntityActionContext_EmpireWithRelation relationContext = context as EntityActionContext_EmpireWithRelation;
            Game.AssertNotNull(relationContext);
            Game.AssertNotNull(relationContext.MinorEmpire);
            // Minor luxury costs are checked on their own, against the initiator as the cost
            // resolution context; on failure, the CannotAfford info lists these bound clones.
            if (MinorLuxuryCosts != null)
            {
                ICost[] minorLuxuryCosts = GetMinorLuxuryCosts(relationContext.MinorEmpire);
                ICostResolutionContext costResolutionContext = initiator as ICostResolutionContext;
                if (!CheckCosts(minorLuxuryCosts, costResolutionContext, relationContext, null))
                {
                    FailureInfo.Add(FailureFlags.CannotAfford, minorLuxuryCosts, costResolutionContext, failureInfos);
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Always allowed here; derived definitions restrict it.
    /// </summary>
    public virtual bool CanBeExecutedMultipleTimes(EntityActionContext context)
    {
        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context = null, List<FailureInfo> failureInfos = null)
    {
        EntityActionContext_EmpireWithRelation relationContext = context as EntityActionContext_EmpireWithRelation;
        // Diplomacy prerequisites are checked before the base context check, so their failure
        // infos come first in the list.
        if (!CheckDiplomacyPrerequisites(initiator as Empire, relationContext.MinorEmpire, failureInfos))
        {
            return false;
        }
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        return true;
    }

    private ICost[] GetMinorLuxuryCosts(MinorEmpire minorEmpire)
    {
        CustomAnonymousCost[] costs;
        // Clones are made on every call so that Initialize with the minor faction never changes
        // the shared templates; with no minor empire or no templates the result is an empty array,
        // never null.
        if (minorEmpire != null && MinorLuxuryCosts != null)
        {
            costs = new CustomAnonymousCost[MinorLuxuryCosts.Length];
            for (int index = 0; index < MinorLuxuryCosts.Length; index++)
            {
                costs[index] = MinorLuxuryCosts[index].Clone() as CustomAnonymousCost;
                costs[index].Initialize(minorEmpire.MinorFaction);
            }
        }
        else
        {
            costs = new CustomAnonymousCost[0];
        }
        return costs;
    }
}
