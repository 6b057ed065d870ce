/*
 * Spawns a galaxy view technique from a prefab when the object starts and tears it down on
 * destroy. The load runs as a coroutine. It releases any previous technique, instantiates the
 * prefab under this object, ignites its GalaxyViewTechnique and, on success, loads it. Loaded
 * turns true only at the end. An exception in the coroutine quits the application and is logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Time = UnityEngine.Time;

public class GalaxyViewTechniqueLoaderComponent : MonoBehaviour
{
	[SerializeField]
	GameObject galaxyViewTechniquePrefab;

	private GameObject currentGalaxyViewTechniqueObject;
	private GalaxyViewTechnique currentGalaxyViewTechnique;
	private bool loaded;

	public bool Loaded { get { return loaded; } }

	public void Start()
	{
		UnityCoroutine.StartCoroutine(this, this.ReloadCurrentGalaxyViewTechnique(), new System.EventHandler<CoroutineExceptionEventArgs>(this.ReloadCurrentGalaxyViewTechnique_CoroutineExceptionCallback));
		// Read just after the coroutine starts, so it is true here only if the whole load finished
		// within that call.
		if (!this.loaded)
		{
			Diagnostics.Log("Loading the {0} technique is not instant", new object[]{ this.GetType() } );
		}
	}

	private void OnDestroy()
	{
		this.ReleaseCurrentWorldViewTechnique();
	}

	private void ReloadCurrentGalaxyViewTechnique_CoroutineExceptionCallback(object sender, CoroutineExceptionEventArgs e)
	{
		Cyrotor.Unity.Framework.Application.Quit();
		Diagnostics.LogError("An exception has been raised while initializing the GalaxyViewTechniqueLoaderComponent.");
		Diagnostics.LogException(e.Exception);
	}

	private IEnumerator ReloadCurrentGalaxyViewTechnique()
	{
		int unityStartFrameIndex = Time.frameCount;
		GameObject prefab = this.galaxyViewTechniquePrefab;
		if (prefab == null)
		{
			throw new ArgumentNullException("worldViewTechniquePrefab");
		}
		this.ReleaseCurrentWorldViewTechnique();
		this.currentGalaxyViewTechniqueObject = Instantiate<GameObject>(prefab);
		this.currentGalaxyViewTechniqueObject.transform.parent = this.gameObject.transform;
		GalaxyViewTechnique technique = this.currentGalaxyViewTechniqueObject.GetComponent<GalaxyViewTechnique>();
		Diagnostics.Log("Initializing GalaxyViewTechniqueLoaderComponent technique...");
		// A prefab without a GalaxyViewTechnique skips ignite and load but still ends with loaded
		// set to true.
		if (technique != null)
		{
			yield return technique.Ignite();
			// Ignite can return without throwing yet leave the technique uninitialized; that case
			// destroys the instance and throws.
			if (technique.HasBeenInitialized)
			{
				this.currentGalaxyViewTechnique = technique;
				Diagnostics.Log("Loading the {0} technique...", new object[] { this.GetType() });
				int loadFrameIndex = UnityEngine.Time.frameCount;
				yield return this.currentGalaxyViewTechnique.Load();
				// The frame count is logged only when Load spanned more than one frame.
				if (UnityEngine.Time.frameCount > loadFrameIndex)
				{
					Diagnostics.Log("Loading the {0} technique took {1} frames", new object[] { GetType(), UnityEngine.Time.frameCount - loadFrameIndex } );
				}
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(this.currentGalaxyViewTechniqueObject);
				this.currentGalaxyViewTechniqueObject = null;
				throw new InvalidOperationException("The technique initialization has failed but no exception have been raised.");
			}
		}
		Diagnostics.Log("Initializing GalaxyViewTechniqueLoaderComponent took {0} frames", new object[]{ Time.frameCount - unityStartFrameIndex });
		this.loaded = true;
		yield break;
	}

	private void ReleaseCurrentWorldViewTechnique()
	{
		// Teardown runs only if a successful ignite stored a technique; it calls
		// UnloadAncillaries, Unload and Release in that order before destroying the object.
		if (this.currentGalaxyViewTechnique == null)
		{
			return;
		}
		this.loaded = false;
		if (this.currentGalaxyViewTechnique != null)
		{
			Diagnostics.Log("Releasing the current world view technique...");
			this.currentGalaxyViewTechnique.UnloadAncillaries();
			this.currentGalaxyViewTechnique.Unload();
			this.currentGalaxyViewTechnique.Release();
		}
		UnityEngine.Object.DestroyImmediate(this.currentGalaxyViewTechniqueObject);
		this.currentGalaxyViewTechnique = null;
	}
}
