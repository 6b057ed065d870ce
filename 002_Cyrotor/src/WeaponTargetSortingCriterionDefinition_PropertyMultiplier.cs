/*
 * Criterion variant that sums a score over all of its XML entries, whatever the target's sorting
 * value. Each entry's score, after holder multipliers, is multiplied by the target's simulation
 * property of the same name. It never filters targets, and its default score is 1 rather than 0.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;

public class WeaponTargetSortingCriterionDefinition_PropertyMultiplier : WeaponTargetSortingCriterionDefinition
{
	public WeaponTargetSortingCriterionDefinition_PropertyMultiplier()
	{
		this.ScoreModifiersDefaultValue = 1f;
	}

	public override bool IsTargetValid(IBattleSimulationTarget target)
	{
		return true;
	}

	public override float GetTargetScore(IBattleSimulationTarget target, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers, StringBuilder debugBuilder = null)
	{
		float score = 0f;
		// Iterates the raw entry array rather than the table, so a duplicated name adds once per
		// entry.
		for (int i = 0; i < this.ScoreModifiers.Length; i++)
		{
			WeaponTargetSortingCriterionDefinition.WeaponTargetingSortingCriterionScoreModifier weaponTargetingSortingCriterionScoreModifier = this.ScoreModifiers[i];
			float modifierValue = this.GetTargetScoreModifierValue(target, weaponTargetingSortingCriterionScoreModifier.Name, sortingCriterionMultipliers);
			score += modifierValue;
		}
		return score;
	}

	public override float GetTargetScoreModifierValue(IBattleSimulationTarget target, StaticString scoreModifierName, List<IWeaponTargetSortingCriterionHolder> sortingCriterionMultipliers)
	{
		WeaponTargetSortingCriterionDefinition.WeaponTargetingSortingCriterionScoreModifier weaponTargetingSortingCriterionScoreModifier = null;
		float modifierValue = this.GetModifierValue(scoreModifierName, sortingCriterionMultipliers);
		// Example: an entry score of 2, holders giving 1, and a property value of 50 add 100 to
		// the sum. If the table was never built, the unscaled default times multipliers is
		// returned.
		if (this.scoreModifiers != null && this.scoreModifiers.TryGetValue(scoreModifierName, out weaponTargetingSortingCriterionScoreModifier))
		{
			modifierValue *= target.SimulationObject.GetPropertyValue(scoreModifierName);
		}
		return modifierValue;
	}
}
