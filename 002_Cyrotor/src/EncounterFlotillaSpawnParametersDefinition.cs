/*
 * Carries the descriptors applied to a flotilla for the spawn phase given by PhaseIndex. They are
 * read from XML as descriptor references and resolved on demand into a SimulationDescriptor array
 * under the ClassFlotilla default class.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class EncounterFlotillaSpawnParametersDefinition : IDescriptorEffectProvider
{
	private static Cyrotor.StaticString descriptorsApplicationClass = new Cyrotor.StaticString("ClassFlotilla");

	private SimulationDescriptor[] descriptors;

	public EncounterFlotillaSpawnParametersDefinition()
	{
	}

	[XmlAttribute("PhaseIndex")]
	public int PhaseIndex { get; set; }

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return EncounterFlotillaSpawnParametersDefinition.descriptorsApplicationClass;
		}
	}

	/// <summary>
	/// The descriptors field is passed by ref to the shared helper, which keeps it as a cache
	/// across calls.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
        int index = 0;
        while (index < this.Descriptors.Length)
        {
            yield return this.Descriptors[index];
            index++;
		}
	}
}
