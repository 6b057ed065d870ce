/*
 * Scales a mesh per axis without changing the original asset. Vertices of the original mesh are
 * copied once, multiplied by the scale and written to the filter's own mesh instance. The first
 * time that mesh has no triangles, the triangles and vertex attributes are copied over too. Runs
 * in edit mode, and Update rescales whenever the scale changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshScaler : MonoBehaviour {


	bool meshAlreadyCopied = false;
	[SerializeField] MeshFilter meshFilter;
	[SerializeField] Mesh originalMesh;
	Vector3[] originalVertices;
	[SerializeField] Vector3 scale = Vector3.one;
	/// <summary>
	/// Starts at zero, so the first Update rescales unless the scale is zero.
	/// </summary>
	Vector3 previousScale;
	Vector3[] vertices;


	public void Scale(Vector3 scale){
		this.scale = scale;
		Scale();
	}

	void Reset(){
		// Editor reset takes this object's filter and its current shared mesh as the original.
		meshFilter = GetComponent<MeshFilter>();
		originalMesh = meshFilter.sharedMesh;
	}
	
	void Scale(){
		
		if(originalMesh == null){
			return;
		}
		
		int vertexCount = originalMesh.vertexCount;
		if(vertices == null){
			vertices = new Vector3[vertexCount];
		}
		if(originalVertices == null){
			originalVertices = new Vector3[vertexCount];
			for(int i = 0; i < vertexCount; i++){
				originalVertices[i] = originalMesh.vertices[i];
			}
		}
		for(int i = 0; i < originalVertices.Length; i++){
			vertices[i] = originalVertices[i];
			// Component-wise product: scale (2, 1, 0.5) turns vertex (1, 1, 1) into (2, 1, 0.5).
			vertices[i] = new Vector3(scale.x * vertices[i].x, scale.y * vertices[i].y, scale.z * vertices[i].z);
		}
		
		if(meshFilter.mesh == null){
			meshFilter.mesh = new Mesh();
		}
		
		// Vertices are set before triangles so the copied indices refer to existing vertices.
		meshFilter.mesh.vertices = vertices;
		
		if(!meshAlreadyCopied && meshFilter.mesh.triangles.Length < 1){
			meshFilter.mesh.triangles = originalMesh.triangles;
			meshFilter.mesh.colors = originalMesh.colors;
			meshFilter.mesh.colors32 = originalMesh.colors32;
			meshFilter.mesh.normals = originalMesh.normals;
			meshFilter.mesh.tangents = originalMesh.tangents;
			meshFilter.mesh.uv = originalMesh.uv;
			meshAlreadyCopied = true;
		}
	}
	
	void Start(){
		Scale(scale);
	}
	
	void Update(){
		if(scale != previousScale){
			Scale(scale);
			previousScale = scale;
		}
	}
}
