/*
 * Describes one kind of diplomatic term as loaded from XML: its alignment, ability changes, costs,
 * how it is proposed and applied, its linked politics and its score providers. Name-like values
 * are kept as StaticString and reach the XML serializer through string properties. The costs are
 * kept as an interface array and reach the serializer through an object array. GetTerms asks
 * InstantiateTerm for the term object, and subclasses override InstantiateTerm to return their own
 * DiplomaticTerm subtype. The nested Names class holds the term names as StaticString constants.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Xml;

using System.Xml.Serialization;

public class DiplomaticTermDefinition : ForeignAffairsConstructibleElement
{
	/// <summary>
	/// The constructor copies this value into DefaultClass, so every definition starts out with it.
	/// </summary>
	public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

	public DiplomaticTermDefinition()
	{
		DefaultClass = ReadOnlyDefaultClass;
	}

	[XmlAttribute("Alignment")]
	[System.ComponentModel.DefaultValue(DiplomaticTermAlignment.Neutral)]
	public DiplomaticTermAlignment Alignment { get; set; }

	/// <summary>
	/// Each repeated DiplomaticAbilityChange element becomes one entry of this array.
	/// </summary>
	[XmlElement("DiplomaticAbilityChange")]
	[System.ComponentModel.DefaultValue(false)]
	public DiplomaticAbilityChange[] DiplomaticAbilityChanges { get; set; }

  /// <summary>
  /// The costs used at runtime. The serializer skips this property and works through
  /// XmlSerializableDiplomaticCostElements instead.
  /// </summary>
  [XmlIgnore]
  public IDiplomaticCost[] DiplomaticCosts { get; set; }

	/// <summary>
	/// The two XmlElement attributes map each element name to its concrete cost type. The setter
	/// casts every item to IDiplomaticCost and copies the items into a new array, while a null
	/// array stays null. The getter hands back the IDiplomaticCost array itself, through array
	/// covariance, so it makes no copy.
	/// </summary>
	[XmlElement(typeof(DiplomaticCost), ElementName = "DiplomaticCost")]
  [XmlElement(typeof(DiplomaticCustomCost), ElementName = "DiplomaticCustomCost")]
  public object[] XmlSerializableDiplomaticCostElements { get { return this.DiplomaticCosts; } set { this.DiplomaticCosts = value?.Cast<IDiplomaticCost>().ToArray(); } }

	[XmlAttribute("PropositionMethod")]
	public DiplomaticTerm.PropositionMethod PropositionMethod { get; set; }

	[XmlAttribute("ApplicationMethod")]
	public DiplomaticTerm.ApplicationMethod ApplicationMethod { get; set; }

	[XmlIgnore]
	public StaticString AssociatedPoliticsName { get; set; }

	[XmlIgnore]
	public StaticString ScoreProviderNameOnReceiver { get; set; }

	[XmlIgnore]
	public StaticString ScoreProviderNameOnProvider { get; set; }

	/// <summary>
	/// Turns the StaticString into the AssociatedPolitics attribute and back. Because the
	/// DefaultValue is "", an empty value is left out when the object is written.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	[XmlAttribute("AssociatedPolitics")]
	public string XmlSerializableAssociatedPoliticsName
	{
		get
		{
			return AssociatedPoliticsName;
		}
		set
		{
			AssociatedPoliticsName = value;
		}
	}

	/// <summary>
	/// Works the same way as the politics bridge above, for the ScoreProviderOnProvider attribute.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	[XmlAttribute("ScoreProviderOnProvider")]
	public string XmlSerializableScoreProviderNameOnProvider
	{
		get
		{
			return ScoreProviderNameOnProvider;
		}
		set
		{
			ScoreProviderNameOnProvider = value;
		}
	}

	/// <summary>
	/// Works the same way for the ScoreProviderOnReceiver attribute.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	[XmlAttribute("ScoreProviderOnReceiver")]
	public string XmlSerializableScoreProviderNameOnReceiver
	{
		get
		{
			return ScoreProviderNameOnReceiver;
		}
		set
		{
			ScoreProviderNameOnReceiver = value;
		}
	}

	/// <summary>
	/// This iterator runs lazily, so InstantiateTerm is only called once the result is enumerated,
	/// and it yields exactly one term. The only thing it reads from the contract is the proposer,
	/// and it does not read the option. Overrides can yield more terms or none.
	/// </summary>
	public virtual System.Collections.Generic.IEnumerable<DiplomaticTerm> GetTerms(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		yield return this.InstantiateTerm(diplomaticContract.EmpireWhichProposes, empireWhichProvides, empireWhichReceives, strict);
	}

	/// <summary>
	/// The base version builds a plain DiplomaticTerm and ignores strict. Each subclass definition
	/// overrides this method to build its own term type.
	/// </summary>
	public virtual DiplomaticTerm InstantiateTerm(Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, bool strict = true)
	{
		return new DiplomaticTerm(this, empireWhichProposes, empireWhichProvides, empireWhichReceives);
	}

	/// <summary>
	/// The terms grouped here are relations, borders, proposals and deals, sharing and agreements,
	/// and demands.
	/// </summary>
	public static class Names
	{
		public static StaticString PeaceRelation = "PeaceRelation";
		public static StaticString ColdWarRelation = "ColdWarRelation";
		public static StaticString WarRelation = "WarRelation";
		public static StaticString AllianceRelation = "AllianceRelation";

		public static StaticString CloseBorders = "CloseBorders";
		public static StaticString OpenBorders = "OpenBorders";
		
		public static StaticString AskAlliance = "AskAlliance";
		public static StaticString BreakAlliance = "BreakAlliance";
		public static StaticString ProposeAllianceRelation = "ProposeAllianceRelation";
		public static StaticString ProposePeaceRelation = "ProposePeaceRelation";
		public static StaticString ProposeColdWarRelation = "ProposeColdWarRelation";
		public static StaticString DeclareWar = "DeclareWar";
		public static StaticString ResourceDealAdvanced = "ResourceDealAdvanced";
		public static StaticString ResourceDeal = "ResourceDeal";
		public static StaticString TechnologyDeal = "TechnologyDeal";
		public static StaticString ColonizedStarSystemDeal = "ColonizedStarSystemDeal";

		public static StaticString VisionSharing = "VisionSharing";
		public static StaticString MapSharing = "MapSharing";
		public static StaticString TradeAgreement = "TradeAgreement";
		public static StaticString ScienceAgreement = "ScienceAgreement";

		public static StaticString ResourceDealDemand = "ResourceDealDemand";
		public static StaticString DeclareWarDemand = "DeclareWarDemand";
		public static StaticString PressureReductionDemand = "PressureReductionDemand";
	}
}
