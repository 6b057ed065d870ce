using UnityEngine;

namespace Geometry
{
	/// <summary>
	/// An abstract base class to handle mesh processing.
	/// </summary>
	/// <typeparam name="MeshType">The type of meshes to be processed.</typeparam>
	public abstract class MeshProcessor<MeshType>
		where MeshType : BasicMesh
	{
		/// <summary>
		/// Holds the id of the mesh a Find hit and the index of the triangle within it.
		/// </summary>
		public class PickInfo
		{
			public int mesh;
			public int triangleId;
		}

		public abstract PickInfo Find(Ray ray);
		public abstract int Insert(MeshType m);
		public abstract int InsertAt(MeshType m, Vector3 position, Quaternion rotation);
		public abstract bool Replace(int id, MeshType m);
		public abstract MeshType Remove(int id);
		public abstract MeshType GetMesh(int id);
		/// <summary>
		/// Insert, Replace and Remove calls are expected to take effect only when this method runs.
		/// </summary>
		public abstract void Commit();
	}
}
