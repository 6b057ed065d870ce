/*
 * Defines how a hull is laid out for one ship role: section pattern, slot links, prerequisites and
 * simulation descriptors, all read from XML. Three section pattern element names are accepted,
 * each mapping to a pattern type, but only the first pattern read is used. PostDeserialization
 * must run after loading. It validates and finishes the section pattern first, then has every link
 * finish against this layout.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class ShipDesignLayoutDefinition : IDescriptorEffectProvider, IPrerequisiteProvider
{
    private static Cyrotor.StaticString defaultClass = "ClassShip";

    private SimulationDescriptor[] descriptors;

    public ShipDesignLayoutDefinition()
    {
    }

    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return defaultClass;
        } // get
    } // DefaultClass

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ShipRoleReference")]
    public XmlNamedReference ShipRoleReference { get; set; }

    [XmlIgnore]
    public SectionPatternDefinition SectionPattern
    {
        get
        {
            // Only element 0 is used, and further pattern elements in the XML are ignored. Returns
            // null when none was given, which PostDeserialization rejects.
            if (this.XmlSerializableSectionPattern != null && this.XmlSerializableSectionPattern.Length > 0)
            {
                return this.XmlSerializableSectionPattern[0];
            } // if

            return null;
        } // get
    } // SectionPattern

    [XmlElement(Type = typeof(SectionPatternDefinition), ElementName = "SectionPattern")]
    [XmlElement(Type = typeof(SectionPatternDefinition_Four), ElementName = "SectionPattern_Four")]
    [XmlElement(Type = typeof(SectionPatternDefinition_Eight), ElementName = "SectionPattern_Eight")]
    public SectionPatternDefinition[] XmlSerializableSectionPattern { get; set; }

    [XmlElement(Type = typeof(SlotLinkDefinition), ElementName = "Link")]
    public SlotLinkDefinition[] Links { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The cache field is passed by ref, so the resolver helper can store its result there.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        } // get
    } // Descriptors

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Descriptors is read on each step once enumeration starts, so a null result throws at the
        // first MoveNext.
        for (int index = 0; index < this.Descriptors.Length; index++)
        {
            yield return this.Descriptors[index];
        }
    }

    public void PostDeserialization()
    {
        // The pattern is handled before the links, so links are only finished on a layout whose
        // pattern passed IsPatternValid and its own PostDeserialization.
        if (this.SectionPattern != null && this.SectionPattern.IsPatternValid())
        {
            this.SectionPattern.PostDeserialization();
        } // if
        else
        {
            // A missing or invalid pattern is fatal for this layout, and its links are then never
            // processed.
            throw new Cyrotor.Diagnostics.Exception("The ship design layout does not define a valid section pattern");
        } // else

        if (this.Links != null)
        {
            for (int index = 0; index < this.Links.Length; index++)
            {
                // Each link is given this layout as its context.
                this.Links[index].PostDeserialization(this);
            } // for
        } // if
    }
}
