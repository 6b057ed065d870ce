/*
 * Defines a faction trait in the affinity mapping category that maps abstract names to ship design
 * names. The XML gives repeated ShipDesign elements, each with Abstract and ShipDesign attributes,
 * and these become the AbstractToShipDesignPairs array. On first read,
 * AbstractToShipDesignDictionary builds a lookup from that array and keeps it for all later reads.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Unity.Xml;

using Cyrotor;

public class FactionAffinityMapping : FactionTrait
{
	#region Static Fields

	public static readonly StaticString SubCategoryMajor = "MajorFactionAffinityMapping";

	#endregion

	#region Fields

	private Dictionary<string, string> abstractToShipDesignDictionary;

	#endregion

	#region Constructors

	public FactionAffinityMapping()
		: base()
	{
	}

	#endregion

	#region FactionTrait Methods

	public override StaticString Category
	{
		get
		{
			return FactionTrait.CategoryAffinityMapping;
		}
	}

	public override bool IgnoreForTraitsCount
	{
		get
		{
			return true;
		}
	}
	public override DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory
	{
		get { return DownloadableContentRestrictionCategory.FactionAffinityMapping; }
	}

	#endregion

	#region Properties

	[XmlIgnore]
	public Dictionary<string, string> AbstractToShipDesignDictionary
	{
		get
		{
			// The dictionary is built only once, so any change to AbstractToShipDesignPairs after
			// the first read does not appear in it.
			if (this.abstractToShipDesignDictionary == null)
			{
				this.abstractToShipDesignDictionary = new Dictionary<string, string>();

				// With no ShipDesign elements the array is null, and the result is an empty
				// dictionary.
				if (this.AbstractToShipDesignPairs != null)
				{
					for (int i = 0; i < AbstractToShipDesignPairs.Length; i++)
					{
						AbstractToShipDesignPair pair = this.AbstractToShipDesignPairs[i];
						// Dictionary.Add throws on a duplicate or null key, so each Abstract value
						// must appear only once.
						this.abstractToShipDesignDictionary.Add(pair.Abstract, pair.ShipDesign);
					}
				}
			}

			return this.abstractToShipDesignDictionary;
		}
	}

	[XmlElement("ShipDesign")]
	public AbstractToShipDesignPair[] AbstractToShipDesignPairs { get; set; }

	#endregion

	#region Nested Classes

	public class AbstractToShipDesignPair
	{
		#region Constructors

		public AbstractToShipDesignPair()
		{
		}

		#endregion

		#region Properties

		[XmlAttribute("Abstract")]
		public string Abstract { get; set; }

		[XmlAttribute("ShipDesign")]
		public string ShipDesign { get; set; }

		#endregion
	}

	#endregion
}
