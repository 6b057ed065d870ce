/*
 * Describes a tradable category loaded from XML: the simulation descriptors it grants, its
 * prerequisites and meta-prerequisites, and the subcategories it contains. Descriptors and
 * subcategories are given as references and resolved into cached arrays on first access.
 * TradableCategory uses the resolved subcategories to build its TradableSubCategory children. A
 * second class carries a TradableCategory as event data.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class TradableCategoryDefinition : DatatableElement, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
    private SimulationDescriptor[] descriptors;

    private TradableSubCategoryDefinition[] subCategories;

    public TradableCategoryDefinition()
    {
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors); }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    /// <summary>
    /// Virtual, so a derived definition can override it; by default it returns the array read from
    /// XML, which may be null.
    /// </summary>
    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.XmlSerializablePrerequisites;
        }
    }

    [XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
    public MetaPrerequisite[] MetaPrerequisites { get; set; }

    [XmlElement("SubCategory")]
    public XmlNamedReference[] SubCategoryReferences { get; set; }

    [XmlIgnore]
    public TradableSubCategoryDefinition[] SubCategories
    {
        get
        {
            // Resolves the SubCategory references once and keeps the result in the private array
            // passed by reference.
            return XmlNamedReference.GetInstancesFromXmlReferences(this.SubCategoryReferences, ref this.subCategories);
        }
    }

    /// <summary>
    /// Missing SubCategory elements are logged as an error; no default array is set.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.SubCategoryReferences == null)
        {
            Data.LogError("{0} {1} has no SubCategories", this.GetType(), this.Name);
        }
    }
}

/// <summary>
/// Event data that names the category that changed.
/// </summary>
public class TradableCategoryUpdatedEventArgs : EventArgs
{
    public TradableCategoryUpdatedEventArgs(TradableCategory tradableCategory)
    {
        this.TradableCategory = tradableCategory;
    }

    public TradableCategory TradableCategory { get; private set; }
}
