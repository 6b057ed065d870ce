/*
 * Holds a population trait loaded from XML as a list of collection bonus items, each with a
 * Threshold, a Class and simulation descriptor references. After XmlSerializer fills the arrays,
 * PostDeserialization must run so that Items is never null and every item's DefaultClass is at
 * least StaticString.Empty. Each item resolves its descriptors from the reference list on demand
 * and caches them in a field passed by ref. Items can also be read and written through the custom
 * attribute and element serializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;

public class PopulationCollectionBonusTrait : PopulationTrait
{
	private StaticString customEquivalent;

	public override StaticString Category
	{
		get
		{
			return PopulationTrait.CategoryCollectionBonusTrait;
		}
	}

	[XmlIgnore]
	public StaticString CustomEquivalent
	{
		get
		{
			return this.customEquivalent;
		}
	}

	/// <summary>
	/// The XML attribute goes through this string wrapper because the backing field is a
	/// StaticString; the getter converts it to a string implicitly.
	/// </summary>
	[XmlAttribute("CustomEquivalent")]
	public string XmlSerializableCustomEquivalent
	{
		get
		{
			return this.customEquivalent;
		}
		set
		{
			this.customEquivalent = value;
		}
	}

	[XmlElement(ElementName = "CollectionBonus", Type = typeof(Item))]
	public Item[] Items { get; set; }

	public override void PostDeserialization()
	{
		if (this.Items != null)
		{
			for (int i = 0; i < this.Items.Length; i++)
			{
				this.Items[i].OnPostDeserialize();
			}
		}
		else
		{
			// A missing CollectionBonus list becomes an empty array, so callers can loop over
			// Items without a null check.
			this.Items = new Item[0];
		}
	}

	public class Item : IDescriptorEffectProvider, ISerializable
	{
		private SimulationDescriptor[] descriptors;

		public Item()
		{
		}

		[XmlAttribute("Threshold")]
		public int Threshold { get; set; }

		[XmlIgnore]
		public StaticString DefaultClass { get; private set; }

		[XmlIgnore]
		public SimulationDescriptor[] Descriptors
		{
			get
			{
				return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
			}
		}

		[XmlAttribute("Class")]
		public string XmlSerializableDefaultClass
		{
			get
			{
				return (string)this.DefaultClass;
			}
			set
			{
				this.DefaultClass = value;
			}
		}

		[XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
		public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

		public void OnPostDeserialize()
		{
			if (this.DefaultClass == null)
			{
				this.DefaultClass = StaticString.Empty;
			}
		}

		public IEnumerable<SimulationDescriptor> GetDescriptors()
		{
			for (int i = 0; i < this.Descriptors.Length; i++)
			{
                yield return this.Descriptors[i];
            }
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.Threshold = serializer.SerializeAttribute<int>("Threshold", this.Threshold);
			this.XmlSerializableDefaultClass = serializer.SerializeAttribute<string>("Class", this.XmlSerializableDefaultClass);
		}

		/// <summary>
		/// The custom serializer writes the references under the element name SimulationDescriptor.
		/// The XmlSerializer path reads the same property as SimulationDescriptorReference.
		/// </summary>
		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.XmlSerializableSimulationDescriptorReferences = serializer.SerializeElement<SimulationDescriptorReference>("SimulationDescriptor", this.XmlSerializableSimulationDescriptorReferences);
		}
	}
}
