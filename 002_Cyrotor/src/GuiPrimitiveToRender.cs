/*
 * Base record for a GUI primitive: a fixed type, the values Render copies into the property block,
 * and InternalIndex, which is -1 while hidden and the slot in the manager's visible list while
 * shown.
 */
using UnityEngine;

public class GuiPrimitiveToRender
{
    public enum PrimitiveType
    {
        None = -1,
        Line = 0,
        Circle = 1,
        Count = 2
    }

    private int internalIndex = -1;
    private PrimitiveType type = PrimitiveType.None;

    public Vector4 DataVector0;
    public Vector4 DataVector1;
    public Vector4 DataVector2;
    public Color32 DataColor0;
    public Color32 DataColor1;
    public int MaterialType;

    protected GuiPrimitiveToRender(PrimitiveType primitiveType)
    {
        type = primitiveType;
    }

    public PrimitiveType Type
    {
        get { return type; }
    }

    public bool Visible
    {
        get { return internalIndex != -1; }
    }

    public int InternalIndex
    {
        get { return internalIndex; }
        set { internalIndex = value; }
    }
}
