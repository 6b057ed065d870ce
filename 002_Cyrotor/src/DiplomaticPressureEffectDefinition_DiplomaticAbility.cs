/*
 * Builds a diplomatic-ability pressure effect from an untyped argument list that must hold exactly
 * three items: the initiating empire, the target empire and a non-empty ability name, in that
 * order.
 */
using System;
using Cyrotor;

public class DiplomaticPressureEffectDefinition_DiplomaticAbility : DiplomaticPressureEffectDefinition
{
    public DiplomaticPressureEffectDefinition_DiplomaticAbility()
    {
    }

    public override DiplomaticPressureEffect CreateDiplomaticPressureEffect(params object[] args)
    {
        if (args.Length != 3)
        {
            throw new ArgumentException("Expecting 3 arguments.");
        }

        // The as casts turn a wrong-typed argument into null, so a misordered list fails the check
        // below instead of throwing a cast exception.
        Empire initiatorEmpire = args[0] as Empire;
        Empire targetEmpire = args[1] as Empire;
        StaticString diplomaticAbilityName = args[2] as StaticString;
        if (initiatorEmpire == null || targetEmpire == null || StaticString.IsNullOrEmpty(diplomaticAbilityName))
        {
            throw new ArgumentException("Expecting arguments of type (Empire, Empire, StaticString).");
        }

        return new DiplomaticPressureEffect_DiplomaticAbility(this, new DiplomaticPressureEffectContext_DiplomaticAbility(initiatorEmpire, targetEmpire, diplomaticAbilityName));
    }
}
