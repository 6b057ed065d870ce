/*
 * Reorders the triangles of an object's mesh by their position along a world axis, so the index
 * buffer draws them in a fixed depth order. SortMesh keeps the first mesh it sees as a backup,
 * sorts a fresh copy of that backup on each call, and installs the copy through a provider. The
 * provider wraps either a SkinnedMeshRenderer or a MeshFilter with MeshRenderer. SetSortAxis sorts
 * only when the axis changes or nothing is sorted yet, and RestoreBackupMesh puts the backup back.
 * A second group of methods writes a _ZWrite value to the object's materials.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class MeshDepthSort : MonoBehaviour
{
    public Vector3 Axis { get { return this.axis; } }
    public bool HasSortedMesh { get { return this.hasSortedMesh; } }
    public bool UseMaterialDebug { get { return this.useMaterialDebug; } }

    /// <summary>
    /// Tells SortMesh whether the provider currently holds a sorted copy. False means the next
    /// SortMesh takes a new backup from the provider.
    /// </summary>
    [NonSerialized]
    private bool hasSortedMesh = false;
    /// <summary>
    /// The unsorted mesh that every sort starts from, so repeated sorts never build on an already
    /// sorted copy.
    /// </summary>
    private Mesh meshBackup = null;
    [NonSerialized]
    private Mesh sortedMeshCopy = null;
    private IMeshProvider meshProvider;
    private Vector3 axis;
    private bool useMaterialDebug = false;

    private static readonly string ZWriteShaderProperty = "_ZWrite";

    /// <summary>
    /// Created on first access, and a SkinnedMeshRenderer takes precedence over a MeshFilter and
    /// MeshRenderer pair. With neither, it logs an error and returns null. Because the field stays
    /// null, the lookup and the log repeat on every access.
    /// </summary>
    private IMeshProvider MeshProvider
    {
        get
        {
            if (this.meshProvider == null)
            {
                var skinnedMeshRenderer = this.GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null)
                {
                    this.meshProvider = new SkinnedMeshProvider(skinnedMeshRenderer);
                }
                else
                {
                    var meshRenderer = this.GetComponent<MeshRenderer>();
                    var meshFilter = this.GetComponent<MeshFilter>();
                    if (meshRenderer != null && meshFilter != null)
                    {
                        this.meshProvider = new StaticMeshProvider(meshFilter, meshRenderer);
                    }
                    else
                    {
                        Diagnostics.LogError("Component {0} in {1} requires either a SkinnedMeshRenderer or a MeshFilter and MeshRenderer component", this.GetType().FullName, this.name);
                    }
                }
            }

            return this.meshProvider;
        }
    }

    /// <summary>
    /// The mesh is re-sorted only if the axis differs from the stored one or no sorted mesh is
    /// installed. With sortMesh false, the new axis is stored but nothing is sorted. A later call
    /// with the same axis still sorts, because hasSortedMesh is still false.
    /// </summary>
    public void SetSortAxis(Vector3 worldAxis, bool sortMesh = true)
    {
        var hasDifferentAxis = this.axis != worldAxis;
        var needsSort = !this.hasSortedMesh;
        if (hasDifferentAxis || needsSort)
        {
            this.axis = worldAxis;
            if (sortMesh)
                this.SortMesh();
        }
    }

    public void SortMesh()
    {
        string newMeshSuffix = "_SortedCopy";
        if (!this.hasSortedMesh)
        {
            this.meshBackup = this.MeshProvider.GetMesh();
        }
        // Each call sorts a fresh instance of the backup, not the mesh currently installed.
        var sortedMesh = UnityEngine.Object.Instantiate(this.meshBackup);
        sortedMesh.name += newMeshSuffix;

        // Multiplying a Vector3 by a Matrix4x4 goes through a Vector4 with w = 0. The axis is
        // therefore rotated and scaled into local space without translation, and normalizing
        // removes the scale.
        Vector3 sortAxis = transform.worldToLocalMatrix * axis;
        sortAxis.Normalize();

        float minSortValue = float.MaxValue, maxSortValue = float.MinValue;
        var vertices = sortedMesh.vertices;
        var submeshCount = sortedMesh.subMeshCount;
        for (int i = 0; i < submeshCount; ++i)
        {
            this.SortSubmesh(sortedMesh, i, vertices, sortAxis, ref minSortValue, ref maxSortValue);
        }

        // The new copy is installed before the previous sorted copy is destroyed, so the renderer
        // never points at a destroyed mesh.
        this.MeshProvider.SetMesh(sortedMesh);
        this.hasSortedMesh = true;
        if (this.sortedMeshCopy != null)
            UnityEngine.Object.Destroy(this.sortedMeshCopy);
        this.sortedMeshCopy = sortedMesh;
    }

    /// <summary>
    /// Setting hasSortedMesh to false makes the next SortMesh read the mesh from the provider
    /// again, which at that point is this backup.
    /// </summary>
    public void RestoreBackupMesh()
    {
        this.MeshProvider.SetMesh(this.meshBackup);
        this.hasSortedMesh = false;
    }

    /// <summary>
    /// Writes 1 when zwrite is true and 0 when it is false into _ZWrite on each material the
    /// provider returns.
    /// </summary>
    public void SetMaterialDebugProperties(bool zwrite, bool debug)
    {
        float imZWrite = zwrite ? 1.0f : 0.0f;

        var mtls = this.MeshProvider.GetMaterials();
        for (int i = 0; i < mtls.Length; ++i)
        { 
            mtls[i].SetFloat(ZWriteShaderProperty, imZWrite);            
        }
    }

    /// <summary>
    /// Toggles on the stored flag, which Enable and Disable update after writing the materials.
    /// </summary>
    public void SwitchMaterialDebug()
    {
        if (useMaterialDebug)
        {
            DisableMaterialDebug();
        }
        else
        {
            EnableMaterialDebug();
        }
    }
    public void EnableMaterialDebug()
    {
        SetMaterialDebugProperties(true, true);
        this.useMaterialDebug = true;
    }
    public void DisableMaterialDebug()
    {
        SetMaterialDebugProperties(false, false);
        this.useMaterialDebug = false;
    }

    /// <summary>
    /// Submeshes that are not triangle lists are left untouched, with a warning. Otherwise each run
    /// of three indices becomes one SortingTriangle, and the array is sorted. The triangles are
    /// then written back in the new order over the same index array before SetIndices. Vertex data
    /// never changes, only the index order.
    /// </summary>
    private void SortSubmesh(Mesh mesh, int submesh, Vector3[] vertices, Vector3 sortAxis, ref float minSortValue, ref float maxSortValue)
    {
        if (mesh.GetTopology(submesh) != MeshTopology.Triangles)
        {
            Cyrotor.Diagnostics.LogWarning("Can not sort mesh with non-triangle topology");
            return;
        }

        var oldIndices = mesh.GetIndices(submesh);
        var sortedTriangles = new SortingTriangle[oldIndices.Length / 3];
        for (int i = 0; i < sortedTriangles.Length; ++i)
        {
            sortedTriangles[i].Index0 = oldIndices[3 * i];
            sortedTriangles[i].Index1 = oldIndices[3 * i + 1];
            sortedTriangles[i].Index2 = oldIndices[3 * i + 2];

            sortedTriangles[i].ComputeSortValue(vertices, sortAxis);
            minSortValue = Math.Min(minSortValue, sortedTriangles[i].SortValue);
            maxSortValue = Math.Max(maxSortValue, sortedTriangles[i].SortValue);
        }

        System.Array.Sort(sortedTriangles, new SortingTriangleComparer());

        for (int i = 0; i < sortedTriangles.Length; ++i)
        {
            oldIndices[3 * i] = sortedTriangles[i].Index0;
            oldIndices[3 * i + 1] = sortedTriangles[i].Index1;
            oldIndices[3 * i + 2] = sortedTriangles[i].Index2;
        }

        mesh.SetIndices(oldIndices, MeshTopology.Triangles, submesh);
    }

    private interface IMeshProvider
    {
        Material[] GetMaterials();
        Mesh GetMesh();
        void SetMesh(Mesh mesh);
    }

    private struct SortingTriangle
    {
        public int Index0, Index1, Index2;
        public float SortValue;

        /// <summary>
        /// Projects the triangle's centroid onto the axis. Vertices (0,0,0), (3,0,0) and (0,3,0)
        /// have centroid (1,1,0), so with axis (1,0,0) the sort value is 1.
        /// </summary>
        public void ComputeSortValue(Vector3[] vertices, Vector3 sortAxis)
        {
            var p0 = vertices[Index0];
            var p1 = vertices[Index1];
            var p2 = vertices[Index2];

            var centroid = 1.0f / 3.0f * (p0 + p1 + p2);
            this.SortValue = Vector3.Dot(centroid, sortAxis);
        }
    }

    /// <summary>
    /// Orders by descending SortValue: when t1 has the larger value, the comparer returns -1 and t1
    /// comes first. With a camera's forward vector as the axis, the triangles farthest ahead of the
    /// camera are drawn first.
    /// </summary>
    private class SortingTriangleComparer : IComparer<SortingTriangle>
    {
        public int Compare(SortingTriangle t1, SortingTriangle t2)
        {
            if (t2.SortValue == t1.SortValue)
                return 0;
            return t2.SortValue < t1.SortValue ? -1 : 1;
        }
    }

    /// <summary>
    /// Reads and replaces the mesh through MeshFilter.mesh, and reads the materials through
    /// MeshRenderer.materials.
    /// </summary>
    private class StaticMeshProvider : IMeshProvider
    {
        public StaticMeshProvider(MeshFilter meshFilter, MeshRenderer meshRenderer)
        {
            this.MeshFilter = meshFilter;
            this.MeshRenderer = meshRenderer;
        }

        public MeshRenderer MeshRenderer { get; set; }
        public MeshFilter MeshFilter { get; set; }

        public Material[] GetMaterials()
        {
            return this.MeshRenderer.materials;
        }

        public Mesh GetMesh()
        {
            return this.MeshFilter.mesh;
        }

        public void SetMesh(Mesh mesh)
        {
            this.MeshFilter.mesh = mesh;
        }
    }

    /// <summary>
    /// Works on the renderer's sharedMesh rather than on a per-renderer mesh property.
    /// </summary>
    private class SkinnedMeshProvider : IMeshProvider
    {
        public SkinnedMeshProvider(SkinnedMeshRenderer skinnedMeshRenderer)
        {
            this.SkinnedMeshRenderer = skinnedMeshRenderer;
        }

        public SkinnedMeshRenderer SkinnedMeshRenderer { get; set; }

        public Material[] GetMaterials()
        {
            return this.SkinnedMeshRenderer.materials;
        }

        public Mesh GetMesh()
        {
            return this.SkinnedMeshRenderer.sharedMesh;
        }

        public void SetMesh(Mesh mesh)
        {
            this.SkinnedMeshRenderer.sharedMesh = mesh;
        }
    }
}
