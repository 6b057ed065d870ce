/*
 * Pools GameObjects per prefab, keyed by the prefab's instance ID. Instantiate takes the first
 * pooled instance of that prefab, or creates a new one and records which prefab it came from.
 * Recycle reparents an instance under recyclingTfm and returns it to its prefab's list, and
 * destroys any object the manager never created. BindServices pre-fills the pools from
 * initContents, spreading the work over frames, and registers the service only when filling is
 * done. Recycle does not deactivate objects; Instantiate reactivates them.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPoolManager : Manager, IGameObjectPoolService, IService
{
	[Serializable]
	private struct InitPoolContent
	{
		public GameObject Prefab;

		public int Count;
	}

	[SerializeField]
	private Transform recyclingTfm;

	[SerializeField]
	private GameObjectPoolManager.InitPoolContent[] initContents;

	[SerializeField]
	private float maxFrameDuration = 0.1f;

	private Dictionary<int, List<GameObject>> goPoolByPfb = new Dictionary<int, List<GameObject>>();

	/// <summary>
	/// Maps each instance this manager created to the prefab it came from. Entries are only added.
	/// </summary>
	private Dictionary<int, int> goRecyclingPrefabs = new Dictionary<int, int>();

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		// Frame budget: with 0.1, once 0.1 real seconds pass the coroutine yields a frame and
		// starts a new budget. The check follows each instance, so every frame makes progress.
		float maxFrameTime = Time.realtimeSinceStartup + this.maxFrameDuration;
		int initContentIdx = 0;
		while (initContentIdx < this.initContents.Length)
		{
			GameObjectPoolManager.InitPoolContent initContent = this.initContents[initContentIdx];
			GameObject[] gos = new GameObject[initContent.Count];
			for (int instanceIdx = 0; instanceIdx < initContent.Count; instanceIdx++)
			{
				gos[instanceIdx] = this.Instantiate(initContent.Prefab, Vector3.zero, Quaternion.identity, this.recyclingTfm, false);
				if (Time.realtimeSinceStartup >= maxFrameTime)
				{
					yield return null;
					maxFrameTime = Time.realtimeSinceStartup + this.maxFrameDuration;
				}
			}
			// All instances of an entry are created before any is recycled. The pool is therefore
			// empty while creating, and each call makes a new instance instead of reusing one just
			// recycled.
			for (int goIdx = 0; goIdx < gos.Length; goIdx++)
			{
				GameObject go = gos[goIdx];
				this.Recycle(go);
				if (Time.realtimeSinceStartup >= maxFrameTime)
				{
					yield return null;
					maxFrameTime = Time.realtimeSinceStartup + this.maxFrameDuration;
				}
			}
			initContentIdx++;
		}
		Services.AddService<IGameObjectPoolService>(this);
		yield break;
	}

	/// <summary>
	/// New instances keep the position and rotation given to the Unity Instantiate call, while
	/// reused ones have them set here. Both get scale and, for UI objects, sizeDelta reset from the
	/// prefab. A null parent puts the object at the scene root.
	/// </summary>
	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parentTfm = null, bool logNewGO = true)
	{
		List<GameObject> goList = null;
		int prefabInstanceId = prefab.GetInstanceID();
		if (!this.goPoolByPfb.TryGetValue(prefabInstanceId, out goList))
		{
			goList = new List<GameObject>();
			this.goPoolByPfb.Add(prefabInstanceId, goList);
		}
		GameObject gameObject = null;
		bool isNewInstance = goList.Count == 0;
		if (isNewInstance)
		{
			gameObject = UnityEngine.Object.Instantiate(prefab, position, rotation);
		}
		else
		{
			int pooledGoIdx = 0;
			gameObject = goList[pooledGoIdx];
			goList.RemoveAt(pooledGoIdx);
		}
		Transform transform = gameObject.transform;
		if (!isNewInstance)
		{
			transform.position = position;
			transform.rotation = rotation;
		}
		gameObject.SetActive(true);
		Transform prefabTransform = prefab.transform;
		transform.localScale = prefabTransform.localScale;
		RectTransform rectTransform = transform as RectTransform;
		if (rectTransform != null)
		{
			RectTransform prefabRectTransform = prefabTransform as RectTransform;
			rectTransform.sizeDelta = prefabRectTransform.sizeDelta;
		}
		transform.SetParent(parentTfm);
		if (isNewInstance)
		{
			int newInstanceId = gameObject.GetInstanceID();
			// Only new instances are registered; reused ones are already mapped by the earlier
			// call that created them.
			this.goRecyclingPrefabs.Add(newInstanceId, prefabInstanceId);
		}
		return gameObject;
	}

	/// <summary>
	/// Looks up the object's prefab. Unknown objects are logged as errors and destroyed; otherwise
	/// the object is parented under recyclingTfm and appended to its prefab's list, which is
	/// created if missing.
	/// </summary>
	public void Recycle(GameObject poolGO)
	{
		int prefabInstanceId = 0;
		int iD = poolGO.GetInstanceID();
		if (!this.goRecyclingPrefabs.TryGetValue(iD, out prefabInstanceId))
		{
			Debug.LogErrorFormat("Unable to recycle {0}: no recycling prefab found! > destroying game object...", new object[]
			{
				poolGO.name
			});
			UnityEngine.Object.Destroy(poolGO);
			return;
		}
		Transform transform = poolGO.transform;
		transform.SetParent(this.recyclingTfm);
		List<GameObject> list = null;
		if (!this.goPoolByPfb.TryGetValue(prefabInstanceId, out list))
		{
			list = new List<GameObject>();
			this.goPoolByPfb.Add(prefabInstanceId, list);
		}
		list.Add(poolGO);
	}
}
