/*
 * Describes an anomaly type read from XML: its quality, whether it is indestructible, and name
 * references to simulation descriptors, encounter global effect descriptors and encounter
 * entities. XML fills the reference arrays, and the matching XmlIgnore properties turn them into
 * resolved objects on first read, caching them in private fields. ApplyDescriptors and
 * RemoveDescriptors add or remove the resolved descriptors on a simulation object. IsValid asks
 * the downloadable content service whether the anomaly's name passes its restrictions.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

public class AnomalyDefinition : DatatableElement, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
	[XmlAttribute("Quality")]
	public AnomalyDefinition.AnomalyQuality Quality { get; set; }
	[XmlAttribute("Indestructible")]
	[DefaultValue(false)]
	public bool Indestructible { get; set; }
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Resolves the references only while the cache is null; the helper receives the field
			// by ref and fills it, so later reads return the cached array.
			return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] EncounterGlobalEffectDescriptors
	{
		get
		{
			return this.encounterGlobalEffectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEncounterGlobalEffectDescriptorReferences, ref this.encounterGlobalEffectDescriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "EncounterGlobalEffectDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableEncounterGlobalEffectDescriptorReferences { get; set; }

	[XmlIgnore]
	public EncounterEntityDefinition[] EncounterEntities
	{
		get
		{
			// Unlike the two descriptor properties, this calls the resolver on every read, passing
			// the cache field by ref, and then returns that field.
			XmlNamedReference.GetInstancesFromXmlReferences<EncounterEntityDefinition>(this.XmlSerializableEncounterEntityReferences, ref this.encounterEntities);
			return this.encounterEntities;
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "EncounterEntityReference")]
	public XmlNamedReference[] XmlSerializableEncounterEntityReferences { get; set; }

	[XmlElement(Type = typeof(DummyGeneratorInfo), ElementName = "GeneratorInfo")]
	public DummyGeneratorInfo[] DummyGeneratorInfos { get; set; }

	/// <summary>
	/// Adds each resolved descriptor in array order; RemoveDescriptors walks the same array, so it
	/// removes exactly the set added here.
	/// </summary>
	public void ApplyDescriptors(SimulationObject target)
	{
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			target.AddDescriptor(this.Descriptors[i]);
		}
	}

	public void RemoveDescriptors(SimulationObject target)
	{
		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			target.RemoveDescriptor(this.Descriptors[i]);
		}
	}

	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		return this.EncounterEntities;
	}

	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		return this.EncounterGlobalEffectDescriptors;
	}

	public bool IsValid()
	{
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		bool result;
		// If the service gives no restriction result for this name, the anomaly counts as valid;
		// otherwise the result it returns decides.
		return !service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Anomaly, this.Name, out result) || result;
	}

	private SimulationDescriptor[] descriptors;

	private EncounterEntityDefinition[] encounterEntities;

	private SimulationDescriptor[] encounterGlobalEffectDescriptors;

	public enum AnomalyQuality
	{
		Negative,
		Mixed,
		Positive,
		Reduced,
		Moon
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	public struct DummyGeneratorInfo
	{
		[XmlAttribute("ExcludeFromRandomPlacement")]
		[DefaultValue(false)]
		public bool ExcludeFromRandomPlacement { get; set; }

		[XmlElement(ElementName = "PlanetFilterNot", Type = typeof(DummyGeneratorInfo.PlanetFilterNot))]
		[DefaultValue(null)]
		public DummyGeneratorInfo.PlanetFilterNot[] PlanetFilterNots { get; set; }

		public class PlanetFilterNot
		{
			[XmlText(Type = typeof(string))]
			public string Content { get; set; }
		}
	}
}
