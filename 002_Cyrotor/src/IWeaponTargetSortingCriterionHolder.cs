/*
 * Looks up a float modifier for a named sorting criterion and score modifier.
 */
using Cyrotor;

public interface IWeaponTargetSortingCriterionHolder
{
	float GetTargetSortingCriterionModifierValue(StaticString criterionName, StaticString scoreModifierName);
}
