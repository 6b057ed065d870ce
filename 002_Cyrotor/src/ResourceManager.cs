/*
 * Loads asset bundles from StreamingAssets at startup and serves assets from them by a lower-cased
 * name without extension. When a name is in no bundle, it falls back to Unity's Resources.
 * BindServices loads each bundle in turn and indexes its assets in three dictionaries: name to
 * full bundle path, name to owning bundle, and folder to names. The same index answers async
 * requests through IAsyncResourceManagementService and synchronous GameObject requests through the
 * GameObjectAddIn hook. Awake stores the instance statically for the static LoadAsync helpers.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View.Mapping.AddIns;
using UnityEngine;
using Application = UnityEngine.Application;

public class ResourceManager : Manager, IAsyncResourceManagementService
{
    [SerializeField]
    private bool simulateInEditor;

    /// <summary>
    /// Only its length is used, to cut the root folder off asset paths; its text is never compared.
    /// </summary>
    [SerializeField]
    private string assetbundleRootFolder = "Assetbundle";

    /// <summary>
    /// Set in Awake; until then, the static helpers load from Resources or add nothing.
    /// </summary>
    private static IAsyncResourceManagementService asyncResourceManagementService = null;

    private Dictionary<string, AssetBundleManifest> assetBundleManifests = new Dictionary<string, AssetBundleManifest>();

    /// <summary>
    /// Keyed by asset name as built in RegisterAssetbundleNames; each value is the bundle holding
    /// that asset.
    /// </summary>
    private Dictionary<string, AssetBundleManifest> assetNames = new Dictionary<string, AssetBundleManifest>();

    // Dictionary mapping name to full path;
    private Dictionary<string, string> assetPaths = new Dictionary<string, string>();

    /// <summary>
    /// Folder keys come from Path.GetDirectoryName of the trimmed path; each value lists asset
    /// names in registration order.
    /// </summary>
    private Dictionary<string, List<string>> assetsByFolder = new Dictionary<string, List<string>>();

    private class AssetBundleManifest
    {
        /// <summary>
        /// Reads assetBundle from a finished request; BindServices waits for isDone before building
        /// this.
        /// </summary>
        public AssetBundleManifest(string path, AssetBundleCreateRequest assetBundleCreateRequest)
        {
            this.AssetBundle = assetBundleCreateRequest.assetBundle;
            this.AssetBundleName = System.IO.Path.GetFileName(path);
        }
        public AssetBundle AssetBundle { get; private set; }
        public string AssetBundleName { get; private set; }

        public Object Load(string assetPath)
        {
            // Synchronous load by the full lower-cased path stored in assetPaths.
            return this.AssetBundle.LoadAsset(assetPath);
        }

        public ResourceRequest LoadAsync(string assetPath)
        {
            return new AssetBundleResourceRequest(assetPath, this.AssetBundle);
        }
    }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        string streamingAssetsAssetBundlePath = System.IO.Path.Combine(Application.streamingAssetsPath, "AssetBundles");
        if (Directory.Exists(streamingAssetsAssetBundlePath))
        {
            // Only files directly in the folder are read; subfolders are not scanned.
            string[] filePaths = Directory.GetFiles(streamingAssetsAssetBundlePath);
            foreach (string filePath in filePaths)
            {
                if (filePath.EndsWith(".meta") || filePath.EndsWith(".manifest"))
                {
                    continue;
                }

                string assetbundleName = System.IO.Path.GetFileName(filePath);
                // Skips a file named exactly "Assetbundles"; the comparison is case-sensitive.
                if (assetbundleName == "Assetbundles")
                {
                    continue;
                }
                AssetBundleCreateRequest request = global::UnityEngine.AssetBundle.LoadFromFileAsync(filePath);
                request.allowSceneActivation = false;
                request.priority = 1;
                // Bundles load one at a time: the coroutine yields each frame until this bundle
                // finishes, and only then starts the next.
                while (!request.isDone)
                {
                    yield return null;
                }

                // A file that does not load as a bundle gives a null assetBundle and is skipped.
                if (request.assetBundle == null)
                {
                    continue;
                }

                AssetBundleManifest assetBundleManifest = new AssetBundleManifest(filePath, request);
                this.assetBundleManifests.Add(assetbundleName, assetBundleManifest);
                string[] assetNames = request.assetBundle.GetAllAssetNames();
                // An asset name already registered from another bundle makes Dictionary.Add throw,
                // which ends BindServices before the service is registered.
                this.RegisterAssetbundleNames(assetBundleManifest, assetNames);
            }
        }

        // From here, GameObjectAddIn asks this manager for GameObjects by path.
        GameObjectAddIn.Hook += this.GameObjectAddIn_Hook;

        Services.AddService<IAsyncResourceManagementService>(this);
    }

    /// <summary>
    /// Until Awake sets the instance, every request goes to Resources; after that, names not yet
    /// indexed also do.
    /// </summary>
    public static ResourceRequest LoadAsync(string path)
    {
        if (asyncResourceManagementService != null)
        {
            return asyncResourceManagementService.LoadAsync(path);
        }

        return new UnityEngineResourceRequest(path);
    }

    /// <summary>
    /// Without an instance, nothing is added to requests.
    /// </summary>
    public static void LoadAllAsyncFromBundlesOnly(string path, List<ResourceRequest> requests)
    {
        if (asyncResourceManagementService != null)
        {
            asyncResourceManagementService.LoadAllAsyncFromBundlesOnly(path, requests);
        }
    }

    ResourceRequest IAsyncResourceManagementService.LoadAsync(string path)
    {
        // Keys are stored lower-case, so lookups ignore case; the Resources fallback keeps the
        // caller's original casing.
        string pathLowCase = path.ToLowerInvariant();
        AssetBundleManifest assetBundleManifest = null;
        if (this.assetNames.TryGetValue(pathLowCase, out assetBundleManifest))
        {
            // assetPaths and assetNames are filled together, so this indexer finds the key.
            string fullPath = this.assetPaths[pathLowCase];
            return assetBundleManifest.LoadAsync(fullPath);
        }

        return new UnityEngineResourceRequest(path);
    }

    void IAsyncResourceManagementService.LoadAllAsyncFromBundlesOnly(string path, List<ResourceRequest> requests)
    {
        string pathLowCase = path.ToLowerInvariant();
        List<string> children;
        // Only names registered directly under this folder are loaded, each as its own request; an
        // unknown folder adds nothing.
        if (this.assetsByFolder.TryGetValue(pathLowCase, out children))
        {
            for (int i = 0; i < children.Count; i++)
            {
                string assetName = children[i];
                ResourceRequest request = (this as IAsyncResourceManagementService).LoadAsync(assetName);
                requests.Add(request);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Makes the static LoadAsync helpers route through this manager's index.
        asyncResourceManagementService = this; 
    }

    /// <summary>
    /// Returns true only when a bundle supplied the object. Instantiate yields a fresh
    /// clone; any other enabled policy hands back the bundle asset itself.
    /// </summary>
    private bool GameObjectAddIn_Hook(string path, ref GameObject gameObject)
    {
        // Under this policy, the hook declines every request.
        if (GameObjectAddIn.GlobalPolicy == GameObjectAddIn.Policy.OnlyGatherPathWithFallback)
        {
            return false;
        }

        Object asset = null;
        string pathLowCase = path.ToLowerInvariant();
        AssetBundleManifest assetBundleManifest = null;

        if (this.assetNames.TryGetValue(pathLowCase, out assetBundleManifest))
        {
            string fullPath = this.assetPaths[pathLowCase];
            if (assetBundleManifest != null)
            {
                asset = assetBundleManifest.Load(fullPath);
            }

            if (asset != null)
            {
                if (GameObjectAddIn.GlobalPolicy == GameObjectAddIn.Policy.Instantiate)
                {
                    gameObject = Instantiate(asset) as GameObject;
                }
                else
                {
                    // An asset that is not a GameObject gives null here, but the hook still
                    // returns true.
                    gameObject = asset as GameObject;
                }

                return true;
            }

            return false;
        }

        return false;
    }

    private void RegisterAssetbundleNames(AssetBundleManifest assetBundleManifest, string[] assetPaths)
    {
        for (int i = 0; i < assetPaths.Length; i++)
        {
            string assetPathLowCase = assetPaths[i].ToLowerInvariant();
            // Example: "Assets/Assetbundle/Units/Tank.prefab" becomes
            // "assetbundle/units/tank.prefab", then "/units/tank.prefab" after cutting 11
            // characters for the default root. That gives the name "/units/tank" and the folder
            // "/units".
            string assetPath = assetPathLowCase.Substring("assets/".Length);
            if(!string.IsNullOrEmpty(this.assetbundleRootFolder))
            {
                assetPath = assetPath.Substring(this.assetbundleRootFolder.Length);
            }

            string extension = System.IO.Path.GetExtension(assetPath);
            // Only the last extension is removed, so "a.b.png" gives the name "a.b".
            string assetName = assetPath.Substring(0, assetPath.Length - extension.Length);

            // The stored value is the full lower-cased path the bundle loads by.
            this.assetPaths.Add(assetName, assetPathLowCase);

            this.assetNames.Add(assetName, assetBundleManifest);


            string folder = System.IO.Path.GetDirectoryName(assetPath);
            // A folder's list is created on the first asset seen in it.
            if (!this.assetsByFolder.ContainsKey(folder))
            {
                this.assetsByFolder[folder] = new List<string>();
            }

            this.assetsByFolder[folder].Add(assetName);
        }
    }
}
