/*
 * Base for terms that take an empire out of its alliance. The explicit ApplyEffects forwards to
 * the subclass's ApplyEffectInternal without the contract or the option, CanApply adds nothing
 * beyond the base term check, and two terms are equal whenever their runtime types match.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using System.Xml.Serialization;

public abstract class DiplomaticTermBreakAlliance : DiplomaticTerm, IDiplomaticTermManagement
{
    public bool ApplyOnReceiverOnly { get; set; }

    protected abstract void ApplyEffectInternal();

    protected DiplomaticTermBreakAlliance(DiplomaticTermBreakAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermBreakAlliance()
    {
    }

    public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
    {
        if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
        {
            return false;
        }
        return true;
    }

    public override bool Equals(DiplomaticTerm other)
    {
        // Equal on runtime type alone, so empire roles play no part; a null argument throws
        // because GetType is called on it.
        return base.GetType() == other.GetType();
    }

    void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
    {
        this.ApplyEffectInternal();
    }
}
