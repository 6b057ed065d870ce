/*
 * Descriptor effect provider that also exposes context tags to ignore.
 */
using Cyrotor;

public interface IDescriptorEffectProviderExtended : IDescriptorEffectProvider
{
	Tags IgnoreContextTags { get; }
}
