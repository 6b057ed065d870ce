/*
 * Data-defined distance band, together with the simulation descriptors, resolved from XML
 * references, that apply to it.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class EncounterTargetingRangeDefinition : DatatableElement, IDescriptorEffectProvider
{
	/// <summary>
	/// Class name reported through DefaultClass for every instance.
	/// </summary>
	private static StaticString descriptorsApplicationClass = "ClassSalvo";

	[XmlAttribute("MinValue")]
	[DefaultValue(0f)]
	public float MinValue { get; set; }

	[XmlAttribute("MaxValue")]
	public float MaxValue { get; set; }

	[XmlAttribute("Hidden")]
	[DefaultValue(false)]
	public bool Hidden { get; set; }

	public StaticString DefaultClass
	{
		get
		{
			return EncounterTargetingRangeDefinition.descriptorsApplicationClass;
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// The references are resolved on first use and cached in the descriptors field through
			// the ref argument.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	private SimulationDescriptor[] descriptors;

	/// <summary>
	/// Both bounds are inclusive and scaled by battleScale. With MinValue 2, MaxValue 5 and
	/// battleScale 2 the band is 4 to 10, so 10 is in range and 10.5 is not.
	/// </summary>
	public bool IsInRange(float distance, float battleScale = 1f)
	{
		return this.MinValue * battleScale <= distance && distance <= this.MaxValue * battleScale;
	}

	/// <summary>
	/// Reads Descriptors on every step, which resolves the references first if that has not
	/// happened yet.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		int index = 0;
		while (index < this.Descriptors.Length)
		{
			yield return this.Descriptors[index];
			index++;
		}
		yield break;
	}
}
