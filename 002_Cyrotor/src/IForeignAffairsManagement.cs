/*
 * Declares calls that change diplomacy with another Empire. Abilities and score modifiers are
 * added or removed by a StaticString reference, an ability change is applied under a
 * PrerequisiteContext, and a relation state is set by name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IForeignAffairsManagement
{
    void AddDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference);
    void AddDiplomaticRelationScoreModifier(Empire empireWithWhichTheAbilityChange, StaticString diplomaticRelationScoreModifierReference);
    void ApplyDiplomaticRelationAbilityChange(Empire empireWithWhichTheAbilityChange, DiplomaticAbilityChange diplomaticAbilityChange, PrerequisiteContext prerequisiteContext);
    void RemoveDiplomaticRelationAbility(Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference);
    /// <summary>
    /// This is the only call here with optional parameters: notify defaults to false and initiator
    /// to null, so a two-argument call passes both defaults.
    /// </summary>
    void SetDiplomaticRelationState(Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, bool notify = false, Empire initiator = null);
}
