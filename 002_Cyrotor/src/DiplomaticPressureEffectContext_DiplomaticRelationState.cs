/*
 * Pressure effect context that also records a diplomatic relation state name, saved as the
 * "DiplomaticRelationState" attribute after the base class's empire indices.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class DiplomaticPressureEffectContext_DiplomaticRelationState : DiplomaticPressureEffectContext
{
    public DiplomaticPressureEffectContext_DiplomaticRelationState(Empire initiatorEmpire, Empire targetEmpire, StaticString diplomaticRelationStateName) : base(initiatorEmpire, targetEmpire)
    {
        this.DiplomaticRelationStateName = diplomaticRelationStateName;
    }

    /// <summary>
    /// Private, so other code must supply the empires and a state name through the public
    /// constructor. Deserialization fills them through SerializeAttributes and LoadGame.
    /// </summary>
    private DiplomaticPressureEffectContext_DiplomaticRelationState()
    {
    }

    public StaticString DiplomaticRelationStateName { get; private set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.DiplomaticRelationStateName = serializer.SerializeAttribute<StaticString>("DiplomaticRelationState", this.DiplomaticRelationStateName);
    }
}
