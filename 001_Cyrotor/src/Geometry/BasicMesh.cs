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
	}
}
