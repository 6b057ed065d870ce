/*
 * Data-table definition of an encounter event, read by XmlSerializer. Its attributes set a default
 * weight and a director flag. Repeated elements list the entity types allowed as initiator and as
 * target, plus per-event weight changes, and two lookups test a type against those lists.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Data-table entry for an encounter event; properties are filled from XML attributes and elements.
/// </summary>
public class RealizationEventDefinition : DatatableElement
{
	public RealizationEventDefinition()
	{
		// These constructor values match the DefaultValue attributes, so an entry that leaves an
		// attribute out gets the same value the serializer omits when writing.
		this.DefaultWeight = 0;
		this.IgnoredByDirector = false;
	}

	[XmlAttribute("DefaultWeight")]
	[DefaultValue(0)]
	public int DefaultWeight { get; set; }

	[XmlAttribute("IgnoredByDirector")]
	[DefaultValue(false)]
	public bool IgnoredByDirector { get; set; }

	/// <summary>
	/// XmlElement on an array reads repeated sibling elements that have no wrapping element.
	/// </summary>
	[XmlElement("AvailableInitiatorType")]
	public EncounterEntityType[] AvailableInitiatorTypes { get; set; }

	[XmlElement("AvailableTargetType")]
	public EncounterEntityType[] AvailableTargetTypes { get; set; }

	[XmlElement("RealizationEventWeightChange")]
	public RealizationEventWeightChangeDefinition[] RealizationEventWeightChanges { get; set; }

	public bool IsEntityTypeAvailableAsInitiator(EncounterEntityType initiatorType)
	{
		return this.IsEntityTypeAvailable(initiatorType, this.AvailableInitiatorTypes);
	}

	public bool IsEntityTypeAvailableAsTarget(EncounterEntityType targetType)
	{
		return this.IsEntityTypeAvailable(targetType, this.AvailableTargetTypes);
	}

	private bool IsEntityTypeAvailable(EncounterEntityType entityTypeToCheck, EncounterEntityType[] entityTypes)
	{
		// No listed types, including no matching elements in the XML, means nothing is available.
		if (entityTypes == null)
		{
			return false;
		}
		for (int i = 0; i < entityTypes.Length; i++)
		{
			if (entityTypes[i] == entityTypeToCheck)
			{
				return true;
			}
		}
		return false;
	}

	public class RealizationEventWeightChangeDefinition
	{
		[XmlIgnore]
		public StaticString Name { get; private set; }

		/// <summary>
		/// StaticString is bridged through this string property; the assignments rely on
		/// conversions between string and StaticString in both directions.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}

		[XmlAttribute("WeightChange")]
		public int WeightChange { get; set; }
	}
}
