/*
 * Defines the super colonization fleet action, a colonize action that uses the super colonizer
 * ship role. It keeps the inherited colonize checks. It also requires the initiator's empire to
 * have a super colonizer, and a target planet whose star system has no non-lost colony and is not
 * already being colonized. XML supplies an optional temporary effect, validated after
 * deserialization, and a property name to reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlTypeAttribute(TypeName = "SuperColonizeFleetAction"), XmlRootAttribute("SuperColonizeFleetAction")]
public class SuperColonizeFleetActionDefinition : ColonizeFleetActionDefinition
{
    /// <summary>
    /// Returned through the ShipRoleName override, so inherited code that reads ShipRoleName gets
    /// this role.
    /// </summary>
    private static readonly StaticString ReadOnlyShipRoleName = "ShipRoleSuperColonizer";

    public SuperColonizeFleetActionDefinition()
        : base()
    { }

    protected override StaticString ShipRoleName
    {
        get
        {
            return ReadOnlyShipRoleName;
        }
    }

    /// <summary>
    /// Optional; a null value means no temporary effect and skips the DurationProperty check in
    /// PostDeserialization.
    /// </summary>
    [XmlElement(ElementName = "TemporaryEffect")]
    [DefaultValue(null)]
    public ColonizationTemporaryEffectReference ColonizationTemporaryEffect { get; set; }

    [XmlIgnore]
    public StaticString PropertyToReset { get; private set; }

    /// <summary>
    /// String mirror of PropertyToReset for the XML attribute of the same name.
    /// </summary>
    [XmlAttribute(AttributeName = "PropertyToReset")]
    public string XmlSerializablePropertyToReset
    {
        get { return this.PropertyToReset; }
        set { this.PropertyToReset = value; }
    }

    /// <summary>
    /// The context is checked first, then the initiator; either mismatch logs an error and returns
    /// null rather than building an action.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_Planet contextPlanet = context as EntityActionContext_Planet;
        if (contextPlanet == null)
        {
            Game.LogError("The context is not of type EntityActionContext_Planet.");
            return null;
        }

        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new SuperColonizeFleetAction(entityActionID, this, fleet, contextPlanet);
    }

    /// <summary>
    /// A temporary effect declared without a DurationProperty is reported as a data error but kept;
    /// deserialization carries on.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.ColonizationTemporaryEffect != null && StaticString.IsNullOrEmpty(this.ColonizationTemporaryEffect.DurationProperty))
        {
            Data.LogError("{0} {1} has an invalid TemporaryEffect DurationProperty.", this.GetType(), this.Name);
        }
    }

    /// <summary>
    /// After the inherited colonize checks, the initiator's empire must have a super colonizer;
    /// that case returns false without a failure flag.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos))
        {
            return false;
        }

        Empire empire = initiator.GetEmpire();
        Game.AssertNotNull(empire);
        if (!empire.HasSuperColonizer)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A context of the wrong type throws rather than returning false. Every colony recorded at the
    /// planet's star system node position is examined, and any one in a state other than Lost fails
    /// with SystemAlreadyColonized. Example: a node whose only colony is Lost passes the loop and
    /// then fails only if a colonization is already under way there.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
            return false;

        EntityActionContext_Planet contextPlanet = context as EntityActionContext_Planet;
        if (contextPlanet == null)
            throw new Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", context.GetType());

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);

        IEnumerable<ColonizedStarSystem> colonies = colonizedStarSystemRepositoryService.GetValues(contextPlanet.Planet.StarSystemNode.NodePosition);
        foreach (ColonizedStarSystem colony in colonies)
        {
            if (colony.State != StarSystemState.Lost)
            {
                FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                return false;
            }
        }

        if (contextPlanet.Planet.StarSystemNode.IsBeingColonized())
        {
            FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// XML shape of the temporary effect: a Name and the name of the property holding its duration,
    /// each stored as a StaticString behind a string attribute.
    /// </summary>
    public class ColonizationTemporaryEffectReference
    {
        [XmlAttribute(AttributeName = "Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute(AttributeName = "DurationProperty")]
        public string XmlSerializableDurationProperty
        {
            get { return this.DurationProperty; }
            set { this.DurationProperty = value; }
        }

        [XmlIgnore]
        public StaticString DurationProperty { get; private set; }
    }
}
