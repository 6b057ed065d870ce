/*
 * Pools MaterialPropertyBlock and Mesh objects for reuse, keeping one free list of meshes per
 * PrimitiveLayer index. A released property block is cleared and can be taken again at once. A
 * released mesh first goes into an intake buffer, and it reaches its free list only after two
 * calls to Update. The constructor publishes the instance as Singleton. Unload destroys every
 * pooled and pending mesh and clears Singleton, and the create counters only count objects made
 * when a pool was empty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UnityGraphicObjectPool
{
	/// <summary>
	/// Holds the most recently constructed instance; it is null before any construction and after
	/// Unload.
	/// </summary>
	private static UnityGraphicObjectPool singleton = null;

	private List<MaterialPropertyBlock> materialPropertyBlockPoolContent;

	private Int32 materialPropertyBlockCreateCount;

	/// <summary>
	/// One LIFO list of free meshes per layer, sized by PrimitiveLayer.Count and indexed by the
	/// integer value of the layer.
	/// </summary>
	private List<Mesh>[] meshPoolContents;

	private Int32 meshCreateCount;

	/// <summary>
	/// Intake buffer for meshes released since the last Update; they are not yet cleared or
	/// reusable.
	/// </summary>
	private List<KeyValuePair<PrimitiveLayer.Index, Mesh>> releasedMeshdoubleBuffer0;

	/// <summary>
	/// Meshes released before the last Update; the next Update clears them and moves them into the
	/// pool.
	/// </summary>
	private List<KeyValuePair<PrimitiveLayer.Index, Mesh>> releasedMeshdoubleBuffer1;

	public UnityGraphicObjectPool()
	{
		UnityGraphicObjectPool.singleton = this;
		this.materialPropertyBlockPoolContent = new List<MaterialPropertyBlock>();
		this.meshPoolContents = new List<Mesh>[PrimitiveLayer.Count];
		for (Int32 i = 0; i < this.meshPoolContents.Length; i++)
		{
			this.meshPoolContents[i] = new List<Mesh>();
		}
		this.releasedMeshdoubleBuffer0 = new List<KeyValuePair<PrimitiveLayer.Index, Mesh>>();
		this.releasedMeshdoubleBuffer1 = new List<KeyValuePair<PrimitiveLayer.Index, Mesh>>();
	}

	public static UnityGraphicObjectPool Singleton
	{
		get
		{
			return UnityGraphicObjectPool.singleton;
		}
	}

	/// <summary>
	/// A mesh released in frame N is swapped into buffer1 by that frame's Update, then cleared and
	/// pooled by the next Update, so its data stays intact through one more Update after its
	/// release.
	/// </summary>
	public void Update()
	{
		for (Int32 i = 0; i < this.releasedMeshdoubleBuffer1.Count; i++)
		{
			KeyValuePair<PrimitiveLayer.Index, Mesh> keyValuePair = this.releasedMeshdoubleBuffer1[i];
			Int32 key = (Int32)keyValuePair.Key;
			keyValuePair.Value.Clear();
			this.meshPoolContents[key].Add(keyValuePair.Value);
		}
		// The emptied list becomes the new intake buffer, so the swap allocates nothing.
		this.releasedMeshdoubleBuffer1.Clear();
		List<KeyValuePair<PrimitiveLayer.Index, Mesh>> emptiedBuffer = this.releasedMeshdoubleBuffer1;
		this.releasedMeshdoubleBuffer1 = this.releasedMeshdoubleBuffer0;
		this.releasedMeshdoubleBuffer0 = emptiedBuffer;
	}

	public void Unload()
	{
		this.materialPropertyBlockPoolContent.Clear();
		this.materialPropertyBlockCreateCount = 0;
		for (Int32 i = 0; i < this.meshPoolContents.Length; i++)
		{
			for (Int32 j = 0; j < this.meshPoolContents[i].Count; j++)
			{
				// Pooled meshes are destroyed with allowDestroyingAssets set to true, while
				// pending meshes below use the default overload.
				UnityEngine.Object.DestroyImmediate(this.meshPoolContents[i][j], true);
			}
			this.meshPoolContents[i].Clear();
		}
		for (Int32 k = 0; k < this.releasedMeshdoubleBuffer0.Count; k++)
		{
			UnityEngine.Object.DestroyImmediate(this.releasedMeshdoubleBuffer0[k].Value);
		}
		this.releasedMeshdoubleBuffer0.Clear();
		for (Int32 l = 0; l < this.releasedMeshdoubleBuffer1.Count; l++)
		{
			UnityEngine.Object.DestroyImmediate(this.releasedMeshdoubleBuffer1[l].Value);
		}
		this.releasedMeshdoubleBuffer1.Clear();
		this.meshCreateCount = 0;
		// After this, GetOrCreateMesh on this instance would index a null array, so a new pool
		// must be constructed before meshes are requested again.
		this.meshPoolContents = null;
		UnityGraphicObjectPool.singleton = null;
	}

	/// <summary>
	/// Pops the last pooled block; only when the pool is empty does it allocate a new block and
	/// count the creation.
	/// </summary>
	public MaterialPropertyBlock GetOrCreateMaterialPropertyBlock()
	{
		if (this.materialPropertyBlockPoolContent.Count == 0)
		{
			this.materialPropertyBlockCreateCount++;
			return new MaterialPropertyBlock();
		}
		MaterialPropertyBlock pooledBlock = this.materialPropertyBlockPoolContent[this.materialPropertyBlockPoolContent.Count - 1];
		this.materialPropertyBlockPoolContent.RemoveAt(this.materialPropertyBlockPoolContent.Count - 1);
		return pooledBlock;
	}

	public void Release(MaterialPropertyBlock materialPropertyBlock)
	{
		// The block is cleared here, so a later GetOrCreateMaterialPropertyBlock returns it empty;
		// releasing the same block twice adds it to the pool twice.
		materialPropertyBlock.Clear();
		this.materialPropertyBlockPoolContent.Add(materialPropertyBlock);
	}

	/// <summary>
	/// poolUsage must map to 0..Count-1, and a new mesh is allocated and counted only when that
	/// layer's list is empty.
	/// </summary>
	public Mesh GetOrCreateMesh(PrimitiveLayer.Index poolUsage)
	{
		Int32 poolIndex= (Int32)poolUsage;
		if (this.meshPoolContents[poolIndex].Count == 0)
		{
			this.meshCreateCount++;
			return new Mesh();
		}
		Int32 index = this.meshPoolContents[poolIndex].Count - 1;
		Mesh pooledMesh = this.meshPoolContents[poolIndex][index];
		this.meshPoolContents[poolIndex].RemoveAt(index);
		return pooledMesh;
	}

	public void Release(Mesh mesh, PrimitiveLayer.Index poolUsage)
	{
		// The mesh is only queued, with its layer, so it keeps its contents until Update cycles it
		// into the pool.
		this.releasedMeshdoubleBuffer0.Add(new KeyValuePair<PrimitiveLayer.Index, Mesh>(poolUsage, mesh));
	}

	public void AddExternalMeshIFN(Mesh mesh)
	{
	}

	public void RemoveExternalMeshIFN(Mesh mesh)
	{
	}
}
