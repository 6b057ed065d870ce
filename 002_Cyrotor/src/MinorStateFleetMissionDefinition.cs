/*
 * XML data for one fleet mission allowed in a minor state. It holds a weight, a named mission
 * reference, and fleet compositions that each list needed ship designs with optional
 * prerequisites. The named references become definitions on first access and are cached in private
 * fields.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;
using Cyrotor.Unity.Framework;
using Cyrotor;

public class MinorStateFleetMissionDefinition
{
    /// <summary>
    /// One fleet composition: the ship designs it needs, together with prerequisites that are not
    /// evaluated in this class.
    /// </summary>
    public class MinorStateFleetCompositionItem
    {
        [XmlElement(typeof(Cyrotor.Unity.Framework.InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        [XmlElement(typeof(Cyrotor.Unity.Framework.PathPrerequisite), ElementName = "PathPrerequisite")]
        [System.ComponentModel.DefaultValue(null)]
        public Prerequisite[] Prerequisites { get; set; }

        [XmlArray("NeededShips")]
        [XmlArrayItem("ShipDesign", typeof(XmlNamedReference))]
        public XmlNamedReference[] XmlSerializableNeededShips { get; set; }

        [XmlIgnore]
        public ShipDesignDefinition[] NeededShips
        {
            get
            {
                // Resolved on first read and cached; a null result is retried on the next read.
                if (this.cachedShipDesigns == null)
                {
                    this.cachedShipDesigns = XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializableNeededShips, ref this.cachedShipDesigns);
                }
                return this.cachedShipDesigns;
            }
        }

        ShipDesignDefinition[] cachedShipDesigns;
    }

    /// <summary>
    /// Weight of this mission entry; nothing in the shown types reads it.
    /// </summary>
    [XmlAttribute(AttributeName = "Weight")]
    public int Weight { get; set; }

    [XmlElement(typeof(XmlNamedReference), ElementName = "FleetMissionReference")]
    public XmlNamedReference XmlSerializableFleetMissionReference { get; set; }

    [XmlElement(Type = typeof(MinorStateFleetCompositionItem), ElementName = "FleetComposition")]
    public MinorStateFleetCompositionItem[] FleetCompositions { get; set; }

    [XmlIgnore]
    FleetMissionDefinition cachedDefinition;
    [XmlIgnore]
    public FleetMissionDefinition FleetMissionDefinition
    {
        get
        {
            if (this.cachedDefinition == null)
            {
                // The same lazy pattern as NeededShips. MinorStateDefinition.AllowsMission
                // compares against this cached instance by reference.
                this.cachedDefinition = XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableFleetMissionReference, ref this.cachedDefinition);
            }
            return this.cachedDefinition;
        }
    }
}
