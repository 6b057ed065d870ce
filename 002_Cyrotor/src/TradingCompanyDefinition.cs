/*
 * Data-table entry for a kind of trading company, read from XML, that lists simulation descriptor
 * references and a GUI element reference.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;
public class TradingCompanyDefinition : DatatableElement
{
    public TradingCompanyDefinition()
    {
    }
    [XmlElement(Type =typeof(SimulationDescriptorReference), ElementName ="SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    private SimulationDescriptor[] descriptors;

    [XmlIgnore]
    public Cyrotor.Unity.Simulation.SimulationDescriptor[] Descriptors
    {
        get
        {
            // Descriptors are resolved from the XML references on first access and cached in the
            // private field through the ref argument. XmlIgnore keeps the resolved array out of
            // serialization.
            return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    public XmlNamedReference GuiElementReference { get; set; }

    public override string ToString()
    {
        return this.Name;
    }
}
