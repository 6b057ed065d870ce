using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Math;

/// <summary>
/// What the module effects panel lists for one module category (keyed by the ModuleCategory
/// member's name): groups of properties of the module, each shown with its format while its
/// value lies in the item's interval, and the descriptors shown as special capacities.
/// </summary>
public class PanelFeatureModuleEffectsDefinition : DatatableElement
{
	[XmlElement("Category")]
	public Category[] Categories { get; set; }

	public class Category
	{
		[XmlAttribute("Title")]
		public string Title { get; set; }

		[XmlElement("Item")]
		public Item[] Items { get; set; }

		/// <summary>
		/// Null when the group lists no special capacity.
		/// </summary>
		[XmlElement("SpecialDescriptor")]
		public string[] SpecialDescriptors { get; set; }
	}

	public class Item
	{
		public Item()
		{
			this.Format = "{0}";
			this.Min = float.MinValue;
			this.Max = float.MaxValue;
		}

		/// <summary>
		/// The module property whose value the item shows.
		/// </summary>
		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get { return this.Name; }
			set { this.Name = value; }
		}

		[XmlAttribute("Title")]
		public string Title { get; set; }

		[XmlAttribute("Format")]
		public string Format { get; set; }

		[XmlAttribute("DecimalCount")]
		public int DecimalCount { get; set; }

		[XmlAttribute("IsPercentage")]
		public bool IsPercentage { get; set; }

		[XmlAttribute("Unit")]
		public string UnitLocalizationKey { get; set; }

		[XmlAttribute("Min")]
		public float Min { get; set; }

		[XmlAttribute("Max")]
		public float Max { get; set; }

		/// <summary>
		/// The values shown, bounds included: every value unless Min or Max is given.
		/// </summary>
		[XmlIgnore]
		public Interval Interval
		{
			get { return new Interval(this.Min, this.Max); }
		}
	}
}
