/*
 * Describes an encounter play loaded from XML: its family, prerequisites, costs, counter rules,
 * status modifiers, and the flotillas and reinforcement flotillas it brings. Counter rules list
 * the families this play counters. ResolveStatusTags compares two plays through those rules to
 * decide Countered, Counter or Regular. GetModifiersByStatus and
 * GetEstimatedModifiersFromEnemyPlay then use that status to pick modifiers and their simulation
 * descriptors. Lookups by index or name return null, not an exception, when an array is missing or
 * an index is out of range.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

public class EncounterPlayDefinition : UnlockDatatableElement, IPrerequisiteProvider, ICostProvider, IAIBattleSituationProvider
{
	public static class Tags
	{
		public static readonly StaticString Disable = "Disable";
		public static readonly StaticString Discard = "Discard";
	}

	public EncounterPlayDefinition()
	{
	}

	[XmlElement("AIBattleSituations")]
	public AIBattleSituation[] AIBattleSituations { get; set; }

	[XmlIgnore]
	public StaticString FamilyName { get; private set; }

	/// <summary>
	/// XML carries the family as a plain string; the setter converts it into the StaticString
	/// FamilyName that comparisons use.
	/// </summary>
	[XmlAttribute("FamilyName")]
	public string XmlSerializableFamilyName
	{
		get
		{
			return FamilyName;
		}
		set
		{
			FamilyName = value;
		}
	}
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }
	[XmlElement(Type = typeof(CounterRuleDefinition), ElementName = "CounterRule")]
	public CounterRuleDefinition[] CounterRules { get; set; }
	[XmlElement(Type = typeof(EncounterPlayStatusModifierDefinition), ElementName = "StatusModifier")]
	public EncounterPlayStatusModifierDefinition[] StatusModifiers { get; set; }
	[XmlElement(Type = typeof(EncounterFlotillaDefinition), ElementName = "Flotilla")]
	public EncounterFlotillaDefinition[] Flotillas { get; set; }
	[XmlElement(Type = typeof(EncounterFlotillaDefinition), ElementName = "ReinforcementFlotilla")]
	public EncounterFlotillaDefinition[] ReinforcementFlotillas { get; set; }
	[XmlElement(Type = typeof(EncounterFlotillaSpawnParametersDefinition), ElementName = "ReinforcementSpawnParameters")]
	public EncounterFlotillaSpawnParametersDefinition[] ReinforcementAvailableSpawnParameters { get; set; }

	/// <summary>
	/// Fixed at positive infinity; nothing in this class changes it.
	/// </summary>
	[XmlIgnore]
	public float BuyoutCostModifier
	{
		get
		{
			return float.PositiveInfinity;
		}
	}

	[XmlIgnore]
	public CostReduction[] CostReductions
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Returns whatever the XML cost elements produced, which can be null.
	/// </summary>
	[XmlIgnore]
	public virtual ICost[] Costs
	{
		get
		{
			return this.XmlSerializableCosts;
		}
	}

	[XmlIgnore]
	public IStock[] CurrentStocks
	{
		get
		{
			return null;
		}
	}

	[XmlIgnore]
	public ICost[] XmlSerializableCosts { get; set; }

	/// <summary>
	/// The serializer sees costs as object[] so it can emit Cost and CustomCost elements. The
	/// getter hands over the ICost array through array covariance. The setter casts each element
	/// back to ICost and keeps null as null.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	[XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
	public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

	/// <summary>
	/// Picks the regular or the reinforcement array and defers to the private bounds-checked
	/// overload.
	/// </summary>
	public EncounterFlotillaDefinition GetFlotillaDefinition(int flotillaIndex, bool reinforcement)
	{
		if (reinforcement)
		{
			return GetFlotillaDefinition(this.ReinforcementFlotillas, flotillaIndex);
		}

		return GetFlotillaDefinition(this.Flotillas, flotillaIndex);
	}

	/// <summary>
	/// Returns 0 whenever the parameters array exists, even if it has no entries, and -1 when it is
	/// null.
	/// </summary>
	public int GetDefaultReinforcementSpawnParametersIndex()
	{
		if (this.ReinforcementAvailableSpawnParameters != null)
			return 0;

		return -1;
	}

	public EncounterFlotillaSpawnParametersDefinition GetReinforcementSpawnParameters(int index)
	{
		if (this.ReinforcementAvailableSpawnParameters != null && 0 <= index && index < this.ReinforcementAvailableSpawnParameters.Length)
			return this.ReinforcementAvailableSpawnParameters[index];

		return null;
	}

	/// <summary>
	/// Lazily yields, in array order, each modifier whose StatusTags contains every bit of the
	/// requested tags; a modifier may carry extra bits.
	/// </summary>
	public IEnumerable<EncounterPlayStatusModifierDefinition> GetModifiersByStatus(EncounterPlayStatusTags statusTags)
	{
		if (this.StatusModifiers != null)
		{
			for (int i = 0; i < this.StatusModifiers.Length; ++i)
			{
				if ((this.StatusModifiers[i].StatusTags & statusTags) != statusTags)
					continue;

				yield return this.StatusModifiers[i];
			}
		}
	}

	/// <summary>
	/// The check for the opposite play countering this one runs first, so when both plays counter
	/// each other's family the result is Countered, not Counter.
	/// </summary>
	public EncounterPlayStatusTags ResolveStatusTags(EncounterPlayDefinition oppositePlay)
	{
		if (oppositePlay == null)
		{
			return EncounterPlayStatusTags.Regular;
		}

		if (oppositePlay.CounterPlayFamily(this.FamilyName))
		{
			return EncounterPlayStatusTags.Countered;
		}

		if (this.CounterPlayFamily(oppositePlay.FamilyName))
		{
			return EncounterPlayStatusTags.Counter;
		}

		return EncounterPlayStatusTags.Regular;
	}

	/// <summary>
	/// Regular flotillas are searched before reinforcement ones, so a name present in both returns
	/// the regular one; null when not found.
	/// </summary>
	public EncounterFlotillaDefinition GetFlotillaByName(StaticString flotillaName)
	{
		if (this.Flotillas != null)
		{
			for (int i = 0; i < this.Flotillas.Length; ++i)
			{
				if (this.Flotillas[i].Name == flotillaName)
				{
					return this.Flotillas[i];
				}
			}
		}

		if (this.ReinforcementFlotillas != null)
		{
			for (int i = 0; i < this.ReinforcementFlotillas.Length; ++i)
			{
				if (this.ReinforcementFlotillas[i].Name == flotillaName)
				{
					return this.ReinforcementFlotillas[i];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// With no enemy play the status stays Regular. Otherwise the descriptors come from every
	/// modifier matching the resolved status, flattened lazily in modifier order.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetEstimatedModifiersFromEnemyPlay(EncounterPlayDefinition enemyPlay)
	{
		EncounterPlayStatusTags estimatedStatus = EncounterPlayStatusTags.Regular;
		if (enemyPlay != null)
		{
			estimatedStatus = this.ResolveStatusTags(enemyPlay);
		}

		foreach (var playModifier in this.GetModifiersByStatus(estimatedStatus))
		{
			foreach (SimulationDescriptor descriptor in playModifier.GetDescriptors())
			{
				yield return descriptor;
			}
		}
	}

	/// <summary>
	/// True when any counter rule names the given family.
	/// </summary>
	private bool CounterPlayFamily(StaticString oppositePlayFamily)
	{
		if (this.CounterRules != null)
		{
			for (int i = 0; i < this.CounterRules.Length; ++i)
			{
				if (this.CounterRules[i].FamilyName == oppositePlayFamily)
				{
					return true;
				}
			}
		}


		return false;
	}

	/// <summary>
	/// Example: with three flotillas, index 2 returns the last one, while index 3 or -1 returns
	/// null.
	/// </summary>
	private EncounterFlotillaDefinition GetFlotillaDefinition(EncounterFlotillaDefinition[] flotillaDefnitions, int flotillaIndex)
	{
		if (flotillaDefnitions != null && 0 <= flotillaIndex && flotillaIndex < flotillaDefnitions.Length)
		{
			return flotillaDefnitions[flotillaIndex];
		}

		return null;
	}

	/// <summary>
	/// One XML counter rule naming a family this play counters, stored as a StaticString through
	/// the same string bridge as the play's own family.
	/// </summary>
	public class CounterRuleDefinition
	{
		public CounterRuleDefinition() { }

		[XmlIgnore]
		public StaticString FamilyName { get; private set; }

		[XmlAttribute("FamilyName")]
		public string XmlSerializableFamilyName
		{
			get
			{
				return this.FamilyName;
			}
			set
			{
				this.FamilyName = value;
			}
		}
	}
}
