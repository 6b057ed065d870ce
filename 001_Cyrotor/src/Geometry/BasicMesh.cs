using UnityEngine;

namespace Geometry
{
	/// <summary>
	/// Mesh data held on the CPU side, laid out as an engine mesh: vertices with their per-vertex
	/// attributes, and three vertex indices per triangle.
	/// </summary>
	public class BasicMesh
	{
		public Vector3[] vertices { get; set; }

		public int[] triangles { get; set; }

		public Color32[] colors { get; set; }

		public Vector2[] uv { get; set; }

		public Vector2[] uv2 { get; set; }

		public Vector3[] normals { get; set; }

		public Vector3[] tangents { get; set; }

		/// <summary>Turns the vertices, normals and tangents about the mesh origin.</summary>
		public void Rotate(Quaternion rotation)
		{
			foreach (Vector3[] vectors in new[] { this.vertices, this.normals, this.tangents })
			{
				for (int index = 0; vectors != null && index < vectors.Length; index++)
				{
					vectors[index] = rotation * vectors[index];
				}
			}
		}

		public void Translate(Vector3 offset)
		{
			for (int index = 0; this.vertices != null && index < this.vertices.Length; index++)
			{
				this.vertices[index] += offset;
			}
		}
	}
}
