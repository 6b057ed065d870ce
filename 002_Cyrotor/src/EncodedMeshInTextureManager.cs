/*
 * Packs meshes into one shared lookup texture so shaders can read vertex data and edge lists from
 * pixels. GetOrCreateEncodedMesh encodes each Mesh once and caches the resulting EncodedMesh
 * record. Each encoding appends the mesh's vertices (four pixels each) and then its unique edges
 * (one pixel each) at a running pixel cursor. FillMaterialPropertyBlock hands a renderer the
 * texture, its texel size, the mesh's bounding box and its pixel ranges. Load must run before any
 * encoding, and Unload drops the texture and resets the cursor to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Video;
using UnityEngine;


public class EncodedMeshInTextureManager : GalaxyViewTechniqueAncillary, IService
{
	public LookupTextureHandler EncodedMeshLookupTextureHandler
	{
		get
		{
			return this.encodedMeshLookupTextureHandler;
		}
	}

	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}

	/// <summary>
	/// Share of texture pixels used so far: with the default 256×256 texture (65536 pixels) and the
	/// cursor at 16384, this is 0.25.
	/// </summary>
	public float FillRatio
	{
		get
		{
			return this.currentPixelIndex / (float)(this.encodedMeshTextureWidth * this.encodedMeshTextureHeight);
		}
	}

	/// <summary>
	/// Meshes are cached by reference, so the dontDrawDiagonalUV value of the first request is the
	/// one encoded. A later request with a different value only logs an error and still gets the
	/// cached record.
	/// </summary>
	public EncodedMeshInTextureManager.EncodedMesh GetOrCreateEncodedMesh(Mesh unityMesh, bool dontDrawDiagonalUV)
	{
		EncodedMeshInTextureManager.EncodedMesh encodedMesh = null;
		if (!this.meshToEncodedMeshDico.TryGetValue(unityMesh, out encodedMesh))
		{
			encodedMesh = this.EncodeMesh(unityMesh, dontDrawDiagonalUV);
			this.encodedMeshes.Add(encodedMesh);
			this.meshToEncodedMeshDico.Add(unityMesh, encodedMesh);
		}
		if (encodedMesh.DontDrawDiagonalUV != dontDrawDiagonalUV)
		{
			Diagnostics.LogError("In EncodedMeshInTextureManager {0} mismath use of dontDrawDiagonalUV for mesh {1}", new object[]
			{
				base.name,
				unityMesh.name
			});
		}
		return encodedMesh;
	}

	public void FillMaterialPropertyBlock(MaterialPropertyBlock materialPropertyBlock, EncodedMeshInTextureManager.EncodedMesh encodedMesh)
	{
		Texture2D texture2D = this.encodedMeshLookupTextureHandler.Texture;
		materialPropertyBlock.SetTexture(EncodedMeshInTextureManager.encodedMeshTextureMaterialPropertyId, texture2D);
		// Texel info packs (1/width, 1/height, width, height), which is (0.00390625, 0.00390625,
		// 256, 256) at the default size. Mesh info packs vertex start pixel, vertex count, edge
		// start pixel and edge pixel count.
		materialPropertyBlock.SetVector(EncodedMeshInTextureManager.encodedMeshTextureTexelInfoMaterialPropertyId, new Vector4(1f / texture2D.width, 1f / texture2D.height, texture2D.width, texture2D.height));
		materialPropertyBlock.SetVector(EncodedMeshInTextureManager.bboxMinTextureMaterialPropertyId, encodedMesh.BBoxMin);
		materialPropertyBlock.SetVector(EncodedMeshInTextureManager.bboxMaxTextureMaterialPropertyId, encodedMesh.BBoxMax);
		materialPropertyBlock.SetVector(EncodedMeshInTextureManager.meshInfoMaterialPropertyId, new Vector4(encodedMesh.VertexStartPixelIndex, encodedMesh.VertexCount, encodedMesh.IndexStartPixelIndex, encodedMesh.IndexCount));
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<EncodedMeshInTextureManager>(this);
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<EncodedMeshInTextureManager>();
	}

	/// <summary>
	/// There is no yield here, so this setup runs as soon as Load is called, and the base
	/// enumerator is returned for the caller to drive.
	/// </summary>
	public override IEnumerator Load()
	{
		this.videoStateService = Services.GetService<IVideoStateService>();
		this.meshToEncodedMeshDico = new Dictionary<Mesh, EncodedMeshInTextureManager.EncodedMesh>();
		this.encodedMeshes = new List<EncodedMeshInTextureManager.EncodedMesh>();
		this.encodedMeshLookupTextureHandler = new LookupTextureHandler(string.Empty, this.encodedMeshTextureWidth, this.encodedMeshTextureHeight, TextureWrapMode.Repeat, FilterMode.Point);
		// The property IDs are static and -1 marks them as unresolved, so they are looked up once
		// and shared by every instance.
		if (EncodedMeshInTextureManager.encodedMeshTextureMaterialPropertyId == -1)
		{
			EncodedMeshInTextureManager.encodedMeshTextureMaterialPropertyId = Shader.PropertyToID(EncodedMeshInTextureManager.EncodedMeshTextureMaterialPropertyName);
			EncodedMeshInTextureManager.encodedMeshTextureTexelInfoMaterialPropertyId = Shader.PropertyToID(EncodedMeshInTextureManager.EncodedMeshTextureTexelInfoMaterialPropertyName);
			EncodedMeshInTextureManager.bboxMinTextureMaterialPropertyId = Shader.PropertyToID(EncodedMeshInTextureManager.BBoxMinTextureMaterialPropertyName);
			EncodedMeshInTextureManager.bboxMaxTextureMaterialPropertyId = Shader.PropertyToID(EncodedMeshInTextureManager.BBoxMaxTextureMaterialPropertyName);
			EncodedMeshInTextureManager.meshInfoMaterialPropertyId = Shader.PropertyToID(EncodedMeshInTextureManager.MeshInfoMaterialPropertyName);
		}
		this.loaded = true;
		return base.Load();
	}

	public override void Unload()
	{
		this.loaded = false;
		this.encodedMeshLookupTextureHandler.Unload();
		this.encodedMeshLookupTextureHandler = null;
		// With the cursor reset, packing after the next Load starts at pixel 0 of a new texture
		// handler.
		this.currentPixelIndex = 0;
		this.encodedMeshes = null;
		this.meshToEncodedMeshDico.Clear();
		this.meshToEncodedMeshDico = null;
		this.videoStateService = null;
		base.Unload();
	}

	/// <summary>
	/// Writes one vertex as four consecutive pixels. Pixels 0 and 1 hold X, Y and Z as 16-bit
	/// values (low byte, then high byte), scaled across the bounding box. Pixel 2 holds U and V
	/// scaled from 0..1 to 0..65535. Pixel 3 holds the normal, with each component mapped from
	/// -1..1 to 0..255. Every value is clamped to its range before splitting.
	/// </summary>
	private static void EncodeVertex(Vector3 posBBoxMin, Vector3 max16BitValueOverPosBBoxExtent, Color32[] colorBuffer, Vector3 pos, Vector2 uv, Vector3 normal, int colorBufferIndex)
	{
		int maxByteValue = 255;
		float maxByteValueFloat = maxByteValue;
		int maxShortValue = 65535;
		float maxShortValueFloat = maxShortValue;
		int encodedPosX = Math.Max(0, Math.Min(maxShortValue, (int)((pos.x - posBBoxMin.x) * max16BitValueOverPosBBoxExtent.x)));
		int encodedPosY = Math.Max(0, Math.Min(maxShortValue, (int)((pos.y - posBBoxMin.y) * max16BitValueOverPosBBoxExtent.y)));
		int encodedPosZ = Math.Max(0, Math.Min(maxShortValue, (int)((pos.z - posBBoxMin.z) * max16BitValueOverPosBBoxExtent.z)));
		int encodedUVX = Math.Max(0, Math.Min(maxShortValue, (int)(uv.x * maxShortValueFloat)));
		int encodedUVY = Math.Max(0, Math.Min(maxShortValue, (int)(uv.y * maxShortValueFloat)));
		// A normal component of -1 gives 0, 0 gives 127, and 1 gives 255.
		int encodedNormalX = Math.Max(0, Math.Min(maxByteValue, (int)((normal.x + 1f) * 0.5f * maxByteValueFloat)));
		int encodedNormalY = Math.Max(0, Math.Min(maxByteValue, (int)((normal.y + 1f) * 0.5f * maxByteValueFloat)));
		int encodedNormalZ = Math.Max(0, Math.Min(maxByteValue, (int)((normal.z + 1f) * 0.5f * maxByteValueFloat)));
		int lowByteMask = 255;
		// 65535 - 255 is 0xFF00, so this mask keeps the high byte, which the shift by 8 then moves
		// down.
		int highByteMask = maxShortValue - lowByteMask;
		colorBuffer[colorBufferIndex] = new Color32((byte)(encodedPosX & lowByteMask), (byte)((encodedPosX & highByteMask) >> 8), (byte)(encodedPosY & lowByteMask), (byte)((encodedPosY & highByteMask) >> 8));
		colorBuffer[colorBufferIndex + 1] = new Color32((byte)(encodedPosZ & lowByteMask), (byte)((encodedPosZ & highByteMask) >> 8), 0, 255);
		colorBuffer[colorBufferIndex + 2] = new Color32((byte)(encodedUVX & lowByteMask), (byte)((encodedUVX & highByteMask) >> 8), (byte)(encodedUVY & lowByteMask), (byte)((encodedUVY & highByteMask) >> 8));
		colorBuffer[colorBufferIndex + 3] = new Color32((byte)encodedNormalX, (byte)encodedNormalY, (byte)encodedNormalZ, 255);
	}

	/// <summary>
	/// The key puts the smaller vertex index in the low 16 bits and the larger above them, so an
	/// edge gets one key in either direction: 3→7 and 7→3 both give 3 + (7 &lt;&lt; 16).
	/// </summary>
	private static void EncodeSegmentIfNotAlreadAdded(Color32[] colorBuffer, int index0, int index1, ref int colorBufferIndex, HashSet<uint> addedSegment)
	{
		uint minIndex = (uint)Math.Min(index0, index1);
		uint maxIndex = (uint)Math.Max(index0, index1);
		uint segmentKey = minIndex + (maxIndex << 16);
		if (!addedSegment.Contains(segmentKey))
		{
			EncodedMeshInTextureManager.EncodeSegment(colorBuffer, index0, index1, ref colorBufferIndex);
			addedSegment.Add(segmentKey);
		}
	}

	/// <summary>
	/// One edge is one pixel: the first vertex index in red and green, the second in blue and
	/// alpha, each low byte first. The cursor passed by reference then moves on by one pixel.
	/// </summary>
	private static void EncodeSegment(Color32[] colorBuffer, int index0, int index1, ref int colorBufferIndex)
	{
		int lowByteMask = 255;
		int highByteMask = 65535 - lowByteMask;
		colorBuffer[colorBufferIndex] = new Color32((byte)(index0 & lowByteMask), (byte)((index0 & highByteMask) >> 8), (byte)(index1 & lowByteMask), (byte)((index1 & highByteMask) >> 8));
		colorBufferIndex++;
	}

	/// <summary>
	/// True when the two UVs differ by less than 0.1 in U or in V: (0,0)-(1,0) passes, while
	/// (0,0)-(1,1) does not.
	/// </summary>
	private static bool AreUVNotDiagonal(Vector2 uv0, Vector2 uv1)
	{
		return Math.Abs(uv0.x - uv1.x) < 0.1f || Math.Abs(uv0.y - uv1.y) < 0.1f;
	}

	private EncodedMeshInTextureManager.EncodedMesh EncodeMesh(Mesh mesh, bool dontDrawDiagonalUV)
	{
		Vector3 min = mesh.bounds.min;
		Vector3 max = mesh.bounds.max;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;
		// The vertex block starts at the cursor plus the cursor's remainder modulo
		// PixelToEncodeVertex, so a cursor of 6 gives a start of 8.
		int vertexStartPixelIndex = this.currentPixelIndex;
		int alignmentOffset = vertexStartPixelIndex % EncodedMeshInTextureManager.PixelToEncodeVertex;
		vertexStartPixelIndex += alignmentOffset;
		float maxShortValue = 65535f;
		Vector3 extent = max - min;
		// Scale from a coordinate's offset above the box minimum to 0..65535: an extent of 2 gives
		// a factor of 32767.5.
		Vector3 max16BitValueOverExtent = new Vector3(maxShortValue / extent.x, maxShortValue / extent.y, maxShortValue / extent.z);
		Color32[] colorBuffer = this.encodedMeshLookupTextureHandler.ColorBuffer;
		int vertexCount = vertices.Length;
		for (int i = 0; i < vertexCount; i++)
		{
			// A mesh without UVs encodes U and V as zero for every vertex.
			EncodedMeshInTextureManager.EncodeVertex(min, max16BitValueOverExtent, colorBuffer, vertices[i], (uv != null && uv.Length > 0) ? uv[i] : Vector2.zero, normals[i], vertexStartPixelIndex + EncodedMeshInTextureManager.PixelToEncodeVertex * i);
		}
		this.currentPixelIndex = vertexStartPixelIndex + vertexCount * EncodedMeshInTextureManager.PixelToEncodeVertex;
		// Only submesh 0 is read, and its indices are taken three at a time as triangles.
		int[] indices = mesh.GetIndices(0);
		int triangleCount = indices.Length / 3;
		int indexStartPixelIndex = this.currentPixelIndex;
		int addedColorBufferIndex = indexStartPixelIndex;
		for (int j = 0; j < triangleCount; j++)
		{
			int index0 = indices[j * 3];
			int index1 = indices[j * 3 + 1];
			int index2 = indices[j * 3 + 2];
			// With dontDrawDiagonalUV set and UVs present, an edge whose UVs change by 0.1 or more
			// in both U and V is dropped, such as the diagonal of a quad on a UV grid. Otherwise
			// all three edges of each triangle are offered. In both branches, an edge shared by
			// two triangles is written once.
			if (dontDrawDiagonalUV && uv != null && uv.Length > 0)
			{
				Vector2 uv0 = uv[index0];
				Vector2 uv1 = uv[index1];
				Vector2 uv2 = uv[index2];
				if (EncodedMeshInTextureManager.AreUVNotDiagonal(uv0, uv1))
				{
					EncodedMeshInTextureManager.EncodeSegmentIfNotAlreadAdded(colorBuffer, index0, index1, ref addedColorBufferIndex, this.addedSegmentHashSet);
				}
				if (EncodedMeshInTextureManager.AreUVNotDiagonal(uv1, uv2))
				{
					EncodedMeshInTextureManager.EncodeSegmentIfNotAlreadAdded(colorBuffer, index1, index2, ref addedColorBufferIndex, this.addedSegmentHashSet);
				}
				if (EncodedMeshInTextureManager.AreUVNotDiagonal(uv2, uv0))
				{
					EncodedMeshInTextureManager.EncodeSegmentIfNotAlreadAdded(colorBuffer, index2, index0, ref addedColorBufferIndex, this.addedSegmentHashSet);
				}
			}
			else
			{
				EncodedMeshInTextureManager.EncodeSegmentIfNotAlreadAdded(colorBuffer, index0, index1, ref addedColorBufferIndex, this.addedSegmentHashSet);
				EncodedMeshInTextureManager.EncodeSegmentIfNotAlreadAdded(colorBuffer, index1, index2, ref addedColorBufferIndex, this.addedSegmentHashSet);
				EncodedMeshInTextureManager.EncodeSegmentIfNotAlreadAdded(colorBuffer, index2, index0, ref addedColorBufferIndex, this.addedSegmentHashSet);
			}
		}
		// The set is an instance field reused across meshes, so clearing it here keeps edge
		// deduplication per mesh.
		this.addedSegmentHashSet.Clear();
		// indexCount is the number of edge pixels written, not the number of triangle indices.
		int indexCount = addedColorBufferIndex - indexStartPixelIndex;
		this.currentPixelIndex = indexStartPixelIndex + indexCount;
		if (this.verbose)
		{
			View.Log("EncodedMeshInTextureManager.Encoding Mesh vertexCount {0}, startVertexPixelIndex {1}, indexCount {2}, startIndexPixelIndex {3}", new object[]
			{
				vertexCount,
				vertexStartPixelIndex,
				indexCount,
				indexStartPixelIndex
			});
		}
		// Picks the smallest k in 0..13 with 2^k at least indexCount, stopping at 13. 100 edges
		// give 7 (128), and 0 or 1 edge gives 0.
		int dashMeshIndex = 0;
		for (int k = 0; k < 14; k++)
		{
			dashMeshIndex = k;
			if (1 << k >= indexCount)
			{
				break;
			}
		}
		// Each encoded mesh marks the handler dirty and calls its Update once before the record is
		// returned.
		this.encodedMeshLookupTextureHandler.MarkAsDirty();
		this.encodedMeshLookupTextureHandler.Update(this.videoStateService, true);
		return new EncodedMeshInTextureManager.EncodedMesh(mesh, vertexStartPixelIndex, vertexCount, indexStartPixelIndex, indexCount, min, max, dashMeshIndex, dontDrawDiagonalUV);
	}

	private static readonly int PixelToEncodeVertex = 4;

	private static readonly string EncodedMeshTextureMaterialPropertyName = "_EncodedMeshTexture";

	private static readonly string EncodedMeshTextureTexelInfoMaterialPropertyName = "_EncodedMeshTexture_TexelInfo";

	private static readonly string BBoxMinTextureMaterialPropertyName = "_BBoxMin";

	private static readonly string BBoxMaxTextureMaterialPropertyName = "_BBoxMax";

	private static readonly string MeshInfoMaterialPropertyName = "_MeshInfo";

	private static int encodedMeshTextureMaterialPropertyId = -1;

	private static int encodedMeshTextureTexelInfoMaterialPropertyId = -1;

	private static int bboxMinTextureMaterialPropertyId = -1;

	private static int bboxMaxTextureMaterialPropertyId = -1;

	private static int meshInfoMaterialPropertyId = -1;

	[NonSerialized]
	public int ShowTextureCurrentStatus;

	[SerializeField]
	private bool verbose;

	private HashSet<uint> addedSegmentHashSet = new HashSet<uint>();

	[SerializeField]
	private int encodedMeshTextureWidth = 256;

	[SerializeField]
	private int encodedMeshTextureHeight = 256;

	private LookupTextureHandler encodedMeshLookupTextureHandler;

	/// <summary>
	/// Next free pixel in the handler's colour buffer; it only grows until Unload resets it.
	/// </summary>
	private int currentPixelIndex;

	private List<EncodedMeshInTextureManager.EncodedMesh> encodedMeshes;

	private Dictionary<Mesh, EncodedMeshInTextureManager.EncodedMesh> meshToEncodedMeshDico;

	private IVideoStateService videoStateService;

	private bool loaded;

	/// <summary>
	/// Read-only record of where one mesh sits in the lookup texture: its vertex and edge pixel
	/// ranges, the bounding box used to scale its positions, the dash mesh index, and the
	/// edge-filter flag it was encoded with.
	/// </summary>
	public class EncodedMesh
	{
		public EncodedMesh(Mesh mesh, int vertexStartPixelIndex, int vertexCount, int indexStartPixelIndex, int indexCount, Vector3 bboxMin, Vector3 bboxMax, int dashMeshIndex, bool dontDrawDiagonalUV)
		{
			this.mesh = mesh;
			this.vertexStartPixelIndex = vertexStartPixelIndex;
			this.vertexCount = vertexCount;
			this.indexStartPixelIndex = indexStartPixelIndex;
			this.indexCount = indexCount;
			this.bboxMin = bboxMin;
			this.bboxMax = bboxMax;
			this.dashMeshIndex = dashMeshIndex;
			this.dontDrawDiagonalUV = dontDrawDiagonalUV;
		}

		public Mesh Mesh
		{
			get
			{
				return this.mesh;
			}
		}

		public int VertexStartPixelIndex
		{
			get
			{
				return this.vertexStartPixelIndex;
			}
		}

		public int VertexCount
		{
			get
			{
				return this.vertexCount;
			}
		}

		public int IndexStartPixelIndex
		{
			get
			{
				return this.indexStartPixelIndex;
			}
		}

		public int IndexCount
		{
			get
			{
				return this.indexCount;
			}
		}

		public Vector3 BBoxMin
		{
			get
			{
				return this.bboxMin;
			}
		}

		public Vector3 BBoxMax
		{
			get
			{
				return this.bboxMax;
			}
		}

		public int DashMeshIndex
		{
			get
			{
				return this.dashMeshIndex;
			}
		}

		public bool DontDrawDiagonalUV
		{
			get
			{
				return this.dontDrawDiagonalUV;
			}
		}

		private Mesh mesh;

		private int vertexStartPixelIndex;

		private int vertexCount;

		private int indexStartPixelIndex;

		private int indexCount;

		private Vector3 bboxMin;

		private Vector3 bboxMax;

		private int dashMeshIndex;

		private bool dontDrawDiagonalUV;
	}
}
