/*
 * Scores a list of candidate targets with the configured sorting criteria and returns the
 * highest-scoring one. GetBestTarget filters the candidates through IsTargetValid, which runs the
 * base tag and distance checks and then each criterion's own check. ComputeTargetScore sums each
 * survivor's criterion scores. GetBestTarget stores the results in a caller-supplied buffer and
 * sorts it by descending score. PostDeserialization has each criterion build its value scores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Game;


/// <summary>
/// A target selection method definition that select the best target among any other.
/// </summary>
public class SquadronMissionTargetSelectionMethodDefinition_Scan : SquadronMissionTargetSelectionMethodDefinition, IWeaponTargetSortingCriterionHolder
{
	[XmlIgnore]
	public override SelectionMethodType Type
	{
		get
		{
			return SelectionMethodType.Scan;
		}
	}

	[XmlElement(ElementName="TargetSortingCriterion", Type=typeof (WeaponTargetSortingCriterionDefinition))]
	[XmlElement(ElementName="TargetSortingCriterion_PropertyMultiplier", Type=typeof (WeaponTargetSortingCriterionDefinition_PropertyMultiplier))]
	public WeaponTargetSortingCriterionDefinition[] TargetSortingCriteria { get; set; }


	public SquadronMissionTargetSelectionMethodDefinition_Scan()
	{ }

	public override bool IsTargetValid(IBattleSimulationTarget target, IBattleSimulationEntity squadron)
	{
		if (!base.IsTargetValid(target, squadron))
		{
			return false;
		}

		// Without criteria, only the base checks apply.
		if (this.TargetSortingCriteria == null)
		{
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

	public override IBattleSimulationTarget GetBestTarget(IBattleSimulationEntity squadron, ref List<SquadronMissionTargetSelectionMethodDefinition.TargetData> validTargetsBuffer, params object[] parameters)
	{
		// Parse parameters.
		ReadOnlyCollection<IBattleSimulationTarget> eligibleTargets = null;
		List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers = null;
		if (parameters != null && parameters.Length >= 1)
		{
			// The as-cast needs exactly a ReadOnlyCollection<IBattleSimulationTarget>; any other
			// type gives null, and then no target is returned.
			eligibleTargets = parameters[0] as ReadOnlyCollection<IBattleSimulationTarget>;
			// Weapon sorting criteria are optional.
			if (parameters.Length >= 2)
			{
				// Optional multiplier holders, passed on to each criterion's score; this stays
				// null when absent or of another type.
				sortingCriterionMultipliers = parameters[1] as List<IWeaponTargetSortingCriterionHolder>;
			}
		}

		if (eligibleTargets == null)
		{
			return null;
		}

		// The buffer belongs to the caller and is reused across calls. After return it holds every
		// valid target in sorted order, not only the winner.
		if (validTargetsBuffer == null)
		{
			validTargetsBuffer = new List<SquadronMissionTargetSelectionMethodDefinition.TargetData>();
		}
		else
		{
			validTargetsBuffer.Clear();
		}

		// First, validate all targets and determine scores.
		for (int i = 0; i < eligibleTargets.Count; i++)
		{
			IBattleSimulationTarget target = eligibleTargets[i];
			if (!this.IsTargetValid(target, squadron))
			{
				continue;
			}
			float score = this.ComputeTargetScore(target, sortingCriterionMultipliers);
			validTargetsBuffer.Add(new SquadronMissionTargetSelectionMethodDefinition.TargetData(target, score));
		}

		if (validTargetsBuffer.Count > 1)
		{
			// TargetData.CompareTo compares other to this, which gives descending order: scores 3,
			// 7, 5 sort to 7, 5, 3, and the target scoring 7 is returned. List.Sort is unstable,
			// so among equal scores the winner is not fixed.
			validTargetsBuffer.Sort();
		}

		if (validTargetsBuffer.Count > 0)
		{
			return validTargetsBuffer[0].Target;
		}

		return null;
	}

	/// <summary>
	/// Returns the named modifier of the first criterion whose Name matches, or 0 when there are no
	/// criteria or none matches.
	/// </summary>
	public float GetTargetSortingCriterionModifierValue(StaticString criterionName, StaticString scoreModifierName)
	{
		if (this.TargetSortingCriteria == null)
		{
			return 0f;
		}

		float modifierValue = 0f;
		for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
		{
			if (this.TargetSortingCriteria[i].Name == criterionName)
			{
				return this.TargetSortingCriteria[i].GetModifierValue(scoreModifierName, null);
			}
		}
		return modifierValue;
	}

	public float ComputeTargetScore(IBattleSimulationTarget target, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers, StringBuilder debugBuilder = null)
	{
		// With no criteria, every valid target scores 0, so sort order alone decides among them.
		if (this.TargetSortingCriteria == null)
		{
			return 0f;
		}
		// Score bonus/malus.
		float scoreBonusMalus = 0f;
		for (int i = 0; i < this.TargetSortingCriteria.Length; i++)
		{
			// Scores are summed, so criteria giving 4 and -1.5 yield 2.5; debugBuilder is handed
			// to each criterion unchanged.
			scoreBonusMalus += this.TargetSortingCriteria[i].GetTargetScore(target, sortingCriterionMultipliers, debugBuilder);
		}
		return scoreBonusMalus;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		this.InitTargetSortingCriteria();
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
