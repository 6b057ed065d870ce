/*
 * Service manager that, while binding services, finds every *.assetbundle file in a folder
 * resolved through the framework path helper, opens each in turn through WWW, logs the names
 * listed by its embedded AssetBundleListing and unloads it, then registers itself as
 * IResourceManagementService. Its Load methods forward to Unity's Resources.Load.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;

namespace Cyrotor.Unity.Resources
{
	using Debug = UnityEngine.Debug;
	public class ResourceManager : Manager, IResourceManagementService
	{
		public string AssetBundlesFolder = "Public/AssetBundles";

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();

			// Registration waits for all bundles, so the service becomes visible only after the
			// scan has finished.
			yield return LoadAssetBundles();

			Services.AddService<IResourceManagementService>(this);
		}

		public UnityEngine.Object Load(string path)
		{
			return UnityEngine.Resources.Load(path);
		}

		public UnityEngine.Object Load(string path, Type type)
		{
			return UnityEngine.Resources.Load(path, type);
		}

		IEnumerator LoadAssetBundle(string url)
        {
			SetLastError(Error.Success, "Loading asset bundle from url '{0}'...", url);

			WWW www = new WWW(url);
			yield return www;

			AssetBundle bundle = www.assetBundle;
			// If the file is not a valid bundle, bundle is null and the file is skipped.
			if (bundle == null)
				yield break;
			// A bundle without this listing asset is unloaded without logging anything.
			AssetBundleListing listing = bundle.LoadAsset<AssetBundleListing>("#AssetBundleListing");
			if(listing != null)
            {
				foreach(var name in listing.Names)
                {
					UnityEngine.Debug.Log("-- " + name);
                }
            }

			// Unload(true) also destroys objects loaded from the bundle, including the listing
			// read above.
			www.assetBundle.Unload(true);
		}

		IEnumerator LoadAssetBundles()
		{
			string applicationPath = Cyrotor.Unity.Framework.Path.GetFullPath(this.AssetBundlesFolder);
			string[] files = null;
			// A missing or unreadable folder makes GetFiles throw; the empty catch leaves files
			// null so the scan ends quietly.
			try
			{
				files = System.IO.Directory.GetFiles(applicationPath, "*.assetbundle");
			}
			catch
            {
            }

            if (files == null)
                yield break;

            if (files.Length == 0)
                yield break;

			foreach(var file in files)
            {
				var url = "file://" + file.Replace('\\', '/');
				// The nested coroutine is stepped by hand, one Run per frame, until it finishes,
				// so bundles load strictly one after another.
				var coroutine = Coroutine.StartCoroutine(this.LoadAssetBundle(url), null);
				while (!coroutine.IsFinished)
				{
					coroutine.Run();
					yield return null;
				}
            }
		}
	}
} // namespace Cyrotor.Unity.Resources
