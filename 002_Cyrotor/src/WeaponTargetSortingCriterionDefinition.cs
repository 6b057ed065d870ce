/*
 * Filters and scores battle targets by one named sorting value. A target exposes sorting values by
 * name. The criterion reads the one matching its Name, takes the modifier name that value returns,
 * and looks it up in a table that BuildValueScores builds from the XML ScoreModifier entries. The
 * score found there, or ScoreModifiersDefaultValue when absent, is then multiplied by each
 * supplied holder's matching modifier. BuildValueScores must run before filtering or scoring, or
 * every lookup misses.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;

public class WeaponTargetSortingCriterionDefinition
{
	/// <summary>
	/// One XML entry: the Name attribute is the sorting value being matched, and the element text
	/// is its score.
	/// </summary>
	public class WeaponTargetingSortingCriterionScoreModifier
	{
		[XmlIgnore]
		public virtual StaticString Name { get; protected set; }

		// Storing Name as a XML string instead of a int hash.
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

		[XmlText]
		public float ScoreModifier { get; set; }

		public WeaponTargetingSortingCriterionScoreModifier()
		{
		}
	}

	[XmlIgnore]
	protected Dictionary<StaticString, WeaponTargetSortingCriterionDefinition.WeaponTargetingSortingCriterionScoreModifier> scoreModifiers;

	[XmlIgnore]
	private bool hasBeenInitialized;

	[XmlIgnore]
	public virtual StaticString Name { get; protected set; }

	// Storing Name as a XML string instead of a int hash.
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

	[XmlAttribute("ScoreModifiersDefaultValue")]
	[DefaultValue(0f)]
	public float ScoreModifiersDefaultValue { get; set; }

	[XmlAttribute("IgnoredWhenCheckingTargetValidity")]
	[DefaultValue(false)]
	public bool IgnoredWhenCheckingTargetValidity { get; set; }

	[XmlElement("ScoreModifier")]
	public WeaponTargetSortingCriterionDefinition.WeaponTargetingSortingCriterionScoreModifier[] ScoreModifiers { get; set; }

	public WeaponTargetSortingCriterionDefinition()
	{
	}

	public void BuildValueScores()
	{
		if (this.hasBeenInitialized)
		{
			return;
		}
		if (this.Name == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The sorting criterion does not define a type.");
		}
		if (this.ScoreModifiers != null)
		{
			this.scoreModifiers = new Dictionary<StaticString, WeaponTargetSortingCriterionDefinition.WeaponTargetingSortingCriterionScoreModifier>(this.ScoreModifiers.Length);
			for (int i = 0; i < this.ScoreModifiers.Length; i++)
			{
				// For duplicate names, the first entry is kept and a warning is logged for each
				// later one, so with A=2 and then A=5, A scores 2.
				if (!this.scoreModifiers.ContainsKey(this.ScoreModifiers[i].Name))
				{
					this.scoreModifiers.Add(this.ScoreModifiers[i].Name, this.ScoreModifiers[i]);
				}
				else
				{
					Diagnostics.LogWarning(Diagnostics.Flags.AI, "The score modifier {0} has already been added as sorting criterion.", new object[]
					{
						this.ScoreModifiers[i].Name
					});
				}
			}
		}
		this.hasBeenInitialized = true;
	}

	public virtual bool IsTargetValid(IBattleSimulationTarget target)
	{
		// An ignored criterion never filters a target out.
		if (this.IgnoredWhenCheckingTargetValidity)
		{
			return true;
		}
		TargetingSortingValue targetingSortingValue = null;
		if (target.SortingValues.TryGetValue(this.Name, out targetingSortingValue))
		{
			StaticString arg = targetingSortingValue();

			// A target passes only if its current value is one of the listed names. A target
			// lacking this sorting value fails, and so does any target when the criterion has no
			// entries.
			if (this.scoreModifiers != null && this.scoreModifiers.ContainsKey(arg))
			{
				return true;
			}
		}
		return false;
	}

	public virtual float GetTargetScore(IBattleSimulationTarget target, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers, StringBuilder debugBuilder = null)
	{
		TargetingSortingValue targetingSortingValue = null;
		if (!target.SortingValues.TryGetValue(this.Name, out targetingSortingValue))
		{
			// These targets get the plain default score; holder multipliers are not applied on
			// this path.
			return this.ScoreModifiersDefaultValue;
		}
		StaticString staticString = targetingSortingValue();
		if (staticString == null)
		{
			return this.ScoreModifiersDefaultValue;
		}
		float targetScoreModifierValue = this.GetTargetScoreModifierValue(target, staticString, sortingCriterionMultipliers);
		return targetScoreModifierValue;
	}

	public virtual float GetModifierValue(StaticString scoreModifierName, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers)
	{
		WeaponTargetSortingCriterionDefinition.WeaponTargetingSortingCriterionScoreModifier weaponTargetingSortingCriterionScoreModifier = null;
		// Example: an entry value of 2 with holders returning 0.5 and 3 gives 2 × 0.5 × 3 = 3.
		float modifierValue = this.ScoreModifiersDefaultValue;
		if (this.scoreModifiers != null && this.scoreModifiers.TryGetValue(scoreModifierName, out weaponTargetingSortingCriterionScoreModifier))
		{
			modifierValue = weaponTargetingSortingCriterionScoreModifier.ScoreModifier;
		}
		if (sortingCriterionMultipliers != null)
		{
			for (int i = 0; i < sortingCriterionMultipliers.Count; i++)
			{
				modifierValue *= sortingCriterionMultipliers[i].GetTargetSortingCriterionModifierValue(this.Name, scoreModifierName);
			}
		}
		return modifierValue;
	}

	public virtual float GetTargetScoreModifierValue(IBattleSimulationTarget target, StaticString scoreModifierName, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers)
	{
		// Virtual hook: the base version ignores the target, while the property-multiplier
		// subclass scales by a target property.
		return this.GetModifierValue(scoreModifierName, sortingCriterionMultipliers);
	}
}
