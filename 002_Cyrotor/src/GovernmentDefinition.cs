/*
 * Data-table entry describing one government type: requirements, costs, tags, descriptors,
 * election process references, and the actions run when it starts and ends. References to other
 * definitions, descriptors and population events are stored by name and resolved lazily into
 * private caches on first read. PostDeserialization derives extra tags from the action lists and
 * checks that visible governments name a next and an anarchy government. ComputeDuration evaluates
 * the duration formula against the empire's simulation object, and GetRequiredHappiness scales the
 * happiness threshold per empire.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class GovernmentDefinition : DatatableElement, IDescriptorEffectProvider, ICostProvider, IPopulationEventDefinitionProvider
{
	public static readonly StaticString ReadOnlyAnarchyName = "GovernmentAnarchy";

	public static readonly StaticString ReadOnlyDictatorshipName = "DictatorshipAnarchy";

	/// <summary>
	/// Returned by DefaultClass for the descriptor effect provider interface.
	/// </summary>
	private static readonly StaticString ReadOnlyDefaultClass = "Government";

	private ICost[] costs;

	private GovernmentDefinition nextGovernmentDefinition;

	private GovernmentDefinition anarchyGovernmentDefinition;

	private SimulationDescriptor[] descriptors;

	private PopulationEventDefinition[] populationEventDefinitions;

	private string additionalDurationFormula;

	private Tags tags;

	/// <summary>
	/// Reverse Polish tokens of additionalDurationFormula; they stay in step with the text only
	/// because the AdditionalDurationFormula setter rebuilds them.
	/// </summary>
	private object[] interpreterTokens;

	/// <summary>
	/// One context per definition, shared by every ComputeDuration call, which locks it while in
	/// use.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext();

	[XmlAttribute("Fixed")]
	[DefaultValue(false)]
	public bool Fixed { get; set; }

	[XmlAttribute("Hidden")]
	[DefaultValue(false)]
	public bool Hidden { get; set; }

	[XmlAttribute("InitialRepresentativeCount")]
	[DefaultValue(0)]
	public int InitialRepresentativeCount { get; set; }

	[XmlAttribute("InitialGovernmentCost")]
	[DefaultValue(0)]
	public int InitialGovernmentCost { get; set; }

	[XmlElement("Tags")]
	public Tags Tags
	{
		// Never returns null: a missing tag set is replaced by an empty one on read, including
		// after a null is assigned.
		get
		{
			if (this.tags == null)
			{
				this.tags = new Tags();
			}
			return this.tags;
		}
		set
		{
			this.tags = value;
		}
	}

	[XmlAttribute("RequiredHappiness")]
	public float RequiredHappiness { get; set; }

	[XmlAttribute("ChangeGovernmentCooldown")]
	[DefaultValue(0)]
	public int ChangeGovernmentCooldown { get; set; }

	/// <summary>
	/// Read from the XML element DurationFormula; setting it tokenizes the text right away, so
	/// ComputeDuration only evaluates.
	/// </summary>
	[DefaultValue("")]
	[XmlElement("DurationFormula")]
	public string AdditionalDurationFormula
	{
		get
		{
			return this.additionalDurationFormula;
		}
		set
		{
			this.additionalDurationFormula = value;
			this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlAttribute("CancelNextForcedElection")]
	[DefaultValue(false)]
	public bool CancelNextForcedElection { get; set; }

	public StaticString DefaultClass
	{
		get
		{
			return GovernmentDefinition.ReadOnlyDefaultClass;
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		// The first read resolves the XML references and fills the cache through the ref argument;
		// later reads return the cache.
		get
		{
			if (this.descriptors != null)
			{
				return this.descriptors;
			}
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement("RepresentativesElectionProcessReference")]
	public XmlNamedReference CouncilElectionProcessReference { get; set; }

	[XmlElement("SenateElectionProcessReference")]
	public XmlNamedReference SenateElectionProcessReference { get; set; }

	[XmlElement("SurveyElectionProcessReference")]
	public XmlNamedReference SurveyElectionProcessReference { get; set; }

	[DefaultValue(0f)]
	[XmlElement]
	public float BuyoutCostModifier { get; set; }

	[XmlIgnore]
	public ICost[] XmlSerializableCosts { get; set; }

	/// <summary>
	/// XML bridge for XmlSerializableCosts: the getter hands back the ICost array as object[], and
	/// the setter casts each element to ICost, keeping null as null.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	[XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
	public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

	[XmlIgnore]
	public virtual ICost[] Costs
	{
		// The first non-null XmlSerializableCosts is cached; later changes to XmlSerializableCosts
		// are not seen once the cache is set.
		get
		{
			if (this.costs == null)
			{
				this.costs = this.XmlSerializableCosts;
			}
			return this.costs;
		}
	}

	[XmlIgnore]
	public IStock[] CurrentStocks
	{
		// Always null, as is CostReductions below.
		get
		{
			return null;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			return null;
		}
	}

	[XmlElement("NextGovernmentReference")]
	[DefaultValue(null)]
	public XmlNamedReference NextGovernmentReference { get; set; }

	[XmlElement("AnarchyGovernmentReference")]
	[DefaultValue(null)]
	public XmlNamedReference AnarchyGovernmentReference { get; set; }

	[XmlIgnore]
	public GovernmentDefinition NextGovernmentDefinition
	{
		// Resolved from NextGovernmentReference and cached through the ref argument, as is
		// AnarchyGovernmentDefinition below.
		get
		{
			return XmlNamedReference.GetInstanceFromXmlReference<GovernmentDefinition>(this.NextGovernmentReference, ref this.nextGovernmentDefinition);
		}
	}

	[XmlIgnore]
	public GovernmentDefinition AnarchyGovernmentDefinition
	{
		get
		{
			return XmlNamedReference.GetInstanceFromXmlReference<GovernmentDefinition>(this.AnarchyGovernmentReference, ref this.anarchyGovernmentDefinition);
		}
	}

	[XmlElement("PopulationEvent")]
	[DefaultValue(null)]
	public XmlNamedReference[] XmlSerializablePopulationEventDefinitions { get; set; }

	[XmlIgnore]
	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			return XmlNamedReference.GetInstancesFromXmlReferences<PopulationEventDefinition>(this.XmlSerializablePopulationEventDefinitions, ref this.populationEventDefinitions);
		}
	}

	/// <summary>
	/// Each XML element name maps to one action class; OnEnd accepts the same seven.
	/// </summary>
	[XmlArrayItem(Type = typeof(GovernmentAction_ClearLaws), ElementName = "Action_ClearLaws")]
	[XmlArrayItem(Type = typeof(GovernmentAction_ClearSenators), ElementName = "Action_ClearSenators")]
	[XmlArrayItem(Type = typeof(GovernmentAction_CreateOppositeSenator), ElementName = "Action_CreateOppositeSenator")]
	[XmlArrayItem(Type = typeof(GovernmentAction_ForceElections), ElementName = "Action_ForceElection")]
	[XmlArrayItem(Type = typeof(GovernmentAction_Notify), ElementName = "Action_Notify")]
	[XmlArrayItem(Type = typeof(GovernmentAction_TriggerPoliticalPopulationEvent), ElementName = "Action_TriggerPoliticalPopulationEvent")]
	[XmlArrayItem(Type = typeof(GovernmentAction_TriggerTemporaryEffect), ElementName = "Action_TriggerTemporaryEffect")]
	[XmlArray("OnStart")]
	[DefaultValue(null)]
	public GovernmentAction[] OnStartGovernmentActions { get; set; }

	[XmlArrayItem(Type = typeof(GovernmentAction_ClearLaws), ElementName = "Action_ClearLaws")]
	[XmlArrayItem(Type = typeof(GovernmentAction_ClearSenators), ElementName = "Action_ClearSenators")]
	[XmlArrayItem(Type = typeof(GovernmentAction_CreateOppositeSenator), ElementName = "Action_CreateOppositeSenator")]
	[XmlArrayItem(Type = typeof(GovernmentAction_ForceElections), ElementName = "Action_ForceElection")]
	[XmlArrayItem(Type = typeof(GovernmentAction_Notify), ElementName = "Action_Notify")]
	[XmlArrayItem(Type = typeof(GovernmentAction_TriggerPoliticalPopulationEvent), ElementName = "Action_TriggerPoliticalPopulationEvent")]
	[XmlArrayItem(Type = typeof(GovernmentAction_TriggerTemporaryEffect), ElementName = "Action_TriggerTemporaryEffect")]
	[XmlArray("OnEnd")]
	[DefaultValue(null)]
	public GovernmentAction[] OnEndGovernmentActions { get; set; }

	/// <summary>
	/// ElectionOnStart and ElectionOnEnd are also built by PostDeserialization: the "Election" tag
	/// of GovernmentAction_ForceElections in OnStart becomes "ElectionOnStart".
	/// ActiveGovernment.TriggerElectionAfterDuration checks these two.
	/// </summary>
	public static class Tag
	{
		public static readonly StaticString Anarchy = "Anarchy";

		public static readonly StaticString ElectionOnStart = "ElectionOnStart";

		public static readonly StaticString ElectionOnEnd = "ElectionOnEnd";

		public static readonly StaticString FailureAlreadyActive = "AlreadyActive";

		public static readonly StaticString FailureFixed = "Fixed";

		public static readonly StaticString FailureHappiness = "Happiness";

		public static readonly StaticString FailureCost = "Cost";
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Descriptors;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Each tag of each OnStart action is added with the suffix "OnStart", and OnEnd tags with
		// "OnEnd", so the definition's Tags shows what its actions do.
		if (this.OnStartGovernmentActions != null)
		{
			for (int i = 0; i < this.OnStartGovernmentActions.Length; i++)
			{
				Tags tags = this.OnStartGovernmentActions[i].Tags;
				if (tags != null)
				{
					for (int j = 0; j < tags.Length; j++)
					{
						this.Tags.AddTag(tags[j] + "OnStart");
					}
				}
			}
		}
		if (this.OnEndGovernmentActions != null)
		{
			for (int k = 0; k < this.OnEndGovernmentActions.Length; k++)
			{
				Tags tags = this.OnEndGovernmentActions[k].Tags;
				if (tags != null)
				{
					for (int l = 0; l < tags.Length; l++)
					{
						this.Tags.AddTag(tags[l] + "OnEnd");
					}
				}
			}
		}
		// Hidden definitions skip the reference checks; visible ones only log missing next or
		// anarchy references and still load.
		if (!this.Hidden)
		{
			if (this.AnarchyGovernmentReference == null)
			{
				Data.LogError("{0} {1} has an invalid AnarchyGovernmentReference", new object[]
				{
					base.GetType(),
					this.Name
				});
			}
			if (this.NextGovernmentReference == null)
			{
				Data.LogError("{0} {1} has an invalid NextGovernmentReference", new object[]
				{
					base.GetType(),
					this.Name
				});
			}
		}
	}

	/// <summary>
	/// Returns 0 when no formula is set. Otherwise it evaluates the tokens with the empire's
	/// simulation object as context and NextGovernmentRequiredHappiness bound to the next
	/// definition's scaled threshold, or 0 when there is no next definition.
	/// </summary>
	public float ComputeDuration(Senate senate, GovernmentDefinition nextGovernmentDefinition)
	{
		if (string.IsNullOrEmpty(this.AdditionalDurationFormula))
		{
			return 0f;
		}
		// Reached only when the formula text is non-empty but tokenizing it gave no tokens.
		if (this.interpreterTokens == null)
		{
			throw new Diagnostics.Exception("The government definition {0} does not define a valid interpreter formula.", new object[]
			{
				this.Name
			});
		}
		float nextRequiredHappiness = 0f;
		if (nextGovernmentDefinition != null)
		{
			nextRequiredHappiness = nextGovernmentDefinition.GetRequiredHappiness(senate.Empire);
		}
		object obj = null;
		// Clear, Register and Execute run under one lock so concurrent calls on the same
		// definition do not mix each other's variables.
		lock (this.interpreterContext)
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register(InterpreterContext.ContextName, senate.Empire.SimulationObject);
			this.interpreterContext.Register("NextGovernmentRequiredHappiness", nextRequiredHappiness);
			try
			{
				obj = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
			}
			catch (Exception ex)
			{
				// A failing formula is logged and not rethrown; obj stays null and the check below
				// turns it into 0.
				Game.LogException(ex);
			}
		}
		// Only a boxed float is accepted; null or any other result type, even a whole number, logs
		// a warning and yields 0.
		if (!(obj is float))
		{
			Diagnostics.LogWarning("The interpreter has return an invalid value. InitialValue={0}.", new object[]
			{
				this.additionalDurationFormula
			});
			return 0f;
		}
		return (float)obj;
	}

	public float GetRequiredHappiness(Empire empire)
	{
		// Threshold times the empire's multiplier, e.g. RequiredHappiness 40 with multiplier 1.5
		// gives 60.
		float happinessMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.GovernmentChangeHappinessMultiplier);
		return this.RequiredHappiness * happinessMultiplier;
	}

	public override string ToString()
	{
		return this.Name;
	}
}
