/*
 * Builds a relation-state pressure effect from an untyped argument list of exactly three items:
 * initiating empire, target empire and a non-empty relation state name, in that order; any other
 * count or type throws ArgumentException.
 */
using System;
using Cyrotor;

public class DiplomaticPressureEffectDefinition_DiplomaticRelationState : DiplomaticPressureEffectDefinition
{
    public DiplomaticPressureEffectDefinition_DiplomaticRelationState()
    {
    }

    public override DiplomaticPressureEffect CreateDiplomaticPressureEffect(params object[] args)
    {
        if (args.Length != 3)
        {
            throw new ArgumentException("Expecting 3 arguments.");
        }

        Empire initiatorEmpire = args[0] as Empire;
        Empire targetEmpire = args[1] as Empire;
        StaticString diplomaticRelationStateName = args[2] as StaticString;
        if (initiatorEmpire == null || targetEmpire == null || StaticString.IsNullOrEmpty(diplomaticRelationStateName))
        {
            throw new ArgumentException("Expecting arguments of type (Empire, Empire, StaticString).");
        }

        // The name is stored in the context, and the effect compares each later relation change
        // against it to decide when to end.
        return new DiplomaticPressureEffect_DiplomaticRelationState(this, new DiplomaticPressureEffectContext_DiplomaticRelationState(initiatorEmpire, targetEmpire, diplomaticRelationStateName));
    }
}
