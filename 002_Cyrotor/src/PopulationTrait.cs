/*
 * XML-loaded datatable entry that describes a population trait. StaticString values are exposed
 * through plain string wrapper properties so XmlSerializer can read and write them. Tags are
 * parsed from comma-separated text into key/value pairs whenever the raw text is set. Subtraits
 * are resolved lazily from named XML references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;

public class PopulationTrait : DatatableElement
{
	public PopulationTrait()
	{
		// Setting this here makes an omitted attribute leave the trait visible in custom setup,
		// which matches the DefaultValue(true) on the property.
		this.ShowInCustom = true;
	}

	[XmlIgnore]
	public virtual StaticString Category { get; private set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}

		set
		{
			this.Category = value;
		}
	}

	[XmlIgnore]
	public StaticString SubCategory { get; private set; }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return this.SubCategory;
		}

		set
		{
			this.SubCategory = value;
		}
	}

	[DefaultValue(0)]
	[XmlAttribute("Cost")]
	public int Cost { get; set; }

	[DefaultValue(true)]
	[XmlAttribute("ShowInCustom")]
	public bool ShowInCustom { get; set; }

	[XmlElement("Tags")]
	public string XmlSerializableTags
	{
		get
		{
			return this.xmlSerializableTags;
		}

		set
		{
			this.xmlSerializableTags = value;
			// Each assignment replaces all earlier pairs, and null or empty text leaves no tags.
			this.tags.Clear();
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			string[] tagTokens = value.Split(new char[]
			{
				','
			}, StringSplitOptions.RemoveEmptyEntries);
			// Tokens are consumed in pairs, for example "a,b,c,d" gives (a,b) and (c,d). A
			// trailing odd token, as in "a,b,c", is dropped, and empty entries are removed first,
			// so "a,,b" gives (a,b).
			for (int i = 0; i < tagTokens.Length; i += 2)
			{
				if (i + 1 >= tagTokens.Length)
				{
					break;
				}
				this.tags.Add(new KeyValuePair<StaticString, StaticString>(tagTokens[i], tagTokens[i + 1]));
			}
		}
	}

	[XmlIgnore]
	public List<KeyValuePair<StaticString, StaticString>> Tags
	{
		get
		{
			return this.tags;
		}
	}

	[XmlIgnore]
	public PopulationTrait[] Subtraits
	{
		get
		{
			// Resolves the references on first read and caches the result in the subtraits field.
			return XmlNamedReference.GetInstancesFromXmlReferences<PopulationTrait>(this.XmlSerializableSubtraits, ref this.subtraits);
		}
	}

	[XmlElement("Subtrait")]
	public XmlNamedReference[] XmlSerializableSubtraits { get; set; }

	[XmlElement("Command")]
	public FactionTrait.Command[] Commands { get; set; }

	public override global::DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory
	{
		get
		{
			return global::DownloadableContentRestrictionCategory.PopulationTrait;
		}
	}

	public static readonly StaticString CategoryPoliticalTrait = "CategoryPoliticalTrait";

	public static readonly StaticString CategoryModifiersTrait = "CategoryModifiersTrait";

	public static readonly StaticString CategoryCollectionBonusTrait = "CategoryCollectionBonusTrait";

	/// <summary>
	/// Cache that the Subtraits getter fills on first read.
	/// </summary>
	private PopulationTrait[] subtraits;

	private string xmlSerializableTags;

	private const char TagsSeparator = ',';

	private List<KeyValuePair<StaticString, StaticString>> tags = new List<KeyValuePair<StaticString, StaticString>>();
}
