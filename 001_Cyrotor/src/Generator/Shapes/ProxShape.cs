/*
 * Shape defined by two point sets: a position belongs to it when its nearest inside plot is no
 * farther than its nearest outside plot. Empty outside plots put every point inside; otherwise
 * empty inside plots put every point outside. Area and bounds stay empty.
 */
namespace Generator.Shapes
{
  using UnityEngine;
  using CoreUtils;
  using Geometry2D;
  using System.Collections.Generic;
  using System.Linq;

  public class ProxShape :
    Generator.Items.Shape
  {
    public List<Vector2> InsidePlots;
    public List<Vector2> OutsidePlots;

    public ProxShape() : base()
    {
    }

    public override float InsideFactor(Vector2 position)
    {
      if (OutsidePlots.Count < 1)
      {
        return 1;
      }

      if (InsidePlots.Count < 1)
      {
        return -1;
      }

      float minIn = InsidePlots.Min(p => Vector2.Distance(position, p));
      float minOut = OutsidePlots.Min(p => Vector2.Distance(position, p));
      // r is the inside distance's share of the total: inside 1 and outside 3 give r 0.25 and
      // factor 0.5; equal distances give 0.
      float r = minIn / (minIn + minOut);
      return 1f - 2f * r;
    }

    public override bool Contains(Vector2 position)
    {
      if (OutsidePlots.Count < 1)
      {
        return true;
      }

      if (InsidePlots.Count < 1)
      {
        return false;
      }

      float minIn = InsidePlots.Min(p => Vector2.Distance(position, p));
      float minOut = OutsidePlots.Min(p => Vector2.Distance(position, p));

      return minIn <= minOut;
    }

    public override float TotalArea
    {
      get
      {
        return 0f;
      }
    }

    public override Bounds Bounds {
      get
      {
        return new Bounds();
      }
    }

    public override void ApplyScaleFactor(float sf)
    {
      // Plots are compared with positions without any transform offset, so scaling moves them
      // about the origin.
      for (int i = 0; i < InsidePlots.Count; ++i)
      {
        InsidePlots[i] *= sf;
      }

      for (int i = 0; i < OutsidePlots.Count; ++i)
      {
        OutsidePlots[i] *= sf;
      }
    }
  }
}
