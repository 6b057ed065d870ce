namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// A system component that gives the assets of one type (textures, meshes, sounds) their index
	/// in a layer of its content.
	/// </summary>
	public interface IHxFxSystemAssetContentManager
	{
		Type GetAssetType();

		int GetAssetIndex(UnityEngine.Object asset, int layerIndex);

		int GetAssetIndex(string assetName, int layerIndex);

		string GetAssetLayerName(int layerIndex);
	}
}
