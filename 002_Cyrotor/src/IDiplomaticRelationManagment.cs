/*
 * Mutating side of a diplomatic relation. Abilities are added from a definition or an instance and
 * removed by definition. Score modifiers are added from a definition with a multiplier that
 * defaults to 1, counted by name, and removed by id or by predicate. It also sets the relation
 * state with a notify flag and runs an end-turn update.
 */
using Cyrotor.Unity.Framework;

public interface IDiplomaticRelationManagment
{
	void AddDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition);
	void AddDiplomaticAbility(DiplomaticAbility diplomaticAbility);
	int AddScoreModifier(ScoreCalculatorModifierDefinition definition, float multiplier = 1f);
	void EndTurnUpdate();
	int GetNumberOfScoreModifiersOfType(Cyrotor.StaticString modifierName);
	int RemoveModifiers(System.Predicate<ScoreCalculatorModifier> match);
	bool RemoveDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition);
	bool RemoveScoreModifier(int modifierId);
	void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState, bool notify);
}
