/*
 * Abstract base for actions started by a colonized star system, holding the initiator rules its
 * subclasses share.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

[XmlTypeAttribute(TypeName = "StarSystemAction"), XmlRootAttribute("StarSystemAction")]
public abstract class StarSystemActionDefinition : EntityActionDefinition
{
    protected StarSystemActionDefinition()
        : base()
    { }

    /// <summary>
    /// Rejects any initiator that is not a ColonizedStarSystem before the inherited checks run,
    /// then rejects a system whose node is locked; both cases return false without adding a failure
    /// flag.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        ColonizedStarSystem system = initiator as ColonizedStarSystem;

        if (system == null)
            return false;

        if (!base.CheckInitiator(initiator, failureInfos))
            return false;

        if (system.Node.IsLocked)
        {
            return false;
        }

        return true;
    }
}
