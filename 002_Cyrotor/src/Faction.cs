/*
 * Describes a faction as data and turns it to and from three forms: versioned serializer
 * attributes and elements, a flat comma-joined string (Encode, Decode, ExtractLocalizedName), and
 * resolved game objects looked up lazily from the databases. EnumerableTraits is the central step:
 * it gathers the affinity trait, the affinity-mapping trait, the starting senate and the
 * constitution traits into one list. The validation methods and the Fill*Commands methods consume
 * that list, so all of them see traits in the same order. Several getters cache their database
 * results in private fields on first successful access and do not recompute them when the
 * underlying references change.
 */
using System;
using System.Xml.Serialization;

using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Serialization;

/// <summary>
/// SerializeElements gates its newer elements on the version number read from the provider, with
/// thresholds running up to 6.
/// </summary>
[SerializationVersion(6)]
[XmlInclude(typeof(MajorFaction))]
public abstract class Faction : DatatableElement, ISerializable, IDescriptorEffectProvider, IDisposable

{
	#region Private Fields

	/// <summary>
	/// Cache for the Traits getter, passed by ref to the helper that resolves TraitReferences.
	/// </summary>
	[XmlIgnoreAttribute]
	private FactionTrait[] traits = null;

	/// <summary>
	/// Cache for BailiffDefinitions; it is filled only while it is null, so later changes to
	/// BailiffReferences are not reflected in it.
	/// </summary>
	[XmlIgnoreAttribute]
	private BailiffDefinition[] bailiffDefinitions = null;

	/// <summary>
	/// Cache for AffinityMapping, taken from the major population's definition; it stays null, and
	/// is looked up again, until a lookup succeeds.
	/// </summary>
	[XmlIgnoreAttribute]
	private XmlNamedReference affinityMapping = null;

	/// <summary>
	/// Backing store for LocalizedDescription; while it is empty, the getter tries to fill it from
	/// the GUI element database.
	/// </summary>
	[XmlIgnoreAttribute]
	private string localizedDescription = string.Empty;

	/// <summary>
	/// Backing store for LocalizedName; while it is empty, the getter tries to fill it from the GUI
	/// element's title.
	/// </summary>
	[XmlIgnoreAttribute]
	private string localizedName = string.Empty;

	#endregion

	#region Constructors

	/// <summary>
	/// Defaults apply to any faction built in code or by Decode: not editable, not hidden,
	/// standard, and an empty author so Encode can call Replace on it.
	/// </summary>
	public Faction()
	{
		this.IsEditable = false;
		this.IsHidden = false;
		this.IsStandard = true;
		this.Author = string.Empty;
	}

	#endregion

	#region Defines
	/// <summary>
	/// Faction data keys that code can refer to directly; the last three use a different prefix
	/// from the others.
	/// </summary>
	public static class Names
	{
		public static readonly StaticString Sophons = "FactionSophons";
		public static readonly StaticString Cravers = "FactionCravers";
		public static readonly StaticString UnitedEmpire = "FactionTerrans";
		public static readonly StaticString Horatio = "FactionHoratio";
		public static readonly StaticString TimeLords = "FactionTimeLords";
		public static readonly StaticString Vampirilis = "FactionVampirilis";
		public static readonly StaticString Venetians = "FactionVenetians";
		public static readonly StaticString Unfallen = "FactionUnfallen";
		public static readonly StaticString Vaulters = "FactionVaulters";
		public static readonly StaticString Sheredyn = "FactionSheredyn";
		public static readonly StaticString Mezari = "FactionMezari";

		public static readonly StaticString Eyder = "MinorFactionEyders";
		public static readonly StaticString Mavros = "MinorFactionMavros";
		public static readonly StaticString SistersOfMercy = "MinorFactionSistersOfMercy";
	}

	#endregion

	#region PublicFields

	/// <summary>
	/// Registry path read by MaxTraitsCount to cap how many counted traits a custom faction may
	/// carry.
	/// </summary>
	public static readonly StaticString FactionTraitsMaxCount = "Gameplay/CustomFaction/FactionTraitsMaxCount";

	/// <summary>
	/// Special faction keys; FindMajorPopulation does not warn for LesserFaction or PirateFaction
	/// when they have no major population.
	/// </summary>
	public static StaticString RandomFaction = "FactionRandom";
	public static StaticString BalancingFaction = "FactionBalancing";
	public static StaticString PirateFaction = "FactionPirateEmpire";
	public static StaticString LesserFaction = "FactionLesserEmpire";


	#endregion

	#region Nested Types

	/// <summary>
	/// A population affinity name paired with a head count; a faction holds one of these as its
	/// major population and any number as minor populations.
	/// </summary>
	public class StartingPopulation : ISerializable
	{
		public StartingPopulation()
		{
		}

		[XmlAttribute(AttributeName = "Affinity")]
		public string Affinity
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "Count")]
		public int Count
		{
			get;
			set;
		}

		/// <summary>
		/// Reads or writes both values as attributes, assigning the serializer's result back so the
		/// same call works in both directions.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.Affinity = serializer.SerializeAttribute<string>("Affinity", this.Affinity);
			this.Count = serializer.SerializeAttribute<int>("Count", this.Count);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}

	#endregion
	#region Static Methods

	public static int MaxTraitsCount
	{
		get
		{
			// The registry is read on every access, with Int32.MaxValue given as the default
			// value.
			return Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(Faction.FactionTraitsMaxCount, Int32.MaxValue);
		}
	}

	/// <summary>
	/// Checks whether an affinity, a visual trait and a set of traits form an acceptable custom
	/// faction, and reports the leftover point and trait budgets. A true result does not mean the
	/// budgets are non-negative; IsFullyValidCustomFaction checks that separately. The traits
	/// sequence is enumerated twice, so it must yield the same items each time.
	/// </summary>
	public static bool WouldBeValidCustomFaction(FactionAffinity gameplayAffinity, FactionTrait visualAffinity, IEnumerable<FactionTrait> traits, bool checkDlcConstraints, out int remainingPoints, out int remainingTraitsCount)
	{
		// The outputs are set before any early return, so callers get 0 points and the full trait
		// allowance when the check fails.
		remainingPoints = 0;
		remainingTraitsCount = Faction.MaxTraitsCount;
		if (gameplayAffinity == null || visualAffinity == null)
		{
			return false;
		}

		// First pass: every trait must be flagged custom and, when requested, be included in the
		// downloadable content; any failure rejects the whole set.
		foreach (FactionTrait trait in traits)
		{
			if (!trait.IsCustom)
			{
				return false;
			}

			FailureInfo failureInfo;
			if (checkDlcConstraints && !trait.IsIncludedInDownloadableContent(out failureInfo))
			{
				return false;
			}
		}

		// Second pass: spend points from the affinity's cost. Example: Cost 100, two counted
		// traits of cost 30 and 50, and a maximum of 5 gives remainingPoints 20 and
		// remainingTraitsCount 3.
		remainingPoints = gameplayAffinity.Cost;
		foreach (FactionTrait trait in traits)
		{
			if (trait == null)
			{
				continue;
			}

			// Affinity and affinity-mapping traits cost nothing against the budget.
			if (trait.Category != FactionTrait.CategoryAffinity && trait.Category != FactionTrait.CategoryAffinityMapping)
			{
				remainingPoints -= trait.Cost;
			}

			// Traits flagged IgnoreForTraitsCount cost points but do not use up a trait slot.
			if (!trait.IgnoreForTraitsCount)
			{
				--remainingTraitsCount;
			}
		}

		return true;
	}

	#endregion
	#region Methods

	/// <summary>
	/// Flattens a faction into one comma-joined string whose fields Decode reads back in the same
	/// order: name, author, editable flag, localized name, major affinity and count, minor count
	/// then pairs, bailiff count then names, affinity, senate block, and all remaining fields as
	/// trait names. Example with made-up values: "A,B,1,C,P,2,0,0,X,,T1,T2" has no minors, no
	/// bailiffs and no senate.
	/// </summary>
	public static string Encode(Faction faction)
	{
		List<string> stringList = new List<string>();
		stringList.Add(faction.Name);
		// Commas in author and localized name are turned into spaces so these free-text fields
		// cannot create extra fields.
		stringList.Add(faction.Author.Replace(',', ' '));
		stringList.Add((faction.IsEditable ? "1" : "0"));
		stringList.Add((faction.LocalizedName ?? string.Empty).Replace(',', ' '));
		if (faction.MajorPopulationAffinity != null)
		{
			stringList.Add(faction.MajorPopulationAffinity.Affinity);
			stringList.Add(faction.MajorPopulationAffinity.Count.ToString());
		}
		else
		{
			// A missing major population still takes two fields, an empty name and 0, so the
			// positions of later fields stay fixed.
			stringList.Add(string.Empty);
			stringList.Add(0.ToString());
		}
		if (faction.MinorPopulationAffinities != null)
		{
			stringList.Add(faction.MinorPopulationAffinities.Length.ToString());

			for (int i = 0; i < faction.MinorPopulationAffinities.Length; i++)
			{
				stringList.Add(faction.MinorPopulationAffinities[i].Affinity);
				stringList.Add(faction.MinorPopulationAffinities[i].Count.ToString());
			}
		}
		else
		{
			// The count field is written even when there are no minor populations, because Decode
			// always reads a count here.
			stringList.Add(0.ToString());
		}

		if (faction.BailiffReferences != null)
		{
			stringList.Add(faction.BailiffReferences.Length.ToString());
			for (int i = 0; i < faction.BailiffReferences.Length; i++)
			{
				stringList.Add(faction.BailiffReferences[i].Name);
			}
		}
		else
		{
			stringList.Add(0.ToString());
		}

		if (faction.Affinity != null && !StaticString.IsNullOrEmpty(faction.Affinity.Name))
		{
			stringList.Add(faction.Affinity.Name);
		}
		else
		{
			stringList.Add(string.Empty);
		}

		if (faction.TraitStartingSenate != null)
		{
			// A senate takes 3 + 2n fields: government, priority, weight count, then n
			// politics/weight pairs. The weights use the invariant culture so the decimal
			// separator cannot be a comma.
			stringList.Add(faction.TraitStartingSenate.XmlSerializableGovernment);
			stringList.Add(faction.TraitStartingSenate.Priority.ToString());
			stringList.Add((faction.TraitStartingSenate.PoliticsWeights != null ? faction.TraitStartingSenate.PoliticsWeights.Length : 0).ToString());
			if (faction.TraitStartingSenate.PoliticsWeights != null)
			{
				for (int index = 0; index < faction.TraitStartingSenate.PoliticsWeights.Length; ++index)
				{
					FactionTraitStartingSenate.PoliticsWeight politicsWeight = faction.TraitStartingSenate.PoliticsWeights[index];
					stringList.Add(politicsWeight.XmlSerializablePolitics);
					stringList.Add(politicsWeight.Weight.ToString(CultureInfo.InvariantCulture));
				}
			}
		}
		else
		{
			// With no senate a single empty field is written; Decode treats an empty government
			// field as the absence of a senate.
			stringList.Add(string.Empty);
		}

		// Trait names come last and carry no count; Decode takes every field left over as a trait.
		if (faction.TraitReferences != null)
		{
			for (int i = 0; i < faction.TraitReferences.Length; i++)
			{
				stringList.Add(faction.TraitReferences[i].Name);
			}
		}

		return string.Join(",", stringList.ToArray());
	}

	/// <summary>
	/// Rebuilds a faction of type T from Encode's format, splitting on Cyrotor.String.Separators.
	/// Null or empty input throws ArgumentNullException. Any other failure, such as too few fields
	/// or a non-numeric count, is caught and returns null instead of a partial faction.
	/// </summary>
	public static T Decode<T>(string codedFaction, string localizedFactionDesc) where T : Faction, new()
	{
		if (string.IsNullOrEmpty(codedFaction))
		{
			throw new ArgumentNullException("codedFaction");
		}

		try
		{
			T faction = new T();
			string[] split = codedFaction.Split(Cyrotor.String.Separators);

			int i = 0;

			faction.Name = split[i++];
			faction.Author = split[i++];
			// The editable flag field is stepped over and not applied, so IsEditable keeps the
			// constructor's default.
			int temp = i++;
			faction.LocalizedName = split[i++];

			// An empty major affinity means Encode wrote an empty name followed by 0, so both
			// fields are skipped.
			if (!string.IsNullOrEmpty(split[i]))
			{
				faction.MajorPopulationAffinity = new StartingPopulation();
				faction.MajorPopulationAffinity.Affinity = split[i++];
				faction.MajorPopulationAffinity.Count = int.Parse(split[i++]);
			}
			else
			{
				i += 2;
			}

			int minorPopCount = int.Parse(split[i++]);
			if (minorPopCount > 0)
			{
				faction.MinorPopulationAffinities = new StartingPopulation[minorPopCount];

				for (int j = 0; j < minorPopCount; j++)
				{
					faction.MinorPopulationAffinities[j] = new StartingPopulation();
					faction.MinorPopulationAffinities[j].Affinity = split[i++];
					faction.MinorPopulationAffinities[j].Count = int.Parse(split[i++]);
				}
			}

			int bailiffCount = int.Parse(split[i++]);
			if (bailiffCount > 0)
			{
				faction.BailiffReferences = new XmlNamedReference[bailiffCount];

				for (int j = 0; j < bailiffCount; j++)
				{
					faction.BailiffReferences[j] = new XmlNamedReference(split[i++]);
				}
			}

			// An empty affinity field is consumed without setting Affinity, which stays null.
			if (!string.IsNullOrEmpty(split[i]))
			{
				faction.Affinity = new XmlNamedReference(split[i++]);
			}
			else
			{
				i++;
			}

			// The government field is always consumed; priority, count and pairs follow only when
			// it is non-empty, matching the 3 + 2n layout.
			string serializedStartingSenateData = split[i++];
			if (!string.IsNullOrEmpty(serializedStartingSenateData))
			{
				FactionTraitStartingSenate startingSenateData = new FactionTraitStartingSenate();
				startingSenateData.XmlSerializableGovernment = new XmlNamedReference(serializedStartingSenateData);
				startingSenateData.Priority = int.Parse(split[i++]);
				startingSenateData.PoliticsWeights = new FactionTraitStartingSenate.PoliticsWeight[int.Parse(split[i++])];
				for (int index = 0; index < startingSenateData.PoliticsWeights.Length; ++index)
				{
					startingSenateData.PoliticsWeights[index] = new FactionTraitStartingSenate.PoliticsWeight((StaticString)split[i++], float.Parse(split[i++], CultureInfo.InvariantCulture));
				}
				faction.TraitStartingSenate = startingSenateData;
			}

			List<XmlNamedReference> traits = new List<XmlNamedReference>();
			// Every remaining field becomes a trait reference, so TraitReferences is never null
			// after a successful decode, though it may be empty.
			for (int j = i; j < split.Length; j++)
			{
				traits.Add(new XmlNamedReference(split[j]));
			}
			faction.TraitReferences = traits.ToArray();

			// The description is not part of the encoded string and comes from the caller.
			faction.LocalizedDescription = localizedFactionDesc;

			return faction;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Returns only the fourth field without decoding the rest. Null input, or input with fewer
	/// than four fields, throws.
	/// </summary>
	public static string ExtractLocalizedName(string codedFaction)
	{
		string[] split = codedFaction.Split(Cyrotor.String.Separators);

		// we don't care about the faction name (index = 0)
		// the faction Author (index = 1)
		// if its editable (index = 2)
		return split[3];
	}

	/// <summary>
	/// Reads or writes the identifying attributes, assigning each serializer result back so one
	/// method serves both directions.
	/// </summary>
	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.Author = serializer.SerializeAttribute<string>("Author", this.Author);
		this.IsEditable = serializer.SerializeAttribute<bool>("IsEditable", this.IsEditable);
		this.IsHidden = serializer.SerializeAttribute<bool>("IsHidden", this.IsHidden);
		this.IsStandard = serializer.SerializeAttribute<bool>("IsStandard", this.IsStandard);
		this.Priority = serializer.SerializeAttribute<short>("Priority", this.Priority);
	}

	/// <summary>
	/// Population elements are read for every version; newer elements are read only from the
	/// version that introduced them.
	/// </summary>
	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.MajorPopulationAffinity = serializer.SerializeElement<StartingPopulation>("MajorPopulationAffinity", this.MajorPopulationAffinity);
		this.MinorPopulationAffinities = serializer.SerializeElement<StartingPopulation>("MinorPopulationAffinities", this.MinorPopulationAffinities);

		uint version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			this.BailiffReferences = serializer.SerializeElement<XmlNamedReference>("BailiffReferences", this.BailiffReferences);
		}
		// A MajorFaction reads Affinity and Traits even below version 2.
		if (version >= 2 || this is MajorFaction)
		{
			this.Affinity = serializer.SerializeElement<XmlNamedReference>("Affinity", this.Affinity);
			this.TraitReferences = serializer.SerializeElement<XmlNamedReference>("Traits", this.TraitReferences, "Trait");
		}
		if (version >= 5)
		{
			// Writes go to the backing fields and skip the lazy lookup in the property getters, so
			// the values stored are exactly what was set or deserialized.
			this.localizedName = serializer.SerializeElement<string>("LocalizedName", this.localizedName);
			this.localizedDescription = serializer.SerializeElement<string>("LocalizedDescription", this.localizedDescription);
		}
		if (version >= 6)
		{
			// Version 6 adds the starting senate.
			TraitStartingSenate = serializer.SerializeElement<FactionTraitStartingSenate>("StartingSenate", TraitStartingSenate);
		}
	}


	/// <summary>
	/// Returns an empty string instead of null when no affinity is set.
	/// </summary>
	string GetAffinityGameplayName()
	{
		if (Affinity != null)
			return Affinity.Name;
		return string.Empty;
	}
	string GetAffinityMappingName()
	{
		if (AffinityMapping != null)
			return AffinityMapping.Name;
		return string.Empty;
	}
	/// <summary>
	/// Resolves the major population through FindMajorPopulation and asks that definition for its
	/// affinity name.
	/// </summary>
	string GetMajorPopulationAffinityName()
	{
		return FindMajorPopulation().GetPopulationAffinityName();
	}

	#endregion

	#region Properties

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Affinity")]
	public XmlNamedReference Affinity { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Trait")]
	public XmlNamedReference[] TraitReferences { get; set; }

	[XmlElement(Type = typeof(FactionTraitStartingSenate), ElementName = "TraitStartingSenate")]
	public FactionTraitStartingSenate TraitStartingSenate { get; set; }

	[XmlIgnore]
	public FactionTrait[] Traits
	{
		get
		{
			return XmlNamedReference.GetInstancesFromXmlReferences(this.TraitReferences, ref this.traits);
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Bailiff")]
	public XmlNamedReference[] BailiffReferences { get; set; }

	[XmlIgnore]
	public BailiffDefinition[] BailiffDefinitions
	{
		get
		{
			if (this.bailiffDefinitions == null)
			{
				this.bailiffDefinitions = XmlNamedReference.GetInstancesFromXmlReferences(this.BailiffReferences, ref this.bailiffDefinitions);
			}
			return this.bailiffDefinitions;
		}
	}

	[XmlIgnore]
	public bool IsCustom
	{
		get
		{
			if (this.TraitReferences == null)
			{
				return false;
			}

			return Array.Exists<XmlNamedReference>(this.TraitReferences, element => element == FactionTrait.CustomFactionTrait);
		}
		set
		{
			bool alreadyExists = TraitReferences.Any(iterator => iterator.Name == FactionTrait.CustomFactionTrait);
			if (value && !alreadyExists)
			{
				List<XmlNamedReference> r = new List<XmlNamedReference>();
				r.AddRange(this.TraitReferences);

				XmlNamedReference customFaction = new XmlNamedReference(FactionTrait.CustomFactionTrait);
				r.Add(customFaction);
				this.TraitReferences = r.ToArray();
			}
			else if (alreadyExists && !value)
			{
				List<XmlNamedReference> r = new List<XmlNamedReference>();
				r.AddRange(this.TraitReferences);
				r.RemoveAll(trait => trait.Name == FactionTrait.CustomFactionTrait);
				this.TraitReferences = r.ToArray();
			}
		}
	}

	[XmlIgnore]
	public bool IsRandom
	{
		get
		{
			if (this.TraitReferences == null)
			{
				return false;
			}

			return Array.Exists<XmlNamedReference>(this.TraitReferences, element => element.Name == FactionTrait.RandomFactionTrait || element == FactionTrait.RandomizeFactionTrait);
		}
		internal set
		{
			if (this.TraitReferences == null)
			{
				XmlNamedReference r = new XmlNamedReference(FactionTrait.RandomFactionTrait);
				this.TraitReferences = new XmlNamedReference[] { r };
			}
			else
			{
				bool alreadyExists = TraitReferences.Any(iterator => iterator.Name == FactionTrait.RandomFactionTrait);
				if (!alreadyExists)
				{
					List<XmlNamedReference> r = new List<XmlNamedReference>();
					r.AddRange(this.TraitReferences);

					XmlNamedReference randomFaction = new XmlNamedReference(FactionTrait.RandomFactionTrait);
					r.Add(randomFaction);
					this.TraitReferences = r.ToArray();
				}
			}
		}
	}

	[XmlIgnore]
	public virtual XmlNamedReference AffinityMapping
	{
		get
		{
			if (this.MajorPopulationAffinity == null)
			{
				return null;
			}

			if (this.affinityMapping == null)
			{
				PopulationDefinition populationDefinition = null;
				IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
				if (database.TryGetValue(this.MajorPopulationAffinity.Affinity, out populationDefinition))
				{
					this.affinityMapping = populationDefinition.AffinityMapping;
				}
			}

			return this.affinityMapping;
		}
	}

	[XmlElement(Type = typeof(StartingPopulation), ElementName = "MajorPopulation")]
	public StartingPopulation MajorPopulationAffinity { get; set; }

	[XmlElement(Type = typeof(StartingPopulation), ElementName = "MinorPopulation")]
	public StartingPopulation[] MinorPopulationAffinities { get; set; }

	[XmlAttribute("Author")]
	[System.ComponentModel.DefaultValue("")]
	public string Author { get; set; }

	public StaticString DefaultClass
	{
		get
		{
			return "ClassEmpire";
		}
	}

	[XmlIgnore]
	public string FileName { get; set; }

	[XmlIgnore]
	[System.ComponentModel.DefaultValue(false)]
	public bool IsEditable { get; set; }

	[XmlAttribute("Hidden")]
	[System.ComponentModel.DefaultValue(false)]
	public bool IsHidden { get; set; }

	[XmlAttribute("Standard")]
	public bool IsStandard { get; set; }

	[XmlElement]
	public string LocalizedDescription
	{
		get
		{
			if (string.IsNullOrEmpty(this.localizedDescription) && !StaticString.IsNullOrEmpty(this.Name))
			{
				IDatabase<GuiElement> guiElementDatabase = Databases.GetDatabase<GuiElement>(false);
				if (guiElementDatabase != null)
				{
					GuiElement guiElement = null;
					if (guiElementDatabase.TryGetValue(this.Name, out guiElement))
					{
						this.localizedDescription = string.Empty;
						ILocalizationService localizationService = Services.GetService<ILocalizationService>();
						if (localizationService != null)
						{
							this.localizedDescription = localizationService.Localize(guiElement.Description);
						}
					}
				}
			}

			return this.localizedDescription;
		}
		set
		{
			this.localizedDescription = value;
		}
	}

	[XmlElement]
	public string LocalizedName
	{
		// Unlike the description, this lookup does not check Name first, and it uses AgeLocalizer
		// on the element's title.
		get
		{
			if (string.IsNullOrEmpty(this.localizedName))
			{
				IDatabase<GuiElement> guiElementDatabase = Databases.GetDatabase<GuiElement>(false);
				if (guiElementDatabase != null)
				{
					GuiElement guiElement = null;
					if (guiElementDatabase.TryGetValue(this.Name, out guiElement))
					{
						this.localizedName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
					}
				}
			}

			return this.localizedName;
		}
		set
		{
			this.localizedName = value;
		}
	}

	[XmlAttribute]
	public short Priority { get; set; }

	public override DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory
	{
		get
		{
			return global::DownloadableContentRestrictionCategory.Faction;
		}
	}

	#endregion

	/// <summary>
	/// Enumerates all of the traits a faction has.
	/// </summary>
	public virtual IEnumerable<FactionTrait> EnumerableTraits()
	{
		List<FactionTrait> traits = new List<FactionTrait>();

		if (this.Affinity != null)
		{
			IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>();
			FactionTrait factionTrait = null;
			if (factionTraitDatabase.TryGetValue(this.Affinity, out factionTrait))
			{
				factionTrait.Source = FactionTrait.TraitSource.Affinity;
				FactionTrait.IncludeTrait(factionTrait, traits);
			}
		}

		if (this.AffinityMapping != null)
		{
			IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>();
			FactionTrait factionTrait = null;
			if (factionTraitDatabase.TryGetValue(this.AffinityMapping, out factionTrait))
			{
				factionTrait.Source = FactionTrait.TraitSource.Population;
				FactionTrait.IncludeTrait(factionTrait, traits);
			}
		}

		if (TraitStartingSenate != null)
		{
			FactionTrait.IncludeTrait(TraitStartingSenate, traits);
		}

		FactionTrait[] traitDefinitions = this.Traits;
		if (traitDefinitions != null)
		{
			for (int i = 0; i < traitDefinitions.Length; i++)
			{
				if (traitDefinitions[i] == null)
				{
					continue;
				}

				traitDefinitions[i].Source = FactionTrait.TraitSource.Constitution;
				FactionTrait.IncludeTrait(traitDefinitions[i], traits);
			}
		}

		// Sub-traits are expanded only after every direct trait has been added, so they are drawn
		// from the complete list.
		FactionTrait.IncludeSubTraits(traits);

		return traits;
	}

	/// <summary>
	/// Collects aspiration definitions from the population traits among EnumerableTraits, using
	/// either the major-population list or the non-major list. Each definition is added once in
	/// first-seen order, and names not found in the database are logged and skipped.
	/// </summary>
	public IEnumerable<PopulationAspirationDefinition> EnumerableAspirations(bool forMajorPopulation)
	{
		IEnumerable<FactionTrait> traits = this.EnumerableTraits();
		List<PopulationAspirationDefinition> aspirations = new List<PopulationAspirationDefinition>();
		IDatabase<PopulationAspirationDefinition> populationAspirationDefinitionDatabase = Databases.GetDatabase<PopulationAspirationDefinition>(false);
		foreach (FactionTrait factionTrait in traits)
		{
			FactionPopulationTrait factionPopulationTrait = factionTrait as FactionPopulationTrait;
			if (factionPopulationTrait == null)
			{
				continue;
			}

			if (forMajorPopulation)
			{
				if (factionPopulationTrait.MajorPopulationAspirations != null && factionPopulationTrait.MajorPopulationAspirations.Length > 0)
				{
					for (int j = 0; j < factionPopulationTrait.MajorPopulationAspirations.Length; j++)
					{
						PopulationAspirationDefinition populationAspirationDefinition;
						if (populationAspirationDefinitionDatabase.TryGetValue(factionPopulationTrait.MajorPopulationAspirations[j], out populationAspirationDefinition))
						{
							if (!aspirations.Contains(populationAspirationDefinition))
							{
								aspirations.Add(populationAspirationDefinition);
							}
						}
						else
						{
							Game.LogError("Could not retrieve aspiration '{0}'", factionPopulationTrait.MajorPopulationAspirations[j]);
						}
					}
				}
			}
			else if (factionPopulationTrait.NonMajorPopulationsAspirations != null && factionPopulationTrait.NonMajorPopulationsAspirations.Length > 0)
			{
				for (int j = 0; j < factionPopulationTrait.NonMajorPopulationsAspirations.Length; j++)
				{
					PopulationAspirationDefinition populationAspirationDefinition;
					if (populationAspirationDefinitionDatabase.TryGetValue(factionPopulationTrait.NonMajorPopulationsAspirations[j], out populationAspirationDefinition))
					{
						if (!aspirations.Contains(populationAspirationDefinition))
						{
							aspirations.Add(populationAspirationDefinition);
						}
					}
					else
					{
						Game.LogError("Could not retrieve aspiration '{0}'", factionPopulationTrait.NonMajorPopulationsAspirations[j]);
					}
				}
			}
		}

		return aspirations;
	}

	/// <summary>
	/// Same walk as EnumerableAspirations, but it collects simulation descriptors instead: added
	/// once each, and logged when a name cannot be found.
	/// </summary>
	public IEnumerable<SimulationDescriptor> EnumerablePopulationDescriptors(bool forMajorPopulation)
	{
		IEnumerable<FactionTrait> traits = this.EnumerableTraits();
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		IDatabase<SimulationDescriptor> populationSimulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		foreach (FactionTrait factionTrait in traits)
		{
			FactionPopulationTrait factionPopulationTrait = factionTrait as FactionPopulationTrait;
			if (factionPopulationTrait == null)
			{
				continue;
			}

			if (forMajorPopulation)
			{
				if (factionPopulationTrait.MajorPopulationDescriptors != null && factionPopulationTrait.MajorPopulationDescriptors.Length > 0)
				{
					for (int j = 0; j < factionPopulationTrait.MajorPopulationDescriptors.Length; j++)
					{
						SimulationDescriptor simulationDescriptor;
						if (populationSimulationDescriptorDatabase.TryGetValue(factionPopulationTrait.MajorPopulationDescriptors[j], out simulationDescriptor))
						{
							if (!descriptors.Contains(simulationDescriptor))
							{
								descriptors.Add(simulationDescriptor);
							}
						}
						else
						{
							Game.LogError("Could not retrieve descriptor '{0}'", factionPopulationTrait.MajorPopulationDescriptors[j]);
						}
					}
				}
			}
			else if (factionPopulationTrait.NonMajorPopulationDescriptors != null && factionPopulationTrait.NonMajorPopulationDescriptors.Length > 0)
			{
				for (int j = 0; j < factionPopulationTrait.NonMajorPopulationDescriptors.Length; j++)
				{
					SimulationDescriptor simulationDescriptor;
					if (populationSimulationDescriptorDatabase.TryGetValue(factionPopulationTrait.NonMajorPopulationDescriptors[j], out simulationDescriptor))
					{
						if (!descriptors.Contains(simulationDescriptor))
						{
							descriptors.Add(simulationDescriptor);
						}
					}
					else
					{
						Game.LogError("Could not retrieve descriptor '{0}'", factionPopulationTrait.NonMajorPopulationDescriptors[j]);
					}
				}
			}
		}

		return descriptors;
	}

	/// <summary>
	/// Appends, and never clears, the commands of every trait in EnumerableTraits order; traits
	/// with no commands add nothing.
	/// </summary>
	public void FillFactionTraitCommands(List<FactionTrait.Command> commands)
	{
		IEnumerable<FactionTrait> traits = this.EnumerableTraits();

		foreach (FactionTrait trait in traits)
		{
			FactionTrait.Command[] traitCommands = trait.GetCommands();
			if (traitCommands != null)
			{
				commands.AddRange(traitCommands);
			}
		}
	}

	/// <summary>
	/// Appends ship-design unlock commands, then fleet creation commands taken from the single
	/// highest-priority starting fleet. Both passes use the list from one EnumerableTraits call, so
	/// they see the same traits in the same order.
	/// </summary>
	public void FillStartingFleetsCommands(List<FactionTrait.Command> commands)
	{
		List<string> abstractShipDesignNames = new List<string>();
		FactionAffinityMapping factionAffinityMapping = null;
		// The affinity mapping reference is resolved to its FactionAffinityMapping so abstract
		// design names can be turned into concrete design identifiers.
		factionAffinityMapping = XmlNamedReference.GetInstanceFromXmlReference(this.AffinityMapping, ref factionAffinityMapping);

		IEnumerable<FactionTrait> traits = this.EnumerableTraits();
		foreach (FactionTrait trait in traits)
		{
			if (trait.UnlockedAbstractShipDesigns != null)
			{
				for (int i = 0; i < trait.UnlockedAbstractShipDesigns.Length; i++)
				{
					// Names are collected from every trait without removing duplicates, so a name
					// unlocked by two traits produces two unlock commands.
					abstractShipDesignNames.Add(trait.UnlockedAbstractShipDesigns[i]);
				}
			}
		}

		for (int i = 0; i < abstractShipDesignNames.Count; i++)
		{
			FactionTrait.Command unlockShipDesignCommand = null;
			string guid = string.Empty;
			if (factionAffinityMapping.AbstractToShipDesignDictionary.TryGetValue(abstractShipDesignNames[i], out guid))
			{
				unlockShipDesignCommand = new FactionTrait.Command();
				unlockShipDesignCommand.Name = "UnlockShipDesign";
				unlockShipDesignCommand.XmlSerializableArguments = guid;
			}
			else
			{
				// An abstract design with no mapping entry is logged and produces no command; the
				// remaining names are still processed.
				Game.LogWarning("[FactionTrait] Could not find a ShipDesign for Abstract {0} (Affinity: {1} - AffinityMapping: {2})", abstractShipDesignNames[i], Name, AffinityMapping);
				continue;
			}
			commands.Add(unlockShipDesignCommand);
		}

		// Then go through the starting fleets
		FactionTrait.StartingFleetData startingFleetData = null;

		foreach (FactionTrait trait in traits)
		{
			if (trait.StartingFleet != null)
			{
				// Strictly greater replaces the current choice, so on a tie the earlier trait
				// wins. Example: fleet priorities 1, 3, 3 select the first fleet with priority 3.
				if (startingFleetData == null || trait.StartingFleet.Priority > startingFleetData.Priority)
				{
					startingFleetData = trait.StartingFleet;
				}
			}
		}

		if (startingFleetData != null)
		{
			for (int i = 0; i < startingFleetData.Ships.Length; i++)
			{
				string guid = string.Empty;
				FactionTrait.Command createFleetCommand = new FactionTrait.Command();
				createFleetCommand.XmlSerializableArguments = startingFleetData.Ships[i];

				// A "Mothership" entry becomes CreateMotherships with priority 2; any other entry
				// becomes CreateFleet with the command's default priority.
				if (startingFleetData.Ships[i] == "Mothership")
				{
					createFleetCommand.Name = "CreateMotherships";
					createFleetCommand.Priority = 2;
				}
				else
				{
					createFleetCommand.Name = "CreateFleet";
				}
				commands.Add(createFleetCommand);
			}

		}
	}

	/// <summary>
	/// Appends the commands of the major population's traits; it adds nothing when
	/// FindMajorPopulation returns null.
	/// </summary>
	public void FillPopulationTraitsCommands(List<FactionTrait.Command> commands)
	{
		PopulationDefinition majorPopulation = this.FindMajorPopulation();
		if (majorPopulation != null)
		{
			foreach (PopulationTrait trait in majorPopulation.GetTraits(true))
			{
				if (trait.Commands != null)
				{
					commands.AddRange(trait.Commands);
				}
			}
		}
	}

	/// <summary>
	/// Runs the cheap presence and database checks first and returns false on the first failure,
	/// with both outputs left at 0. Only a faction that passes all of them reaches the budget
	/// calculation in WouldBeValidCustomFaction. That calculation uses the full EnumerableTraits
	/// list and the affinity-mapping trait as its visual affinity.
	/// </summary>
	public bool IsValidCustomFaction(out int remainingPoints, out int remainingTraitCount, bool checkDlcConstraints = true)
	{
		FailureInfo failureInfo = null;

		remainingPoints = 0;
		remainingTraitCount = 0;
		if (!this.IsCustom)
		{
			return false;
		}

		// First, check for an affinity presence (+ the data validity)
		if (string.IsNullOrEmpty(this.Affinity))
		{
			return false;
		}

		IDatabase<FactionAffinity> factionAffinityDatabase = Databases.GetDatabase<FactionAffinity>();
		FactionAffinity factionAffinity = null;
		if (!factionAffinityDatabase.TryGetValue(this.Affinity, out factionAffinity))
		{
			return false;
		}

		// Secondly, check for an affinity mapping presence (+ the data valididy)
		if (string.IsNullOrEmpty(this.AffinityMapping))
		{
			return false;
		}

		IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>();
		FactionTrait factionTrait = null;
		if (!factionTraitDatabase.TryGetValue(this.AffinityMapping, out factionTrait))
		{
			return false;
		}

		// Thirdly, check for a major population (+ the data validity)
		if (string.IsNullOrEmpty(this.MajorPopulationAffinity.Affinity))
		{
			return false;
		}

		IDatabase<PopulationDefinition> populationDefinitionDatabase = Databases.GetDatabase<PopulationDefinition>();
		PopulationDefinition populationDefinition;
		if (!populationDefinitionDatabase.TryGetValue(this.MajorPopulationAffinity.Affinity, out populationDefinition))
		{
			return false;
		}

		// Check for the DLC Constraints
		if (checkDlcConstraints && !this.CheckCustomFactionDlcConstraints(out failureInfo))
		{
			return false;
		}

		// At last, check for the value of the affinity and the validity of custom traits (+ the points range)
		return WouldBeValidCustomFaction(factionAffinity, factionTrait, this.EnumerableTraits(), checkDlcConstraints, out remainingPoints, out remainingTraitCount);
	}

	/// <summary>
	/// Looks up the affinity and the affinity-mapping trait, then checks the affinity, the mapping
	/// and this faction against the downloadable content in that order. failureInfo comes from the
	/// first check that fails, and stays null when a lookup fails.
	/// </summary>
	public bool CheckCustomFactionDlcConstraints(out FailureInfo failureInfo)
	{
		IDatabase<FactionAffinity> factionAffinityDatabase = Databases.GetDatabase<FactionAffinity>();
		IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>();
		failureInfo = null;

		// First, check for an affinity presence (+ the data validity)
		FactionAffinity factionAffinity = null;
		if (!factionAffinityDatabase.TryGetValue(this.Affinity, out factionAffinity))
		{
			return false;
		}

		// Secondly, check for an affinity mapping presence (+ the data valididy)
		FactionTrait factionTrait = null;
		if (!factionTraitDatabase.TryGetValue(this.AffinityMapping, out factionTrait))
		{
			return false;
		}

		if (!factionAffinity.IsIncludedInDownloadableContent(out failureInfo))
		{
			return false;
		}

		if (!factionTrait.IsIncludedInDownloadableContent(out failureInfo))
		{
			return false;
		}

		if (this.IsIncludedInDownloadableContent(out failureInfo) == false)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Requires a fully valid custom major population, then IsValidCustomFaction, then non-negative
	/// remainders. Example: 5 points over budget gives remainingPoints -5 and returns false.
	/// </summary>
	public bool IsFullyValidCustomFaction(bool checkDlcConstraints = true)
	{
		int remainingPoints = 0;
		int remainingTraitCount = 0;

		// We first need to check if the major population is valid
		PopulationDefinition majorPopulation = this.FindMajorPopulation();
		if (majorPopulation == null || !majorPopulation.IsFullyValidCustomPopulation())
		{
			return false;
		}

		if (this.IsValidCustomFaction(out remainingPoints, out remainingTraitCount, checkDlcConstraints))
		{
			return remainingPoints >= 0 && remainingTraitCount >= 0;
		}
		return false;
	}

	/// <summary>
	/// Adds population checks to the base check: a set major population must exist in the database
	/// and be included itself, and every minor population must exist in the database.
	/// </summary>
	public override bool IsIncludedInDownloadableContent(out FailureInfo failureInfo)
	{
		failureInfo = null;

		if (base.IsIncludedInDownloadableContent(out failureInfo) == false)
		{
			return false;
		}

		IDatabase<PopulationDefinition> populationDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationDefinition>();
		Game.AssertNotNull(populationDefinitionDatabase);

		PopulationDefinition populationDefinition = null;
		if (this.MajorPopulationAffinity != null)
		{
			if (!populationDefinitionDatabase.TryGetValue(this.MajorPopulationAffinity.Affinity, out populationDefinition))
			{
				return false;
			}

			if (!populationDefinition.IsIncludedInDownloadableContent(out failureInfo))
			{
				return false;
			}
		}
		if (this.MinorPopulationAffinities != null)
		{
			IDownloadableContentService downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();

			bool isExcluded = false;
			for (int i = 0; i < this.MinorPopulationAffinities.Length; i++)
			{
				if (!populationDefinitionDatabase.TryGetValue(this.MinorPopulationAffinities[i].Affinity, out populationDefinition))
				{
					return false;
				}

				if (downloadableContentService != null && downloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Population, populationDefinition.Name, out isExcluded, out failureInfo))
				{
					if (!isExcluded)
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the clone shares its arrays, references and cached
	/// resolved objects with the original.
	/// </summary>
	public Faction CreateInstance()
	{
		return (Faction)MemberwiseClone();
	}

	/// <summary>
	/// Matches by name against the resolved constitution traits only, skipping entries that did not
	/// resolve. Affinity, mapping and senate traits are not considered.
	/// </summary>
	public bool HasTrait(StaticString traitName)
	{
		for (int i = 0; i < this.Traits.Length; i++)
		{
			if (this.Traits[i] != null && this.Traits[i].Name == traitName)
			{
				return true;
			}
		}

		return false;
	}

	void IDisposable.Dispose()
	{ }

	/// <summary>
	/// Lazily yields the descriptors of the constitution traits only, in trait order; unlike
	/// EnumerableTraits, no affinity, mapping, senate or sub-traits are included.
	/// </summary>
	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int index = 0; index < this.Traits.Length; index++)
		{
			FactionTrait factionTrait = this.Traits[index];
			if (factionTrait == null)
			{
				continue;
			}

			foreach (SimulationDescriptor simulationDescriptor in factionTrait.GetDescriptors())
			{
				yield return simulationDescriptor;
			}
		}

		yield break;
	}

	/// <summary>
	/// Matches the major affinity first, then each minor affinity, and returns true on the first
	/// match.
	/// </summary>
	public bool IsOneOfStartingPopulation(StaticString affinity)
	{
		if (this.MajorPopulationAffinity != null && this.MajorPopulationAffinity.Affinity == affinity)
		{
			return true;
		}

		if (this.MinorPopulationAffinities != null)
		{
			for (int i = 0; i < this.MinorPopulationAffinities.Length; i++)
			{
				if (this.MinorPopulationAffinities[i].Affinity == affinity)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Finds the faction's major population definition.
	/// </summary>
	/// <returns>A <see cref="PopulationDefinition"/> instance that references the faction's major population type, or null if no such population types could be found.</returns>
	public PopulationDefinition FindMajorPopulation()
	{
		if (this.MajorPopulationAffinity != null)
		{
			IDatabase<PopulationDefinition> populationDefinitions = Databases.GetDatabase<PopulationDefinition>(false);
			PopulationDefinition populationDefinition = null;
			if (populationDefinitions.TryGetValue(this.MajorPopulationAffinity.Affinity, out populationDefinition))
			{
				return populationDefinition;
			}
		}
		// A missing major population is logged as a warning except for the lesser and pirate
		// factions; null is returned in both cases.
		if (Name != LesserFaction && Name != PirateFaction)
			Diagnostics.LogWarning("Faction {0} has no major population {1}", Name, MajorPopulationAffinity != null ? MajorPopulationAffinity.Affinity : "null");
		return null;
	}
}
