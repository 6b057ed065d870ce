/*
 * Collects flattened meshes under integer ids and, on Commit, packs them into Unity GameObjects
 * under one master object, each with a renderer and a collider sharing the same Unity mesh. Small
 * meshes are grouped greedily up to batchSize vertices, and a mesh too large for any batch is cut
 * into consecutive chunks over several GameObjects. While building, Commit records which stored
 * mesh and triangle each collider triangle came from, and Find maps a physics raycast hit back
 * through that table. Stored meshes must be in the flattened layout with uv and triangleColors
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Geometry
{
	public class PolyStyleMeshProcessor : MeshProcessor<PolyStyleMesh> {
		public PolyStyleMeshProcessor()
			: base() {
			this.meshes = new Dictionary<int, PolyStyleMesh>();
		}

		/// <summary>
		/// Grows with every Insert and never decreases, so ids of removed meshes are never handed
		/// out again.
		/// </summary>
		private int currentId = 0;
		/// <summary>
		/// Vertex cap per generated Unity mesh, 63000. It is a multiple of 3, so chunks of a large
		/// mesh always start on a triangle boundary, and it stays below the 65535 vertices
		/// addressable by Unity's default 16-bit index format.
		/// </summary>
		private int batchSize = 21000 * 3;
		private Dictionary<int, PolyStyleMesh> meshes;
		/// <summary>
		/// Keyed by GameObject instance id, then by triangle index within that object's Unity mesh.
		/// It stays null until the first Commit, and until then Find returns null.
		/// </summary>
		private Dictionary<int, Dictionary<int, MeshProcessor<PolyStyleMesh>.PickInfo>> pickInfoFromColliderTriangle;
		private GameObject committedMaster;

		public Material Material { get; set; }

		public override int Insert(PolyStyleMesh meshBase) {
			meshes.Add(currentId, meshBase);
			UnityEngine.Debug.Log(string.Format("[Processor] Inserting mesh {0} with {1} vertices", currentId, meshBase.vertices.Length));
			currentId++;
			return currentId - 1;
		}

		public override int InsertAt(PolyStyleMesh meshBase, Vector3 position, Quaternion rotation) {
			// Calls Rotate before Translate on the given mesh, then stores that same object.
			meshBase.Rotate(rotation);
			meshBase.Translate(position);
			return this.Insert(meshBase);
		}

		/// <summary>
		/// Only overwrites an existing id; an unknown id is not added and false is returned.
		/// </summary>
		public override bool Replace(int id, PolyStyleMesh meshBase) {
			if(meshes.ContainsKey(id)) { meshes[id] = meshBase; return true; }
			return false;
		}

		public override PolyStyleMesh Remove(int id) {
			if(meshes.ContainsKey(id)) {
			    PolyStyleMesh removedMesh = meshes[id];
			    meshes.Remove(id);
			    return removedMesh;
			}
			return null;
		}

		public override PolyStyleMesh GetMesh(int id) {
			if(meshes.ContainsKey(id))
				return meshes[id];
			return null;
		}

		public override MeshProcessor<PolyStyleMesh>.PickInfo Find(Ray ray) {
			RaycastHit hit;
			Physics.Raycast(ray, out hit);
			// Returns null when the ray hits nothing, when no Commit has run yet, or when the hit
			// collider or triangle is not in the table.
			if(hit.collider != null && pickInfoFromColliderTriangle != null) {
				int id = hit.collider.gameObject.GetInstanceID();
				Dictionary<int, MeshProcessor<PolyStyleMesh>.PickInfo> infos;
				if(pickInfoFromColliderTriangle.TryGetValue(id, out infos) && infos.ContainsKey(hit.triangleIndex))
					return infos[hit.triangleIndex];
				
			}
			return null;
		}

		/// <summary>
		/// Each call discards the previous master object and rebuilds everything from the current
		/// meshes, so changes made by Insert, Replace or Remove become visible only after Commit.
		/// </summary>
		public override void Commit() {
			//master gameobject
			if(committedMaster != null)
				UnityEngine.Object.Destroy(committedMaster);
			GameObject masterGO = new GameObject("MasterGO");
			committedMaster = masterGO;

			pickInfoFromColliderTriangle = new Dictionary<int, Dictionary<int, MeshProcessor<PolyStyleMesh>.PickInfo>>();
			
			int goId = 0, meshEntryPoint = 0;
			int meshFromBigMesh = -1;
			// Because this is a do-while loop, an empty processor still produces one empty
			// GameObject.
			HashSet<int> meshIdsToDo = new HashSet<int>(meshes.Keys);
			do {
				//do a new gameobject and repeat until no more batching action
				HashSet<int> nextBatch = new HashSet<int>();
				foreach(int id in meshIdsToDo) {
					// Greedy first fit: a mesh joins if its vertices plus those already in the
					// batch stay within batchSize, so a mesh above batchSize on its own never
					// joins.
					if(meshes[id].vertices.Length + nextBatch.Sum(x => meshes[x].vertices.Length) <= batchSize) {
						nextBatch.Add(id);
				} }

				meshIdsToDo.RemoveWhere(i => nextBatch.Contains(i));
				GameObject go = this.MakeNextGO(masterGO, goId++);
				//new vectors
				List<Vector3> unityVertices = new List<Vector3>();
				List<int> unityTriangles = new List<int>();
				List<Vector3> unityNormals = new List<Vector3>();
				List<Color32> unityColors = new List<Color32>();
				List<Vector2> unityUVs = new List<Vector2>();
			
				// An empty batch means every remaining mesh alone exceeds batchSize, so First()
				// picks an oversized one. meshEntryPoint stays non-zero between chunks, even when
				// small meshes are batched in between, so the same mesh is resumed. Example:
				// 150000 vertices give chunks of 63000, 63000 and 24000 starting at 0, 63000 and
				// 126000.
				if(nextBatch.Count < 1 && meshIdsToDo.Count > 0) { //partition a mesh in big chunks
					if(meshEntryPoint == 0)
						meshFromBigMesh = meshIdsToDo.First();
					PolyStyleMesh mesh = meshes[meshFromBigMesh];
					int howMany = Math.Min(batchSize, mesh.vertices.Length - meshEntryPoint);
					for(int i = 0; i < howMany; i++) {
						int triIndex = (meshEntryPoint + i)/3;
						if(i % 3 == 0) {
							// Key i/3 is the triangle's index inside this chunk's Unity mesh,
							// which is what the raycast reports; triIndex is its index in the
							// whole stored mesh.
							this.pickInfoFromColliderTriangle [go.GetInstanceID()].Add(i/3, new MeshProcessor<PolyStyleMesh>.PickInfo() {
								mesh = meshFromBigMesh,
								triangleId = triIndex
							});
						}
						unityVertices.Add(mesh.vertices[(meshEntryPoint + i)]);
						// Flattened triangles are the identity sequence, so subtracting the entry
						// point yields chunk-local indices 0 to howMany-1.
						unityTriangles.Add(mesh.triangles[(meshEntryPoint + i)] - meshEntryPoint);
						unityUVs.Add(mesh.uv[(meshEntryPoint + i)]);
						unityNormals.Add(mesh.ComputeNormal(triIndex));
						unityColors.Add(mesh.triangleColors[triIndex]);
					}
					
					meshEntryPoint += howMany;
					
					if(meshEntryPoint >= mesh.vertices.Length) { //remove element from pool
						meshIdsToDo.Remove(meshFromBigMesh);
						meshEntryPoint = 0;
					}
				} else {
					int triIndexOffset = 0;
					foreach(int id in nextBatch) {
						unityVertices.AddRange(meshes[id].vertices);
						unityUVs.AddRange(meshes[id].uv);
						for(int i = 0; i < meshes[id].triangles.Length / 3; i++) {
							// The vertex offset is 3*triIndexOffset because flattened meshes have
							// three vertices per triangle. Example: after a 10-triangle mesh, the
							// next mesh's triangle 0 becomes indices 30, 31, 32 with pick key 10.
							unityTriangles.Add(3 * triIndexOffset + meshes[id].triangles[3 * i + 0]);
							unityTriangles.Add(3 * triIndexOffset + meshes[id].triangles[3 * i + 1]);
							unityTriangles.Add(3 * triIndexOffset + meshes[id].triangles[3 * i + 2]);

							this.pickInfoFromColliderTriangle [go.GetInstanceID()].Add(triIndexOffset + i, new MeshProcessor<PolyStyleMesh>.PickInfo() {
								mesh = id,
								triangleId = i
							});
							// The face normal and triangle colour are repeated on all three
							// vertices, which gives flat shading.
							Vector3 normal = meshes[id].ComputeNormal(i);
							Color32 col = meshes[id].triangleColors[i];
							for(int j = 0; j < 3; j++) {
								unityNormals.Add(normal);
								unityColors.Add(col);
							}
						}
						triIndexOffset += meshes[id].triangles.Length / 3;
					}
				}

				Mesh unityMesh = new Mesh();
				unityMesh.vertices = unityVertices.ToArray();
				unityMesh.triangles = unityTriangles.ToArray();
				unityMesh.normals = unityNormals.ToArray();
				unityMesh.uv = unityUVs.ToArray();
				unityMesh.colors32 = unityColors.ToArray();

				//update gameobject mesh
				go.GetComponent<MeshFilter>().mesh = unityMesh;
				// The collider uses the same mesh, so hit.triangleIndex lines up with the keys
				// recorded above.
				go.GetComponent<MeshCollider>().sharedMesh = unityMesh;

			} while(meshIdsToDo.Count > 0);
		}

		private GameObject MakeNextGO(GameObject master, int id) {
			GameObject go = new GameObject(string.Format("MeshObject{0}", id));
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>();
			go.transform.parent = master.transform;
			go.GetComponent<MeshRenderer>().material = this.Material;
			// This empty table must exist before Commit's loops run, because they add to it
			// through the indexer without checking.
			this.pickInfoFromColliderTriangle.Add(go.GetInstanceID(), new Dictionary<int, MeshProcessor<PolyStyleMesh>.PickInfo>());
			return go;
		}
	}
}
