/*
 * Builds a fixed set of dash meshes at load and registers itself as a service, so other code can
 * read the meshes and attach per-camera drawing through OnPreRenderHook. Load subscribes to the
 * galaxy-scene camera pre-cull hook. Each pre-cull first runs a debug draw and then calls
 * OnPreRenderHook. Mesh n holds 2^n dashes, and each dash is three stacked quads with its dash
 * index encoded in the vertex colour. The meshes and the property block come from
 * UnityGraphicObjectPool and are returned to it in Unload.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Video;
using System.Collections;

public class DashRendererManager : GalaxyViewTechniqueAncillary, IService
{
	/// <summary>
	/// Not serialized, so it resets with each instance. A value k from 1 to 13 draws mesh k - 1
	/// with debugMaterial on every cull, and 0 turns this off.
	/// </summary>
	[System.NonSerialized]
	public int TestUnitaire;

	/// <summary>
	/// Side length of the cube used as each mesh's bounds.
	/// </summary>
	[SerializeField]
	private float dashMeshBoundingBoxSize = 2;

	[SerializeField]
	private Material debugMaterial;

	[SerializeField]
	private bool verbose;
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<DashRendererManager>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<DashRendererManager>();
	}

	/// <summary>
	/// Not an iterator, so the setup runs at once. The base Load enumerator is returned and runs
	/// only when the caller iterates it.
	/// </summary>
	public override IEnumerator Load()
	{
		CameraPreRenderHookHandler cameraPreRenderHookHandler = global::Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)RendererContextIndex.GalaxyScene);
		if (cameraPreRenderHookHandler != null)
		{
			cameraPreRenderHookHandler.OnPreCullHook += OnPreCullHook;
			cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
		}
		InitUnityMeshes();

		loaded = true;

		LoadDebug();

		return base.Load();
	}

	/// <summary>
	/// Each mesh goes back to the pool under the Dash layer. The property block is released inside
	/// the same check, so only when the meshes exist.
	/// </summary>
	public override void Unload()
	{
		UnloadDebug();

		loaded = false;

		base.Unload();

		if (dashMeshes != null)
		{
			for (int dashMeshIndex = 0; dashMeshIndex < dashMeshes.Length; dashMeshIndex++)
			{
				UnityGraphicObjectPool.Singleton.Release(dashMeshes[dashMeshIndex], PrimitiveLayer.Index.Dash);
				dashMeshes[dashMeshIndex] = null;
			}
			dashMeshes = null;
			UnityGraphicObjectPool.Singleton.Release(materialPropertyBlock);
			materialPropertyBlock = null;
		}

		// Remove listeners
		if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= OnPreCullHook;
		}
		cameraPreRenderHookHandlerWhereHookIsRegistered = null;
	}

	/// <summary>
	/// The debug draw runs before the external hook for each camera.
	/// </summary>
	protected void OnPreCullHook(Camera camera)
	{
		OnPreCullDebug(camera);

		if (OnPreRenderHook != null)
		{
			OnPreRenderHook(camera);
		}
		
	}

	/// <summary>
	/// A single delegate set by other code. Despite its name, it is invoked from the pre-cull hook.
	/// </summary>
	public CameraPreRenderHookHandler.OnRenderHookDelegate OnPreRenderHook { get; set; }

	private void InitUnityMeshes()
	{
		materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();
		// Mesh n holds 1 << n dashes, so the largest holds 4096 dashes and 32768 vertices, under
		// the 65535-vertex limit of 16-bit index buffers.
		dashMeshes = new Mesh[13];
		for (int meshIndex = 0; meshIndex < dashMeshes.Length; meshIndex++)
		{
			dashMeshes[meshIndex] = CreateUnityMeshes(1 << meshIndex);
		}
	}

	private Mesh CreateUnityMeshes(int dashCount)
	{
		if (verbose)
			View.Log("DashRendererManager.Creating Mesh {0}", dashCount);
		Mesh mesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayer.Index.Dash);

		// Each dash has 8 vertices and 18 indices, forming three quads of two triangles each.
		int verticesCount = dashCount * 8;
		int indicesCount = dashCount * 6 * 3;

		Vector3[] vertices = new Vector3[verticesCount];
		Vector2[] uv = new Vector2[verticesCount];
		Color32[] vertexColors = new Color32[verticesCount];
		int[] indices = new int[indicesCount];

		// The dash index is split into bytes: the low byte goes to red and the next byte to green.
		// For example, index 300 gives red 44 and green 1.
		int lowMask = 0x000000FF;
		int hightMask = 0x0000FF00;

		for (int dashIndex = 0; dashIndex < dashCount; dashIndex++)
		{
			int vertexIndex = dashIndex * 8;
			int indexIndex = dashIndex * 3 * 6;
			int index = dashIndex;
			Color32 color = new Color32((byte)(index & lowMask), (byte)((index & hightMask) >> 8), 0, 0);

			// Vertices 0–1 lie at y = -0.5 and vertices 6–7 at y = 0.5. Vertices 2–5 all sit at y
			// = 0, with v of 0 for 2–3 and 1 for 4–5, so the middle quad has no height in the mesh
			// and only its uv spans 0 to 1.
			vertices[vertexIndex + 0] = new Vector3(-0.5f, -0.5f, 0);
			vertices[vertexIndex + 1] = new Vector3(0.5f, -0.5f, 0);
			uv[vertexIndex + 0] = new Vector2(0, 0);
			uv[vertexIndex + 1] = new Vector2(1, 0);

			vertices[vertexIndex + 2] = new Vector3(-0.5f, 0, 0);
			vertices[vertexIndex + 3] = new Vector3(0.5f, 0, 0);
			uv[vertexIndex + 2] = new Vector2(0, 0);
			uv[vertexIndex + 3] = new Vector2(1, 0);

			vertices[vertexIndex + 4] = new Vector3(-0.5f, 0, 0);
			vertices[vertexIndex + 5] = new Vector3(0.5f, 0, 0);
			uv[vertexIndex + 4] = new Vector2(0, 1);
			uv[vertexIndex + 5] = new Vector2(1, 1);

			vertices[vertexIndex + 6] = new Vector3(-0.5f, 0.5f, 0);
			vertices[vertexIndex + 7] = new Vector3(0.5f, 0.5f, 0);
			uv[vertexIndex + 6] = new Vector2(0, 1);
			uv[vertexIndex + 7] = new Vector2(1, 1);

			for (int vertexColorIndex = 0; vertexColorIndex < 8; vertexColorIndex++)
			{
				vertexColors[vertexIndex + vertexColorIndex] = color;
			}

			// Quad t uses vertices 2t to 2t + 3. For dash 0, quad 1 gives triangles (2,3,5) and
			// (2,5,4).
			for (int triangleIndex = 0; triangleIndex < 3; triangleIndex++)
			{
				int triangleStartIndex = indexIndex + (triangleIndex * 6);
				int quadStartVertexIndex = vertexIndex + (triangleIndex * 2);
				indices[triangleStartIndex + 0] = quadStartVertexIndex + 0;
				indices[triangleStartIndex + 1] = quadStartVertexIndex + 1;
				indices[triangleStartIndex + 2] = quadStartVertexIndex + 3;

				indices[triangleStartIndex + 3] = quadStartVertexIndex + 0;
				indices[triangleStartIndex + 4] = quadStartVertexIndex + 3;
				indices[triangleStartIndex + 5] = quadStartVertexIndex + 2;
			}
		}

		mesh.vertices = vertices;
		mesh.colors32 = vertexColors;
		mesh.uv = uv;
		mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * dashMeshBoundingBoxSize);

		return mesh;
	}

	private void LoadDebug()
	{

	}

	private void UnloadDebug()
	{

	}

	/// <summary>
	/// For example, TestUnitaire 3 draws the 4-dash mesh at the origin in layer 0, without casting
	/// or receiving shadows.
	/// </summary>
	private void OnPreCullDebug(Camera camera)
	{
		if (TestUnitaire > 0)
		{
			if ((TestUnitaire >= 1) && (TestUnitaire <= dashMeshes.Length))
			{
				Graphics.DrawMesh(dashMeshes[TestUnitaire - 1], Matrix4x4.identity, debugMaterial, 0, camera, 0, materialPropertyBlock, false, false);
			}
		}
	}

	private bool loaded;

	private IVideoStateService videoStateService;
	//Used to remove listeners when unloading.
	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

	private Mesh[] dashMeshes;
	private MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// Null before Load and after Unload. Index n holds 2^n dashes.
	/// </summary>
	public Mesh[] DashMeshes
	{
		get
		{
			return dashMeshes;
		}
	}

	public bool Loaded
	{
		get
		{
			return loaded;
		}
	}
}
