/*
 * Pressure effect context that also records a diplomatic ability name, saved as the
 * "DiplomaticAbility" attribute after the base class's empire indices.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class DiplomaticPressureEffectContext_DiplomaticAbility : DiplomaticPressureEffectContext
{
    public DiplomaticPressureEffectContext_DiplomaticAbility(Empire initiatorEmpire, Empire targetEmpire, StaticString diplomaticAbilityName) : base(initiatorEmpire, targetEmpire)
    {
        this.DiplomaticAbilityName = diplomaticAbilityName;
    }

    /// <summary>
    /// Private parameterless constructor used for deserialization. The name comes from
    /// SerializeAttributes and the empires from LoadGame.
    /// </summary>
    private DiplomaticPressureEffectContext_DiplomaticAbility()
    {
    }

    public StaticString DiplomaticAbilityName { get; private set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.DiplomaticAbilityName = serializer.SerializeAttribute<StaticString>("DiplomaticAbility", this.DiplomaticAbilityName);
    }
}
