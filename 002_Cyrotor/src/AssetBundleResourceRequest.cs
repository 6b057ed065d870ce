/*
 * Adapts an AssetBundle's LoadAssetAsync to the ResourceRequest shape. The load starts in the
 * constructor with the given path, and Asset and IsDone forward to Unity's request.
 */
using UnityEngine;

public class AssetBundleResourceRequest : ResourceRequest
{
    private AssetBundleRequest assetBundleRequest;

    public AssetBundleResourceRequest(string path, global::UnityEngine.AssetBundle assetBundle)
        : base(path)
    {
        // Asks for the asset as a plain UnityEngine.Object, so callers cast the result themselves.
        this.assetBundleRequest = assetBundle.LoadAssetAsync(path, typeof(Object));
    }

    public override Object Asset
    {
        get { return this.assetBundleRequest.asset; }
    }

    public override bool IsDone
    {
        get { return this.assetBundleRequest.isDone; }
    }
}
