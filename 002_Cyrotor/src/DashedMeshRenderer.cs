/*
 * Draws a mesh filter's mesh as a dashed outline by turning it into an encoded mesh from the
 * encoded-mesh manager, then drawing one of the dash manager's shared dash meshes once per
 * material on each camera's pre-render hook. Awake looks up both managers, creates the encoded
 * mesh and registers the hook, and it must run before any enable logic. Setting Hidden, OnEnable
 * and OnDisable only add or remove the hook, so hiding keeps the encoded mesh and property block.
 * OnDestroy gives the pooled property block back and marks the component destroyed.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;
public class DashedMeshRenderer : Cyrotor.Unity.Framework.Behaviour
{
	private static readonly string GlowColorPropertyName = "_GlowColor";
	/// <summary>
	/// Set to -1 until first read; the getter then caches the shader ID so PropertyToID runs only
	/// once per process.
	/// </summary>
	private static int glowColorMaterialPropertyId = -1;
	[SerializeField]
	private Material material;
	[SerializeField]
	private Material[] materials;
	[SerializeField]
	private bool dontDrawDiagonalUV;
	private bool hidden;
	private bool destroyed;
	private bool onPreRenderHookRegistered;
	private DashRendererManager dashRendererManager;
	private EncodedMeshInTextureManager encodedMeshInTextureManager;
	private EncodedMeshInTextureManager.EncodedMesh encodedMesh;
	private MaterialPropertyBlock materialPropertyBlock;
	private MeshFilter meshFilter;
	private Transform myTransform;
	private ulong layerMask;
	private IPrimitiveMaskFilterService primitiveMaskFilterService;
	[SerializeField]
	[HideInInspector]
	private int layerIndex = 11;
	public static int GlowColorMaterialPropertyId
	{
		get
		{
			if (DashedMeshRenderer.glowColorMaterialPropertyId == -1)
			{
				DashedMeshRenderer.glowColorMaterialPropertyId = Shader.PropertyToID(DashedMeshRenderer.GlowColorPropertyName);
			}
			return DashedMeshRenderer.glowColorMaterialPropertyId;
		}
	}
	public int LayerIndex
	{
		get
		{
			return this.layerIndex;
		}
		set
		{
			this.layerIndex = value;
			this.layerMask = (ulong)PrimitiveLayer.IndexToMask((PrimitiveLayer.Index)this.layerIndex);
		}
	}
	public bool Hidden
	{
		get
		{
			return this.hidden;
		}
		set
		{
			// Only a real change calls OnDisable or OnEnable, so setting the same value twice does
			// not touch the hook.
			if (this.hidden != value)
			{
				this.hidden = value;
				if (this.hidden)
				{
					this.OnDisable();
				}
				else
				{
					this.OnEnable();
				}
			}
		}
	}
	public MaterialPropertyBlock MaterialPropertyBlock
	{
		get
		{
			// After OnDestroy the block has gone back to the pool; the assert catches reads after
			// that point.
			View.Assert(!this.destroyed);
			if (this.materialPropertyBlock == null)
			{
				this.materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();
			}
			return this.materialPropertyBlock;
		}
	}
	public bool DontDrawDiagonalUV
	{
		get
		{
			return this.dontDrawDiagonalUV;
		}
	}
	/// <summary>
	/// Awake has already registered the hook; the registered flag stops this call from adding the
	/// delegate twice.
	/// </summary>
	public void OnEnable()
	{
		if (!this.hidden)
		{
			if (this.encodedMesh == null)
			{
				this.InitEncodedMeshIFN();
			}
			this.primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>(0);
			this.myTransform = base.GetComponent<Transform>();
			this.RegisterPreRenderHookIFN();
		}
	}
	public void OnDisable()
	{
		this.UnregisterPreRenderHookIFN();
	}
	/// <summary>
	/// The hook is removed before the block is released, so no later pre-render can draw with a
	/// block the pool has taken back.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		this.UnregisterPreRenderHookIFN();
		if (this.materialPropertyBlock != null)
		{
			UnityGraphicObjectPool.Singleton.Release(this.materialPropertyBlock);
			this.materialPropertyBlock = null;
		}
		this.primitiveMaskFilterService = null;
		this.destroyed = true;
	}
	/// <summary>
	/// ExtractRendererService must run first, because InitEncodedMeshIFN reads the encoded-mesh
	/// manager it fills in.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.ExtractRendererService();
		this.meshFilter = base.transform.GetComponent<MeshFilter>();
		if (this.materialPropertyBlock == null)
		{
			this.materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();
		}
		this.InitEncodedMeshIFN();
		this.layerMask = (ulong)PrimitiveLayer.IndexToMask((PrimitiveLayer.Index)this.layerIndex);
		this.primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>(0);
		this.myTransform = base.GetComponent<Transform>();
		if (!this.hidden)
		{
			this.RegisterPreRenderHookIFN();
		}
	}
	private void InitEncodedMeshIFN()
	{
		// Nothing is encoded without a shared mesh and at least one material, and an existing
		// encoded mesh is kept.
		if (this.meshFilter != null && this.meshFilter.sharedMesh != null && (this.material != null || (this.materials != null && this.materials.Length > 0)) && this.encodedMesh == null)
		{
			this.encodedMesh = this.encodedMeshInTextureManager.GetOrCreateEncodedMesh(this.meshFilter.sharedMesh, this.dontDrawDiagonalUV);
		}
	}
	private void RegisterPreRenderHookIFN()
	{
		// With no dash manager the hook stays unregistered, and the flag stays false so a later
		// call can try again.
		if (!this.onPreRenderHookRegistered && this.dashRendererManager != null)
		{
			DashRendererManager manager = this.dashRendererManager;
			manager.OnPreRenderHook = (CameraPreRenderHookHandler.OnRenderHookDelegate)Delegate.Combine(manager.OnPreRenderHook, new CameraPreRenderHookHandler.OnRenderHookDelegate(this.OnPreRenderHook));
			this.onPreRenderHookRegistered = true;
		}
	}
	private void UnregisterPreRenderHookIFN()
	{
		if (this.onPreRenderHookRegistered)
		{
			DashRendererManager manager = this.dashRendererManager;
			// A new delegate for the same method and target equals the one added, so
			// Delegate.Remove finds and removes it.
			manager.OnPreRenderHook = (CameraPreRenderHookHandler.OnRenderHookDelegate)Delegate.Remove(manager.OnPreRenderHook, new CameraPreRenderHookHandler.OnRenderHookDelegate(this.OnPreRenderHook));
			this.onPreRenderHookRegistered = false;
		}
	}
	private void OnPreRenderHook(Camera camera)
	{
		// When a mask service exists and its current mask shares no bit with this layer's mask,
		// nothing is drawn for this camera.
		if (this.primitiveMaskFilterService != null && (this.primitiveMaskFilterService.GetCurrentPrimitiveMask() & this.layerMask) == 0UL)
		{
			return;
		}
		if (this.encodedMesh != null && (this.material != null || (this.materials != null && this.materials.Length > 0)))
		{
			this.encodedMeshInTextureManager.FillMaterialPropertyBlock(this.materialPropertyBlock, this.encodedMesh);
			// If the materials array has any entries it wins, and the single material is used only
			// when the array is null or empty.
			int materialCount = (this.materials != null) ? this.materials.Length : 0;
			if (materialCount > 0)
			{
				for (int i = 0; i < materialCount; i++)
				{
					// The same property block and dash mesh are drawn once per material for this
					// camera only, on layer 0 and submesh 0, with no shadow casting or receiving.
					UnityEngine.Graphics.DrawMesh(this.dashRendererManager.DashMeshes[this.encodedMesh.DashMeshIndex], this.myTransform.localToWorldMatrix, this.materials[i], 0, camera, 0, this.materialPropertyBlock, false, false);
				}
			}
			else
			{
				UnityEngine.Graphics.DrawMesh(this.dashRendererManager.DashMeshes[this.encodedMesh.DashMeshIndex], this.myTransform.localToWorldMatrix, this.material, 0, camera, 0, this.materialPropertyBlock, false, false);
			}
		}
	}
	private void ExtractRendererService()
	{
		this.dashRendererManager = Cyrotor.Unity.Framework.Services.GetService<DashRendererManager>();
		this.encodedMeshInTextureManager = Cyrotor.Unity.Framework.Services.GetService<EncodedMeshInTextureManager>();
	}
}
