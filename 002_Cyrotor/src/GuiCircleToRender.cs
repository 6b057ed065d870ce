/*
 * Describes a GUI circle primitive bounded by an angle range and a radius range. It packs its
 * parameters into the base class's generic data slots: the centre and MaxRadius share DataVector0
 * (xyz and w), the axis and MinRadius share DataVector1, MaxAngle and MinAngle are the x and y of
 * DataVector2, and the colour is DataColor0. Init fills every slot in one call.
 */
using Cyrotor.Extensions;
using UnityEngine;
public class GuiCircleToRender : GuiPrimitiveToRender
{
  public Vector3 Position
  {
    get
    {
      return DataVector0.XYZ();
    }
    set
    {
      DataVector0 = DataVector0.XYZ(value);
    }
  }

  public Vector3 Axis
  {
    get
    {
      return DataVector1.XYZ();
    }
    set
    {
      DataVector1 = DataVector1.XYZ(value);
    }
  }

  public float MaxAngle
  {
    get
    {
      return DataVector2.x;
    }
    set
    {
      DataVector2.x = value;
    }
  }

  public float MinAngle
  {
    get
    {
      return DataVector2.y;
    }
    set
    {
      DataVector2.y = value;
    }
  }

  public float MaxRadius
  {
    get
    {
      return DataVector0.w;
    }
    set
    {
      DataVector0.w = value;
    }
  }

  public float MinRadius
  {
    get
    {
      return DataVector1.w;
    }
    set
    {
      DataVector1.w = value;
    }
  }

  public Color32 Color
  {
    get
    {
      return DataColor0;
    }
    set
    {
      DataColor0 = value;
    }
  }

  public GuiCircleToRender()
    : base(GuiPrimitiveToRender.PrimitiveType.Circle)
  {
  }

  /// <summary>
  /// Position and Axis are assigned before the radii. The later writes to the w slots of
  /// DataVector0 and DataVector1 therefore hold the final radius values, whatever the XYZ setters
  /// left there.
  /// </summary>
  public void Init(Vector3 position, Vector3 axis, float minAngle, float maxAngle, float minRadius, float maxRadius, Color32 color, int materialType)
  {
    Position = position;
    Axis = axis;
    MinAngle = minAngle;
    MaxAngle = maxAngle;
    MinRadius = minRadius;
    MaxRadius = maxRadius;
    Color = color;
    MaterialType = materialType;
  }
}
