/*
 * Describes one population type as data-table XML, and turns its trait references into trait
 * objects, cached lazily by category. It also flattens it to one comma-joined string and back, and
 * reads older saves through a versioned custom serializer. It checks a custom population against a
 * point pool as well. The traits, political, modifier, collection-bonus and modifier-definition
 * caches are shared state. They are built on first access in a fixed chain: Traits resolves the
 * references, InitializeTraitDefinitions sorts GetTraits output, and InitializeModifiersProviders
 * reads modifierTraits. Assigning XmlSerializableTraits empties the whole chain. Encode and Decode
 * must agree on the exact order and count of fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using String = Cyrotor.String;

/// <summary>
/// Version 2 adds the UniqueId attribute to saves, version 3 the Desires element to the current
/// layout. Version 0 saves keep political, modifier and collection-bonus traits in separate
/// elements, and SerializeElements merges them.
/// </summary>
[SerializationVersion(3u)]
public class PopulationDefinition : ISerializable, IDatatableElement, ISupervisorGainProvider, ICustomizableElement
{
	/// <summary>
	/// Holds a population's starting score and trend for one politics, which is referenced by name.
	/// </summary>
	public class PopulationPoliticsDefinition : ISerializable
	{
		[XmlAttribute("BaseScore")]
		public float BaseScore
		{
			get;
			set;
		}

		[XmlAttribute("BaseTrend")]
		public float BaseTrend
		{
			get;
			set;
		}

		[XmlIgnore]
		public XmlNamedReference PoliticsReference
		{
			get;
			private set;
		}

		/// <summary>
		/// Mirrors PoliticsReference as a plain name for XML and the custom serializer. It reads as
		/// an empty string when no reference is set. The setter always builds a new reference, even
		/// for a null or empty value.
		/// </summary>
		[XmlAttribute("PoliticsReference")]
		public string XmlSerializablePoliticsReference
		{
			get
			{
				if (PoliticsReference != null)
				{
					return PoliticsReference.Name;
				}
				return string.Empty;
			}
			set
			{
				PoliticsReference = new XmlNamedReference(value);
			}
		}

		public PopulationPoliticsDefinition(StaticString politics, float baseScore, float baseTrend)
		{
			// Passing through the string setter makes the constructor build PoliticsReference the
			// same way that deserialization does.
			XmlSerializablePoliticsReference = politics;
			BaseScore = baseScore;
			BaseTrend = baseTrend;
		}

		public PopulationPoliticsDefinition()
		{
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			BaseScore = serializer.SerializeAttribute("BaseScore", BaseScore);
			BaseTrend = serializer.SerializeAttribute("BaseTrend", BaseTrend);
			XmlSerializablePoliticsReference = serializer.SerializeAttribute("PoliticsReference", XmlSerializablePoliticsReference);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}

	/// <summary>
	/// Pairs a planet score formula with prerequisites that select it;
	/// GetPlanetScoreFormulaForPopulation picks the first entry that applies.
	/// </summary>
	public class PopulationPlanetScoreFormula : IPrerequisiteProvider, ISerializable
	{
		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
		[XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
		public Prerequisite[] Prerequisites
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(string), ElementName = "Formula")]
		public string Formula
		{
			get;
			set;
		}

		/// <summary>
		/// Formula is the only member that the custom serializer writes. Prerequisites travel only
		/// through the XmlElement attributes.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			Formula = serializer.SerializeElement("Formula", Formula);
		}
	}

	public static readonly StaticString PopulationPoolPointRegistryPath = "Gameplay/CustomFaction/PopulationPointPool";

	public static readonly StaticString PopulationRandom = "AffinityRandom";

	public static readonly StaticString CustomAffinityDescriptorName = "ClassPopulationCustomAffinity";

	private static SimulationDescriptor customAffinityDescriptor = null;

	private string localizedName;

	private string affinityName;

	private XmlNamedReference[] traitsReferences;

	private PopulationPoliticalTraitDefinition[] politicalTraits;

	private PopulationModifiersTrait[] modifierTraits;

	private PopulationCollectionBonusTrait collectionBonusTrait;

	private PopulationModifierDefinition[] modifierDefinitions;

	private PopulationModifierDefinition[] assimilatedModifierDefinitions;

	private PopulationCollectionBonusTrait.Item[] collectionBonusItems;

	private PopulationTrait[] traits;

	/// <summary>
	/// Looked up by CustomAffinityDescriptorName on first access and then shared by all instances.
	/// While the lookup leaves it null, every access tries the database again.
	/// </summary>
	public static SimulationDescriptor CustomAffinityDescriptor
	{
		get
		{
			if (customAffinityDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>();
				database.TryGetValue(CustomAffinityDescriptorName, out customAffinityDescriptor);
			}
			return customAffinityDescriptor;
		}
	}

	[XmlElement("SupervisorGain")]
	public SupervisorGain[] SupervisorGains
	{
		get;
		set;
	}

	[XmlArray("DefaultPolitics")]
	[XmlArrayItem(Type = typeof(PopulationPoliticsDefinition), ElementName = "Politics")]
	public PopulationPoliticsDefinition[] DefaultPolitics
	{
		get;
		set;
	}

	/// <summary>
	/// Resolves XmlSerializableTraits into trait objects on first access and caches them. Entries
	/// that resolve to null are logged and dropped, so the array can be shorter than the reference
	/// array.
	/// </summary>
	[XmlIgnore]
	public PopulationTrait[] Traits
	{
		get
		{
			if (traits == null)
			{
				XmlNamedReference.GetInstancesFromXmlReferences(XmlSerializableTraits, ref traits);
				List<PopulationTrait> foundTraits = new List<PopulationTrait>(traits);
				// Walking from the end means RemoveAt never shifts entries not yet visited. i
				// still indexes the same position in traitsReferences for the warning.
				for (int i = foundTraits.Count - 1; i >= 0; i--)
				{
					if (foundTraits[i] == null)
					{
						Game.LogWarning("Removed trait '{0}' from Population '{1}' because it could not be found", traitsReferences[i].Name, Name);
						foundTraits.RemoveAt(i);
					}
				}
				traits = foundTraits.ToArray();
			}
			return traits;
		}
	}

	[XmlElement("Trait")]
	public XmlNamedReference[] XmlSerializableTraits
	{
		get
		{
			return traitsReferences;
		}
		// Every trait-derived cache is emptied here, so the next read of Traits or of any category
		// property rebuilds it from the new references.
		set
		{
			traitsReferences = value;
			traits = null;
			politicalTraits = null;
			modifierTraits = null;
			collectionBonusTrait = null;
			modifierDefinitions = null;
			assimilatedModifierDefinitions = null;
			collectionBonusItems = null;
		}
	}

	/// <summary>
	/// The category properties below all build their caches through InitializeTraitDefinitions on
	/// first access, so reading them fixes the trait split until XmlSerializableTraits is assigned
	/// again.
	/// </summary>
	[XmlIgnore]
	public PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions
	{
		get
		{
			InitializeTraitDefinitions();
			return politicalTraits;
		}
	}

	[XmlIgnore]
	public PopulationModifiersTrait[] ModifierTraits
	{
		get
		{
			InitializeTraitDefinitions();
			return modifierTraits;
		}
	}

	[XmlIgnore]
	public PopulationCollectionBonusTrait CollectionBonusTrait
	{
		get
		{
			InitializeTraitDefinitions();
			return collectionBonusTrait;
		}
	}

	/// <summary>
	/// Flattened modifier definitions gathered from every modifiers trait in trait order; built
	/// together with the assimilated list.
	/// </summary>
	[XmlIgnore]
	public PopulationModifierDefinition[] PopulationModifiersProviders
	{
		get
		{
			InitializeModifiersProviders();
			return modifierDefinitions;
		}
	}

	[XmlIgnore]
	public PopulationModifierDefinition[] AssimilatedPopulationModifiersProviders
	{
		get
		{
			InitializeModifiersProviders();
			return assimilatedModifierDefinitions;
		}
	}

	/// <summary>
	/// Caches the items of the collection bonus trait. This is an empty array, never null, when the
	/// population has no such trait or the trait has no items.
	/// </summary>
	[XmlIgnore]
	public PopulationCollectionBonusTrait.Item[] CollectionBonuses
	{
		get
		{
			if (collectionBonusItems == null)
			{
				if (CollectionBonusTrait != null)
				{
					collectionBonusItems = CollectionBonusTrait.Items;
				}
				if (collectionBonusItems == null)
				{
					collectionBonusItems = new PopulationCollectionBonusTrait.Item[0];
				}
			}
			return collectionBonusItems;
		}
	}

	/// <summary>
	/// Added to saves in version 3; SerializeElements leaves it untouched for older saves.
	/// </summary>
	[XmlArray("Desires")]
	[XmlArrayItem(Type = typeof(XmlNamedReference), ElementName = "AspirationReference")]
	public XmlNamedReference[] Desires
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	[XmlArray("Wills")]
	[XmlArrayItem(Type = typeof(XmlNamedReference), ElementName = "AspirationReference")]
	public XmlNamedReference[] Wills
	{
		get;
		set;
	}

	[XmlArray("PlanetScoreFormulae")]
	[XmlArrayItem(Type = typeof(PopulationPlanetScoreFormula), ElementName = "PlanetScoreFormula")]
	public PopulationPlanetScoreFormula[] PopulationPlanetScoreFormulae
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "AffinityMapping")]
	public XmlNamedReference AffinityMapping
	{
		get;
		set;
	}

	[XmlAttribute("AffinityName")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
		set
		{
			Name = value;
		}
	}

	/// <summary>
	/// When no localized name was given, or it is empty, the getter builds one from Name through
	/// the GUI lookup and keeps it.
	/// </summary>
	[XmlAttribute("LocalizedName")]
	public string LocalizedName
	{
		get
		{
			if (string.IsNullOrEmpty(localizedName))
			{
				localizedName = Gui.GetLocalizedTitle(Name);
			}
			return localizedName;
		}
		set
		{
			localizedName = value;
		}
	}

	[XmlAttribute("Standard")]
	[DefaultValue(false)]
	public bool IsStandard
	{
		get;
		set;
	}

	[XmlIgnore]
	public string FileName
	{
		get;
		set;
	}

	/// <summary>
	/// The -1 default matches the constructor, so XmlSerializer leaves the attribute out for
	/// populations with no assigned id.
	/// </summary>
	[XmlAttribute("UniquePopulationId")]
	[DefaultValue(-1)]
	public int UniquePopulationId
	{
		get;
		set;
	}

	[XmlArray("GrowthBoostLuxuryOptions")]
	[XmlArrayItem(ElementName = "Luxury")]
	public string[] GrowthBoostLuxuryOptions
	{
		get;
		set;
	}

	[XmlAttribute("IsInvincible")]
	[DefaultValue(false)]
	public bool IsInvincible
	{
		get;
		set;
	}

	[XmlAttribute("IsUnmovable")]
	[DefaultValue(false)]
	public bool IsUnmovable
	{
		get;
		set;
	}

	public PopulationDefinition()
	{
		UniquePopulationId = -1;
	}

	/// <summary>
	/// Starts remainingPoints at the pool value from the registry, then subtracts the mapping cost
	/// and every trait cost. Example: pool 10, mapping cost 3, traits costing 2 and 4 give 1. The
	/// result is true only when at least one political trait is of Major type, whatever the points.
	/// A null mapping returns false, with remainingPoints left at the full pool.
	/// </summary>
	public static bool WouldBeValidCustomPopulation(FactionAffinityMapping affinityMapping, IEnumerable<PopulationTrait> traits, out int remainingPoints)
	{
		remainingPoints = Runtime.Registry.GetValue<int>(PopulationPoolPointRegistryPath);
		if (affinityMapping == null)
		{
			return false;
		}
		remainingPoints -= affinityMapping.Cost;
		bool result = false;
		foreach (PopulationTrait trait in traits)
		{
			remainingPoints -= trait.Cost;
			if (trait.Category == PopulationTrait.CategoryPoliticalTrait)
			{
				PopulationPoliticalTraitDefinition populationPoliticalTraitDefinition = trait as PopulationPoliticalTraitDefinition;
				Game.AssertNotNull(populationPoliticalTraitDefinition);
				if (populationPoliticalTraitDefinition != null)
				{
					result |= populationPoliticalTraitDefinition.Type == PopulationPoliticalTraitDefinition.TraitType.Major;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Writes fields in a fixed order: name, localized name, id and mapping name, then a count
	/// followed by that many entries for each list. Gains take three fields each and politics
	/// three; traits, desires, wills and luxuries take one. Example: one gain with null Tags and
	/// all lists otherwise empty gives "Name,Loc,5,Map,1,Gain,1.5,,0,0,0,0,0", which is 13 fields.
	/// </summary>
	public static string Encode(PopulationDefinition population)
	{
		List<string> fields = new List<string>();
		fields.Add(population.XmlSerializableName);
		fields.Add(population.LocalizedName);
		fields.Add(population.UniquePopulationId.ToString());
		fields.Add((population.AffinityMapping != null) ? population.AffinityMapping.XmlSerializableName : string.Empty);
		fields.Add(((population.SupervisorGains != null) ? population.SupervisorGains.Length : 0).ToString());
		if (population.SupervisorGains != null)
		{
			for (int i = 0; i < population.SupervisorGains.Length; i++)
			{
				SupervisorGain supervisorGain = population.SupervisorGains[i];
				fields.Add(supervisorGain.Name);
				// Numbers are written with the invariant culture so that Decode's invariant
				// parsing reads them back the same on any locale.
				fields.Add(supervisorGain.Weight.ToString(CultureInfo.InvariantCulture));
				fields.Add((supervisorGain.Tags != null) ? supervisorGain.ToString() : string.Empty);
			}
		}
		fields.Add(((population.DefaultPolitics != null) ? population.DefaultPolitics.Length : 0).ToString());
		if (population.DefaultPolitics != null)
		{
			for (int j = 0; j < population.DefaultPolitics.Length; j++)
			{
				PopulationPoliticsDefinition populationPoliticsDefinition = population.DefaultPolitics[j];
				fields.Add(populationPoliticsDefinition.XmlSerializablePoliticsReference);
				fields.Add(populationPoliticsDefinition.BaseScore.ToString(CultureInfo.InvariantCulture));
				fields.Add(populationPoliticsDefinition.BaseTrend.ToString(CultureInfo.InvariantCulture));
			}
		}
		fields.Add(((population.XmlSerializableTraits != null) ? population.XmlSerializableTraits.Length : 0).ToString());
		if (population.XmlSerializableTraits != null)
		{
			for (int k = 0; k < population.XmlSerializableTraits.Length; k++)
			{
				fields.Add(population.XmlSerializableTraits[k].Name);
			}
		}
		fields.Add(((population.Desires != null) ? population.Desires.Length : 0).ToString());
		if (population.Desires != null)
		{
			for (int l = 0; l < population.Desires.Length; l++)
			{
				fields.Add(population.Desires[l].Name);
			}
		}
		fields.Add(((population.Wills != null) ? population.Wills.Length : 0).ToString());
		if (population.Wills != null)
		{
			for (int m = 0; m < population.Wills.Length; m++)
			{
				fields.Add(population.Wills[m].XmlSerializableName);
			}
		}
		fields.Add(((population.GrowthBoostLuxuryOptions != null) ? population.GrowthBoostLuxuryOptions.Length : 0).ToString());
		if (population.GrowthBoostLuxuryOptions != null)
		{
			fields.AddRange(population.GrowthBoostLuxuryOptions);
		}
		return string.Join(",", fields.ToArray());
	}

	/// <summary>
	/// Any failure while parsing, such as a missing field, a bad number or a short string, is
	/// caught and returns null instead of a partial population. Only a null or empty input throws.
	/// </summary>
	public static PopulationDefinition Decode(string encodedPop)
	{
		if (string.IsNullOrEmpty(encodedPop))
		{
			throw new ArgumentNullException("codedFaction");
		}
		try
		{
			PopulationDefinition populationDefinition = new PopulationDefinition();
			string[] encodedFields = encodedPop.Split(String.Separators);
			// cursor advances once per consumed field, so reads must follow
			// Encode's write order exactly.
			int cursor = 0;
			populationDefinition.XmlSerializableName = encodedFields[cursor++];
			populationDefinition.LocalizedName = encodedFields[cursor++];
			int uniquePopulationId = int.Parse(encodedFields[cursor++]);
			populationDefinition.UniquePopulationId = uniquePopulationId;
			string affinityMappingName = encodedFields[cursor++];
			if (!string.IsNullOrEmpty(affinityMappingName))
			{
				populationDefinition.AffinityMapping = new XmlNamedReference(affinityMappingName);
			}
			// Each gain is written as three fields. Only name and weight are read back, the third
			// field is skipped, and the rebuilt gains carry no tags.
			populationDefinition.SupervisorGains = new SupervisorGain[int.Parse(encodedFields[cursor++])];
			for (int i = 0; i < populationDefinition.SupervisorGains.Length; i++)
			{
				populationDefinition.SupervisorGains[i] = new SupervisorGain(encodedFields[cursor++], float.Parse(encodedFields[cursor++], CultureInfo.InvariantCulture));
				cursor++;
			}
			populationDefinition.DefaultPolitics = new PopulationPoliticsDefinition[int.Parse(encodedFields[cursor++])];
			for (int j = 0; j < populationDefinition.DefaultPolitics.Length; j++)
			{
				populationDefinition.DefaultPolitics[j] = new PopulationPoliticsDefinition(encodedFields[cursor++], float.Parse(encodedFields[cursor++], CultureInfo.InvariantCulture), float.Parse(encodedFields[cursor++], CultureInfo.InvariantCulture));
			}
			// Assigning a new array through this setter empties the trait caches before the array
			// is filled in below.
			populationDefinition.XmlSerializableTraits = new XmlNamedReference[int.Parse(encodedFields[cursor++])];
			for (int k = 0; k < populationDefinition.XmlSerializableTraits.Length; k++)
			{
				populationDefinition.XmlSerializableTraits[k] = new XmlNamedReference(encodedFields[cursor++]);
			}
			populationDefinition.Desires = new XmlNamedReference[int.Parse(encodedFields[cursor++])];
			for (int l = 0; l < populationDefinition.Desires.Length; l++)
			{
				populationDefinition.Desires[l] = new XmlNamedReference(encodedFields[cursor++]);
			}
			populationDefinition.Wills = new XmlNamedReference[int.Parse(encodedFields[cursor++])];
			for (int m = 0; m < populationDefinition.Wills.Length; m++)
			{
				populationDefinition.Wills[m] = new XmlNamedReference(encodedFields[cursor++]);
			}
			populationDefinition.GrowthBoostLuxuryOptions = new string[int.Parse(encodedFields[cursor++])];
			for (int n = 0; n < populationDefinition.GrowthBoostLuxuryOptions.Length; n++)
			{
				populationDefinition.GrowthBoostLuxuryOptions[n] = encodedFields[cursor++];
			}
			return populationDefinition;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Returns the fourth field, the affinity mapping name, which is written right after name,
	/// localized name and id. It does this without a full Decode; the field is empty when the
	/// population had no mapping.
	/// </summary>
	public static StaticString ExtractAffinityMapping(string encodedPop)
	{
		string[] encodedFields = encodedPop.Split(String.Separators);
		return encodedFields[3];
	}

	/// <summary>
	/// Saves older than version 2 have no UniqueId attribute, so the id keeps its current value, -1
	/// after construction.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		uint versionNumber = versionProvider.GetVersionNumber();
		XmlSerializableName = serializer.SerializeAttribute("AffinityName", XmlSerializableName);
		if (versionNumber >= 2)
		{
			UniquePopulationId = serializer.SerializeAttribute("UniqueId", UniquePopulationId);
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		uint versionNumber = versionProvider.GetVersionNumber();
		// Version 0 saves store political traits, modifier traits and the collection bonus trait
		// as separate elements. They are merged in that order into one reference list, which is
		// assigned at the end; this assignment also empties the trait caches.
		if (versionNumber < 1)
		{
			List<XmlNamedReference> mergedTraitReferences = new List<XmlNamedReference>();
			XmlNamedReference[] other = null;
			AffinityMapping = serializer.SerializeElement("AffinityMapping", AffinityMapping);
			SupervisorGains = serializer.SerializeElement("SupervisorGains", SupervisorGains);
			DefaultPolitics = serializer.SerializeElement("DefaultPolitics", DefaultPolitics);
			other = serializer.SerializeElement("PoliticalTraits", other);
			mergedTraitReferences.AddRange(other);
			other = null;
			Desires = serializer.SerializeElement("Desires", Desires);
			other = serializer.SerializeElement("ModifiersTraits", other);
			mergedTraitReferences.AddRange(other);
			other = null;
			Wills = serializer.SerializeElement("Wills", Wills);
			PopulationPlanetScoreFormulae = serializer.SerializeElement("PlanetScoreFormulae", PopulationPlanetScoreFormulae);
			XmlNamedReference item = default(XmlNamedReference);
			item = serializer.SerializeElement("CollectionBonusTrait", item);
			mergedTraitReferences.Add(item);
			item = default(XmlNamedReference);
			LocalizedName = serializer.SerializeElement("LocalizedName", LocalizedName);
			XmlSerializableTraits = mergedTraitReferences.ToArray();
		}
		else
		{
			AffinityMapping = serializer.SerializeElement("AffinityMapping", AffinityMapping);
			SupervisorGains = serializer.SerializeElement("SupervisorGains", SupervisorGains);
			DefaultPolitics = serializer.SerializeElement("DefaultPolitics", DefaultPolitics);
			XmlSerializableTraits = serializer.SerializeElement("Traits", XmlSerializableTraits);
			// Saves of versions 1 and 2 carry no desires, so Desires keeps its current value.
			if (versionNumber >= 3)
			{
				Desires = serializer.SerializeElement("Desires", Desires);
			}
			Wills = serializer.SerializeElement("Wills", Wills);
			PopulationPlanetScoreFormulae = serializer.SerializeElement("PlanetScoreFormulae", PopulationPlanetScoreFormulae);
			LocalizedName = serializer.SerializeElement("LocalizedName", LocalizedName);
		}
	}

	/// <summary>
	/// A population is excluded when the content service exists, can check the name and reports it
	/// as restricted. If the service is missing or cannot check, that step is skipped and only the
	/// traits are tested. failureInfo comes from the first trait that fails.
	/// </summary>
	public virtual bool IsIncludedInDownloadableContent(out FailureInfo failureInfo)
	{
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		failureInfo = null;
		bool result = false;
		if (service != null && service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Population, Name, out result, out failureInfo) && !result)
		{
			return false;
		}
		if (Traits != null)
		{
			for (int i = 0; i < Traits.Length; i++)
			{
				if (!Traits[i].IsIncludedInDownloadableContent(out failureInfo))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Only logs an error for a population without growth-boost luxuries; the data is left as it
	/// is.
	/// </summary>
	public virtual void PostDeserialization()
	{
		if (GrowthBoostLuxuryOptions == null || GrowthBoostLuxuryOptions.Length == 0)
		{
			Data.LogError("{0} {1} has no GrowthBoostLuxuryOption", GetType(), Name);
		}
	}

	/// <summary>
	/// Drops references whose resolved trait is null and moves the trait whose subcategory is
	/// SubCategoryCount to the front of the list. It then assigns the result back, which empties
	/// every trait cache so that the new order is resolved again.
	/// </summary>
	public void RemoveMissingTraitsAndFixOrder()
	{
		if (XmlSerializableTraits == null)
		{
			return;
		}
		List<XmlNamedReference> keptTraitReferences = new List<XmlNamedReference>(XmlSerializableTraits.Length);
		keptTraitReferences.AddRange(XmlSerializableTraits);
		PopulationTrait[] traits = Traits;
		for (int i = keptTraitReferences.Count - 1; i >= 0; i--)
		{
			if (traits[i] == null)
			{
				Data.LogWarning("Could not retrieve PopulationTrait '{0}', removing it from PopulationDefinition '{1}'", keptTraitReferences[i].Name, Name);
				keptTraitReferences.RemoveAt(i);
			}
		}
		// Only moves the count trait when it is not already first. Both searches assert that it
		// exists and do nothing when it is missing.
		if (traits[0].SubCategory != PopulationModifiersTrait.SubCategoryCount)
		{
			PopulationTrait countTrait = Array.Find(traits, (PopulationTrait trait) => trait != null && trait.SubCategory == PopulationModifiersTrait.SubCategoryCount);
			Game.Assert(countTrait != null);
			if (countTrait != null)
			{
				int countTraitIndex = keptTraitReferences.FindIndex((XmlNamedReference traitRef) => traitRef.Name == countTrait.Name);
				Game.Assert(countTraitIndex != -1);
				if (countTraitIndex != -1)
				{
					XmlNamedReference item = keptTraitReferences[countTraitIndex];
					keptTraitReferences.RemoveAt(countTraitIndex);
					keptTraitReferences.Insert(0, item);
				}
			}
		}
		XmlSerializableTraits = keptTraitReferences.ToArray();
	}

	/// <summary>
	/// Yields each trait, followed straight away by its subtraits when includeSubtraits is set. The
	/// category caches call this with the default, so subtraits are sorted into categories as well.
	/// </summary>
	public IEnumerable<PopulationTrait> GetTraits(bool includeSubtraits = true)
	{
		PopulationTrait[] array = Traits;
		foreach (PopulationTrait trait in array)
		{
			if (trait == null)
			{
				Data.LogWarning("Could not retrieve {0}'s traits in the PopulationTrait database. Skipping the trait.", Name);
				continue;
			}
			yield return trait;
			if (!includeSubtraits || trait == null || trait.Subtraits == null)
			{
				continue;
			}
			int subtraitIndex = 0;
			while (subtraitIndex < trait.Subtraits.Length)
			{
				yield return trait.Subtraits[subtraitIndex];
				subtraitIndex++;
			}
		}
	}

	public IEnumerable<PopulationAspirationDefinition> GetAvailablePopulationWillsForClass(StaticString simulationClass, PrerequisiteContext activationContext)
	{
		if (Wills != null)
		{
			IEnumerable<PopulationAspirationDefinition> aspirations = GetAvailablePopulationAspirationsForClassFromReferencesArray(Wills, simulationClass, activationContext);
			foreach (PopulationAspirationDefinition aspiration in aspirations)
			{
				yield return aspiration;
			}
		}
	}

	/// <summary>
	/// Reads the assimilated or normal modifier definitions. It skips those without descriptors,
	/// and those whose DefaultClass differs when defaultClass is given. A definition marked
	/// DisplayWhenBoostedOnly contributes only when boosted is true. Descriptors keep definition
	/// order.
	/// </summary>
	public List<SimulationDescriptor> GetDescriptors(StaticString defaultClass = null, bool assimilation = false, bool boosted = false)
	{
		List<SimulationDescriptor> descriptorList = new List<SimulationDescriptor>();
		PopulationModifierDefinition[] modifierProviders = (assimilation ? AssimilatedPopulationModifiersProviders : PopulationModifiersProviders);
		foreach (PopulationModifierDefinition populationModifierDefinition in modifierProviders)
		{
			if (populationModifierDefinition.Descriptors != null)
			{
				if (defaultClass != null && defaultClass != populationModifierDefinition.DefaultClass)
				{
					continue;
				}
				if (!populationModifierDefinition.DisplayWhenBoostedOnly || boosted)
				{
					descriptorList.AddRange(populationModifierDefinition.Descriptors);
				}
			}
		}
		return descriptorList;
	}

	/// <summary>
	/// Returns the base score of the first politics entry whose name matches, or 0 when none does.
	/// </summary>
	public float GetPoliticsDefaultScore(StaticString politicsName)
	{
		for (int i = 0; i < DefaultPolitics.Length; i++)
		{
			if (DefaultPolitics[i].PoliticsReference.Name == politicsName)
			{
				return DefaultPolitics[i].BaseScore;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Formulae are tried in order. An entry with no prerequisites matches at once; otherwise it
	/// matches as soon as any one of its prerequisites passes for the population's context.
	/// Example: with entries [A needing P1 or P2, B with none], A is chosen when P2 passes and B
	/// when neither does. With no match, the formula comes from the empire-wide registry value.
	/// </summary>
	public string GetPlanetScoreFormulaForPopulation(Population population)
	{
		if (PopulationPlanetScoreFormulae != null && PopulationPlanetScoreFormulae.Length > 0)
		{
			for (int i = 0; i < PopulationPlanetScoreFormulae.Length; i++)
			{
				PopulationPlanetScoreFormula populationPlanetScoreFormula = PopulationPlanetScoreFormulae[i];
				if (populationPlanetScoreFormula.Prerequisites != null && populationPlanetScoreFormula.Prerequisites.Length > 0)
				{
					for (int j = 0; j < populationPlanetScoreFormula.Prerequisites.Length; j++)
					{
						Prerequisite prerequisite = populationPlanetScoreFormula.Prerequisites[j];
						if (prerequisite.Check(population.PrerequisiteContext))
						{
							return populationPlanetScoreFormula.Formula;
						}
					}
				}
				else
				{
					return populationPlanetScoreFormula.Formula;
				}
			}
		}
		return Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfTheInterior/PlanetScoreFormula");
	}

	/// <summary>
	/// Desires are filtered by class only; no activation context is passed, so activation
	/// conditions are not checked.
	/// </summary>
	public IEnumerable<PopulationAspirationDefinition> GetPopulationDesiresForClass(StaticString simulationClass)
	{
		if (Desires != null)
		{
			IEnumerable<PopulationAspirationDefinition> aspirations = GetAvailablePopulationAspirationsForClassFromReferencesArray(Desires, simulationClass);
			foreach (PopulationAspirationDefinition aspiration in aspirations)
			{
				yield return aspiration;
			}
		}
	}

	public IEnumerable<PopulationModifierDefinition> GetPopulationModifiersProvidersForClass(StaticString simulationClass)
	{
		PopulationModifierDefinition[] modifiersProviders = PopulationModifiersProviders;
		int i = 0;
		while (i < modifiersProviders.Length)
		{
			if (modifiersProviders[i].DefaultClass == simulationClass)
			{
				yield return modifiersProviders[i];
			}
			i++;
		}
	}

	/// <summary>
	/// Replaces the first "AffinityMapping".Length characters of the mapping name with "Affinity",
	/// for example a mapping named AffinityMappingX gives AffinityX. The result is cached after the
	/// first call.
	/// </summary>
	public string GetPopulationAffinityName()
	{
		if (affinityName == null)
		{
			affinityName = "Affinity" + AffinityMapping.Name.ToString().Substring("AffinityMapping".Length);
		}
		return affinityName;
	}

	/// <summary>
	/// Resolves AffinityMapping to its mapping object before the point check. Traits are passed
	/// with their subtraits, so subtrait costs are subtracted too.
	/// </summary>
	public bool IsValidCustomPopulation(out int remainingPoints)
	{
		FactionAffinityMapping instanceFromXmlReference = null;
		instanceFromXmlReference = XmlNamedReference.GetInstanceFromXmlReference(AffinityMapping, ref instanceFromXmlReference);
		return WouldBeValidCustomPopulation(instanceFromXmlReference, GetTraits(), out remainingPoints);
	}

	/// <summary>
	/// Fully valid means it has a major political trait and the pool is not overspent: with 0
	/// points left it is valid, with -1 it is not.
	/// </summary>
	public bool IsFullyValidCustomPopulation()
	{
		int remainingPoints = 0;
		if (IsValidCustomPopulation(out remainingPoints))
		{
			return remainingPoints >= 0;
		}
		return false;
	}

	/// <summary>
	/// Shallow copy: the clone shares every array and every cached trait array with the original.
	/// </summary>
	public PopulationDefinition Clone()
	{
		return base.MemberwiseClone() as PopulationDefinition;
	}

	public override string ToString()
	{
		if (!StaticString.IsNullOrEmpty(Name))
		{
			return Name;
		}
		return base.ToString();
	}

	/// <summary>
	/// Resolves each reference in order. When an activation context is given, aspirations failing
	/// their activation conditions are skipped, and of the rest only those whose SimulationClass
	/// equals simulationClass are yielded.
	/// </summary>
	private IEnumerable<PopulationAspirationDefinition> GetAvailablePopulationAspirationsForClassFromReferencesArray(XmlNamedReference[] aspirationReferences, StaticString simulationClass, PrerequisiteContext activationContext = null)
	{
		if (aspirationReferences == null)
		{
			yield break;
		}
		for (int i = 0; i < aspirationReferences.Length; i++)
		{
			PopulationAspirationDefinition aspiration = null;
			XmlNamedReference.GetInstanceFromXmlReference(aspirationReferences[i], ref aspiration);
			if (activationContext != null && !aspiration.CheckActivationConditions(activationContext))
			{
				continue;
			}
			if (aspiration.SimulationClass == simulationClass)
			{
				yield return aspiration;
			}
		}
	}

	/// <summary>
	/// Runs once, while both caches are null. Each trait goes to the political list or the
	/// modifiers list. A trait in neither is cast to a collection bonus trait while none is held
	/// yet, so the first collection bonus trait met is the one kept.
	/// </summary>
	private void InitializeTraitDefinitions()
	{
		if (politicalTraits != null || modifierTraits != null)
		{
			return;
		}
		List<PopulationPoliticalTraitDefinition> politicalTraitList = new List<PopulationPoliticalTraitDefinition>();
		List<PopulationModifiersTrait> modifierTraitList = new List<PopulationModifiersTrait>();
		PopulationTrait[] array = GetTraits().ToArray();
		foreach (PopulationTrait populationTrait in array)
		{
			PopulationPoliticalTraitDefinition populationPoliticalTraitDefinition = populationTrait as PopulationPoliticalTraitDefinition;
			if (populationPoliticalTraitDefinition != null)
			{
				politicalTraitList.Add(populationPoliticalTraitDefinition);
				continue;
			}
			PopulationModifiersTrait populationModifiersTrait = populationTrait as PopulationModifiersTrait;
			if (populationModifiersTrait != null)
			{
				modifierTraitList.Add(populationModifiersTrait);
			}
			else if (collectionBonusTrait == null)
			{
				collectionBonusTrait = (populationTrait as PopulationCollectionBonusTrait);
			}
		}
		politicalTraits = politicalTraitList.ToArray();
		modifierTraits = modifierTraitList.ToArray();
		if (politicalTraits == null)
		{
			politicalTraits = new PopulationPoliticalTraitDefinition[0];
		}
		if (modifierTraits == null)
		{
			modifierTraits = new PopulationModifiersTrait[0];
		}
	}

	/// <summary>
	/// Runs once, while both lists are null. It builds the trait categories first if needed, then
	/// appends each modifiers trait's Modifiers and AssimilatedModifiers in trait order, skipping
	/// null arrays.
	/// </summary>
	private void InitializeModifiersProviders()
	{
		if (modifierDefinitions != null || assimilatedModifierDefinitions != null)
		{
			return;
		}
		List<PopulationModifierDefinition> modifierList = new List<PopulationModifierDefinition>();
		List<PopulationModifierDefinition> assimilatedModifierList = new List<PopulationModifierDefinition>();
		if (modifierTraits == null)
		{
			InitializeTraitDefinitions();
		}
		for (int i = 0; i < modifierTraits.Length; i++)
		{
			if (modifierTraits[i].Modifiers != null)
			{
				modifierList.AddRange(modifierTraits[i].Modifiers);
			}
			if (modifierTraits[i].AssimilatedModifiers != null)
			{
				assimilatedModifierList.AddRange(modifierTraits[i].AssimilatedModifiers);
			}
		}
		modifierDefinitions = modifierList.ToArray();
		assimilatedModifierDefinitions = assimilatedModifierList.ToArray();
		if (modifierDefinitions == null)
		{
			modifierDefinitions = new PopulationModifierDefinition[0];
		}
		if (assimilatedModifierDefinitions == null)
		{
			assimilatedModifierDefinitions = new PopulationModifierDefinition[0];
		}
	}
}
