/*
 * Pressure effect that ends itself after a number of turns, counting one per ClientEndTurn and
 * saving the count as the Turns attribute.
 */
using Cyrotor.Serialization;

public class DiplomaticPressureEffect_Turns : DiplomaticPressureEffect
{
    public DiplomaticPressureEffect_Turns(DiplomaticPressureEffectDefinition_Turns definition, DiplomaticPressureEffectContext context)
        : base(definition, context)
    {
    }

    protected DiplomaticPressureEffect_Turns()
    {
    }

    public int Turns { get; private set; }

    public DiplomaticPressureEffectDefinition_Turns DefinitionTurns { get { return this.Definition as DiplomaticPressureEffectDefinition_Turns; } }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        this.Turns++;
        float gameSpeedMultiplier = this.Context.InitiatorEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Duration is scaled by the initiator's game speed multiplier. Example: Duration 10 with
        // multiplier 1.5 requests the end when Turns reaches 15.
        if (this.Turns >= (this.DefinitionTurns.Duration * gameSpeedMultiplier))
        {
            this.RequestEnd();
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.Turns = serializer.SerializeAttribute("Turns", this.Turns);
    }
}
