/*
 * Draws straight lines, each with two end positions, a width, two colours and a highlight factor,
 * from a per-camera pre-cull callback through Graphics.DrawMesh, and picks the line nearest the
 * mouse. Lines come from a pool through CreateLine and ReleaseLine. They are drawn only while held
 * in the visible list through ShowLine and HideLine. With instancing on, each frame's visible
 * lines are packed per material into GPU buffers and drawn in chunks of a mesh holding many line
 * copies; otherwise each line is drawn on its own, its data set on a property block. Load must run
 * before any drawing, since it builds the meshes, the property block and the per-material buffers
 * that the hook uses.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using UnityEngine.Rendering;
using Diagnostics = Cyrotor.Diagnostics;

public class LineRendererManager : GalaxyViewTechniqueAncillary, ILineRendererService
{
	private static readonly string WidthMaterialPropertyName = "_Width";

	private static readonly string Position0MaterialPropertyName = "_Position0";

	private static readonly string Position1MaterialPropertyName = "_Position1";

	private static readonly string Color0MaterialPropertyName = "_Color0";

	private static readonly string Color1MaterialPropertyName = "_Color1";

	private static readonly string HighlightLerpFactorMaterialPropertyName = "_HighlightLerpFactor";

	private static readonly string GPULineDataMaterialPropertyName = "_GPULineData";

	private static readonly string GPULineDataCountMaterialPropertyName = "_GPULineCount";

	private static readonly string GPULineDataOffsetMaterialPropertyName = "_GPULineOffset";

	/// <summary>
	/// Assigned as the whole keyword list of each per-material copy, so any other keyword on the
	/// source material is dropped from the copy.
	/// </summary>
	public static readonly string[] InstancingShaderKeyWord = new string[1] { "INSTANCING_RENDERER" };

	/// <summary>
	/// Property IDs are static and shared by every instance; -1 means not yet resolved, and Load
	/// fills them on the first load only. The buffer property is passed by name and has no ID here.
	/// </summary>
	private static int widthMaterialPropertyId = -1;

	private static int position0MaterialPropertyId = -1;

	private static int position1MaterialPropertyId = -1;

	private static int color0MaterialPropertyId = -1;

	private static int color1MaterialPropertyId = -1;

	private static int highlightLerpFactorMaterialPropertyId = -1;

	private static int gpuLineDataCountMaterialPropertyId = -1;

	private static int gpuLineDataOffsetMaterialPropertyId = -1;

	/// <summary>
	/// Indexed by a line's MaterialType; a type at or beyond this length is skipped when drawing.
	/// </summary>
	[SerializeField]
	private Material[] materials;

	[SerializeField]
	private RendererContextIndex rendererContextIndex;

	/// <summary>
	/// Pick threshold passed to UpdatePickedLineToRender; a line's pick distance must be strictly
	/// below it.
	/// </summary>
	[SerializeField]
	private float pickRadiusInPixel = 10f;

	/// <summary>
	/// Number of line copies baked into the instancing mesh, and so the most lines one instanced
	/// draw can cover; e.g. 150 lines at 64 take three draws.
	/// </summary>
	[SerializeField]
	private int lineInstancePerDrawCall = 64;

	private Mesh lineMesh;

	private Mesh instancingLineMesh;

	private MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// Kept so that Unload unsubscribes from the same handler it subscribed to.
	/// </summary>
	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

	/// <summary>
	/// Looked up again on each hook call until found; cleared on Unload.
	/// </summary>
	private IPrimitiveMaskFilterService primitiveMaskFilterService;

	/// <summary>
	/// Visible lines; each line's InternalIndex is its position here, kept in step by ShowLine and
	/// HideLine.
	/// </summary>
	private List<LineToRender> lineToRenders = new List<LineToRender>();

	/// <summary>
	/// Pool of released lines, reused last-in first-out by CreateLine.
	/// </summary>
	private List<LineToRender> unusedLineToRenders = new List<LineToRender>();

	/// <summary>
	/// One entry per material, index-aligned with materials.
	/// </summary>
	private PerMaterialData[] perMaterialDatas;
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ILineRendererService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<ILineRendererService>();
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		// Subscribes only if a handler exists for this renderer context right now; there is no
		// retry, so without one this manager never draws.
		CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)rendererContextIndex);
		if (cameraPreRenderHookHandler != null)
		{
			cameraPreRenderHookHandler.OnPreCullHook += OnPreCullHook;
			cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
		}
		// The width ID stands as the guard for the whole set; since all IDs are static, later
		// instances skip this block.
		if (widthMaterialPropertyId == -1)
		{
			position0MaterialPropertyId = Shader.PropertyToID(Position0MaterialPropertyName);
			position1MaterialPropertyId = Shader.PropertyToID(Position1MaterialPropertyName);
			color0MaterialPropertyId = Shader.PropertyToID(Color0MaterialPropertyName);
			color1MaterialPropertyId = Shader.PropertyToID(Color1MaterialPropertyName);
			widthMaterialPropertyId = Shader.PropertyToID(WidthMaterialPropertyName);
			highlightLerpFactorMaterialPropertyId = Shader.PropertyToID(HighlightLerpFactorMaterialPropertyName);
			gpuLineDataCountMaterialPropertyId = Shader.PropertyToID(GPULineDataCountMaterialPropertyName);
			gpuLineDataOffsetMaterialPropertyId = Shader.PropertyToID(GPULineDataOffsetMaterialPropertyName);
		}
		lineMesh = InitUnityMesh("LineMesh", 1);
		// The instancing mesh holds lineInstancePerDrawCall copies of the strip, and its name
		// includes that count.
		instancingLineMesh = InitUnityMesh($"LineMeshInstancing {lineInstancePerDrawCall}", lineInstancePerDrawCall);
		materialPropertyBlock = new MaterialPropertyBlock();
		// Each material starts with a 256-entry line buffer, doubled by the hook when a frame
		// needs more.
		CreatePerMaterialData(materials.Length, 256);
	}

	public override void Unload()
	{
		base.Unload();
		if (lineMesh != null)
		{
			UnityEngine.Object.DestroyImmediate(lineMesh);
			lineMesh = null;
		}
		if (instancingLineMesh != null)
		{
			UnityEngine.Object.DestroyImmediate(instancingLineMesh);
			instancingLineMesh = null;
		}
		materialPropertyBlock = null;
		if (perMaterialDatas != null)
		{
			for (int i = 0; i < perMaterialDatas.Length; i++)
			{
				perMaterialDatas[i].Unload();
			}
			perMaterialDatas = null;
		}
		primitiveMaskFilterService = null;
		// Unsubscribes so the hook no longer runs against the released meshes and buffers.
		if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= OnPreCullHook;
			cameraPreRenderHookHandlerWhereHookIsRegistered = null;
		}
	}

	/// <summary>
	/// Linear search by equality against the configured list; returns -1 when absent. The index is
	/// the materialType value CreateLine expects.
	/// </summary>
	public int GetMaterialIndex(Material material)
	{
		int i = materials.Length;
		for (int j = 0; j < i; j++)
		{
			if (material == materials[j])
			{
				return j;
			}
		}
		return -1;
	}

	public LineToRender GetCurrentPickedLineToRender(Camera unityCamera, Vector3 mousePosition, NodePosition originPosition, NodePosition destinationPosition)
	{
		return UpdatePickedLineToRender(unityCamera, mousePosition, pickRadiusInPixel, originPosition, destinationPosition);
	}

	/// <summary>
	/// Pooled lines are re-initialised instead of reallocated; the returned line is not drawn until
	/// passed to ShowLine.
	/// </summary>
	public LineToRender CreateLine(Vector3 position0, Vector3 position1, float width, Color32 color0, Color32 color1, int materialType)
	{
		if (unusedLineToRenders.Count > 0)
		{
			LineToRender lineToRender = unusedLineToRenders[unusedLineToRenders.Count - 1];
			unusedLineToRenders.RemoveAt(unusedLineToRenders.Count - 1);
			lineToRender.Init(position0, position1, width, color0, color1, materialType);
			return lineToRender;
		}
		return new LineToRender(position0, position1, width, color0, color1, materialType);
	}

	/// <summary>
	/// Clears the pick validator so a reused line does not carry it over, and hides the line so it
	/// leaves the visible list before it enters the pool.
	/// </summary>
	public void ReleaseLine(LineToRender lineToRender)
	{
		lineToRender.LineToRenderPickUtility = null;
		if (lineToRender.Visible)
		{
			HideLine(lineToRender);
		}
		unusedLineToRenders.Add(lineToRender);
	}

	/// <summary>
	/// Appends and records the slot so that HideLine can remove the line in constant time.
	/// </summary>
	public void ShowLine(LineToRender lineToRender)
	{
		lineToRenders.Add(lineToRender);
		lineToRender.InternalIndex = lineToRenders.Count - 1;
	}

	/// <summary>
	/// Swap-remove: the last visible line moves into the hidden line's slot. E.g. [A,B,C] hiding A
	/// gives [C,B] with C.InternalIndex 0; hiding the last line overwrites its own slot and drops
	/// the tail. The line must currently be shown, as its InternalIndex indexes the list.
	/// </summary>
	public void HideLine(LineToRender lineToRender)
	{
		int internalIndex = lineToRender.InternalIndex;
		lineToRenders[internalIndex] = lineToRenders[lineToRenders.Count - 1];
		lineToRenders[internalIndex].InternalIndex = internalIndex;
		lineToRenders.RemoveAt(lineToRenders.Count - 1);
		lineToRender.InternalIndex = -1;
	}

	/// <summary>
	/// Frees the per-material GPU resources also when the object is destroyed without Unload.
	/// </summary>
	protected override void OnDestroy()
	{
		if (perMaterialDatas != null)
		{
			for (int i = 0; i < perMaterialDatas.Length; i++)
			{
				perMaterialDatas[i].Unload();
			}
			perMaterialDatas = null;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Pre-cull hook: queues this frame's line draws for the given camera. Lines are drawn only
	/// while bit 0x10 of the preference mask remains set after the filter service's mask, when
	/// there is one, is applied.
	/// </summary>
	protected void OnPreCullHook(Camera camera)
	{
		ulong layerMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
		if (primitiveMaskFilterService == null)
		{
			primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>((int)rendererContextIndex);
		}
		if (primitiveMaskFilterService != null)
		{
			layerMask &= primitiveMaskFilterService.GetCurrentPrimitiveMask();
		}
		if ((layerMask & 0x10) == 0L)
		{
			return;
		}
		Camera drawCamera = camera;
		int drawLayer = -1;
		// Draws on the lowest layer the camera renders; e.g. a culling mask of 0b1100 gives layer
		// 2. A zero mask leaves -1 and aborts with an error.
		for (int i = 0; i < 32; i++)
		{
			if ((1 << i & camera.cullingMask) != 0)
			{
				drawLayer = i;
				break;
			}
		}
		if (drawLayer == -1)
		{
			Diagnostics.LogError("[LineRendererManager] Invalid camera used. This camera culling mask is null. RendererContext = {0}", rendererContextIndex);
			return;
		}
		// A null camera makes Graphics.DrawMesh draw in all cameras instead of only this one.
		if (GameManager.Preferences.GameGraphicSettings.ShowInstancingMeshInScene)
		{
			drawCamera = null;
		}
		bool useInstancingForLine = GameManager.Preferences.GameGraphicSettings.UseInstancingForLine;
		if (useInstancingForLine)
		{
			// Instancing path: each visible line is copied into the CPU array of its material's
			// buffer at the next free slot, tracked by Count.
			GPULineData gPULineData = default(GPULineData);
			int count = lineToRenders.Count;
			for (int j = 0; j < count; j++)
			{
				LineToRender lineToRender = lineToRenders[j];
				gPULineData.Position0 = lineToRender.Position0;
				gPULineData.Width = lineToRender.Width;
				gPULineData.Position1 = lineToRender.Position1;
				gPULineData.Color0 = lineToRender.Color0;
				gPULineData.Color1 = lineToRender.Color1;
				gPULineData.LastHighlightLerpFactor = lineToRender.LastHighlightLerpFactor;
				gPULineData.Position0 = lineToRender.Position0;
				gPULineData.Data = lineToRender.Data;
				int materialType = lineToRender.MaterialType;
				if (materialType >= perMaterialDatas.Length)
				{
					continue;
				}
				int slot = perMaterialDatas[materialType].Count;
				// A full buffer doubles before the write, e.g. 256 entries become 512 with the
				// first 256 copied across.
				if (perMaterialDatas[materialType].Length <= slot)
				{
					perMaterialDatas[materialType].Grow(perMaterialDatas[materialType].Length * 2);
				}
				perMaterialDatas[materialType].ComputeBufferData[slot] = gPULineData;
				perMaterialDatas[materialType].Count = slot + 1;
			}
			int materialCount = perMaterialDatas.Length;
			for (int k = 0; k < materialCount; k++)
			{
				// Every material's buffer is applied and bound even with no lines this frame; the
				// draw loop then does nothing.
				perMaterialDatas[k].ComputeBuffer.Apply();
				perMaterialDatas[k].ComputeBuffer.AddToMaterial(GPULineDataMaterialPropertyName, perMaterialDatas[k].MaterialCopy);
				int lineCount = perMaterialDatas[k].Count;
				int drawOffset = 0;
				// The mesh is placed at twice the near clip distance in front of the camera; the
				// line endpoints are not in this matrix, only in the bound buffer data.
				Vector3 position = camera.transform.position + camera.transform.forward * camera.nearClipPlane * 2f;
				Matrix4x4 matrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
				// Draws in chunks of at most lineInstancePerDrawCall, passing each chunk's count
				// and start offset into the buffer; e.g. 150 lines at 64 give (64, 0), (64, 64),
				// (22, 128).
				while (drawOffset < lineCount)
				{
					int remaining = lineCount - drawOffset;
					int drawCount = ((lineInstancePerDrawCall < remaining) ? lineInstancePerDrawCall : remaining);
					materialPropertyBlock.SetFloat(gpuLineDataCountMaterialPropertyId, drawCount);
					materialPropertyBlock.SetFloat(gpuLineDataOffsetMaterialPropertyId, drawOffset);
					Graphics.DrawMesh(instancingLineMesh, matrix, perMaterialDatas[k].MaterialCopy, drawLayer, drawCamera, 0, materialPropertyBlock);
					drawOffset += drawCount;
				}
				// Reset so the next frame refills from slot 0; the buffer keeps its grown size.
				perMaterialDatas[k].Count = 0;
			}
			return;
		}
		// Non-instancing path: one draw of the single-copy mesh per visible line, with its values
		// set on the shared property block just before each call.
		Vector3 drawPosition = camera.transform.position + camera.transform.forward * camera.nearClipPlane * 2f;
		Matrix4x4 drawMatrix = Matrix4x4.TRS(drawPosition, Quaternion.identity, Vector3.one);
		int renderCount = lineToRenders.Count;
		for (int l = 0; l < renderCount; l++)
		{
			LineToRender drawnLine = lineToRenders[l];
			materialPropertyBlock.SetVector(position0MaterialPropertyId, drawnLine.Position0);
			materialPropertyBlock.SetVector(position1MaterialPropertyId, drawnLine.Position1);
			materialPropertyBlock.SetFloat(widthMaterialPropertyId, drawnLine.Width);
			materialPropertyBlock.SetColor(color0MaterialPropertyId, drawnLine.Color0);
			materialPropertyBlock.SetColor(color1MaterialPropertyId, drawnLine.Color1);
			materialPropertyBlock.SetFloat(highlightLerpFactorMaterialPropertyId, drawnLine.LastHighlightLerpFactor);
			if (drawnLine.MaterialType < materials.Length)
			{
				Graphics.DrawMesh(lineMesh, drawMatrix, materials[drawnLine.MaterialType], drawLayer, drawCamera, 0, materialPropertyBlock);
			}
		}
	}

	/// <summary>
	/// Finds the visible line with the smallest non-negative pick distance strictly below
	/// pixelProportion; ties keep the earlier entry, and a negative distance excludes a line.
	/// </summary>
	private LineToRender UpdatePickedLineToRender(Camera camera, Vector3 mousePosition, float pixelProportion, NodePosition originPosition, NodePosition destinationPosition)
	{
		float nearestDistance = pixelProportion;
		int nearestIndex = -1;
		for (int i = 0; i < lineToRenders.Count; i++)
		{
			LineToRender lineToRender = lineToRenders[i];
			if (!lineToRender.Visible)
			{
				continue;
			}
			float distance = lineToRender.DistanceToPickPoint(camera, mousePosition);
			if (distance >= 0f && distance < nearestDistance)
			{
				nearestIndex = i;
				nearestDistance = distance;
			}
		}
		LineToRender pickedLine = ((nearestIndex >= 0) ? lineToRenders[nearestIndex] : null);
		// The nearest-point factor is stored on the line before validation, so it feeds the
		// highlight value drawn next even when the pick is then rejected.
		if (pickedLine != null)
		{
			bool onLine = true;
			float nearestPointLerpFactor = pickedLine.GetNearestPointLerpFactor(camera, mousePosition, out onLine);
			pickedLine.LastHighlightLerpFactor = nearestPointLerpFactor;
			// The validator gets the factor times the line length, e.g. 0.3 on a 10-unit line
			// gives 3. A line without a validator is accepted; a failed validation returns null.
			float length = (pickedLine.Position0 - pickedLine.Position1).magnitude;
			if (pickedLine.LineToRenderPickUtility != null && !pickedLine.LineToRenderPickUtility.ValidatePick(pickedLine, nearestPointLerpFactor * length, length, originPosition, destinationPosition))
			{
				pickedLine = null;
			}
		}
		return pickedLine;
	}

	/// <summary>
	/// Builds a flat strip along x from 0 to 1 in four segments: ten vertices in pairs sharing a
	/// position, told apart by uv.x of 1 and -1, with uv.y running 0 to 1 along the strip.
	/// </summary>
	private Mesh InitUnityMesh(string name, int instanceCopyCount)
	{
		int segmentCount = 4;
		int vertexCount = 2 * (segmentCount + 1);
		int indexCount = 6 * segmentCount;
		Vector3[] vertices = new Vector3[vertexCount];
		Vector2[] uvs = new Vector2[vertexCount];
		int[] indices = new int[indexCount];
		for (int i = 0; i <= segmentCount; i++)
		{
			Vector3 vertex = new Vector3(i / (float)segmentCount, 0f, 0f);
			vertices[i * 2] = vertex;
			vertices[i * 2 + 1] = vertex;
			float y = i / (float)segmentCount;
			uvs[i * 2] = new Vector2(1f, y);
			uvs[i * 2 + 1] = new Vector2(-1f, y);
			if (i < segmentCount)
			{
				// Two triangles per segment, e.g. (0,3,1) and (0,2,3) for segment 0; the modulo
				// never wraps, since the largest index is 2*3+3 = 9.
				indices[i * 6] = i * 2 % vertexCount;
				indices[i * 6 + 1] = (i * 2 + 3) % vertexCount;
				indices[i * 6 + 2] = (i * 2 + 1) % vertexCount;
				indices[i * 6 + 3] = i * 2 % vertexCount;
				indices[i * 6 + 4] = (i * 2 + 2) % vertexCount;
				indices[i * 6 + 5] = (i * 2 + 3) % vertexCount;
			}
		}
		Mesh mesh = new Mesh();
		mesh.name = name;
		if (instanceCopyCount <= 1)
		{
			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.SetIndices(indices, MeshTopology.Triangles, 0);
		}
		else
		{
			// Copy j repeats the strip with indices offset by j*10, and every vertex of copy j
			// gets the colour (j mod 256, j div 256, 0, 0), e.g. copy 300 gets (44, 1, 0, 0), so
			// each vertex carries its copy number.
			Vector3[] copiedVertices = new Vector3[vertexCount * instanceCopyCount];
			Vector2[] copiedUvs = new Vector2[vertexCount * instanceCopyCount];
			Color32[] copyColors = new Color32[vertexCount * instanceCopyCount];
			int[] copiedIndices = new int[indexCount * instanceCopyCount];
			for (int j = 0; j < instanceCopyCount; j++)
			{
				int firstVertex = j * vertexCount;
				Color32 color = new Color32((byte)(j % 256), (byte)(j / 256), 0, 0);
				for (int k = 0; k < vertexCount; k++)
				{
					copiedVertices[firstVertex + k] = vertices[k];
					copiedUvs[firstVertex + k] = uvs[k];
					copyColors[firstVertex + k] = color;
				}
				int firstIndex = j * indexCount;
				for (int l = 0; l < indexCount; l++)
				{
					copiedIndices[firstIndex + l] = indices[l] + firstVertex;
				}
			}
			mesh.vertices = copiedVertices;
			mesh.uv = copiedUvs;
			mesh.colors32 = copyColors;
			mesh.SetIndices(copiedIndices, MeshTopology.Triangles, 0);
		}
		// A fixed box 1000 units wide around the mesh origin, far larger than the 0..1 strip.
		mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
		return mesh;
	}

	/// <summary>
	/// Builds the per-material array with size entries. Existing entries carry over, and their old
	/// slots are cleared; only new entries get a buffer of baseArraySize and a material copy.
	/// Entries are structs, so every change goes through an array element.
	/// </summary>
	private void CreatePerMaterialData(int size, int baseArraySize)
	{
		PerMaterialData[] array = new PerMaterialData[size];
		int oldCount = ((perMaterialDatas != null) ? perMaterialDatas.Length : 0);
		for (int i = 0; i < oldCount; i++)
		{
			array[i] = perMaterialDatas[i];
			perMaterialDatas[i].ForgetEverything();
		}
		perMaterialDatas = null;
		for (int j = oldCount; j < size; j++)
		{
			array[j].Grow(baseArraySize);
			array[j].CreateMaterialCopy(materials[j]);
		}
		perMaterialDatas = array;
	}

	/// <summary>
	/// Per material: a copy carrying the instancing keyword, a line buffer, its capacity (Length)
	/// and the lines written this frame (Count). Being a struct, a copy taken into a local changes
	/// only that copy.
	/// </summary>
	public struct PerMaterialData
	{
		public static readonly int ComputeBufferTextureWidth = 32;

		public Material MaterialCopy;

		public HxFxRWBuffer<GPULineData> ComputeBuffer;

		public GPULineData[] ComputeBufferData;

		public int Length;

		public int Count;

		/// <summary>
		/// Drops references without releasing anything, after the entry has been moved to a new
		/// array, so the old slot no longer holds the moved resources.
		/// </summary>
		public void ForgetEverything()
		{
			MaterialCopy = null;
			ComputeBuffer = null;
			Length = 0;
			Count = 0;
		}

		/// <summary>
		/// Does nothing if a copy already exists.
		/// </summary>
		public void CreateMaterialCopy(Material material)
		{
			if (MaterialCopy == null)
			{
				MaterialCopy = new Material(material);
				MaterialCopy.shaderKeywords = InstancingShaderKeyWord;
			}
		}

		/// <summary>
		/// Allocates a buffer of the given size, copies the old CPU contents into its start and
		/// releases the old buffer. The size must not be smaller than the current one, as CopyTo
		/// throws when the target array is shorter.
		/// </summary>
		public void Grow(int size)
		{
			string bufferName = ((MaterialCopy != null) ? ("PerMaterialData." + MaterialCopy.name) : "PerMaterialData.Unknown");
			HxFxRWBuffer<GPULineData> newBuffer = new HxFxRWBuffer<GPULineData>(bufferName, size, default(GPULineData), (HxFxRwBufferOption)546, ComputeBufferTextureWidth);
			newBuffer.Create(false);
			if (ComputeBuffer != null)
			{
				ComputeBuffer.WriteContent.CopyTo(newBuffer.WriteContent, 0);
				ComputeBuffer.Release();
				ComputeBuffer = null;
			}
			ComputeBuffer = newBuffer;
			// ComputeBufferData aliases the new buffer's write array, so the hook's writes land
			// directly in its WriteContent.
			ComputeBufferData = ComputeBuffer.WriteContent;
			Length = size;
		}

		public void Unload()
		{
			if (MaterialCopy != null)
			{
				UnityEngine.Object.DestroyImmediate(MaterialCopy);
				MaterialCopy = null;
			}
			if (ComputeBuffer != null)
			{
				ComputeBuffer.Release();
				ComputeBuffer = null;
			}
			Length = 0;
			Count = 0;
		}
	}

	/// <summary>
	/// Sequential layout with 4-byte packing: each Vector3 and the float after it fill 16 bytes, 80
	/// bytes in all; reordering fields changes the layout the buffer carries.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct GPULineData
	{
		public Vector3 Position0;

		public float LastHighlightLerpFactor;

		public Vector3 Position1;

		public float Width;

		public Color Color0;

		public Color Color1;

		public Vector4 Data;
	}
}
