/// <summary>
/// Exposes a single diplomatic pressure effect definition.
/// </summary>
public interface IDiplomaticPressureEffectProvider
{
	DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition { get; }
}
