/*
 * Describes one kind of curiosity as read from XML: displayed type, sub-category, difficulty,
 * visibility and quest prerequisites, effect definitions, simulation descriptors and population
 * events. Curiosity instances use it for visibility, the empire's search power and quest rules,
 * and call ApplyEffect on discovery, which runs the effect definitions in order and raises the
 * empire's discovered-curiosities count. Descriptor and population event references are resolved
 * from their XML names only when first read, and cached in private fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class CuriosityDefinition : DatatableElement, ICategoryProvider, IScoreProviderProvider, IPopulationEventDefinitionProvider, IPrerequisiteProvider
{
	public static readonly StaticString ReadOnlyCategory = new StaticString("Curiosity");

	public static readonly StaticString DisplayedTypeGuardian = "CuriosityTypeGuardian";

	private PopulationEventDefinition[] populationEventDefinitions;

	private SimulationDescriptor[] descriptors;

	[XmlIgnore]
	public StaticString Category
	{
		get
		{
			return CuriosityDefinition.ReadOnlyCategory;
		}
	}

	[XmlIgnore]
	public StaticString DisplayedType { get; private set; }

	[XmlIgnore]
	public StaticString SubCategory { get; private set; }

	/// <summary>
	/// XML proxy: DisplayedType is held as a StaticString and converted to and from a plain string
	/// here; SubCategory below works the same way.
	/// </summary>
	[XmlAttribute(AttributeName = "DisplayedType")]
	public string XmlSerializableDisplayedType
	{
		get
		{
			return this.DisplayedType;
		}
		set
		{
			this.DisplayedType = value;
		}
	}

	[XmlAttribute(AttributeName = "SubCategory")]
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

	/// <summary>
	/// Compared with the empire's ExpeditionPower in CanBeSearched and, in Curiosity, with a
	/// searching fleet's ExpeditionPower.
	/// </summary>
	[XmlAttribute]
	public float Difficulty { get; set; }

	[DefaultValue(false)]
	[XmlAttribute]
	public bool DiscoverOnColonization { get; set; }

	[XmlAttribute("Indestructible")]
	[DefaultValue(false)]
	public bool Indestructible { get; set; }

	[XmlArray(ElementName = "VisibilityPrerequisites")]
	[XmlArrayItem(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
	[XmlArrayItem(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
	[XmlArrayItem(ElementName = "TechnologyPrerequisite", Type = typeof(TechnologyPrerequisite))]
	public Prerequisite[] VisibilityPrerequisites { get; set; }

	/// <summary>
	/// The list exposed through the prerequisite provider interface is the visibility list, not the
	/// quest prerequisites.
	/// </summary>
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.VisibilityPrerequisites;
		}
	}

	[DefaultValue(null)]
	[XmlElement(ElementName = "QuestPrerequisites", Type = typeof(QuestPrerequisitesDefinition))]
	public QuestPrerequisitesDefinition[] QuestPrerequisites { get; set; }

	[XmlElement(Type = typeof(CuriosityEffectDefinition_PlanetAnomaly), ElementName = "PlanetAnomalyEffect")]
	[XmlElement(Type = typeof(CuriosityEffectDefinition_ResourceDeposit), ElementName = "ResourceDepositEffect")]
	[XmlElement(Type = typeof(CuriosityEffectDefinition_Droplist), ElementName = "DroplistEffect")]
	[XmlElement(Type = typeof(CuriosityEffectDefinition_RevealNeighbours), ElementName = "NeighboursRevealEffect")]
	[XmlElement(Type = typeof(CuriosityEffectDefinition_RevealCuriosities), ElementName = "CuriositiesRevealEffect")]
	[XmlElement(Type = typeof(CuriosityEffectDefinition_ShipExperience), ElementName = "ShipExperienceEffect")]
	public CuriosityEffectDefinition[] EffectDefinitions { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// Resolved from the XML references on first read and stored in the descriptors field,
			// so later reads return the stored array.
			return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement("PopulationEvent")]
	public XmlNamedReference[] XmlSerializablePopulationEventDefinitions { get; set; }

	[XmlIgnore]
	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The private field is passed by ref as the helper's cache for the resolved
			// definitions.
			return XmlNamedReference.GetInstancesFromXmlReferences<PopulationEventDefinition>(this.XmlSerializablePopulationEventDefinitions, ref this.populationEventDefinitions);
		}
	}

	[XmlIgnore]
	public StaticString ScoreProviderReference
	{
		get
		{
			return this.XmlSerializableScoreProviderReference;
		}
		set
		{
			this.XmlSerializableScoreProviderReference = value;
		}
	}

	[XmlAttribute("ScoreProvider")]
	public string XmlSerializableScoreProviderReference { get; set; }

	/// <summary>
	/// Each effect definition gets its array index along with the seed, and only non-null results
	/// are kept; an empty list means nothing was applied.
	/// </summary>
	public List<CuriosityEffectInfo> ApplyEffect(Empire empire, Curiosity curiosity, int applicationSeed)
	{
		List<CuriosityEffectInfo> appliedEffects = new List<CuriosityEffectInfo>();
		if (this.EffectDefinitions != null)
		{
			for (int i = 0; i < this.EffectDefinitions.Length; i++)
			{
				CuriosityEffectInfo curiosityEffectInfo = this.EffectDefinitions[i].Apply(empire, curiosity, applicationSeed, i);
				if (curiosityEffectInfo != null)
				{
					appliedEffects.Add(curiosityEffectInfo);
				}
			}
		}
		// The empire's CuriositiesDiscovered count rises by one on every call, whatever the
		// effects returned, e.g. 3 becomes 4, followed by an empire refresh.
		float curiositiesDiscovered = empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.CuriositiesDiscovered);
		empire.SetPropertyBaseValue(SimulationProperties.Empire.CuriositiesDiscovered, curiositiesDiscovered + 1f);
		empire.Refresh(false);
		return appliedEffects;
	}

	/// <summary>
	/// Null prerequisites mean always visible; otherwise every prerequisite must pass against a
	/// context holding the empire's simulation object, set directly and registered under the
	/// interpreter's context name.
	/// </summary>
	public bool CanBeSeen(Empire empire)
	{
		if (this.VisibilityPrerequisites != null)
		{
			PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
			InterpreterContext interpreterContext = new InterpreterContext();
			prerequisiteContext.SimulationObject = empire.SimulationObject;
			interpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
			prerequisiteContext.InterpreterContext = interpreterContext;
			for (int i = 0; i < this.VisibilityPrerequisites.Length; i++)
			{
				if (!this.VisibilityPrerequisites[i].Check(prerequisiteContext))
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool CanBeSearched(Empire empire)
	{
		// Inclusive: Difficulty 10 against expedition power 10 passes.
		return this.Difficulty <= empire.SimulationObject.GetProperty(SimulationProperties.Empire.ExpeditionPower).Value;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Makes EffectDefinitions non-null after loading, so a definition with no effect elements
		// yields an empty array.
		if (this.EffectDefinitions == null)
		{
			this.EffectDefinitions = new CuriosityEffectDefinition[0];
		}
	}

	/// <summary>
	/// SubCategory string constants.
	/// </summary>
	public static class SubCategories
	{
		public static readonly StaticString PlanetAnomaly = "PlanetAnomaly";

		public static readonly StaticString PlanetResource = "PlanetResource";

		public static readonly StaticString MinorFation = "MinorFation";

		public static readonly StaticString Loot = "Loot";

		public static readonly StaticString Quest = "Quest";
	}
}
