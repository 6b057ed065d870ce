/// <summary>
/// Descriptor effect provider that also supplies a title string for its effects.
/// </summary>
public interface IDescriptorEffectProviderDynamicTitle : IDescriptorEffectProvider
{
	string EffectsTitle { get; }
}
