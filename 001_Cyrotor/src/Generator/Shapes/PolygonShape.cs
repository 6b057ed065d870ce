/*
 * Polygon shape whose Corners are offsets from the transform's position; ComputeFan turns them
 * into a triangle fan around the origin, a mesh, a collider mesh, bounds and the distance to the
 * nearest corner. Awake and ApplyScaleFactor both call ComputeFan, so every cached value follows
 * Corners.
 */
namespace Generator.Shapes
{
  using UnityEngine;
  using System.Collections.Generic;
  using System.Linq;

  using Geometry2D;
  using CoreUtils;

  [RequireComponent(typeof(MeshFilter))]
  [RequireComponent(typeof(MeshCollider))]
  [RequireComponent(typeof(MeshRenderer))]
  public class PolygonShape :
    Generator.Items.Shape
  {
    public List<Vector2> Corners;

    protected Bounds bounds;

    protected Geometry2D.TriangleFan fan;
    protected float radius;

    public Geometry2D.TriangleFan RawPolygon
    {
      get
      {
        return fan;
      }
    }

    public PolygonShape() : base()
    {
    }

    public override float InsideFactor(Vector2 position)
    {
      // A zero radius, as when a corner sits on the centre, gives 0 instead of dividing by it.
      if (radius <= 0)
      {
        return 0f;
      }

      // Radius 2 at distance 1 gives 0.5; a point within the radius but outside the polygon is
      // pushed just below 0.
      float result = (radius - (position - (Vector2)transform.position).magnitude) / radius;

      if (result >= 0 && !Contains(position))
      {
        result = -Mathf.Epsilon;
      }

      return result;
    }

    public override bool Contains(Vector2 position)
    {
      // The point is moved into the fan's local frame before the test.
      return fan.Contains((Point)(position - (Vector2)transform.position));
    }

    public override float TotalArea
    {
      get
      {
        return (float)fan.Surface;
      }
    }

    public override Bounds Bounds {
      get
      {
        return this.bounds;
      }
    }

    public override void ApplyScaleFactor(float sf)
    {
      var scaledCorners = new List<Vector2>();

      Corners.ForEach(k => scaledCorners.Add(sf * k));

      Corners = scaledCorners;
      ComputeFan();
    }

    protected override void Awake()
    {
      base.Awake();

      ComputeFan();
    }

    protected void ComputeFan()
    {
      fan = new TriangleFan(Point.Origin, Corners.ConvertAll(k => (Point)k), true);
      // Corners must not be empty: Min throws on an empty sequence.
      radius = Corners.Min(k => (k.magnitude));
      bounds = new Bounds(transform.position, Vector3.zero);
      bounds.Encapsulate(transform.position);
      Corners.ForEach(c =>
      {
        bounds.Encapsulate((Vector3) c + transform.position);
      });

      GetComponent<MeshFilter>().mesh = this.fan.CreatePatch2D().CreateMesh();
      GetComponent<MeshCollider>().sharedMesh = GetComponent<MeshFilter>().mesh;
    }

    public override GameObject CloneToObject()
    {
      return base.CloneToObject();
    }
  }
}
