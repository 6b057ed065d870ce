/*
 * Describes one aspiration effect as descriptor references read from XML. Descriptors resolves
 * them through SimulationDescriptorReference, passing the private field by ref so the helper can
 * fill it. GetDescriptors yields the resolved descriptors, which PopulationActiveAspiration adds
 * to or removes from the population.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public class PopulationAspirationEffectDefinition : IDescriptorEffectProvider
{
	private SimulationDescriptor[] descriptors;

	public StaticString DefaultClass => "ClassPopulation";

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors => SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors);

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public PopulationAspirationEffectDefinition()
	{
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		SimulationDescriptor[] descriptors = Descriptors;
		for (int i = 0; i < descriptors.Length; i++)
		{
			yield return descriptors[i];
		}
	}
}
