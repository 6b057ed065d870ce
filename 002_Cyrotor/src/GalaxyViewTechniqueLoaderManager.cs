/*
 * Loads a galaxy view technique as part of service binding. After the base Manager binds, the
 * prefab is instantiated under this object, ignited, checked for success and loaded, with Loaded
 * true only at the end. A failed ignite destroys the instance and throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GalaxyViewTechniqueLoaderManager : Manager, IService
{
	[SerializeField]
	private GameObject galaxyViewTechniquePrefab;

	private GameObject currentGalaxyViewTechniqueObject;
	private GalaxyViewTechnique currentGalaxyViewTechnique;
	private bool loaded;

	public bool Loaded { get { return this.loaded; } }

	public override IEnumerator BindServices()
	{
		// Base services are bound first, so the technique loads only after them.
		yield return base.BindServices();
		yield return this.ReloadCurrentGalaxyViewTechnique(this.galaxyViewTechniquePrefab);
		yield break;
	}

	private IEnumerator ReloadCurrentGalaxyViewTechnique(GameObject prefab)
	{
		int unityStartFrameIndex = Time.frameCount;

		if (prefab == null)
		{
			throw new ArgumentNullException("worldViewTechniquePrefab");
		}
		this.ReleaseCurrentWorldViewTechnique();
		this.currentGalaxyViewTechniqueObject = Instantiate<GameObject>(prefab);
		this.currentGalaxyViewTechniqueObject.transform.parent = this.gameObject.transform;
		// Ignite is called on this component without a null check, so the prefab must carry a
		// GalaxyViewTechnique.
		GalaxyViewTechnique technique = this.currentGalaxyViewTechniqueObject.GetComponent<GalaxyViewTechnique>();
		Diagnostics.Log("Initializing the render view technique...");
		yield return technique.Ignite();

		if (technique.HasBeenInitialized)
		{
			this.currentGalaxyViewTechnique = technique;
			Diagnostics.Log("Loading the render view technique...");
			yield return this.currentGalaxyViewTechnique.Load();
		}
		else
		{
			UnityEngine.Object.DestroyImmediate(this.currentGalaxyViewTechniqueObject);
			this.currentGalaxyViewTechniqueObject = null;
			throw new InvalidOperationException("The technique initialization has failed but no exception have been raised.");
		}

		Diagnostics.Log("Initializing GalaxyViewTechniqueLoaderComponent took {0} frames", new object[]{ Time.frameCount - unityStartFrameIndex });
		this.loaded = true;
		yield break;
	}

	private void ReleaseCurrentWorldViewTechnique()
	{
		if (this.currentGalaxyViewTechnique == null)
		{
			return;
		}

		Diagnostics.Log("Releasing the current world view technique...");
		// Loaded drops before teardown, which goes ancillaries, unload, release, then destroying
		// the technique's object.
		this.loaded = false;
		this.currentGalaxyViewTechnique.UnloadAncillaries();
		this.currentGalaxyViewTechnique.Unload();
		this.currentGalaxyViewTechnique.Release();
		UnityEngine.Object.DestroyImmediate(this.currentGalaxyViewTechnique.gameObject);
		this.currentGalaxyViewTechnique = null;
	}
}
