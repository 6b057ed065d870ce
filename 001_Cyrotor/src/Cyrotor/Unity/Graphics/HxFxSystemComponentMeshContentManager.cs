/*
 * Keeps registered meshes in three parallel CPU lists: the (mesh, sub-mesh) keys, their structs
 * and one flat vertex list. GetMeshStructIndex and the IHxFxSystemAssetContentManager members,
 * which use the layer index as the sub-mesh index, look up or append entries and mark the content
 * dirty. The next PreEvolve copies the lists into the two buffers and uploads them. Load creates
 * the buffers; Unload releases them and empties the lists, so indices handed out before Unload no
 * longer refer to anything.
 */
namespace Cyrotor.Unity.Graphics
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// The meshes of an HxFx system (the colliders' shapes): each mesh and sub-mesh registered gets
	/// the index of its struct, from 1 (0 means no mesh). Its triangles are appended to the
	/// system's vertex buffer and its struct (first vertex, vertex count, bounds) to the struct
	/// buffer, which the evolve passes read.
	/// </summary>
	public class HxFxSystemComponentMeshContentManager : HxFxSystemComponent, IHxFxSystemAssetContentManager
	{
		public static readonly string MeshStructBufferName = "_MeshStructs";
		public static readonly string MeshVertexBufferName = "_MeshVertices";
		/// <summary>
		/// Looked up once when the type initializes and shared by every instance.
		/// </summary>
		private static readonly int MeshStructBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(MeshStructBufferName);
		private static readonly int MeshVertexBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(MeshVertexBufferName);

		[SerializeField]
		private int maxMeshCount = 64;

		[SerializeField]
		private int maxVertexCount = 65536;

		/// <summary>
		/// Position i holds the key of struct index i + 1.
		/// </summary>
		private readonly List<KeyValuePair<Mesh, int>> meshes = new List<KeyValuePair<Mesh, int>>();
		private readonly List<MeshStruct> meshStructs = new List<MeshStruct>();
		private readonly List<Vector4> vertices = new List<Vector4>();
		private HxFxRWBuffer<MeshStruct> meshStructBuffer;
		private HxFxRWBuffer<Vector4> meshVertexBuffer;
		private bool dirty;

		public struct MeshStruct
		{
			public int FirstVertex;
			public int VertexCount;
			public Vector4 BoundsCenter;
			public Vector4 BoundsExtents;
		}

		public int MeshCount
		{
			get { return this.meshes.Count; }
		}

		/// <summary>
		/// The index of the mesh's struct, registered on first call; 0 for a null mesh or when the
		/// buffers are full.
		/// </summary>
		public int GetMeshStructIndex(Mesh mesh, int subMeshIndex)
		{
			if (mesh == null)
			{
				return 0;
			}

			for (int index = 0; index < this.meshes.Count; index++)
			{
				// A linear search on the pair, so the same mesh with another sub-mesh gets its own
				// entry.
				if (this.meshes[index].Key == mesh && this.meshes[index].Value == subMeshIndex)
				{
					return index + 1;
				}
			}

			Vector3[] meshVertices = mesh.vertices;
			int[] indices = mesh.GetIndices(subMeshIndex);
			// Slot 0 stays unused, so with maxMeshCount 64 the 63rd mesh is accepted (62 + 1 < 64)
			// and the 64th refused; vertex room is counted in index entries.
			if (this.meshes.Count + 1 >= this.maxMeshCount || this.vertices.Count + indices.Length > this.maxVertexCount)
			{
				Diagnostics.LogError("In {0} no room left for mesh {1}.", this.name, mesh.name);
				return 0;
			}

			// The struct counts index entries, not distinct vertices: each index becomes its own
			// vertex, so a sub-mesh of 12 triangles takes 36 entries from FirstVertex. The bounds
			// are those of the whole mesh, even for a sub-mesh.
			MeshStruct meshStruct = new MeshStruct
			{
				FirstVertex = this.vertices.Count,
				VertexCount = indices.Length,
				BoundsCenter = mesh.bounds.center,
				BoundsExtents = mesh.bounds.extents
			};
			for (int index = 0; index < indices.Length; index++)
			{
				Vector3 vertex = meshVertices[indices[index]];
				this.vertices.Add(new Vector4(vertex.x, vertex.y, vertex.z, 1f));
			}

			this.meshes.Add(new KeyValuePair<Mesh, int>(mesh, subMeshIndex));
			this.meshStructs.Add(meshStruct);
			this.dirty = true;
			// After the add, the list count equals the new struct's 1-based index.
			return this.meshes.Count;
		}

		public Type GetAssetType()
		{
			return typeof(Mesh);
		}

		public int GetAssetIndex(UnityEngine.Object asset, int layerIndex)
		{
			return this.GetMeshStructIndex(asset as Mesh, layerIndex);
		}

		/// <summary>
		/// Returns the first entry with that name and sub-mesh; an unknown name gives 0 and, unlike
		/// the Mesh overload, registers nothing.
		/// </summary>
		public int GetAssetIndex(string assetName, int layerIndex)
		{
			for (int index = 0; index < this.meshes.Count; index++)
			{
				if (this.meshes[index].Key.name == assetName && this.meshes[index].Value == layerIndex)
				{
					return index + 1;
				}
			}

			return 0;
		}

		public string GetAssetLayerName(int layerIndex)
		{
			// Built from the index alone: 2 gives "SubMesh2".
			return "SubMesh" + layerIndex;
		}

		public override void Load(IHxFxSystem hxFxSystemManager)
		{
			base.Load(hxFxSystemManager);
			this.meshStructBuffer = new HxFxRWBuffer<MeshStruct>(MeshStructBufferName, this.maxMeshCount, default(MeshStruct), HxFxRwBufferOption.CPUWritable);
			this.meshVertexBuffer = new HxFxRWBuffer<Vector4>(MeshVertexBufferName, this.maxVertexCount, Vector4.zero, HxFxRwBufferOption.CPUWritable);
			this.meshStructBuffer.Create(false);
			this.meshVertexBuffer.Create(false);
			// Set so that the first PreEvolve uploads whatever was registered before Load.
			this.dirty = true;
		}

		public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
		{
			base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
			if (this.dirty && this.meshStructBuffer != null)
			{
				MeshStruct[] structs = this.meshStructBuffer.WriteContent;
				for (int index = 0; index < this.meshStructs.Count; index++)
				{
					// Shifted by one so that each struct sits at the index GetMeshStructIndex
					// returned, leaving slot 0 at its default.
					structs[index + 1] = this.meshStructs[index];
				}

				// The whole vertex list is copied from the start on every upload.
				this.vertices.CopyTo(this.meshVertexBuffer.WriteContent);
				this.meshStructBuffer.Apply();
				this.meshVertexBuffer.Apply();
				this.dirty = false;
			}
		}

		public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
		{
			base.AddEvolveParameters(hxFxSystemManager, evolvePart);
			evolvePart.SetFrontBuffer(MeshStructBufferNameId, MeshStructBufferName, this.meshStructBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
			evolvePart.SetFrontBuffer(MeshVertexBufferNameId, MeshVertexBufferName, this.meshVertexBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
		}

		public override void Unload()
		{
			if (this.meshStructBuffer != null)
			{
				this.meshStructBuffer.Release();
				this.meshStructBuffer = null;
			}

			if (this.meshVertexBuffer != null)
			{
				this.meshVertexBuffer.Release();
				this.meshVertexBuffer = null;
			}

			this.meshes.Clear();
			this.meshStructs.Clear();
			this.vertices.Clear();
			base.Unload();
		}
	}
}
