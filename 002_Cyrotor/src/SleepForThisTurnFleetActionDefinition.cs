/*
 * Variant of the sleep fleet action that keeps all of its inherited checks and flags but builds a
 * SleepForThisTurnFleetAction instead; only BuildEntityAction is overridden.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "SleepForThisTurnFleetAction"), XmlRootAttribute("SleepForThisTurnFleetAction")]
public class SleepForThisTurnFleetActionDefinition : SleepFleetActionDefinition
{
    public SleepForThisTurnFleetActionDefinition()
        : base()
    { }

    /// <summary>
    /// Same type check as the parent: a non-Fleet initiator logs an error and returns null.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new SleepForThisTurnFleetAction(entityActionID, this, fleet);
    }
}
