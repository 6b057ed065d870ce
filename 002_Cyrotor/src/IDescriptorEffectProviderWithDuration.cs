/// <summary>
/// Descriptor effect provider that also reports an integer duration.
/// </summary>
public interface IDescriptorEffectProviderWithDuration : IDescriptorEffectProvider
{
	int Duration { get; }
}
