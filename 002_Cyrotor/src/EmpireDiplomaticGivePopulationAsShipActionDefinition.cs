/*
 * Definition of a diplomatic action built as EmpireDiplomaticGivePopulationAsShipAction, with a
 * population count and a fleet count read from XML. It keeps the base type checks for building the
 * action, and refuses repeated execution once the minor empire's home system holds exactly one
 * population.
 */
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("EmpireDiplomaticGivePopulationAsShipAction")]
[XmlType("EmpireDiplomaticGivePopulationAsShipAction")]
public class EmpireDiplomaticGivePopulationAsShipActionDefinition : EmpireDiplomaticActionDefinition
{
    [XmlAttribute("PopulationCount")]
    public int PopulationCount { get; set; }

    [XmlAttribute("FleetCount")]
    public int FleetCount { get; set; }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // Returns null with a warning on a non-Empire initiator or a context of the wrong type.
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
        EmpireDiplomaticGivePopulationAsShipAction action = new EmpireDiplomaticGivePopulationAsShipAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
        return action;
    }

    public override bool CanBeExecutedMultipleTimes(EntityActionContext context)
    {
        if (!base.CanBeExecutedMultipleTimes(context))
        {
            return false;
        }
        // Only a home system population of exactly 1 stops repetition. Zero, more than one, or a
        // missing department or home system still allow it; for example, a home system with 3
        // population returns true.
        EntityActionContext_EmpireWithRelation relationContext = context as EntityActionContext_EmpireWithRelation;
        if (relationContext != null && relationContext.MinorEmpire != null)
        {
            DepartmentOfTheInterior departmentOfTheInterior = relationContext.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior != null && departmentOfTheInterior.HomeSystem != null && departmentOfTheInterior.HomeSystem.PopulationCount == 1)
            {
                return false;
            }
        }
        return true;
    }
}
