/// <summary>
/// Receiver side of animation data: it binds to and unbinds from a provider.
/// </summary>
public interface IAnimationDataReceiver
{
	void Bind(IAnimationDataProvider provider);

	void Unbind(IAnimationDataProvider provider);
}
