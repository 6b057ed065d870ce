/*
 * A definition element loaded from XML. It holds descriptor references from
 * SimulationDescriptorReference elements and a Section attribute. Descriptors resolves those
 * references, and SectionName returns the attribute as a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class TradableSubCategoryDefinition : DatatableElement
{
	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// The backing field is passed by ref so that the helper can store the resolved array
			// in it.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public StaticString SectionName
	{
		get
		{
			return this.XmlSerializableSectionName;
		}
	}

	[XmlAttribute("Section")]
	public string XmlSerializableSectionName { get; set; }

	public TradableSubCategoryDefinition()
	{
	}
}
