using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Xml;

using Cyrotor;

/// <summary>
/// The version of the serialization. Each time the serialization adds an aggregated element, this number should be increased.
/// </summary>
[SerializationVersion(5)]
public class LesserFaction : BasicFaction
{
	/// <summary>
	/// Default constructur.
	/// </summary>
	public LesserFaction() : base()
	{
	}

	#region Serialization

	// documented above
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		uint version = versionProvider.GetVersionNumber();

		// Only data at version 4 or lower, whose base part was itself below version 4, carries an
		// AffinityMapping element. Newer data skips it, so the elements read must match the ones
		// that were written.
		if (version <= 4 && this.basicFactionVersion < 4)
		{
			AffinityMappingOverride = serializer.SerializeElement<XmlNamedReference>("AffinityMapping", AffinityMappingOverride);
		}
	}

	#endregion
}

/// <summary>
/// This class offers the client access to the data generated for a civilization during the
/// constructor phases.
/// </summary>
public class MajorFaction : Faction, ICustomizableElement
{
	#region Serialization

	// documented above
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	// documented above
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	#endregion

	#region ICustomizableElement implementation

	/// <summary>
	/// Gets a value indicating whether this <see cref="MajorFaction"/> has to be randomized.
	/// </summary>
	/// <value><c>true</c> if this <see cref="MajorFaction"/> has to be randomized; otherwise, <c>false</c>.</value>
	public bool HasToBeRandomized
	{
		get
		{
			if (this.TraitReferences == null) return false;

			// A missing trait list means no randomizing. Otherwise any reference named
			// RandomizeFactionTrait marks this faction as a random placeholder.
			return Array.Exists(this.TraitReferences, iterator => iterator.Name == FactionTrait.RandomizeFactionTrait);
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="MajorFaction"/> can be replaced by a random set of trait.
	/// </summary>
	/// <value><c>true</c> if this <see cref="MajorFaction"/> can be replaced by a random set of trait; otherwise, <c>false</c>.</value>
	public bool CanReplaceRandomized
	{
		get
		{
			// Only standard, visible factions can stand in for a random one. A random placeholder
			// itself never can.
			return
				this.IsStandard && 
				!this.IsHidden && 
				!this.HasToBeRandomized;
		}
	}

	#endregion
}

/// <summary>
/// This version has to be increased when modified.
/// </summary>
/// <value>The serialization version.</value>
[SerializationVersion(2)]
public class MinorFaction : Faction, ICostResourceNameProvider
{
	[XmlIgnore]
	private string xmlSerializableMinorTrait;

	[XmlIgnore]
	private string xmlSerializableMajorTrait;

	[XmlIgnore]
	private MinorFactionPersonalityDefinition personalityDefinition;

	[XmlIgnore]
	private StaticString resourceNeededToBribeName;

	/// <summary>
	/// Default constructor
	/// </summary>
	public MinorFaction() : base()
	{
	}

	#region Serialization

	/// <summary>
	/// Serializes the attributes.
	/// </summary>
	/// <param name="serializer">The serializer.</param>
	/// <param name="versionProvider">The version provider.</param>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	/// <summary>
	/// Serializes the elements.
	/// </summary>
	/// <param name="serializer">The serializer.</param>
	/// <param name="versionProvider">The version provider.</param>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// When saving, this writes the resolved trait's name, or else the name read earlier, so an
		// unresolved trait still round-trips. When loading, it only fills the string, and Load()
		// resolves it later.
		this.xmlSerializableMinorTrait = serializer.SerializeElement<string>("MinorTrait", this.MinorTrait != null ? (string)this.MinorTrait.Name : this.xmlSerializableMinorTrait);
		this.xmlSerializableMajorTrait = serializer.SerializeElement<string>("MajorTrait", this.MajorTrait != null ? (string)this.MajorTrait.Name : this.xmlSerializableMajorTrait);
		uint version = versionProvider.GetVersionNumber();
		// The bribe resource exists from version 1. Older data leaves it empty, and Load() then
		// picks one.
		if (version >= 1)
		{
			this.resourceNeededToBribeName = serializer.SerializeElement<StaticString>("ResourceNeededToBribeName", this.resourceNeededToBribeName);
		}

		// Colonizable planets are stored from version 2. Older data copies them from the database
		// definition with the same name.
		if (version >= 2)
		{
			this.ColonizablePlanets = serializer.SerializeElement<ColonizablePlanetType>("ColonizablePlanets", this.ColonizablePlanets);
		}
		else
		{
			// If the lookup fails this stays empty, so every planet type gets int.MaxValue from
			// GetColonizablePlanetPriority.
			this.ColonizablePlanets = new ColonizablePlanetType[0];

			// in case of an update an existing fation won't be initialized so this wont be populated. So we populate from the database.
			IDatabase<MinorFaction> database = Databases.GetDatabase<MinorFaction>(false);
			Game.AssertNotNull(database);
			MinorFaction newminorfaction;
			if (database.TryGetValue(this.Name, out newminorfaction))
			{
				this.ColonizablePlanets = newminorfaction.ColonizablePlanets;
			}
			else
			{
				Game.LogWarning("{0} {1} failed to retrieve definition, and will not be able to colonize planets.", new object[] { this.GetType(), this.Name });
			}
		}
	}

	#endregion

	/// <summary>
	/// Pairs one planet type with a colonization priority for this minor faction.
	/// </summary>
	public class ColonizablePlanetType : ISerializable
	{
		public ColonizablePlanetType()
		{
		}

		[XmlIgnore]
		public StaticString Type { get; private set; }
		[XmlAttribute("Type")]
		public string XmlSerializableType
		{
			get
			{
				return (string)this.Type;
			}
			set
			{
				this.Type = (StaticString)value;
			}
		}
		[XmlAttribute]
		public int Priority { get; set; }

		#region Serialization

		// documented above
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			// This serializer names the attribute "PlanetType", while the XmlSerializer mapping
			// above uses "Type". Both must stay as they are for their own formats.
			this.XmlSerializableType = serializer.SerializeAttribute<string>("PlanetType", this.XmlSerializableType);
			this.Priority = serializer.SerializeAttribute<int>("Priority", this.Priority);
		}

		// documented above
		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}

		#endregion
	}

	/// <summary>
	/// Gets the personality definition.
	/// </summary>
	/// <value>The personality definition.</value>
	[XmlIgnore]
	public MinorFactionPersonalityDefinition PersonalityDefinition
	{
		get
		{
			// The definition is resolved once and cached. On failure it stays null, logs an error,
			// and is retried on every access.
			if (this.personalityDefinition == null)
			{
				MinorFactionPersonalityDefinition personalityDefinition = null;

				if (XmlNamedReference.GetInstanceFromXmlReference(this.PersonalityDefinitionReference, ref personalityDefinition) != null)
				{
					this.personalityDefinition = personalityDefinition;
				}
				else
				{
					Diagnostics.LogError("Could not retrieve FactionPersonalityDefinition {0} for {1}", new object[] { this.PersonalityDefinitionReference, this.Name });
				}
			}

			return this.personalityDefinition;
		}
	}

	[XmlIgnore]
	public FactionTrait MajorTrait { get; private set; }

	[XmlIgnore]
	public FactionTrait MinorTrait { get; private set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Personality")]
	public XmlNamedReference PersonalityDefinitionReference { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "Politics")]
	public XmlNamedReference MainPoliticsReference { get; set; }

	[XmlElement("ColonizablePlanet")]
	public ColonizablePlanetType[] ColonizablePlanets { get; set; }

	[XmlIgnore]
	public StaticString ResourceName
	{
		get
		{
			return this.resourceNeededToBribeName;
		}
	}

	/// <summary>
	/// Initializes the specified random.
	/// </summary>
	/// <param name="random">The random.</param>
	public void Initialize(Cyrotor.Utilities.Random random)
	{
		// The major trait is fixed by the personality. The minor trait and the bribe luxury draw
		// from the same random in this order, so reordering changes what a given seed yields.
		this.MajorTrait = this.PersonalityDefinition.MajorTrait;
		this.MinorTrait = this.PersonalityDefinition.PickRandomMinorTrait(random);

		this.ChooseBribingLuxury(random);

		Game.Log("[MinorFaction] Faction {0} initialized with traits {1} and {2}", new object[] { this.LocalizedName, this.MajorTrait.Name, this.MinorTrait != null ? (object)this.MinorTrait.Name : null });
	}

	/// <summary>
	/// Loads this instance.
	/// </summary>
	public void Load()
	{
		// This resolves the trait names kept by SerializeElements. Traits already set by
		// Initialize are kept as they are.
		IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>(false);

		FactionTrait abstractFactionTrait;
		if (this.MajorTrait == null &&
			!string.IsNullOrEmpty(xmlSerializableMajorTrait) &&
			factionTraitDatabase.TryGetValue(xmlSerializableMajorTrait, out abstractFactionTrait))
		{
			MajorTrait = abstractFactionTrait;
		}

		if (this.MinorTrait == null &&
			!string.IsNullOrEmpty(xmlSerializableMinorTrait) &&
			factionTraitDatabase.TryGetValue(xmlSerializableMinorTrait, out abstractFactionTrait))
		{
			MinorTrait = abstractFactionTrait;
		}

		// The fallback is the first database trait for the major slot and the last for the minor
		// slot. Each fallback is logged as an error.
		if (this.MajorTrait == null)
		{
			IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
			// The database must hold at least one trait, or the index below fails.
			Game.Assert(database.GetValues().Length >= 1, "Faction traits database is empty");
			MajorTrait = database.GetValues()[0];
			Game.LogError("Could not find major trait '{0}' for faction '{1}'. Falling back to '{2}'.", new object[] { xmlSerializableMajorTrait, LocalizedName, MajorTrait.Name });
		}

		if (this.MinorTrait == null)
		{
			IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
			Game.Assert(database.GetValues().Length >= 1, "Faction traits database is empty");
			MinorTrait = database.GetValues()[database.GetValues().Length - 1];
			Game.LogError("Could not find minor trait '{0}' for faction '{1}'. Falling back to '{2}'.", new object[] { xmlSerializableMinorTrait, LocalizedName, MinorTrait.Name });
		}

		// Data saved before version 1 has no bribe resource, so one is picked from the galaxy
		// seed.
		if (StaticString.IsNullOrEmpty(resourceNeededToBribeName))
		{
			ChooseBribingLuxury();
		}
	}

	/// <summary>
	/// This yields the base traits first, then the major and minor traits and their sub-traits.
	/// </summary>
	public override IEnumerable<FactionTrait> EnumerableTraits()
	{
		foreach (var trait in base.EnumerableTraits())
			yield return trait;

		var traits = new List<FactionTrait>();

		FactionTrait.IncludeTrait(MajorTrait, traits);
		FactionTrait.IncludeTrait(MinorTrait, traits);
		FactionTrait.IncludeSubTraits(traits);

		for (int i = 0; i < traits.Count; i++)
			yield return traits[i];
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Definitions without any ColonizablePlanet entry end up empty rather than null, so the
		// priority lookup can loop safely.
		if (this.ColonizablePlanets == null)
		{
			this.ColonizablePlanets = new ColonizablePlanetType[0];
		}
	}

	/// <summary>
	/// This returns the first matching entry's priority. Unlisted planet types get int.MaxValue.
	/// </summary>
	public int GetColonizablePlanetPriority(StaticString planetType)
	{
		for (int i = 0; i < this.ColonizablePlanets.Length; ++i)
		{
			if (this.ColonizablePlanets[i].Type == planetType)
				return this.ColonizablePlanets[i].Priority;
		}
		return int.MaxValue;
	}

	/// <summary>
	/// Candidates are only the galaxy's luxuries whose definition is a LuxuryResourceDefinition of
	/// level 1 or less. With no candidate, the bribe resource is left unchanged.
	/// </summary>
	private void ChooseBribingLuxury(Cyrotor.Utilities.Random random = null)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);

		Game game = gameService.Game as Game;
		IDatabase<ResourceDefinition> resourceDefinitionDatabase = Databases.GetDatabase<ResourceDefinition>(false);
		Game.AssertNotNull(resourceDefinitionDatabase);

		List<StaticString> availableLuxuryResources = new List<StaticString>();
		foreach (LuxuryInfo luxuryInfos in game.Galaxy.LuxuryInfos.Values)
		{
			LuxuryResourceDefinition definition = resourceDefinitionDatabase.GetValue(luxuryInfos.Name) as LuxuryResourceDefinition;

			if (definition != null && definition.Level <= 1)
			{
				availableLuxuryResources.Add(luxuryInfos.Name);
			}
		}

		if (availableLuxuryResources.Count > 0)
		{
			if (random == null)
			{
				// Seeding from the galaxy seed plus the name hash makes the pick repeat for the
				// same faction in the same galaxy. unchecked lets the sum wrap, so int.MaxValue +
				// 1 becomes int.MinValue.
				random = new Cyrotor.Utilities.Random(unchecked((int)game.Galaxy.Seed + Name.GetHashCode()));
			}
			
			int resourceIndex = random.Next(availableLuxuryResources.Count);
			this.resourceNeededToBribeName = availableLuxuryResources[resourceIndex];
		}
	}
}

/// <summary>
/// A personality has one fixed major trait and a weighted list of candidate minor traits.
/// </summary>
public class MinorFactionPersonalityDefinition : DatatableElement
{
	#region Fields

	private FactionTrait majorTrait;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the major trait for this personality.
	/// </summary>
	/// <value>The major trait.</value>
	[XmlIgnore]
	public FactionTrait MajorTrait
	{
		get
		{
			// The trait is cached once found. A failed lookup leaves it null, and it is retried on
			// the next access.
			if (this.majorTrait == null && this.XmlSerializableMajorTrait != null)
			{
				FactionTrait majorTrait = null;

				if (XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableMajorTrait, ref majorTrait) != null)
				{
					this.majorTrait = majorTrait;
				}
			}

			return this.majorTrait;
		}
	}

	/// <summary>
	/// Gets the major trait for this personality.
	/// </summary>
	/// <value>The major trait.</value>
	[XmlElement(ElementName = "MajorTrait", Type = typeof(XmlNamedReference))]
	public XmlNamedReference XmlSerializableMajorTrait { get; set; }

	/// <summary>
	/// Gets the array of random traits.
	/// </summary>
	/// <value>The random traits.</value>
	[XmlElement(ElementName = "MinorTrait", Type = typeof(RandomTrait))]
	public RandomTrait[] RandomTraits { get; set; }

	#endregion

	/// <summary>
	/// This is a weighted pick. With weights 1 and 3, a wheel of 0 ends on the first trait,
	/// and 1 to 3 end on the second. A null list logs an error and returns null.
	/// </summary>
	public FactionTrait PickRandomMinorTrait(Cyrotor.Utilities.Random random)
	{
		if (this.RandomTraits == null)
		{
			Game.LogError("FactionPersonality trait picking failed because the definition had no random traits.", new object[0]);
			return null;
		}

		// Make the sum of every random trait weight.
		float sumOfWeight = 0f;
		for (int i = 0; i < this.RandomTraits.Length; i++)
		{
			sumOfWeight += this.RandomTraits[i].Weight;
		}

		// Randomize the result between 0 and 'sumOfWeight'.
		RandomTrait randomTrait;
		// The sum is truncated before drawing, so weights 2.5 and 1.5 draw from Next(4).
		float wheel = random.Next((int)sumOfWeight);
		int index = 0;
		do
		{
			randomTrait = this.RandomTraits[index];
			wheel -= randomTrait.Weight;
			index++;
		}
		while (wheel >= 0f && index < this.RandomTraits.Length);

		return randomTrait.Trait;
	}

	#region RandomTrait

	public class RandomTrait
	{
		#region Fields

		/// <summary>
		/// Reference to the faction trait of this '<see cref="RandomTrait"/>'.
		/// </summary>
		[XmlIgnore]
		private FactionTrait trait;

		#endregion

		#region Constructors

		public RandomTrait()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the weight of this trait.
		/// </summary>
		/// <value>The weight.</value>
		[XmlAttribute(AttributeName = "Weight")]
		public float Weight { get; set; }

		/// <summary>
		/// Gets the faction trait.
		/// </summary>
		/// <value>The faction trait.</value>
		[XmlElement(ElementName = "Trait", Type = typeof(XmlNamedReference))]
		public XmlNamedReference TraitReference { get; set; }

		/// <summary>
		/// Gets the faction trait.
		/// </summary>
		/// <value>The faction trait.</value>
		[XmlIgnore]
		public FactionTrait Trait
		{
			get
			{
				// A null result is not cached, so resolution is retried on the next access.
				if (this.trait == null)
				{
					FactionTrait abstractTrait = null;
					XmlNamedReference.GetInstanceFromXmlReference(this.TraitReference, ref abstractTrait);
					this.trait = abstractTrait;
				}

				return this.trait;
			}
		}

		#endregion
	}

	#endregion
}
