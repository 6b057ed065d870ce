/*
 * Defines the base star system improvement constructible and the data read from it: unique tags,
 * encounter entities and global effects, star-system descriptors, temporary effects and money
 * upkeep. Reference arrays are deserialized from XML and resolved when their property is read,
 * with the results kept in private cached fields. It acts as an encounter entity and global effect
 * provider by returning those resolved arrays. It also narrows availability to colonized star
 * systems on top of the base check.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class StarSystemImprovementDefinition : IndustryConstructibleElement, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
	public StarSystemImprovementDefinition()
	{
		base.Category = StarSystemImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemImprovementDefinition.ReadOnlyDefaultClass;
	}
	public override Tags IgnoreContextTags
	{
		get
		{
			return StarSystemImprovementDefinition.ReadOnlyIgnoreContextTags;
		}
	}
	/// <summary>
	/// Reads the backing field, so the check does not allocate an empty Tags the way the UniqueTags
	/// getter does. Both null and empty give false.
	/// </summary>
	public bool HasUniqueTags
	{
		get
		{
			return this.uniqueTags != null && this.uniqueTags.Length > 0;
		}
	}
	[XmlIgnore]
	public virtual bool CanBeFastForwarded
	{
		get
		{
			// Wonders cannot be fast-forwarded, and neither can any element whose cost list
			// contains an InfiniteCost. A null Costs array counts as having no blocking cost.
			if (base.IsWonder)
			{
				return false;
			}
			if (base.Costs != null)
			{
				for (int i = 0; i < base.Costs.Length; i++)
				{
					if (base.Costs[i] is InfiniteCost)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
	public override int AdditionalGUIDsCount
	{
		get
		{
			return 1;
		}
	}
	[XmlElement("UniqueTags", typeof(Tags))]
	public Tags UniqueTags
	{
		get
		{
			// Creates an empty set when needed, so the getter never returns null, even after null
			// was assigned through the setter.
			if (this.uniqueTags == null)
			{
				this.uniqueTags = new Tags();
			}
			return this.uniqueTags;
		}
		set
		{
			this.uniqueTags = value;
		}
	}
	[XmlIgnore]
	public SimulationDescriptor[] EncounterGlobalEffectDescriptors
	{
		get
		{
			// The cached array is reused once it is set. Otherwise the references are resolved
			// into the field by ref, and if the field stays null, the next read tries again.
			return this.encounterGlobalEffectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEncounterGlobalEffectDescriptorReferences, ref this.encounterGlobalEffectDescriptors);
		}
	}
	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "EncounterGlobalEffectDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableEncounterGlobalEffectDescriptorReferences { get; set; }
	[XmlIgnore]
	public EncounterEntityDefinition[] EncounterEntities
	{
		get
		{
			// Unlike the descriptor properties, this calls the resolver on every read and returns
			// whatever the resolver left in the field.
			XmlNamedReference.GetInstancesFromXmlReferences<EncounterEntityDefinition>(this.XmlSerializableEncounterEntityReferences, ref this.encounterEntities);
			return this.encounterEntities;
		}
	}
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "EncounterEntityReference")]
	public XmlNamedReference[] XmlSerializableEncounterEntityReferences { get; set; }
	[XmlIgnore]
	public SimulationDescriptor[] StarSystemDescriptors
	{
		get
		{
			return this.starSystemDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableStarSystemDescriptors, ref this.starSystemDescriptors);
		}
	}
	[XmlArray("StarSystemDescriptors")]
	[XmlArrayItem("SimulationDescriptorReference", typeof(SimulationDescriptorReference))]
	public SimulationDescriptorReference[] XmlSerializableStarSystemDescriptors { get; set; }
	[XmlElement(ElementName = "TemporaryEffect")]
	public string[] TemporaryEffects { get; set; }
	public float MoneyUpkeep
	{
		get
		{
			// Sums the base value of the SystemMoneyUpkeep property over the descriptors of the
			// upkeep type, taking only the first matching property in each one. Example: two
			// upkeep descriptors with base values 2 and 3 give 5. A non-upkeep descriptor with the
			// same property adds nothing.
			float moneyUpkeep = 0f;
			StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
			for (int i = 0; i < this.Descriptors.Length; i++)
			{
				SimulationDescriptor simulationDescriptor = this.Descriptors[i];
				// The double negative keeps only the descriptors whose type equals the upkeep
				// descriptor type.
				if (!(simulationDescriptor.Type != GuiConstructibleElement.ReadOnlyUpkeepDescriptorType))
				{
					for (int j = 0; j < simulationDescriptor.SimulationPropertyDescriptors.Length; j++)
					{
						// Matches by handle comparison, and the break stops at the first match
						// within a descriptor.
						if (systemMoneyUpkeep.CompareHandleTo(simulationDescriptor.SimulationPropertyDescriptors[j].NameHandle) == 0)
						{
							moneyUpkeep += simulationDescriptor.SimulationPropertyDescriptors[j].BaseValue;
							break;
						}
					}
				}
			}
			return moneyUpkeep;
		}
	}
	public static readonly StaticString Indestructible = "Indestructible";
	public static readonly StaticString ImmuneToBombardmentAndDecay = "ImmuneToBombardmentAndDecay";
	public static readonly StaticString Eternal = "Eternal";
	public static readonly StaticString NonTransferable = "NonTransferable";
	public static readonly StaticString NoBailiff = "NoBailiff";
	public static readonly string ReadOnlyCategory = "CategoryStarSystemImprovement";
	public static readonly string ReadOnlyCategoryUnique = "CategoryStarSystemImprovementUnique";
	public static readonly string ReadOnlyCategoryWonder = "CategoryStarSystemImprovementWonder";
	public static readonly string ReadOnlyCategoryVictoryWonder = "CategoryStarSystemImprovementVictoryWonder";
	public static readonly StaticString TradingCompanyStructureSubCategory = "SubCategoryTradingCompanyStructure";
	public static readonly string ReadOnlyDefaultClass = "ClassImprovement";
	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
	{
		"ClassStarSystem",
		"ClassColonizedStarSystem"
	});
	private Tags uniqueTags;
	private EncounterEntityDefinition[] encounterEntities;
	private SimulationDescriptor[] encounterGlobalEffectDescriptors;
	private SimulationDescriptor[] starSystemDescriptors;
	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		return this.EncounterEntities;
	}
	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		return this.EncounterGlobalEffectDescriptors;
	}
	public override bool IsAvailableOnContext(Empire empire, IGameEntity context)
	{
		// The base rules must pass and the context must be a ColonizedStarSystem, so any other
		// context is rejected.
		return base.IsAvailableOnContext(empire, context) && context is ColonizedStarSystem;
	}
}
