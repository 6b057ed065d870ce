namespace Cyrotor.Unity.Graphics
{
	using Cyrotor.Collections;

	/// <summary>
	/// Something that the HxFx time parameter steps once a rendered frame, before the particles
	/// evolve.
	/// </summary>
	public interface IHxFxTimeUpdatable : IInplaceLinkedListContent<IHxFxTimeUpdatable>
	{
		void OnPreEvolve(float deltaTime, double currentTime, int unityFrameCount, int unityQualityLevel);
	}
}
