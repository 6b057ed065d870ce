/*
 * Describes a GUI line primitive using the base class's data slots. The endpoints go in the xyz of
 * DataVector0 and DataVector1, the width in DataVector0.w, and one colour per endpoint in
 * DataColor0 and DataColor1, so the colour can differ along the line.
 */
using Cyrotor.Extensions;
using UnityEngine;
public class GuiLineToRender : GuiPrimitiveToRender
{
  public Vector3 Position0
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

  public Vector3 Position1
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

  public float LineWidth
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

  public Color32 Color0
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

  public Color32 Color1
  {
    get
    {
      return DataColor1;
    }
    set
    {
      DataColor1 = value;
    }
  }

  public GuiLineToRender()
    : base(GuiPrimitiveToRender.PrimitiveType.Line)
  {
  }

  public void Init(Vector3 position0, Vector3 position1, float width, Color32 color0, Color32 color1, int materialType)
  {
    // Position0 is written before LineWidth, so the width stored in DataVector0.w is the final
    // value whatever the XYZ setter leaves in w.
    Position0 = position0;
    Position1 = position1;
    LineWidth = width;
    Color0 = color0;
    Color1 = color1;
    MaterialType = materialType;
  }
}
