/*
 * Pairs a phase index with a targeting range name, holding the name as StaticString and reading it
 * from a string RangeName attribute.
 */
using Cyrotor;
using System.Xml.Serialization;

public class EncounterFlotillaMatchTargetingRangeDefinition
{
    [XmlAttribute("PhaseIndex")]
    public int PhaseIndex { get; set; }

    [XmlIgnore]
    public virtual Cyrotor.StaticString RangeName { get; protected set; }

    [XmlAttribute("RangeName")]
    public string XmlSerializableRangeName { get { return this.RangeName; } set { this.RangeName = value; } }
}
