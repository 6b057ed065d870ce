/*
 * Defines a weapon module loaded from XML: weapon type, tier, attack prerequisites, salvo
 * reference, available targeting ranges and target-sorting criteria. PostDeserialization rejects a
 * missing range list and precomputes the cosine of half the line-of-sight override angle. It also
 * derives a missing tier from the level or the name, and builds each sorting criterion's lookup
 * table. During battle, CheckAttackPrerequisites gates attacks, IsTargetValid requires every
 * criterion to accept a target, and ComputeTargetScore sums the criterion scores.
 * GetTargetSortingCriterionModifierValue lets this weapon serve as a multiplier holder for other
 * criteria.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor;

[XmlRoot("WeaponModule")]
[XmlType("WeaponModule")]
public class WeaponModuleDefinition : ModuleDefinition, IWeaponTargetSortingCriterionHolder
{
	/// <summary>
	/// One targeting range the weapon may use, named by RangeName, with a Penalty and a
	/// PenaltyPropertyName.
	/// </summary>
	public class AvailableRange
	{
		private EncounterTargetingRangeDefinition targetingRangeDefinition;

		[XmlIgnore]
		public EncounterTargetingRangeDefinition TargetingRangeDefinition
		{
			get
			{
				// Resolved on the first read and cached. If no database exists, null is returned
				// and the lookup is retried on the next read; a name missing from an existing
				// database throws.
				if (this.targetingRangeDefinition == null)
				{
					IDatabase<EncounterTargetingRangeDefinition> database = Databases.GetDatabase<EncounterTargetingRangeDefinition>(false);
					if (database != null && !database.TryGetValue(this.RangeName, out this.targetingRangeDefinition))
					{
						throw new Cyrotor.Diagnostics.Exception("The encounter targeting range {0} is not defined in the database...", this.RangeName);
					}
				}
				return this.targetingRangeDefinition;
			}
		}

		[XmlIgnore]
		public StaticString RangeName { get; private set; }

		// Storing RangeName as a XML string instead of a int hash.
		[XmlAttribute("RangeName")]
		public string XmlSerializableRangeName
		{
			get
			{
				return RangeName;
			}
			set
			{
				RangeName = value;
			}
		}

		[XmlAttribute("Penalty")]
		[DefaultValue(0f)]
		public float Penalty { get; set; }

		[XmlIgnore]
		public StaticString PenaltyPropertyName { get; private set; }

		// Storing PenaltyPropertyName as a XML string instead of a int hash.
		[XmlAttribute("PenaltyPropertyName")]
		public string XmlSerializablePenaltyPropertyName
		{
			get
			{
				return PenaltyPropertyName;
			}
			set
			{
				PenaltyPropertyName = value;
			}
		}

		public AvailableRange()
		{
			this.Penalty = 0f;
			this.targetingRangeDefinition = null;
		}
	}

	/// <summary>
	/// Set only by the LineOfSightOverridenAngle setter, so it becomes true whenever that setter
	/// runs, even with 0.
	/// </summary>
	private bool overridesLineOfSight;

	/// <summary>
	/// Filled in PostDeserialization only when an override exists. For example, a 90-degree angle
	/// gives cos(45°), about 0.707.
	/// </summary>
	private float lineOfSightOverridenCosHalfAngle;

	private float lineOfSightOverridenAngle;

	private static StaticString requestedSimulationClass = "ClassModuleWeapon";

	[XmlIgnore]
	public override ModuleCategory Category
	{
		get
		{
			return ModuleCategory.Weapon;
		}
	}

	[XmlIgnore]
	public override StaticString RequestedSimulationClass
	{
		get
		{
			return WeaponModuleDefinition.requestedSimulationClass;
		}
	}

	[XmlAttribute("Type")]
	public WeaponType Type { get; set; }

	public WeaponType MappingType
	{
		get
		{
			// AOE and BoardingPod map to Missile and KineticRailgun maps to Kinetic; every other
			// type maps to itself.
			if (this.Type == WeaponType.AOE || this.Type == WeaponType.BoardingPod)
			{
				return WeaponType.Missile;
			}
			if (this.Type == WeaponType.KineticRailgun)
			{
				return WeaponType.Kinetic;
			}
			return this.Type;
		}
	}

	[DefaultValue(1)]
	[XmlAttribute("Tier")]
	public int Tier { get; set; }

	[XmlIgnore]
	public bool OverridesLineOfSight
	{
		get
		{
			return this.overridesLineOfSight;
		}
	}

	[DefaultValue(0f)]
	[XmlAttribute("LineOfSightOverridenAngle")]
	public float LineOfSightOverridenAngle
	{
		get
		{
			return this.lineOfSightOverridenAngle;
		}
		set
		{
			this.lineOfSightOverridenAngle = value;
			this.overridesLineOfSight = true;
		}
	}

	[XmlIgnore]
	public float LineOfSightOverridenCosHalfAngle
	{
		get
		{
			return this.lineOfSightOverridenCosHalfAngle;
		}
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "AttackPathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "AttackInterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "AttackTechnologyPrerequisite")]
	public Prerequisite[] AttackPrerequisites { get; set; }

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "SalvoReference")]
	public XmlNamedReference SalvoReference { get; set; }

	[XmlElement(Type = typeof(WeaponModuleDefinition.AvailableRange), ElementName = "AvailableRange")]
	public List<WeaponModuleDefinition.AvailableRange> AvailableRanges { get; set; }

	[XmlElement(Type = typeof(WeaponTargetSortingCriterionDefinition), ElementName = "TargetSortingCriterion")]
	[XmlElement(Type = typeof(WeaponTargetSortingCriterionDefinition_PropertyMultiplier), ElementName = "TargetSortingCriterion_PropertyMultiplier")]
	public WeaponTargetSortingCriterionDefinition[] TargetSortingCriteria { get; set; }

	public WeaponModuleDefinition()
	{
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Only a null list is rejected here; an empty list is not.
		if (this.AvailableRanges == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The weapon {0} must define at least one available range.", new object[]
			{
				this.Name
			});
		}
		if (this.overridesLineOfSight)
		{
			// Computed only here, so later changes to LineOfSightOverridenAngle take effect only
			// if PostDeserialization runs again.
			this.lineOfSightOverridenCosHalfAngle = Mathf.Cos(Mathf.Deg2Rad * (this.lineOfSightOverridenAngle / 2f));
		}
		// DefaultValue does not assign a value during deserialization, so a missing Tier attribute
		// leaves 0, and the tier is then derived here.
		if (this.Tier == 0)
		{
			int levelOrEra = -1;
			if (this.Level > 0)
			{
				levelOrEra = this.Level;
			}
			else
			{
				// With no positive Level and no "Era" in the name, levelOrEra stays -1, which gives tier
				// 1.
				int eraIndex = this.XmlSerializableName.LastIndexOf("Era");
				if (eraIndex != -1)
				{
					// Only the one character after "Era" is read, so "Era12" is read as 1. A
					// non-digit makes TryParse set levelOrEra to 0, which gives tier 1.
					string eraCharacter = this.XmlSerializableName[eraIndex + 3].ToString();
					int.TryParse(eraCharacter, out levelOrEra);
				}
			}
			// Values up to 2 give tier 1, 3 to 4 give tier 2, and 5 or more give tier 3. For
			// example, a name containing "Era3" with no positive Level gives tier 2.
			if (levelOrEra <= 2)
			{
				this.Tier = 1;
			}
			else if (levelOrEra <= 4)
			{
				this.Tier = 2;
			}
			else
			{
				this.Tier = 3;
			}
		}
		// Only explicit XML tiers can be out of range here: 5 becomes 3 and -1 becomes 1.
		this.Tier = Mathf.Clamp(this.Tier, 1, 3);
		// Without these tables, base criteria reject every target that is not ignored and score
		// only with their default values, so this must run before targeting.
		this.InitTargetSortingCriteria();
	}

	public bool CheckAttackPrerequisites(PrerequisiteContext context)
	{
		// With no prerequisites, attacks are allowed. Otherwise all of them must pass, and the
		// check stops at the first failure.
		if (this.AttackPrerequisites == null)
		{
			return true;
		}
		for (int i = 0; i < this.AttackPrerequisites.Length; i++)
		{
			if (!this.AttackPrerequisites[i].Check(context))
			{
				return false;
			}
		}
		return true;
	}

	public SalvoDefinition GetSalvoDefinition()
	{
		if (this.SalvoReference == null)
		{
			// Throws rather than returning null when no salvo is referenced.
			throw new ArgumentNullException("SalvoReference");
		}
		SalvoDefinition result = null;
		// Resolved into a fresh local on every call; nothing is stored on this object.
		XmlNamedReference.GetInstanceFromXmlReference<SalvoDefinition>(this.SalvoReference, ref result);
		return result;
	}

	public bool IsTargetValid(IBattleSimulationTarget target)
	{
		if (this.TargetSortingCriteria == null)
		{
			// A weapon without criteria accepts any target; otherwise each criterion acts as a
			// filter that must accept it.
			return true;
		}
		for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
		{
			if (!this.TargetSortingCriteria[i].IsTargetValid(target))
			{
				return false;
			}
		}
		return true;
	}

	public float GetTargetSortingCriterionModifierValue(StaticString criterionName, StaticString scoreModifierName)
	{
		if (this.TargetSortingCriteria == null)
		{
			return 0f;
		}
		// The first criterion with a matching Name decides the value. With no match the result is
		// 0, which zeroes the product in any criterion that uses this weapon as a multiplier
		// holder.
		var result = 0f;
		for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
		{
			if (this.TargetSortingCriteria[i].Name == criterionName)
			{
				// Null multipliers are passed so that holders are not chained into one another.
				return this.TargetSortingCriteria[i].GetModifierValue(scoreModifierName, null);
			}
		}
		return result;
	}

	public float ComputeTargetScore(IBattleSimulationTarget target, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers, StringBuilder debugBuilder = null)
	{
		if (this.TargetSortingCriteria == null)
		{
			return 0f;
		}
		float score = 0f;
		for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
		{
			// Each criterion may scale its own score by every holder in
			// sortingCriterionMultipliers; debugBuilder is only passed through.
			score += this.TargetSortingCriteria[i].GetTargetScore(target, sortingCriterionMultipliers, debugBuilder);
		}
		return score;
	}

	private void InitTargetSortingCriteria()
	{
		if (this.TargetSortingCriteria == null)
		{
			return;
		}
		for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
		{
			this.TargetSortingCriteria[i].BuildValueScores();
		}
	}
}
