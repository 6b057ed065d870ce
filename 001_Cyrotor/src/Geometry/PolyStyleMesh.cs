/*
 * Converts an indexed mesh into an unshared layout in which every triangle owns three consecutive
 * vertices, so per-face normals and colours can be attached without affecting neighbouring faces.
 * PrepareFrom rewrites triangles as the identity sequence and copies each per-vertex attribute
 * through the source index. ComputeNormal and the processor's batching both rely on vertices 3t,
 * 3t+1 and 3t+2 belonging to triangle t.
 */
using UnityEngine;

namespace Geometry {
	public class PolyStyleMesh : BasicMesh {
		public PolyStyleMesh() { }
		public PolyStyleMesh(BasicMesh mesh) {
			PrepareFrom(mesh);
		}

		/// <summary>
		/// One colour per triangle, indexed by triangle id; the processor reads it for every
		/// triangle when building vertex colours, so it must hold at least one entry per triangle.
		/// </summary>
		public Color32[] triangleColors { get; set; }

		//assuming only counterclockwise triangle winding
		public Vector3 ComputeNormal(int triangleId) {
			// Needs the flattened layout from PrepareFrom: takes the three consecutive vertices of
			// the triangle and returns the normalised cross product of edges v1-v0 and v2-v0.
			return  Vector3.Cross(
				vertices[(3*triangleId + 1)] - vertices[(3*triangleId)],
				vertices[(3*triangleId + 2)] - vertices[(3*triangleId)]
			).normalized;
		}

		public void PrepareFrom(BasicMesh mb) {
			// Without source triangles nothing is rebuilt, and every array on this object is left
			// as it was.
			if(mb.triangles == null) return;

			// Integer division drops any trailing indices that do not form a whole triangle.
			// Example: source triangles {0,1,2, 2,1,3} over four vertices become six vertices with
			// triangles {0,1,2,3,4,5}, and vertex 3 is a copy of source vertex 2.
			int numTriangles = mb.triangles.Length / 3;

			triangles = new int[numTriangles * 3];
			for(int i = 0; i < numTriangles; i++) {
				triangles[3 * i + 0] = 3 * i + 0;
				triangles[3 * i + 1] = 3 * i + 1;
				triangles[3 * i + 2] = 3 * i + 2;
			}

			//vertices
			if(mb.vertices != null) {
				vertices = new Vector3[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					vertices[3 * i + 0] = mb.vertices[mb.triangles[3 * i + 0]];
					vertices[3 * i + 1] = mb.vertices[mb.triangles[3 * i + 1]];
					vertices[3 * i + 2] = mb.vertices[mb.triangles[3 * i + 2]];
				}
			}

			//colors
			if(mb.colors != null) {
				colors = new Color32[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					colors[3 * i + 0] = mb.colors[mb.triangles[3 * i + 0]];
					colors[3 * i + 1] = mb.colors[mb.triangles[3 * i + 1]];
					colors[3 * i + 2] = mb.colors[mb.triangles[3 * i + 2]];

			} } else if(triangleColors != null) {
				colors = new Color32[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					colors[3 * i + 0] = triangleColors[i];
					colors[3 * i + 1] = triangleColors[i];
					colors[3 * i + 2] = triangleColors[i];
			} }			

			//uv1
			if(mb.uv != null) {
				uv = new Vector2[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					uv[3 * i + 0] = mb.uv[mb.triangles[3 * i + 0]];
					uv[3 * i + 1] = mb.uv[mb.triangles[3 * i + 1]];
					uv[3 * i + 2] = mb.uv[mb.triangles[3 * i + 2]];
				}
			} else { //need uv array
				// A zero-filled uv array is created even when the source has none, because the
				// processor appends a uv for every vertex it batches.
				uv = new Vector2[numTriangles * 3];
			}

			//uv2
			if(mb.uv2 != null) {
				uv2 = new Vector2[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					uv2[3 * i + 0] = mb.uv2[mb.triangles[3 * i + 0]];
					uv2[3 * i + 1] = mb.uv2[mb.triangles[3 * i + 1]];
					uv2[3 * i + 2] = mb.uv2[mb.triangles[3 * i + 2]];
			} }

			//normals
			if(mb.normals != null) {
				normals = new Vector3[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					normals[3 * i + 0] = mb.normals[mb.triangles[3 * i + 0]];
					normals[3 * i + 1] = mb.normals[mb.triangles[3 * i + 1]];
					normals[3 * i + 2] = mb.normals[mb.triangles[3 * i + 2]];
			} }
			
			//tangents
			if(mb.tangents != null) {
				tangents = new Vector3[numTriangles * 3];
				for(int i = 0; i < numTriangles; i++) {
					tangents[3 * i + 0] = mb.tangents[mb.triangles[3 * i + 0]];
					tangents[3 * i + 1] = mb.tangents[mb.triangles[3 * i + 1]];
					tangents[3 * i + 2] = mb.tangents[mb.triangles[3 * i + 2]];
			} }
		}
	}
}
