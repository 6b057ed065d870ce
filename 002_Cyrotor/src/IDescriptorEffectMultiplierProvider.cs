/// <summary>
/// Exposes one float multiplier for descriptor effect values.
/// </summary>
public interface IDescriptorEffectMultiplierProvider
{
	float ValueMultiplier { get; }
}
