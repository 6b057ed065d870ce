/*
 * Treats the Shape components on its direct child transforms as one shape, looping over them in
 * child order and combining or forwarding their results; children without a Shape are skipped.
 */
namespace Generator.Shapes
{
  using UnityEngine;
  using CoreUtils;
  using Geometry2D;
  using System.Linq;

  public class CompositeShape :
    Generator.Items.Shape
  {
    public CompositeShape() : base()
    {
    }

    public override float InsideFactor(Vector2 position)
    {
      // The factor comes from the first child that claims the point, so where children overlap the
      // earlier child wins; -1 marks a point no child claims.
      var shape = FindSubsidiaryShapeAtPosition(position);
      if (shape != null)
      {
        return shape.InsideFactor(position);
      }

      return -1f;
    }

    public override bool Contains(Vector2 position)
    {
      for (int i = 0; i < transform.childCount; ++i)
      {
        var shape = transform.GetChild(i).GetComponent<Generator.Items.Shape>();

        if (shape != null && shape.Contains(position))
        {
          return true;
        }
      }
      return false;
    }

    public override float TotalArea
    {
      get
      {
        // Plain sum of child areas: overlapping children are each counted in full, and no shape
        // children gives 0.
        float surface = 0f;
        for (int i = 0; i < transform.childCount; ++i)
        {
          var shape = transform.GetChild(i).GetComponent<Generator.Items.Shape>();

          if (shape != null)
          {
            surface += shape.TotalArea;
          }
        }
        return surface;
      }
    }

    public override Bounds Bounds {
      get
      {
        // A default Bounds is centred at the origin, so the first child's bounds seed the result
        // and later children are encapsulated into it.
        var result = new Bounds();
        bool hasBounds = false;

        for (int i = 0; i < transform.childCount; ++i)
        {
          var shape = transform.GetChild(i).GetComponent<Generator.Items.Shape>();

          if (shape != null)
          {
            if (hasBounds)
            {
              result.Encapsulate(shape.Bounds);
            }
            else
            {
              result = shape.Bounds;
              hasBounds = true;
            }
          }
        }

        DebugTrace.Log($"CompositeShape {Id} with bounds {result}");
        // Bounds are flagged as computed on every read; with no shape children the result stays
        // the default zero-size box.
        HasBoundsComputed = true;
        return result;
      }
    }

    public override Generator.Items.Shape FindSubsidiaryShapeAtPosition(Vector2 position)
    {
      for (int i = 0; i < transform.childCount; ++i)
      {
        var shape = transform.GetChild(i).GetComponent<Generator.Items.Shape>();

        if (shape != null)
        {
          // Recursing into the child lets a nested composite return its innermost matching shape
          // rather than itself.
          shape = shape.FindSubsidiaryShapeAtPosition(position);
          if (shape != null)
          {
            return shape;
          }
        }
      }

      return null;
    }

    public override GameObject CloneToObject()
    {
      // The clone gets only a CompositeShape component; child shapes are not copied, so it stays
      // empty until children are attached.
      var result = new GameObject();

      result.AddComponent<CompositeShape>();

      return result;
    }

    public override void ApplyScaleFactor(float sf)
    {
      for (int i = 0; i < transform.childCount; ++i)
      {
        var shape = transform.GetChild(i).GetComponent<Generator.Items.Shape>();

        if (shape != null)
        {
          shape.ApplyScaleFactor(sf);
        }
      }
    }
  }
}
