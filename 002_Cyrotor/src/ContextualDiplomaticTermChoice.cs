/*
 * Describes one choice within a contextual diplomatic term, loaded from XML: its prerequisites,
 * costs, effects, resulting term reference and population events. PostDeserialization must run
 * after loading so that missing effect and prerequisite arrays become empty, because IsAvailable,
 * GetEffectDescriptions and ApplyEffects iterate them without null checks. IsAvailable gates the
 * choice for the empire making it, GetEffectDescriptions builds the localized cost and effect
 * text, and ApplyEffects runs the effects for the active empire of an exchange.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class ContextualDiplomaticTermChoice : ICostProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
	private ContextualDiplomaticTermDefinition resultingTermDefinition;

	private PopulationEventDefinition[] populationEventDefinitions;

	private ICost[] costs;

	/// <summary>
	/// Collects effect description keys; it is cleared at the start of each GetEffectDescriptions
	/// call.
	/// </summary>
	private readonly List<string> effectsCache = new List<string>();

	/// <summary>
	/// Shared interpreter context, locked while StockLocation is registered for cost formatting or
	/// cost evaluation.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext();

	[XmlAttribute]
	public bool IsPositive { get; set; }

	[XmlIgnore]
	public StaticString Name { get; private set; }

	/// <summary>
	/// XML carries the name as a plain string; this wrapper converts it to and from the
	/// StaticString Name.
	/// </summary>
	[XmlAttribute("Name")]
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

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites => XmlSerializablePrerequisites;

	[XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
	public MetaPrerequisite[] MetaPrerequisites { get; set; }

	[XmlIgnore]
	public ISimpleDiplomaticPrerequisite[] DiplomaticPrerequisites { get; set; }

	/// <summary>
	/// The XML serializer fills an object array; the setter casts each element to
	/// ISimpleDiplomaticPrerequisite, so every listed element type must implement that interface. A
	/// null array stays null until PostDeserialization.
	/// </summary>
	[XmlElement(Type = typeof(SimpleDiplomaticMetaPrerequisite), ElementName = "DiplomaticMetaPrerequisite")]
	[XmlElement(Type = typeof(DiplomaticRelationStatePrerequisite), ElementName = "DiplomaticRelationStatePrerequisite")]
	[XmlElement(Type = typeof(DiplomaticAbilityPrerequisite), ElementName = "DiplomaticAbilityPrerequisite")]
	public object[] XmlSerializableDiplomaticPrerequisiteElements { get { return this.DiplomaticPrerequisites; } set { this.DiplomaticPrerequisites = value?.Cast<ISimpleDiplomaticPrerequisite>().ToArray(); } }

	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_ApplyDiplomaticPressureEffect), ElementName = "Effect_ApplyDiplomaticEffect")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_ApplyTemporaryEffect), ElementName = "Effect_ApplyTemporaryEffect")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_CancelLeechActions), ElementName = "Effect_CancelLeechActions")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_DisplaySubEffects), ElementName = "Effect_DisplaySubEffects")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_RemoveFleetsFromInfluence), ElementName = "Effect_RemoveFleetsFromInfluence")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_RemoveNeighbours), ElementName = "Effect_RemoveNeighbours")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_RemoveSpaceRoots), ElementName = "Effect_RemoveSpaceRoots")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_RemoveTimeBubbles), ElementName = "Effect_RemoveTimeBubbles")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_ResetEmpireHistory), ElementName = "Effect_ResetEmpireHistory")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_ResetInfluenceConversion), ElementName = "Effect_ResetInfluenceConversion")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_ResetPressure), ElementName = "Effect_ResetPressure")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_RestrictAttack), ElementName = "Effect_RestrictAttack")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermEffect_RestrictInteraction), ElementName = "Effect_RestrictInteraction")]
	[XmlElement(Type = typeof(ContextualDiplomaticTermDynamicEffect), ElementName = "DynamicEffect")]
	public ContextualDiplomaticTermEffect[] Effects { get; set; }

	[XmlElement("ResultingTermReference")]
	public XmlNamedReference XmlSerializableResultingTermDefinition { get; set; }

	[XmlIgnore]
	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions => XmlNamedReference.GetInstancesFromXmlReferences(XmlSerializablePopulationEventDefinitions, ref populationEventDefinitions);

	[XmlElement("PopulationEvent")]
	public XmlNamedReference[] XmlSerializablePopulationEventDefinitions { get; set; }

	[XmlIgnore]
	public ContextualDiplomaticTermDefinition ResultingTermDefinition => XmlNamedReference.GetInstanceFromXmlReference(XmlSerializableResultingTermDefinition, ref resultingTermDefinition);

	[XmlIgnore]
	public ICost[] XmlSerializableCosts { get; set; }

	/// <summary>
	/// Same pattern as the diplomatic prerequisites: every listed cost type must implement ICost,
	/// and a missing element leaves the costs null.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	[XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
	public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

	/// <summary>
	/// Captures XmlSerializableCosts on the first read that finds it non-null; while it is null,
	/// each read tries again, and once captured, later assignments to XmlSerializableCosts are not
	/// seen.
	/// </summary>
	[XmlIgnore]
	public virtual ICost[] Costs
	{
		get
		{
			if (costs == null)
			{
				costs = XmlSerializableCosts;
			}
			return costs;
		}
	}

	/// <summary>
	/// As a cost provider, the choice supplies no current stocks and no reductions, and a buyout
	/// modifier of 1.
	/// </summary>
	IStock[] ICostProvider.CurrentStocks => null;

	CostReduction[] ICostProvider.CostReductions => null;

	float ICostProvider.BuyoutCostModifier => 1f;

	/// <summary>
	/// True when any effect needs a valid context; requires Effects to be non-null, as
	/// PostDeserialization ensures.
	/// </summary>
	private bool RequiresValidContext
	{
		get
		{
			for (int i = 0; i < Effects.Length; i++)
			{
				if (Effects[i].RequiresValidContext)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Runs the checks in order and stops at the first failure: general and meta prerequisites,
	/// diplomatic prerequisites, the context requirement, affordability, then each effect's own
	/// validity. Failures are recorded in failureInfos, which may be null as GetAvailableChoices
	/// passes it. For example, a choice failing both a diplomatic prerequisite and affordability
	/// reports only the diplomatic flags.
	/// </summary>
	public bool IsAvailable(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, PrerequisiteContext prerequisiteContext, List<FailureInfo> failureInfos)
	{
		if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this, this, failureInfos))
		{
			return false;
		}
		for (int i = 0; i < DiplomaticPrerequisites.Length; i++)
		{
			if (!DiplomaticPrerequisites[i].Check(empireWithChoice, otherEmpire))
			{
				FailureInfo.AddFlags(DiplomaticPrerequisites[i].Flags, failureInfos);
				return false;
			}
		}
		if (context == null && RequiresValidContext)
		{
			FailureInfo.Add(FailureFlags.ContextualTermRequiresContext, failureInfos);
			return false;
		}
		// Affordability uses the prerequisite context's interpreter, which GetAvailableChoices has
		// filled with the active empire as StockLocation.
		if (!DepartmentOfTheTreasury.CanAffordCosts(empireWithChoice, this, prerequisiteContext.InterpreterContext))
		{
			FailureInfo.Add(FailureFlags.CannotAfford, Costs, empireWithChoice, failureInfos);
			return false;
		}
		for (int j = 0; j < Effects.Length; j++)
		{
			if (!Effects[j].IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Builds a localized "%Cost" line with each formatted cost after a space, followed by the
	/// localized and placeholder-formatted text of each visible effect on its own line, with no
	/// trailing newline. If no visible effect adds any text, the result is empty even when there
	/// are costs.
	/// </summary>
	public string GetEffectDescriptions(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		StringBuilder stringBuilder = new StringBuilder();
		if (Costs != null)
		{
			stringBuilder.Append(AgeLocalizer.Instance.LocalizeString("%Cost"));
			lock (interpreterContext)
			{
				interpreterContext.Register("StockLocation", empireWithChoice.SimulationObject);
				for (int i = 0; i < Costs.Length; i++)
				{
					string text = Gui.FormatCost(Costs[i], empireWithChoice, interpreterContext, true);
					stringBuilder.Append(" ");
					stringBuilder.Append(text);
				}
			}
			// Ends the cost line so the effect lines start below it.
			stringBuilder.AppendLine(string.Empty);
		}
		effectsCache.Clear();
		for (int j = 0; j < Effects.Length; j++)
		{
			if (!Effects[j].Hidden)
			{
				Effects[j].FillEffectDescriptions(exchange, this, empireWithChoice, otherEmpire, context, effectsCache);
			}
		}
		if (effectsCache.Count == 0)
		{
			return string.Empty;
		}
		for (int k = 0; k < effectsCache.Count; k++)
		{
			string effectText = Gui.Localize(effectsCache[k]);
			effectText = ContextualDiplomaticExchange.Format(empireWithChoice, otherEmpire, context, effectText);
			// Line breaks go only between effects, so the text does not end with a newline.
			if (k < effectsCache.Count - 1)
			{
				stringBuilder.AppendLine(effectText);
			}
			else
			{
				stringBuilder.Append(effectText);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// The empire chosen by FirstEmpireIsActive makes the choice; every effect runs in declared
	/// order with one context taken from GetContext, which may be null.
	/// </summary>
	public void ApplyEffects(ContextualDiplomaticExchange exchange)
	{
		Empire empire = (exchange.FirstEmpireIsActive ? exchange.FirstEmpire : exchange.SecondEmpire);
		Empire otherEmpire = (exchange.FirstEmpireIsActive ? exchange.SecondEmpire : exchange.FirstEmpire);
		IGameEntity context = exchange.GetContext();
		for (int i = 0; i < Effects.Length; i++)
		{
			Effects[i].ApplyEffect(exchange, empire, otherEmpire, context);
		}
	}

	/// <summary>
	/// Sums positive cost values per resource and returns each total negated, as a deduction. For
	/// example, costs of 10 and 5 of one resource plus a cost of 0 of another give a single stock
	/// of -15 for the first resource; the zero cost is dropped. With no costs it returns an empty
	/// array.
	/// </summary>
	public ResourceStock[] GetCostsAsResourceStocks(Empire empire)
	{
		if (Costs == null)
		{
			return new ResourceStock[0];
		}
		Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
		List<ResourceStock> list = new List<ResourceStock>();
		lock (interpreterContext)
		{
			interpreterContext.Register("StockLocation", empire.SimulationObject);
			for (int i = 0; i < Costs.Length; i++)
			{
				ICost cost = Costs[i];
				float value = cost.GetValue(interpreterContext);
				if (!(value <= 0f))
				{
					if (!dictionary.ContainsKey(cost.ResourceName))
					{
						dictionary[cost.ResourceName] = 0f;
					}
					dictionary[cost.ResourceName] += value;
				}
			}
			// Cleared so StockLocation does not stay registered on the shared context after this
			// call.
			interpreterContext.Clear();
		}
		foreach (KeyValuePair<StaticString, float> item in dictionary)
		{
			list.Add(new ResourceStock(item.Key, 0f - item.Value));
		}
		return list.ToArray();
	}

	/// <summary>
	/// Called with the owning term definition, which is passed on to each effect. Missing effect
	/// and prerequisite arrays become empty; the costs are left as loaded and may stay null, which
	/// GetEffectDescriptions and GetCostsAsResourceStocks handle.
	/// </summary>
	public void PostDeserialization(ContextualDiplomaticTermDefinition definition)
	{
		if (Effects == null)
		{
			Effects = new ContextualDiplomaticTermEffect[0];
		}
		else
		{
			for (int i = 0; i < Effects.Length; i++)
			{
				Effects[i].PostDeserialization(definition);
			}
		}
		if (XmlSerializablePrerequisites == null)
		{
			XmlSerializablePrerequisites = new Prerequisite[0];
		}
		if (MetaPrerequisites == null)
		{
			MetaPrerequisites = new MetaPrerequisite[0];
		}
		if (DiplomaticPrerequisites == null)
		{
			DiplomaticPrerequisites = new ISimpleDiplomaticPrerequisite[0];
		}
	}
}
