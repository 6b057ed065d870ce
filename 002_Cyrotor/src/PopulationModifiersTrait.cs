/*
 * Population trait whose Category is fixed to the modifiers category, whatever the XML attribute
 * says, because the overridden getter ignores the stored value. It carries two modifier arrays
 * read from XML.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class PopulationModifiersTrait : PopulationTrait
{
	public PopulationModifiersTrait()
	{
	}

	public override StaticString Category
	{
		get
		{
			return PopulationTrait.CategoryModifiersTrait;
		}
	}

	[XmlArrayItem("Modifier")]
	[XmlArray("Modifiers")]
	public PopulationModifierDefinition[] Modifiers { get; set; }

	[XmlArrayItem("Modifier")]
	[XmlArray("AssimilatedModifiers")]
	public PopulationModifierDefinition[] AssimilatedModifiers { get; set; }

	/// <summary>
	/// Sub-category keys that this trait type can use.
	/// </summary>
	public static readonly StaticString SubCategoryAffinity = "Affinity";

	public static readonly StaticString SubCategoryPrimary = "Primary";

	public static readonly StaticString SubCategorySecondary = "Secondary";

	public static readonly StaticString SubCategoryCount = "Count";

	/// <summary>
	/// Composite format pattern with one placeholder that is filled to build a trait name.
	/// </summary>
	public static readonly string CountPopulationModifiersTraitName = "PopulationModifiersTraitCustom{0}Count";
}
