/*
 * Defines an empire improvement that is loaded from XML data tables. Category and SubCategory are
 * held as StaticString and exposed to XmlSerializer through string attribute properties that
 * convert in both directions. Prerequisites come from four typed child elements. Simulation
 * descriptors are resolved from references on first request and cached in a private field.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System.Xml.Serialization;

public class EmpireImprovementDefinition : UnlockDatatableElement, IPrerequisiteProvider, IDescriptorEffectProvider
{
    public static Cyrotor.StaticString ReadOnlyCategoryBattlePlayDeck = (Cyrotor.StaticString)"CategoryBattlePlayDeck";

    private SimulationDescriptor[] descriptors;

    public EmpireImprovementDefinition()
    {
    }

    [XmlIgnore]
    public virtual Cyrotor.StaticString Category { get; protected set; }

    [XmlIgnore]
    public virtual Cyrotor.StaticString SubCategory { get; protected set; }

    [XmlIgnore]
    public Prerequisite[] Prerequisites { get { return this.XmlSerializablePrerequisites; } }

    /// <summary>
    /// Returns the cached array when it is set. Otherwise it resolves
    /// XmlSerializableSimulationDescriptorReferences and passes the cache field by ref, so the
    /// helper can fill it for later reads.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors { get { return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); } }

    [XmlAttribute("Category")]
    public virtual string XmlSerializableCategory
    {
        get
        {
            return this.Category;
        }

        set
        {
            this.Category = value;
        }
    }

    [XmlAttribute("SubCategory")]
    public virtual string XmlSerializableSubCategory
    {
        get
        {
            return this.SubCategory;
        }

        set
        {
            this.SubCategory = value;
        }
    }

    /// <summary>
    /// XmlSerializer picks the concrete Prerequisite subtype from the element name, so only these
    /// four element kinds are read into the array.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Builds a new StaticString from "ClassEmpire" on every read.
    /// </summary>
    [XmlIgnore]
    public Cyrotor.StaticString DefaultClass { get { return (Cyrotor.StaticString)"ClassEmpire"; } }

    /// <summary>
    /// Returns simulation descriptors.
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Skips the Descriptors getter when the cache is already filled; otherwise that getter
        // does the resolution.
        return this.descriptors ?? this.Descriptors;
    }
}
