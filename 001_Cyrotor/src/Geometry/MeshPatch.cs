using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Geometry
{
	/// <summary>
	/// MeshPatch represents a set of vertices/triangles/normals/texture-coordinates/color data
	/// that can be easily "copied" and "inserted" into a larger structure.
	/// </summary>
	public class MeshPatch
	{
		protected static int CurrentId = 0;

		public MeshPatch()
		{
			// Ids count up from a static counter, so they are unique only within one run and are
			// not guarded against threads creating patches at once.
			Id = CurrentId++;

			Vertices = new List<Vector3>();
			Normals = new List<Vector3>();
			TextureUV = new List<Vector2>();
			Triangles = new List<int>();
			Colors = new List<Color32>();
		}

		/// <summary>
		/// Vertices in the MeshPatch patch mesh.
		/// </summary>
		public List<Vector3> Vertices { get; protected set; }

		/// <summary>
		/// Normals in the MeshPatch patch mesh.
		/// </summary>
		public List<Vector3> Normals { get; protected set; }

		/// <summary>
		/// Texture coords (UV) in the MeshPatch patch mesh.
		/// </summary>
		public List<Vector2> TextureUV { get; protected set; }

		/// <summary>
		/// The triangles in the MeshPatch.
		/// </summary>
		public List<int> Triangles { get; protected set; }
		
		/// <summary>
		/// Colors in the MeshPatch patch.
		/// </summary>
		public List<Color32> Colors { get; protected set; }

		/// <summary>
		/// Index of the texture associated with this patch.
		/// </summary>
		public int TextureIndex { get; set; }

		/// <summary>
		/// This is intended to be a simple tag that you can toggle to use however you like.
		/// </summary>
		public bool IsVisible { get; set; }

		/// <summary>
		/// A unique identifier for this patch mesh.  
		/// </summary>
		public int Id { get; protected set; }

		/// <summary>
		/// Clears the patch of all data.
		/// </summary>
		public void Clear()
		{
			Vertices.Clear();
			Normals.Clear();
			TextureUV.Clear();
			Triangles.Clear();
			Colors.Clear();
		}

		/// <summary>
		/// Creates a copy of this patch.
		/// </summary>
		public MeshPatch Clone()
		{
			// The copy takes a new Id, and it shares no list with the source, because the items
			// are copied into its own lists.
			var patch = new MeshPatch();
			patch.TextureIndex = TextureIndex;
			patch.IsVisible = IsVisible;

			patch.Vertices.AddRange(Vertices);
			patch.Normals.AddRange(Normals);
			patch.TextureUV.AddRange(TextureUV);
			patch.Triangles.AddRange(Triangles);
			patch.Colors.AddRange(Colors);

			return patch;
		}

		/// <summary>
		/// Helper function to add a triangle (assumed facing towards us) to the mesh without bothering to worry about the 
		/// details of indexing (advanced indexing required when not using trivial vertices).
		/// Calling this method also adds basic texture coordinate information, for use with simple textures (i.e. point 0,0 in the uv map...the rest arbitrarily,
		/// it's assumed that the user is likely to use a procedural texture shader).
		/// </summary>
		public void AddFlatTriangle(Vector3 va, Vector3 vb, Vector3 vc, Vector3 normal)
		{
			// Get the index.
			var index = Vertices.Count;

			// Vertices of the triangle.
			Vertices.Add(va);
			Vertices.Add(vb);
			Vertices.Add(vc);

			// Triangle vertices are clockwise indices
			Triangles.Add(index);
			// Each call adds three new vertices, so triangles never share vertices; a quad built
			// from two calls takes six vertices rather than four.
			Triangles.Add(index + 1);
			Triangles.Add(index + 2);

			// Face normals
			for (int i = 0; i < 3; i++)
			{
				Normals.Add(normal);
			}

			// Put UV coords down in the (0, 0) -> (1, 1) range that you can use for procedural textures.
			TextureUV.Add(new Vector2(0.0f, 0.0f));
			// Each triangle takes the same three corners of the unit square, so neighboring
			// triangles never share a continuous UV layout.
			TextureUV.Add(new Vector2(1.0f, 0.0f));
			TextureUV.Add(new Vector2(0.0f, 1.0f));
		}

		/// <summary>
		/// Helper function to add a triangle (assumed facing towards us) to the mesh without bothering to worry about the 
		/// details of indexing (advanced indexing required when not using trivial vertices).
		/// Calling this method also adds basic texture coordinate information, for use with simple textures (i.e. point 0,0 in the uv map...the rest arbitrarily,
		/// it's assumed that the user is likely to use a procedural texture shader).
		/// </summary>
		public void AddFlatTriangle(Vector3 va, Vector3 vb, Vector3 vc, Vector3 normal, Color32 color)
		{
			AddFlatTriangle(va, vb, vc, normal);
			// One color for each of the three vertices just added, keeping Colors the same length
			// as Vertices when every triangle takes this overload.
			Colors.Add(color);
			Colors.Add(color);
			Colors.Add(color);
		}

		/// <summary>
		/// Appends all data of another patch to this one, offsetting its triangle indices.
		/// </summary>
		public MeshPatch Absorb(MeshPatch other)
		{
			// Get the index.
			var vertexCount = Vertices.Count;

			// Add all vertices.
			Vertices.AddRange(other.Vertices);
			// Each list is appended on its own, so if one patch has colors and the other does not,
			// colors stop lining up with vertices.
			Normals.AddRange(other.Normals);
			TextureUV.AddRange(other.TextureUV);
			Colors.AddRange(other.Colors);

			// Add all triangles at an offset equal to the starting index.
			Triangles.AddRange(other.Triangles.Select(t => vertexCount + t));

			return this;
		}

		/// <summary>
		/// Reads from an existing Unity Mesh object.
		/// </summary>
		public void ReadFromMesh(Mesh mesh)
		{
			// These lists replace the patch's own lists, so any reference a caller held to the old
			// Vertices or Triangles list no longer tracks this patch.
			Vertices = new List<Vector3>(mesh.vertices);
			Normals = new List<Vector3>(mesh.normals);
			TextureUV = new List<Vector2>(mesh.uv);
			Triangles = new List<int>(mesh.triangles);
			Colors = new List<Color32>(mesh.colors32);
		}

		/// <summary>
		/// Writes to an existing Unity Mesh object.
		/// </summary>
		public void WriteToMesh(Mesh mesh)
		{
			// Clear everything.
			mesh.Clear();

			// Each array is assigned only when non-empty, so an empty list leaves that channel
			// unset after Clear rather than assigning a zero-length array.
			if (Vertices.Count > 0)
			{
				mesh.vertices = Vertices.ToArray();
			}

			if (Normals.Count > 0)
			{
				mesh.normals = Normals.ToArray();
			}

			if (TextureUV.Count > 0)
			{
				mesh.uv = TextureUV.ToArray();
			}

			if (Triangles.Count > 0)
			{
				// Triangles are assigned after vertices because Unity checks the indices against
				// the current vertex count; swapping this order would fail once indices reach past
				// the vertices already set.
				mesh.triangles = Triangles.ToArray();
			}

			if (Colors.Count > 0)
			{
				mesh.colors32 = Colors.ToArray();
			}
		}

		/// <summary>
		/// Creates a new Unity Mesh object from this patch.
		/// </summary>
		public Mesh CreateMesh()
		{
			var mesh = new Mesh();
			WriteToMesh(mesh);
			return mesh;
		}
	}
}
