/*
 * Holds a faction trait read from XML, plus the static helpers that merge traits into one
 * faction's set. Delimited text is split into arrays: prerequisites, ship designs, command
 * arguments and fleet ships. Descriptors, improvements, subtraits and the category definition are
 * resolved on first use and cached in private fields. EnumerableTraits and CheckPrerequisites
 * expand a list with all nested subtraits. IncludeTrait and IncludeSubTraits add traits one at a
 * time, and a higher Level or stronger TraitSource can push out a rival in the same category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Both the XmlSerializer attributes and the Command type's ISerializable methods map this type's
/// members to data, so a renamed member or attribute changes the expected data shape.
/// </summary>
public class FactionTrait : DatatableElement, IDescriptorEffectProvider, ICategoryProvider
{
	/// <summary>
	/// Public name and tag constants for trait categories, subcategories, special traits and
	/// affinities; this class only reads CategoryTrait itself, in Category.
	/// </summary>
	public static readonly string HomeSystemTypePrefix = "FactionTraitHomePlanet";

	public static readonly StaticString CategoryTrait = "FactionTrait";

	public static readonly StaticString CategoryStartingSetup = "FactionStartingSetup";

	public static readonly StaticString CategoryAffinity = "FactionAffinity";

	public static readonly StaticString CategoryAffinityMapping = "FactionAffinityMapping";

	public static readonly StaticString SubCategoryInitialGovernment = "InitialGovernment";

	public static readonly StaticString SubCategoryHomeSystemType = "HomePlanet";

	public static readonly StaticString ScanningTraitTag = "FactionTraitScanning";

	public static readonly StaticString ManualHomeSystem = "FactionTraitManualHomeSystem";

	public static readonly StaticString RandomFactionTrait = "TraitRandomFaction";

	public static readonly StaticString RandomizeFactionTrait = "TraitRandomizeFaction";

	public static readonly StaticString CustomFactionTrait = "TraitCustomFaction";

	public static readonly StaticString MajorFactionTrait = "IsMajorFaction";

	public static readonly StaticString AffinityGameplayCravers = "AffinityGameplayCravers";

	public static readonly StaticString AffinityGameplayHoratio = "AffinityGameplayHoratio";

	public static readonly StaticString AffinityGameplaySophons = "AffinityGameplaySophons";

	public static readonly StaticString AffinityGameplayTimeLords = "AffinityGameplayTimeLords";

	public static readonly StaticString AffinityGameplayVampirilis = "AffinityGameplayVampirilis";

	public static readonly StaticString AffinityGameplayVenetians = "AffinityGameplayVenetians";

	public static readonly StaticString AffinityGameplayUnitedEmpire = "AffinityGameplayTerrans";

	public static readonly StaticString AffinityGameplayRandom = "AffinityGameplayRandom";

	public static readonly StaticString AffinityGameplayUnfallen = "AffinityGameplayUnfallen";

	public static readonly StaticString AffinityGameplayVaulters = "AffinityGameplayVaulters";

	public static readonly StaticString AffinityMappingCravers = "AffinityMappingCravers";

	public static readonly StaticString AffinityMappingHoratio = "AffinityMappingHoratio";

	public static readonly StaticString AffinityMappingSophons = "AffinityMappingSophons";

	public static readonly StaticString AffinityMappingTimeLords = "AffinityMappingTimeLords";

	public static readonly StaticString AffinityMappingVampirilis = "AffinityMappingVampirilis";

	public static readonly StaticString AffinityMappingVenetians = "AffinityMappingVenetians";

	public static readonly StaticString AffinityMappingUnitedEmpire = "AffinityMappingTerrans";

	public static readonly StaticString AffinityMappingUnfallen = "AffinityMappingUnfallen";

	public static readonly StaticString AffinityMappingVaulters = "AffinityMappingVaulters";

	/// <summary>
	/// Holds the last joined or assigned prerequisite text; the getter resets it on every read.
	/// </summary>
	private string xmlSerializablePrerequisites = string.Empty;

	/// <summary>
	/// Built on first read of Descriptors, then reused, so later changes to the reference arrays
	/// are not picked up.
	/// </summary>
	private SimulationDescriptor[] descriptors;

	/// <summary>
	/// Cache passed by ref to XmlNamedReference.GetInstancesFromXmlReferences when
	/// OutpostImprovements is read.
	/// </summary>
	private IndustryConstructibleElement[] outpostImprovements;

	private IndustryConstructibleElement[] colonyImprovements;

	/// <summary>
	/// Cache for SubTraits, filled through the same by-ref resolution as the improvement arrays.
	/// </summary>
	[XmlIgnore]
	private FactionTrait[] subtraits;

	/// <summary>
	/// Written only through the Source setter, so it can rise but never fall.
	/// </summary>
	[XmlIgnore]
	private TraitSource source;

	/// <summary>
	/// Set only after a successful database lookup in TraitCategory.
	/// </summary>
	[XmlIgnore]
	private FactionTraitCategoryDefinition traitCategory;

	/// <summary>
	/// Sets IgnoreForTraitsCount to the same value its DefaultValue attribute declares.
	/// </summary>
	public FactionTrait()
	{
		IgnoreForTraitsCount = false;
	}

	[XmlElement(Type = typeof(Command), ElementName = "Command")]
	public Command[] Commands { get; set; }

	[XmlElement("OutpostImprovementReference")]
	public XmlNamedReference[] OutpostImprovementReferences { get; set; }

	[XmlElement("ColonyImprovementReference")]
	public XmlNamedReference[] ColonyImprovementReferences { get; set; }

	/// <summary>
	/// Each read passes the backing array by ref to the helper, so it receives the cache along with
	/// the XML references.
	/// </summary>
	[XmlIgnore]
	public IndustryConstructibleElement[] OutpostImprovements => XmlNamedReference.GetInstancesFromXmlReferences(OutpostImprovementReferences, ref outpostImprovements);

	[XmlIgnore]
	public IndustryConstructibleElement[] ColonyImprovements => XmlNamedReference.GetInstancesFromXmlReferences(ColonyImprovementReferences, ref colonyImprovements);

	/// <summary>
	/// Orders traits by enum value. IncludeTrait uses this order to pick between traits in a
	/// substitute category.
	/// </summary>
	[XmlIgnore]
	public TraitSource Source
	{
		get
		{
			return source;
		}
		set
		{
			// Only a higher source is kept. General then Affinity gives Affinity, and a later
			// Population leaves it at Affinity.
			if (value > source)
			{
				source = value;
			}
		}
	}

	/// <summary>
	/// Virtual, so a derived type may return one of the other category constants.
	/// </summary>
	[GuiAttribute]
	public virtual StaticString Category => CategoryTrait;

	/// <summary>
	/// Returns null when no category name is set. Otherwise it looks the name up once in the
	/// FactionTraitCategoryDefinition database.
	/// </summary>
	[XmlIgnore]
	public FactionTraitCategoryDefinition TraitCategory
	{
		get
		{
			if (string.IsNullOrEmpty(XmlSerializableTraitCategory))
			{
				return null;
			}
			if (traitCategory == null)
			{
				IDatabase<FactionTraitCategoryDefinition> database = Databases.GetDatabase<FactionTraitCategoryDefinition>();
				FactionTraitCategoryDefinition value = null;
				if (database.TryGetValue(XmlSerializableTraitCategory, out value))
				{
					traitCategory = value;
				}
				else
				{
					// A failed lookup leaves the cache null, so every later read searches and logs
					// again.
					Game.LogError("Could not find FactionTraitCategoryDefinition for '{0}' with XmlSerializableTraitCategory '{1}'", Name, XmlSerializableTraitCategory);
				}
			}
			return traitCategory;
		}
	}

	[XmlAttribute("Cost")]
	[GuiAttribute]
	[DefaultValue(0)]
	public virtual int Cost { get; set; }

	[XmlIgnore]
	public StaticString DefaultClass => "ClassEmpire";

	/// <summary>
	/// Resolves the real descriptor references first, then appends any fake ones after them in a
	/// new array. For example, 3 real and 2 fake give a 5-entry array with the fakes at indices 3
	/// and 4. The combined array replaces the cache, so fakes are added only once.
	/// </summary>
	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			if (descriptors == null)
			{
				SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReferences, ref descriptors);
				Game.AssertNotNull(descriptors);
				// Only the real descriptors are checked for IsSerializable; the fake ones are not.
				for (int i = 0; i < descriptors.Length; i++)
				{
					if (!descriptors[i].IsSerializable)
					{
						Data.LogError("Descriptor '{0}' of trait '{1}' is not Serializable. This should not be happening.", Name, descriptors[i].Name);
					}
				}
				if (FakeSimulationDescriptorReferences != null)
				{
					SimulationDescriptor[] fakeDescriptors = null;
					SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(FakeSimulationDescriptorReferences, ref fakeDescriptors);
					Game.AssertNotNull(fakeDescriptors);
					SimulationDescriptor[] destinationArray = new SimulationDescriptor[descriptors.Length + fakeDescriptors.Length];
					for (int j = 0; j < descriptors.Length; j++)
					{
						destinationArray[j] = descriptors[j];
					}
					int firstFakeIndex = descriptors.Length;
					for (int k = 0; k < fakeDescriptors.Length; k++)
					{
						destinationArray[k + firstFakeIndex] = fakeDescriptors[k];
					}
					descriptors = destinationArray;
				}
			}
			return descriptors;
		}
	}

	[GuiAttribute]
	[XmlAttribute]
	public string Family { get; set; }

	/// <summary>
	/// Name test only. For example, "AffinityGameplayCravers" is true and "TraitCustomFaction" is
	/// false.
	/// </summary>
	[XmlIgnore]
	[GuiAttribute]
	public bool IsAffinityRelated
	{
		get
		{
			if (Name.ToString().StartsWith("Affinity"))
			{
				return true;
			}
			return false;
		}
	}

	[XmlAttribute("Hidden")]
	[GuiAttribute]
	[DefaultValue(true)]
	public bool IsHidden { get; set; }

	[XmlAttribute("Custom")]
	[GuiAttribute]
	[DefaultValue(false)]
	public virtual bool IsCustom { get; set; }

	[XmlAttribute("HiddenOnFailPrerequisites")]
	[GuiAttribute]
	[DefaultValue(false)]
	public bool HiddenOnFailPrerequisites { get; set; }

	[XmlAttribute("ValidWithAtLeastOnePrerequisite")]
	[GuiAttribute]
	[DefaultValue(false)]
	public bool ValidWithAtLeastOnePrerequisite { get; set; }

	[XmlAttribute]
	[GuiAttribute]
	[DefaultValue(0f)]
	public float Level { get; set; }

	/// <summary>
	/// Each entry is a trait name; a leading "!" means that trait must be absent, as parsed by
	/// CheckPrerequisites.
	/// </summary>
	[XmlIgnore]
	[GuiAttribute]
	public string[] Prerequisites { get; set; }

	[XmlAttribute]
	[GuiAttribute]
	public string Root { get; set; }

	[XmlIgnore]
	public virtual StaticString SubCategory { get; protected set; }

	[XmlIgnore]
	public virtual StaticString TraitSubCategory { get; private set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public virtual bool IgnoreForTraitsCount { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "SubTrait")]
	public XmlNamedReference[] SubTraitReferences { get; set; }

	[XmlIgnore]
	public FactionTrait[] SubTraits => XmlNamedReference.GetInstancesFromXmlReferences(SubTraitReferences, ref subtraits);

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "FakeSimulationDescriptorReference")]
	public SimulationDescriptorReference[] FakeSimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(FactionTraitTooltipOverride), ElementName = "FactionTraitTooltipOverride")]
	[GuiAttribute]
	public FactionTraitTooltipOverride TooltipOverride { get; set; }

	/// <summary>
	/// XML text form of Prerequisites. The getter joins with ",", so {"A","B"} becomes "A,B". The
	/// setter splits on Cyrotor.String.Separators and drops empty pieces.
	/// </summary>
	[XmlElement("Prerequisites")]
	public string XmlSerializablePrerequisites
	{
		get
		{
			xmlSerializablePrerequisites = string.Empty;
			if (Prerequisites == null)
			{
				return string.Empty;
			}
			if (Prerequisites.Length == 0)
			{
				return string.Empty;
			}
			xmlSerializablePrerequisites = string.Join(",", Prerequisites);
			return xmlSerializablePrerequisites;
		}
		set
		{
			xmlSerializablePrerequisites = value;
			Prerequisites = xmlSerializablePrerequisites.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	/// <summary>
	/// Converts between string and StaticString so SubCategory can be written as an XML attribute.
	/// </summary>
	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return SubCategory;
		}
		set
		{
			SubCategory = value;
		}
	}

	/// <summary>
	/// Category name looked up by TraitCategory; an empty value means the trait has no category.
	/// </summary>
	[XmlAttribute("TraitCategory")]
	[DefaultValue("")]
	public string XmlSerializableTraitCategory { get; set; }

	[XmlAttribute("TraitSubCategory")]
	[DefaultValue("")]
	public string XmlSerializableTraitSubCategory
	{
		get
		{
			return TraitSubCategory;
		}
		set
		{
			TraitSubCategory = value;
		}
	}

	[XmlElement]
	[DefaultValue(null)]
	public StartingFleetData StartingFleet { get; set; }

	[XmlIgnore]
	public string[] UnlockedAbstractShipDesigns { get; private set; }

	/// <summary>
	/// Joined with the first entry of Cyrotor.String.Separators and split on all of them with empty
	/// pieces dropped, so "A,,B" reads back as two designs if "," is a separator.
	/// </summary>
	[XmlElement("UnlockedAbstractShipDesigns")]
	public string XmlSerializableUnlockedAbstractShipDesigns
	{
		get
		{
			if (UnlockedAbstractShipDesigns != null)
			{
				System.Text.StringBuilder result = new System.Text.StringBuilder();
				for (int i = 0; i < UnlockedAbstractShipDesigns.Length; i++)
				{
					result.Append(UnlockedAbstractShipDesigns[i]);
					if (i < UnlockedAbstractShipDesigns.Length - 1)
					{
						result.Append(Cyrotor.String.Separators[0]);
					}
				}
				return result.ToString();
			}
			return string.Empty;
		}
		set
		{
			UnlockedAbstractShipDesigns = value.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	[XmlIgnore]
	public override DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory => DownloadableContentRestrictionCategory.FactionTrait;

	/// <summary>
	/// Params form that forwards to the IEnumerable overload, which does the expansion.
	/// </summary>
	public static IEnumerable<FactionTrait> EnumerableTraits(params FactionTrait[] factionTraits)
	{
		if (factionTraits == null)
		{
			throw new ArgumentNullException("factionTraits");
		}
		return EnumerableTraits((IEnumerable<FactionTrait>)factionTraits);
	}

	/// <summary>
	/// Returns the input traits in their order, then each newly found subtrait, level by level,
	/// with no subtrait added twice. Null entries are kept in the result but are never expanded.
	/// </summary>
	public static IEnumerable<FactionTrait> EnumerableTraits(IEnumerable<FactionTrait> factionTraits)
	{
		if (factionTraits == null)
		{
			throw new ArgumentNullException("factionTraits");
		}
		List<FactionTrait> traits = new List<FactionTrait>(factionTraits);
		// Carried across passes, so each pass scans only the traits the previous pass appended and
		// no trait's subtraits are read twice.
		int startOfPreviousIteration = 0;
		List<FactionTrait> subTraits = new List<FactionTrait>();
		do
		{
			subTraits.Clear();
			for (; startOfPreviousIteration < traits.Count; startOfPreviousIteration++)
			{
				FactionTrait factionTrait = traits[startOfPreviousIteration];
				if (factionTrait == null)
				{
					continue;
				}
				if (factionTrait.SubTraitReferences != null && factionTrait.SubTraitReferences.Length > 0)
				{
					subTraits.AddRange(factionTrait.SubTraits);
				}
			}
			subTraits = subTraits.Distinct().ToList();
			// Except removes subtraits already listed, so a cycle such as A to B to A adds nothing
			// new. The next pass then scans nothing and the loop ends.
			traits.AddRange(subTraits.Except(traits));
		}
		while (subTraits.Count != 0);
		return traits;
	}

	/// <summary>
	/// Traits are level-related when both TraitCategory and TraitSubCategory match, the pairing
	/// IncludeTrait uses when comparing levels.
	/// </summary>
	public static bool AreLevelRelated(FactionTrait lhs, FactionTrait rhs)
	{
		return lhs.TraitCategory == rhs.TraitCategory && lhs.TraitSubCategory == rhs.TraitSubCategory;
	}

	/// <summary>
	/// Adds trait to traits unless it is already there or a rival wins. A trait with no category is
	/// always added if absent. Returns true only when trait was added. The list may lose one rival.
	/// </summary>
	public static bool IncludeTrait(FactionTrait trait, List<FactionTrait> traits)
	{
		if (traits.Contains(trait))
		{
			return false;
		}
		bool result = true;
		if (trait.TraitCategory != null)
		{
			for (int i = 0; i < traits.Count; i++)
			{
				// Entries whose category differs do not compete and are skipped.
				if (!(traits[i].TraitCategory == trait.TraitCategory))
				{
					continue;
				}
				// In an ordinary category, only a rival with the same TraitSubCategory counts. The
				// higher Level wins, and a tie keeps the existing entry. For example, a Level 2
				// trait replaces a Level 1 rival.
				if (!trait.TraitCategory.IsSubstitute)
				{
					if (!(traits[i].TraitSubCategory == trait.TraitSubCategory))
					{
						continue;
					}
					if (trait.Level > traits[i].Level)
					{
						traits.RemoveAt(i);
						i--;
					}
					else
					{
						result = false;
					}
				}
				else if (trait.Source > traits[i].Source)
				{
					traits.RemoveAt(i);
					i--;
				}
				else if (trait.Source < traits[i].Source)
				{
					result = false;
				}
				else if (trait.Level > traits[i].Level)
				{
					traits.RemoveAt(i);
					i--;
				}
				else if (trait.Level < traits[i].Level)
				{
					result = false;
				}
				else
				{
					result = false;
				}
				// Stops at the first competing entry, so at most one rival is compared or removed.
				break;
			}
		}
		if (result)
		{
			traits.Add(trait);
		}
		return result;
	}

	/// <summary>
	/// Adds subtraits of every listed trait through IncludeTrait, including subtraits of subtraits.
	/// Passes repeat until one pass adds nothing.
	/// </summary>
	public static void IncludeSubTraits(List<FactionTrait> traits)
	{
		int i = 0;
		bool anyTraitIncluded;
		do
		{
			anyTraitIncluded = false;
			i = 0;
			// traits can grow or shrink during this loop, because IncludeTrait edits the list, and
			// Count is read again on every step.
			for (; i < traits.Count; i++)
			{
				FactionTrait factionTrait = traits[i];
				if (factionTrait == null)
				{
					continue;
				}
				if (factionTrait.SubTraitReferences != null && factionTrait.SubTraitReferences.Length > 0)
				{
					FactionTrait[] subTraits = factionTrait.SubTraits;
					foreach (FactionTrait subTrait in subTraits)
					{
						// The subtrait inherits its parent's source before the comparison. The
						// Source setter only raises it, so it never drops below its own value.
						subTrait.Source = factionTrait.Source;
						anyTraitIncluded |= IncludeTrait(subTrait, traits);
					}
				}
			}
		}
		while (anyTraitIncluded);
	}

	/// <summary>
	/// Yields lazily, and the first step builds the Descriptors cache.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		int index = 0;
		while (index < Descriptors.Length)
		{
			yield return Descriptors[index];
			index++;
		}
	}

	/// <summary>
	/// Checks Prerequisites against the affinity, the mapping, the given traits and all their
	/// subtraits. Each failed entry is appended to failures, comma-separated, with "!" before names
	/// that had to be absent. Existing text in failures is kept. No prerequisites means true and
	/// failures is left as it was.
	/// </summary>
	[GuiAttribute]
	public bool CheckPrerequisites(FactionAffinity affinity, FactionAffinityMapping affinityMapping, FactionTrait[] factionTraits, ref string failures)
	{
		bool valid = true;
		if (Prerequisites != null && Prerequisites.Length != 0)
		{
			List<FactionTrait> candidateTraits = new List<FactionTrait>();
			if (affinity != null)
			{
				candidateTraits.Add(affinity);
			}
			if (affinityMapping != null)
			{
				candidateTraits.Add(affinityMapping);
			}
			if (factionTraits != null)
			{
				candidateTraits.AddRange(factionTraits);
			}
			// Same subtrait expansion as EnumerableTraits, repeated here over the candidate list.
			int startOfPreviousIteration = 0;
			List<FactionTrait> subTraits = new List<FactionTrait>();
			do
			{
				subTraits.Clear();
				for (; startOfPreviousIteration < candidateTraits.Count; startOfPreviousIteration++)
				{
					FactionTrait factionTrait = candidateTraits[startOfPreviousIteration];
					if (factionTrait == null)
					{
						continue;
					}
					if (factionTrait.SubTraitReferences != null && factionTrait.SubTraitReferences.Length > 0)
					{
						subTraits.AddRange(factionTrait.SubTraits);
					}
				}
				subTraits = subTraits.Distinct().ToList();
				candidateTraits.AddRange(subTraits.Except(candidateTraits));
			}
			while (subTraits.Count != 0);
			// Matching is by exact name against every trait that is not null.
			List<string> availableTraits = candidateTraits.Where((FactionTrait trait) => trait != null).Select((FactionTrait trait) => (string)trait.Name).ToList();
			bool anyPrerequisiteMet = false;
			bool allPrerequisitesMet = true;
			for (int i = 0; i < Prerequisites.Length; i++)
			{
				string prerequisiteName = Prerequisites[i];
				bool mustBePresent = true;
				// A leading "!" inverts the test. For "!B", the entry fails if B is available.
				if (prerequisiteName.StartsWith("!"))
				{
					mustBePresent = false;
					prerequisiteName = prerequisiteName.Substring(1);
				}
				if (prerequisiteName.StartsWith("dlc:"))
				{
					bool dlcInstalled = false;
					if (mustBePresent != dlcInstalled)
					{
						if (!string.IsNullOrEmpty(failures))
						{
							failures += ",";
						}
						if (!mustBePresent)
						{
							failures += "!";
						}
						failures += prerequisiteName;
						allPrerequisitesMet = false;
					}
					else
					{
						anyPrerequisiteMet = true;
					}
				}
				else if (mustBePresent != availableTraits.Contains(prerequisiteName))
				{
					// With prerequisites {"A","!B"} and only B available, failures ends up "A,!B"
					// and no entry is met.
					if (!string.IsNullOrEmpty(failures))
					{
						failures += ",";
					}
					if (!mustBePresent)
					{
						failures += "!";
					}
					failures += prerequisiteName;
					allPrerequisitesMet = false;
				}
				else
				{
					anyPrerequisiteMet = true;
				}
			}
			// In this mode one met entry is enough. It also clears failures, including any text
			// the caller passed in.
			if (ValidWithAtLeastOnePrerequisite)
			{
				if (valid && anyPrerequisiteMet)
				{
					failures = string.Empty;
				}
				valid &= anyPrerequisiteMet;
			}
			else
			{
				valid &= allPrerequisitesMet;
			}
		}
		return valid;
	}

	public virtual Command[] GetCommands()
	{
		return Commands;
	}

	/// <summary>
	/// A named command with string arguments, sortable by Priority.
	/// </summary>
	public class Command : IComparable<Command>, ISerializable
	{
		public Command()
		{
			Priority = 0;
			Arguments = new string[0];
			Name = (string)StaticString.Empty;
		}

		[XmlIgnore]
		public string[] Arguments { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Joined with the first separator and split on all of Cyrotor.String.Separators, with
		/// empty pieces dropped.
		/// </summary>
		[XmlAttribute("Arguments")]
		public string XmlSerializableArguments
		{
			get
			{
				if (Arguments != null)
				{
					System.Text.StringBuilder result = new System.Text.StringBuilder();
					for (int i = 0; i < Arguments.Length; i++)
					{
						result.Append(Arguments[i]);
						if (i < Arguments.Length - 1)
						{
							result.Append(Cyrotor.String.Separators[0]);
						}
					}
					return result.ToString();
				}
				return string.Empty;
			}
			set
			{
				Arguments = value.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		[XmlAttribute("Priority")]
		[DefaultValue(0)]
		public int Priority { get; set; }

		/// <summary>
		/// The negated comparison sorts a higher Priority first. Priorities 1 and 5 sort as 5, then
		/// 1.
		/// </summary>
		public int CompareTo(Command obj)
		{
			return -Priority.CompareTo(obj.Priority);
		}

		/// <summary>
		/// Name and Priority are written as attributes, and Arguments as an element.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			Name = serializer.SerializeAttribute<string>("Name", Name);
			Priority = serializer.SerializeAttribute<int>("Priority", Priority);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			Arguments = serializer.SerializeElement<string>("Arguments", Arguments);
		}
	}

	/// <summary>
	/// Starting fleet given as delimited ship names in the element's text, with a priority
	/// attribute.
	/// </summary>
	public class StartingFleetData
	{
		[XmlIgnore]
		public string[] Ships { get; private set; }

		/// <summary>
		/// Join and split follow the same separator rules as the command arguments.
		/// </summary>
		[XmlText]
		public string XmlSerializableStartingFleets
		{
			get
			{
				if (Ships != null)
				{
					System.Text.StringBuilder result = new System.Text.StringBuilder();
					for (int i = 0; i < Ships.Length; i++)
					{
						result.Append(Ships[i]);
						if (i < Ships.Length - 1)
						{
							result.Append(Cyrotor.String.Separators[0]);
						}
					}
					return result.ToString();
				}
				return string.Empty;
			}
			set
			{
				Ships = value.Split(Cyrotor.String.Separators, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		[DefaultValue(0)]
		[XmlAttribute]
		public int Priority { get; set; }
	}

	/// <summary>
	/// Marker attribute with no members, applied as [GuiAttribute] to the trait's members.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class GuiAttributeAttribute : Attribute
	{
	}

	/// <summary>
	/// Order matters: the Source setter and IncludeTrait compare these values numerically, and
	/// Affinity ranks highest.
	/// </summary>
	public enum TraitSource
	{
		General = 0,
		Constitution = 1,
		Population = 2,
		Affinity = 3
	}
}
