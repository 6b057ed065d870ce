using UnityEngine;

/// <summary>
/// A line along a radius of the ellipse inscribed in the transform's rectangle: at Angle (degrees),
/// from MinRadius to MaxRadius, both in fractions of the radius.
/// </summary>
public class AgePrimitiveLineRadial : AgePrimitiveLine
{
    [SerializeField] private float angle;
    [SerializeField] private float minRadius;
    [SerializeField] private float maxRadius = 1f;

    [AgeModifierTarget]
    public float Angle { get { return angle; } set { if (angle != value) { angle = value; DirtyRenderData = true; } } }

    [AgeModifierTarget]
    public float MinRadius { get { return minRadius; } set { if (minRadius != value) { minRadius = value; DirtyRenderData = true; } } }

    [AgeModifierTarget]
    public float MaxRadius { get { return maxRadius; } set { if (maxRadius != value) { maxRadius = value; DirtyRenderData = true; } } }

    /// <summary>
    /// The line's two ends in the transform's space.
    /// </summary>
    private void GetEnds(out Vector2 start, out Vector2 end)
    {
        Rect position = AgeTransform.Position;
        Vector2 halfSize = 0.5f * position.size;
        Vector2 direction = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad) * halfSize.x, Mathf.Sin(angle * Mathf.Deg2Rad) * halfSize.y);
        start = halfSize + minRadius * direction;
        end = halfSize + maxRadius * direction;
    }

    protected override void FillPropertyBlock()
    {
        base.FillPropertyBlock();
        Vector2 start, end;
        GetEnds(out start, out end);
        propertyBlock.SetVector4(1, new Vector4(start.x, start.y, end.x, end.y));
    }
}
