/*
 * Definition of an outpost action that boosts growth using trade routes, with its GrowthMultiplier
 * read from XML; it builds an OutpostActionBoostGrowthWithTradeRoutes for a ColonizedStarSystem
 * initiator.
 */
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("OutpostActionBoostGrowthWithTradeRoutesDefinition")]
[XmlType("OutpostActionBoostGrowthWithTradeRoutesDefinition")]
public class OutpostActionBoostGrowthWithTradeRoutesDefinition : OutpostActionDefinition
{
    [XmlAttribute(AttributeName = "GrowthMultiplier")]
    public float GrowthMultiplier { get; set; }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is ColonizedStarSystem))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem");
            return null;
        }
        // Any context passed in is ignored, and the action is always built with a null context;
        // any other initiator returns null with a warning.
        EntityAction action = new OutpostActionBoostGrowthWithTradeRoutes(entityActionID, this, initiator as ColonizedStarSystem, null);
        return action;
    }
}
