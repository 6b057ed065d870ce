/*
 * Draws curved line segments by reusing one shared strip mesh and loading each line's endpoints,
 * handles, width and colours into a MaterialPropertyBlock before its draw call. The mesh vertices
 * hold only a fraction along the length in x and a position across the width in uv, so placing
 * them on the curve is left to the material's shader. Callers get line objects from CreateLine,
 * which reuses released ones first, make them drawable with ShowLine, and take them out with
 * HideLine or ReleaseLine. Init must run before any drawing, because it resolves the shader
 * property ids and builds the mesh and property block. Each frame, RenderInCamera issues immediate
 * draws for the shown lines, or RefreshCommandBuffer records the same draws into a command buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

public class CurvedLineRenderer : ICurvedLineRendererService
{
	/// <summary>
	/// The buffer is created on first read, so a caller can attach it to a camera before any
	/// RefreshCommandBuffer call. That same instance is later cleared and refilled.
	/// </summary>
	public CommandBuffer CommandBuffer
	{
		get
		{
			// Create command buffer if needed
			if (commandBuffer == null)
				CreateCommandBuffer();
			return commandBuffer;
		}
	}

	/// <summary>
	/// Serializable so it can be stored and edited as a field of a component, as
	/// CurvedLineRendererManager does.
	/// </summary>
	[Serializable]
	public class Parameters
	{
		/// <summary>
		/// Indexed by a line's MaterialType. Lines whose type is not below Length are skipped when
		/// drawing.
		/// </summary>
		public Material[] Materials;

		/// <summary>
		/// Values below 1 are clamped to 1 when the mesh is built.
		/// </summary>
		public int MeshSubdivisionLength = 32; // Make sure curves are smooth enough in height
		public int MeshSubdivisionWidth = 4; // Make sure curves are smooth enough in width
	}

	public CurvedLineRenderer(Parameters parameters)
	{
		this.parameters = parameters;
	}

	/// <summary>
	/// Clean does not touch the command buffer, so this finalizer is the only place here that
	/// releases it.
	/// </summary>
	~CurvedLineRenderer()
	{
		if (commandBuffer != null)
		{
			commandBuffer.Release();
			commandBuffer = null;
		}
	}

	/// <summary>
	/// The property ids are static and shared by all instances. They are resolved only once, with
	/// widthMaterialPropertyId still at -1 marking "not yet resolved". The mesh is rebuilt on every
	/// call.
	/// </summary>
	public virtual void Init()
	{
		if (widthMaterialPropertyId == -1)
		{
			position0MaterialPropertyId = Shader.PropertyToID(Position0MaterialPropertyName);
			handle0MaterialPropertyId = Shader.PropertyToID(Handle0MaterialPropertyName);
			position1MaterialPropertyId = Shader.PropertyToID(Position1MaterialPropertyName);
			handle1MaterialPropertyId = Shader.PropertyToID(Handle1MaterialPropertyName);
			color0MaterialPropertyId = Shader.PropertyToID(Color0MaterialPropertyName);
			color1MaterialPropertyId = Shader.PropertyToID(Color1MaterialPropertyName);
			widthMaterialPropertyId = Shader.PropertyToID(WidthMaterialPropertyName);
		}

		InitUnityMesh();
	}

	/// <summary>
	/// Only the mesh and the property block reference are dropped. Shown lines, pooled lines and
	/// the command buffer are kept.
	/// </summary>
	public virtual void Clean()
	{
		// Destroy the Unity Mesh
		if (curvedLineMesh != null)
		{
			UnityEngine.Object.DestroyImmediate(curvedLineMesh);
			curvedLineMesh = null;
			materialPropertyBlock = null;
		}
	}

	/// <summary>
	/// Bit n of materialMask enables material type n. The default of all ones draws every type. For
	/// example, a mask of 0b101 draws only types 0 and 2.
	/// </summary>
	public virtual void RenderInCamera(Camera cameraToUse, int layerIndex, UInt64 materialMask = ~(ulong)0)
	{
		// Create command buffer if needed
		if (commandBuffer == null)
			CreateCommandBuffer();

		// Add lineToRenders
		int lineToRenderCount = lineToRenders.Count;
		for (int lineToRenderIndex = 0; lineToRenderIndex < lineToRenderCount; lineToRenderIndex++)
		{
			CurvedLineToRender lineToRender = lineToRenders[lineToRenderIndex];

			// For example, MaterialType 3 gives a bit of 8.
			UInt64 materialToRenderMask = ((ulong)1) << lineToRender.MaterialType;
			if ((materialToRenderMask & materialMask) == 0)
				continue;

			Matrix4x4 objectToWorldMatrix = Matrix4x4.identity;
			// The model matrix only translates by Origin, with no rotation or scale.
			objectToWorldMatrix = Matrix4x4.TRS(lineToRender.Origin, Quaternion.identity, Vector3.one);

			// The abscissas travel in the w component of the two position vectors.
			Vector4 position0to4 = new Vector4(lineToRender.Position0.x, lineToRender.Position0.y, lineToRender.Position0.z, lineToRender.Abscissa0);
			Vector4 position1to4 = new Vector4(lineToRender.Position1.x, lineToRender.Position1.y, lineToRender.Position1.z, lineToRender.Abscissa1);

			// The single property block is refilled for each line just before that line's draw
			// call.
			materialPropertyBlock.SetVector(position0MaterialPropertyId, position0to4);
			materialPropertyBlock.SetVector(handle0MaterialPropertyId, lineToRender.Handle0);
			materialPropertyBlock.SetVector(position1MaterialPropertyId, position1to4);
			materialPropertyBlock.SetVector(handle1MaterialPropertyId, lineToRender.Handle1);
			materialPropertyBlock.SetFloat(widthMaterialPropertyId, lineToRender.Width);
			materialPropertyBlock.SetColor(color0MaterialPropertyId, lineToRender.Color0);
			materialPropertyBlock.SetColor(color1MaterialPropertyId, lineToRender.Color1);

			if (lineToRender.MaterialType < parameters.Materials.Length)
				Graphics.DrawMesh(curvedLineMesh, objectToWorldMatrix, parameters.Materials[lineToRender.MaterialType], layerIndex, cameraToUse, 0, materialPropertyBlock);
		}
	}

	/// <summary>
	/// A buffer passed in by the caller gets the draws appended without being cleared. With no
	/// argument, the owned buffer is created or cleared first, so it holds only this call's draws.
	/// Unlike RenderInCamera, no material mask is applied here.
	/// </summary>
	public virtual void RefreshCommandBuffer(CommandBuffer commandBuffer = null)
	{
		CommandBuffer usedCommandBuffer = commandBuffer;
		if (usedCommandBuffer == null)
		{
			if (this.commandBuffer == null)
				CreateCommandBuffer();
			else
				this.commandBuffer.Clear();

			usedCommandBuffer = this.commandBuffer;
		}

		int subMeshIndex = 0;
		// Passed as the shader pass argument of CommandBuffer.DrawMesh.
		int layer = 0;

		// Add lineToRenders
		int n = lineToRenders.Count;
		for (int i = 0; i < n; i++)
		{
			CurvedLineToRender lineToRender = lineToRenders[i];

			Matrix4x4 objectToWorldMatrix = Matrix4x4.identity;
			objectToWorldMatrix = Matrix4x4.TRS(lineToRender.Origin, Quaternion.identity, Vector3.one);

			// The Vector3 positions convert to Vector4 with w set to 0, so no abscissa reaches the
			// shader on this path.
			materialPropertyBlock.SetVector(position0MaterialPropertyId, lineToRender.Position0);
			materialPropertyBlock.SetVector(handle0MaterialPropertyId, lineToRender.Handle0);
			materialPropertyBlock.SetVector(position1MaterialPropertyId, lineToRender.Position1);
			materialPropertyBlock.SetVector(handle1MaterialPropertyId, lineToRender.Handle1);
			materialPropertyBlock.SetFloat(widthMaterialPropertyId, lineToRender.Width);
			materialPropertyBlock.SetColor(color0MaterialPropertyId, lineToRender.Color0);
			materialPropertyBlock.SetColor(color1MaterialPropertyId, lineToRender.Color1);

			if (lineToRender.MaterialType < parameters.Materials.Length)
				usedCommandBuffer.DrawMesh(curvedLineMesh, objectToWorldMatrix, parameters.Materials[lineToRender.MaterialType], subMeshIndex, layer, materialPropertyBlock);
		}
	}

	/// <summary>
	/// Takes the most recently released line from the end of the pool and reinitialises it, or
	/// allocates a new one if the pool is empty. The line is not drawn until it is passed to
	/// ShowLine.
	/// </summary>
	public CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
	{
		if (unusedLineToRenders.Count > 0)
		{
			CurvedLineToRender result = unusedLineToRenders[unusedLineToRenders.Count - 1];
			unusedLineToRenders.RemoveAt(unusedLineToRenders.Count - 1);
			result.Init(position0, handle0, position1, handle1, width, color0, color1, materialType);

			return result;
		}
		else
		{
			return new CurvedLineToRender(position0, handle0, position1, handle1, width, color0, color1, materialType);
		}
	}

	/// <summary>
	/// Same pooling as the other overload, but also stores the abscissas that RenderInCamera packs
	/// into the position w components.
	/// </summary>
	public CurvedLineToRender CreateLine(Vector3 position0, float abscissa0, Vector3 handle0, Vector3 position1, float abscissa1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
	{
		if (unusedLineToRenders.Count > 0)
		{
			CurvedLineToRender result = unusedLineToRenders[unusedLineToRenders.Count - 1];
			unusedLineToRenders.RemoveAt(unusedLineToRenders.Count - 1);
			result.Init(position0, abscissa0, handle0, position1, abscissa1, handle1, width, color0, color1, materialType);

			return result;
		}
		else
		{
			return new CurvedLineToRender(position0, abscissa0, handle0, position1, abscissa1, handle1, width, color0, color1, materialType);
		}
	}

	/// <summary>
	/// A released line goes back to the pool, and CreateLine may hand the same object out again.
	/// The caller must therefore stop using it after this call.
	/// </summary>
	public void ReleaseLine(CurvedLineToRender lineToRender)
	{
		if (lineToRender.Visible)
			HideLine(lineToRender);

		unusedLineToRenders.Add(lineToRender);
	}

	/// <summary>
	/// InternalIndex records the slot so that HideLine can find and remove the line without
	/// searching.
	/// </summary>
	public void ShowLine(CurvedLineToRender lineToRender)
	{
		lineToRenders.Add(lineToRender);
		lineToRender.InternalIndex = lineToRenders.Count - 1;
	}

	/// <summary>
	/// Does a swap-remove: the last line moves into the freed slot and its InternalIndex is
	/// updated. For example, hiding A in [A,B,C] gives [C,B], with C at index 0. Lines with a stale
	/// or out-of-range index are ignored. Draw order is not preserved.
	/// </summary>
	public void HideLine(CurvedLineToRender lineToRender)
	{
		if (lineToRender.InternalIndex >= 0 && lineToRender.InternalIndex < lineToRenders.Count && lineToRender == lineToRenders[lineToRender.InternalIndex])
		{
			int index = lineToRender.InternalIndex;
			lineToRenders[index] = lineToRenders[lineToRenders.Count - 1];
			lineToRenders[index].InternalIndex = index;
			lineToRenders.RemoveAt(lineToRenders.Count - 1);
			lineToRender.InternalIndex = -1;
		}
	}

	/// <summary>
	/// Returns the first slot holding the same material. It returns -1 when the material is absent
	/// or no parameters or materials are set.
	/// </summary>
	public int GetMaterialIndex(Material material)
	{
		int materialsCount = parameters != null && parameters.Materials != null ? parameters.Materials.Length : 0;
		for (int materialIndex = 0; materialIndex < materialsCount; materialIndex++)
		{
			if (material == parameters.Materials[materialIndex])
				return materialIndex;
		}

		return -1;
	}

	private void CreateCommandBuffer()
	{
		// Create command buffer
		commandBuffer = new CommandBuffer();
		// The name is what appears for this buffer in Unity's Frame Debugger.
		commandBuffer.name = "CurvedLineRendererCommandBuffer";
	}

	#region Unity Types

	/// <summary>
	/// Builds a grid of (length + 1) by (width + 1) vertices, with two triangles per cell. Creates
	/// the pool singleton if it is missing, since the property block comes from it.
	/// </summary>
	private void InitUnityMesh()
	{
		if (UnityGraphicObjectPool.Singleton == null)
			new UnityGraphicObjectPool();

		// Create the mesh
		curvedLineMesh = new Mesh();
		curvedLineMesh.name = "CurvedLineMesh";
		materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();

		// Set mesh parameters
		int subdivisionsLength = Math.Max(1, parameters.MeshSubdivisionLength);
		int subdivisionsWidth = Math.Max(1, parameters.MeshSubdivisionWidth);

		// With the defaults of 32 and 4, this gives 33 * 5 = 165 vertices and 6 * 32 * 4 = 768
		// indices.
		int verticesCount = (subdivisionsLength + 1) * (subdivisionsWidth + 1);
		Vector3[] vertices = new Vector3[verticesCount];
		Vector2[] uv = new Vector2[verticesCount];
		int[] indices = new int[6 * subdivisionsLength * subdivisionsWidth];

		for (int subDivisionLength = 0; subDivisionLength <= subdivisionsLength; subDivisionLength++)
		{
			// x runs from 0 to 1 along the length. y and z stay 0.
			Vector3 vertexNormal = new Vector3(subDivisionLength / (float)subdivisionsLength, 0, 0);
			float uvU = subDivisionLength / (float)subdivisionsLength;

			for (int subDivisionWidth = 0; subDivisionWidth <= subdivisionsWidth; subDivisionWidth++)
			{
				// Vertices are stored row by row, one row per length step. With a width of 4,
				// length step 2 and width step 3 give 2 * 5 + 3 = 13.
				int index = subDivisionLength * (subdivisionsWidth + 1) + subDivisionWidth;

				// Maps the width step to the range -1 to 1. A width of 4 gives -1, -0.5, 0, 0.5
				// and 1. This value goes into uv.x, and the length fraction goes into uv.y.
				float vertexWidth = subDivisionWidth / (float)subdivisionsWidth * 2 - 1;
				vertices[index] = vertexNormal;
				uv[index] = new Vector2(vertexWidth, uvU);

				// The last row and column start no cell. Inside the cell, index + 1 is the next
				// width step, and index + width + 1 is the next length step.
				if (subDivisionLength < subdivisionsLength && subDivisionWidth < subdivisionsWidth)
				{
					// Cells are numbered length step * width + width step, with six indices each.
					// With a width of 4, cell 0 gets triangles (0,6,1) and (0,5,6).
					int startIndex = (subDivisionLength * subdivisionsWidth + subDivisionWidth) * 6;
					indices[startIndex + 0] = index;
					indices[startIndex + 1] = index + subdivisionsWidth + 2;
					indices[startIndex + 2] = index + 1;
					indices[startIndex + 3] = index;
					indices[startIndex + 4] = index + subdivisionsWidth + 1;
					indices[startIndex + 5] = index + subdivisionsWidth + 2;
				}
			}
		}

		curvedLineMesh.vertices = vertices;
		curvedLineMesh.uv = uv;
		curvedLineMesh.SetIndices(indices, MeshTopology.Triangles, 0);
		// The vertex positions do not describe the drawn shape, so a fixed box 1000 units wide
		// around the origin is set for culling.
		curvedLineMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
	}

	#endregion

	// Params
	private static readonly string WidthMaterialPropertyName = "_Width";
	/// <summary>
	/// These names must match the properties of the shader used by Parameters.Materials.
	/// </summary>
	private static readonly string Position0MaterialPropertyName = "_Position0";
	private static readonly string Handle0MaterialPropertyName = "_Handle0";
	private static readonly string Position1MaterialPropertyName = "_Position1";
	private static readonly string Handle1MaterialPropertyName = "_Handle1";
	private static readonly string Color0MaterialPropertyName = "_Color0";
	private static readonly string Color1MaterialPropertyName = "_Color1";

	/// <summary>
	/// Static, so every instance shares them. -1 means Init has not resolved them yet.
	/// </summary>
	private static int widthMaterialPropertyId = -1;
	private static int position0MaterialPropertyId = -1;
	private static int handle0MaterialPropertyId = -1;
	private static int position1MaterialPropertyId = -1;
	private static int handle1MaterialPropertyId = -1;
	private static int color0MaterialPropertyId = -1;
	private static int color1MaterialPropertyId = -1;

	private CommandBuffer commandBuffer = null;

	private Parameters parameters;

	/// <summary>
	/// Holds the shown lines, each at its own InternalIndex. unusedLineToRenders is the pool that
	/// CreateLine draws from.
	/// </summary>
	private List<CurvedLineToRender> lineToRenders = new List<CurvedLineToRender>();
	private List<CurvedLineToRender> unusedLineToRenders = new List<CurvedLineToRender>();

	// Unity : Mesh
	private Mesh curvedLineMesh = null;
	private MaterialPropertyBlock materialPropertyBlock = null;
}
