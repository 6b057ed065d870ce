/*
 * Shape defined by the mesh on its MeshFilter: containment is a raycast against its MeshCollider,
 * bounds come from the renderer and area is summed over the mesh triangles. Awake runs
 * ApplyScaleFactor(1f) so the collider and cached area match the mesh from the start.
 */
namespace Generator.Shapes
{
  using UnityEngine;
  using CoreUtils;
  using Geometry2D;
  using System.Collections.Generic;
  using System.Linq;

  [RequireComponent(typeof(MeshFilter))]
  [RequireComponent(typeof(MeshCollider))]
  [RequireComponent(typeof(MeshRenderer))]
  public class MeshShape :
    Generator.Items.Shape
  {
    public MeshShape() : base()
    {
    }

    protected float totalArea {
      get;
      set;
    }

    public override float InsideFactor(Vector2 position)
    {
      // No gradient here: any contained point scores 1, any other -1.
      if (Contains(position))
      {
        return 1f;
      }

      return -1f;
    }

    public override bool Contains(Vector2 position)
    {
      // The ray starts at z = 99 and points toward negative z; the hit details are discarded and
      // only whether the collider was struck matters.
      var ray = new Ray(new Vector3(-position.x, position.y, 99f), Vector3.back);
      RaycastHit hit = new RaycastHit();

      return GetComponent<MeshCollider>().Raycast(ray, out hit, float.PositiveInfinity);
    }

    public override float TotalArea
    {
      get
      {
        return totalArea;
      }
    }

    public override Bounds Bounds {
      get
      {
        return GetComponent<MeshRenderer>().bounds;
      }
    }

    public override void ApplyScaleFactor(float sf)
    {
      // Triangles are copied before Clear, which drops them; vertices are scaled about the mesh's
      // local origin.
      var triangles = new List<int>(GetComponent<MeshFilter>().mesh.triangles);
      var vertices = new List<Vector3>(GetComponent<MeshFilter>().mesh.vertices.Select(v => new Vector3(v.x * sf, v.y * sf, v.z * sf)));
      GetComponent<MeshFilter>().mesh.Clear();
      GetComponent<MeshFilter>().mesh.SetVertices(vertices);
      GetComponent<MeshFilter>().mesh.SetTriangles(triangles, 0);
      GetComponent<MeshCollider>().sharedMesh = GetComponent<MeshFilter>().mesh;
      ComputeArea();
      DebugTrace.Log($"Applying scale {sf} onto MeshShape {gameObject.name}, total area : {totalArea}");
    }

    protected override void Awake()
    {
      base.Awake();
      ApplyScaleFactor(1f);
    }

    protected void ComputeArea()
    {
      totalArea = 0f;
      Mesh m = GetComponent<MeshFilter>().mesh;
      int triangleCount = m.triangles.Length / 3;
      for (int i = 0; i < triangleCount; ++i)
      {
        // Each triangle's area is half the length of the cross product of two edges from its first
        // vertex: edges (2,0,0) and (0,3,0) give 3.
        totalArea += TriangleArea(m.vertices[m.triangles[3 * i + 2]] - m.vertices[m.triangles[3 * i]],
                                  m.vertices[m.triangles[3 * i + 1]] - m.vertices[m.triangles[3 * i]]);
      }
    }

    protected float TriangleArea(Vector3 u, Vector3 v)
    {
      return 0.5f * Vector3.Cross(u, v).magnitude;
    }
  }
}
