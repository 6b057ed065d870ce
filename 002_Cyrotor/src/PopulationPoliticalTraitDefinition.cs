using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A population's political trait: Major or Minor (a custom population needs a major one), and the
/// descriptor the empire's population object carries for it, given by a SimulationDescriptorReference
/// element.
/// </summary>
public class PopulationPoliticalTraitDefinition : PopulationTrait
{
	private SimulationDescriptor descriptor;

	public enum TraitType
	{
		Major,
		Minor
	}

	public override StaticString Category
	{
		get
		{
			return PopulationTrait.CategoryPoliticalTrait;
		}
	}

	[XmlAttribute("Type")]
	public TraitType Type { get; set; }

	/// <summary>
	/// The politics that a population with this trait starts with (a PoliticsDefinition name).
	/// </summary>
	[XmlIgnore]
	public StaticString PoliticalType { get; private set; }

	[XmlAttribute("PoliticalType")]
	public string XmlSerializablePoliticalType
	{
		get
		{
			return this.PoliticalType;
		}

		set
		{
			this.PoliticalType = value;
		}
	}

	[XmlElement("SimulationDescriptorReference")]
	public SimulationDescriptorReference XmlSerializableSimulationDescriptorReference { get; set; }

	/// <summary>
	/// Looked up in the descriptor database on first read; null while the reference names none.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor Descriptor
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorFromXmlReference(this.XmlSerializableSimulationDescriptorReference, ref this.descriptor);
		}
	}
}
