/*
 * Describes a diplomatic action that grants a named diplomatic ability over several turns. It
 * refuses to start while the same initiator already runs one against the same target.
 * CanBeExecuted adds this check on top of the base diplomatic checks by searching the major
 * empire's labour department for ability actions that are still running. PostDeserialization only
 * reports a missing ability reference.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("EmpireDiplomaticAbilityAction")]
[XmlType("EmpireDiplomaticAbilityAction")]
public class EmpireDiplomaticAbilityActionDefinition : EmpireDiplomaticActionDefinition
{
    /// <summary>
    /// Marks this action as lasting over time, whereas the base diplomatic definition reports
    /// false.
    /// </summary>
    [XmlIgnore]
    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    [XmlAttribute("DiplomaticAbilityReference")]
    public string DiplomaticAbilityReference { get; set; }

    [XmlAttribute("Duration")]
    public int Duration { get; set; }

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
        EmpireDiplomaticAbilityAction action = new EmpireDiplomaticAbilityAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
        return action;
    }

    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CanBeExecuted(initiator, context, failureInfos))
        {
            return false;
        }
        EntityActionContext_EmpireWithRelation relationContext = context as EntityActionContext_EmpireWithRelation;
        DepartmentOfForeignAffairs departmentOfForeignAffairs = relationContext.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        // The relation is looked up from the minor empire's side; with no relation between the two
        // empires the action is refused without adding any failure info.
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(relationContext.MajorEmpire);
        if (diplomaticRelation == null)
        {
            return false;
        }
        DepartmentOfLabour departmentOfLabour = relationContext.MajorEmpire.GetAgency<DepartmentOfLabour>();
        // Any ability action of the major empire that has the same initiator, targets the same
        // entity and has RemainingTurns above zero blocks a new one. For example, one with 3 turns
        // left adds ActionAlreadyInProgress carrying 3, while one at 0 turns is ignored.
        foreach (EntityAction entityAction in departmentOfLabour.EntityActions)
        {
            EmpireDiplomaticAbilityAction abilityAction = entityAction as EmpireDiplomaticAbilityAction;
            if (abilityAction != null && abilityAction.Initiator == initiator && abilityAction.RemainingTurns > 0)
            {
                EntityActionContext_EmpireWithRelation otherContext = entityAction.Context as EntityActionContext_EmpireWithRelation;
                if (otherContext != null && otherContext.IGameEntity == relationContext.IGameEntity)
                {
                    if (failureInfos != null)
                    {
                        FailureInfo.Add(FailureFlags.ActionAlreadyInProgress, abilityAction.RemainingTurns, failureInfos);
                    }
                    return false;
                }
            }
        }
        return true;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // Only logs the error, so the definition stays loaded with an empty reference.
        if (string.IsNullOrEmpty(DiplomaticAbilityReference))
        {
            Cyrotor.Diagnostics.LogError("EmpireDiplomaticAbilityActionDefinition '{0}' DiplomaticAbilityName is null", Name);
        }
    }
}
