/*
 * Defines, from XML, a diplomatic action that hands resources over, and builds the runtime
 * EmpireDiplomacyGiveResourcesAction from it once the initiator and context types are confirmed.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("EmpireDiplomacyGiveResourcesAction")]
[XmlType("EmpireDiplomacyGiveResourcesAction")]
public class EmpireDiplomacyGiveResourcesActionDefinition : EmpireDiplomaticActionDefinition
{
    [XmlAttribute("PopulationToDestroyCount")]
    public int PopulationToDestroyCount { get; set; }

    /// <summary>
    /// Kept out of XML directly; the serializer reads and writes these rewards through
    /// XmlSerializableResourceRewardElements below.
    /// </summary>
    [XmlIgnore]
    public ICost[] ResourceRewards { get; set; }

    /// <summary>
    /// Each ResourceReward element is read as a CustomConstructionCost into this object array, and
    /// the setter casts every element back to ICost; a null array leaves ResourceRewards null.
    /// </summary>
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "ResourceReward")]
    public object[] XmlSerializableResourceRewardElements { get { return this.ResourceRewards; } set { this.ResourceRewards = value?.Cast<ICost>().ToArray(); } }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // Returns null with a warning when the initiator is not an Empire or the context is not an
        // EntityActionContext_EmpireWithRelation, so callers must handle a null action.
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
        EmpireDiplomacyGiveResourcesAction action = new EmpireDiplomacyGiveResourcesAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
        return action;
    }
}
