/*
 * Circular shape centred on its transform's position with radius Radius, drawn as a 60-sided
 * polygon mesh that also feeds the mesh collider. ComputeGeometry rebuilds the cached mesh,
 * collider and bounds, and runs when cloning and when scaling.
 */
namespace Generator.Shapes
{
  using UnityEngine;

  [RequireComponent(typeof(MeshFilter))]
  [RequireComponent(typeof(MeshRenderer))]
  public class DiskShape :
    Generator.Items.Shape
  {
    public float Radius;

    private void ComputeGeometry()
    {
      // The mesh is built around the local origin; bounds are then placed at the world position
      // with width and height 2 * Radius and zero depth.
      GetComponent<MeshFilter>().mesh = Geometry2D.TriangleFan.MakeRegularPolygon((Vector2)Vector3.zero, 60, Radius).CreatePatch2D().CreateMesh();
      this.bounds = new Bounds(transform.position, new Vector3(2 * Radius, 2 * Radius));
      GetComponent<MeshCollider>().sharedMesh = GetComponent<MeshFilter>().mesh;
    }

    public DiskShape() : base()
    {
    }

    public override float InsideFactor(Vector2 position)
    {
      // 1 at the centre, 0 on the rim, negative outside: radius 10 at distance 5 gives 0.5, at
      // distance 15 gives -0.5.
      return (Radius - Vector2.Distance(transform.position, position)) / Radius;
    }

    public override bool Contains(Vector2 position)
    {
      return Vector2.Distance(position, transform.position) <= Radius;
    }

    public override float TotalArea
    {
      get
      {
        return Mathf.PI * Radius * Radius;
      }
    }

    private Bounds bounds {
      get;
      set;
    }

    public override Bounds Bounds {
      get
      {
        return this.bounds;
      }
    }

    public override GameObject CloneToObject()
    {
      var result = new GameObject();

      result.AddComponent<MeshFilter>();
      result.AddComponent<MeshRenderer>();
      result.AddComponent<MeshCollider>();
      result.AddComponent<DiskShape>();
      // Radius has to be set before ComputeGeometry, which builds the mesh from it.
      result.GetComponent<DiskShape>().Radius = Radius;
      result.GetComponent<DiskShape>().ComputeGeometry();
      result.GetComponent<MeshRenderer>().material = GetComponent<MeshRenderer>().material;
      result.GetComponent<MeshCollider>().sharedMesh = result.GetComponent<MeshFilter>().mesh;

      return result;
    }

    public override void ApplyScaleFactor(float sf)
    {
      Radius *= sf;
      ComputeGeometry();
      HasBoundsComputed = true;
    }
  }
}
