namespace Cyrotor.Unity.Graphics
{
	using UnityEngine;

	/// <summary>
	/// An HxFx effect system: the components on its object (time, parameters, renderer...) and the
	/// camera that draws it in a renderer context.
	/// </summary>
	public interface IHxFxSystem : IGraphicsService
	{
		string FxSystemName { get; }

		T GetHxFxSystemComponent<T>() where T : HxFxSystemComponent;

		IHxFxSystemAssetContentManager GetHxFxSystemAssetContentManager(System.Type assetType);

		HxFxAbstractRWBuffer GetHxFxRWBuffer(HxFxSystemBufferType bufferType);

		Camera GetUsedCamera(int rendererContextIndex);

		void LoadIFN();

		void Unload();

		void KillAllParticle();
	}
}
