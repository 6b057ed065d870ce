/*
 * Data-table entry that lists simulation descriptor references read from XML and turns them into
 * SimulationDescriptor instances. It supplies those descriptors both through Descriptors and
 * GetDescriptors, which NodeEffect adds to fleets.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class NodeEffectDefinition : DatatableElement, IDescriptorEffectProvider
{
	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			return Empire.SimulationObjectClass;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] DescriptorReferences { get; set; }

	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Resolution runs on the first read and fills the field through ref, so later reads
			// return the cached array.
			if (descriptors == null)
			{
				SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(DescriptorReferences, ref descriptors);
			}
			return descriptors;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return Descriptors;
	}
}
