/*
 * Identifies one render record as a pair of RenderDataType and index. AgeRenderData returns this
 * value from ReserveQuad and ReserveMesh and expects it back in its Get, Set and Release calls.
 * The == operator, Equals and GetHashCode all use both fields.
 */
using UnityEngine;

public struct AgeRenderDataId
{
    private static readonly int InvalidIndex = -1;
    /// <summary>
    /// The Invalid sentinel pairs the Invalid type with index -1.
    /// </summary>
    private static AgeRenderDataId invalidRenderDataId = new AgeRenderDataId(AgeRenderData.RenderDataType.Invalid, InvalidIndex);

    private AgeRenderData.RenderDataType renderDataType;
    private int index;

    public static AgeRenderDataId Invalid
    {
        get { return invalidRenderDataId; }
    }

    public AgeRenderDataId(AgeRenderData.RenderDataType type, int idx)
    {
        renderDataType = type;
        index = idx;
    }

    public AgeRenderData.RenderDataType RenderDataType
    {
        get { return renderDataType; }
    }

    public int Index
    {
        get { return index; }
    }

    /// <summary>
    /// Either field alone makes the id invalid. Both (Quad, -1) and (Invalid, 3) fail, and so does
    /// default(AgeRenderDataId), whose type is Invalid (0).
    /// </summary>
    public bool IsValid
    {
        get { return index != InvalidIndex && renderDataType != AgeRenderData.RenderDataType.Invalid; }
    }

    public bool IsDrawData
    {
        // This depends on the enum order, since only values strictly between Invalid and
        // DrawDataCount count as draw data.
        get { return renderDataType > AgeRenderData.RenderDataType.Invalid && renderDataType < AgeRenderData.RenderDataType.DrawDataCount; }
    }

    public bool IsContextData
    {
        get { return renderDataType > AgeRenderData.RenderDataType.DrawDataCount && renderDataType < AgeRenderData.RenderDataType.ContextDataCount; }
    }

    public static bool operator ==(AgeRenderDataId a, AgeRenderDataId b)
    {
        return a.renderDataType == b.renderDataType && a.index == b.index;
    }

    public static bool operator !=(AgeRenderDataId a, AgeRenderDataId b)
    {
        return !(a == b);
    }

    public override string ToString()
    {
        return string.Format("AgeRenderData.RenderDataType {0}, Index {1}", RenderDataType, Index);
    }

    public override bool Equals(object obj)
    {
        return (obj is AgeRenderDataId) && this == (AgeRenderDataId)obj;
    }

    public override int GetHashCode()
    {
        // XORs the hashes of both fields, so ids that compare equal also hash equal.
        return renderDataType.GetHashCode() ^ index.GetHashCode();
    }
}
