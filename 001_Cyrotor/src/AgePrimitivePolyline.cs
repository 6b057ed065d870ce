using System;
using UnityEngine;

/// <summary>
/// A line through points given in fractions of the transform's rectangle (0 to 1, from the top
/// left). The caller sizes the array with Resize, fills Points, then ApplyPoints shows the first
/// points, drawn from the first to the last over the animation's duration.
/// </summary>
public class AgePrimitivePolyline : AgePrimitiveMesh
{
    /// <summary>
    /// How the line is drawn.
    /// </summary>
    [Serializable]
    public class Renderer
    {
        public Color Color = Color.white;

        public float Thickness = 1f;
    }

    [SerializeField] private Renderer polylineRenderer = new Renderer();

    private Vector2[] points = new Vector2[0];
    private int appliedCount;
    private float animationDuration;
    private float animationStart;

    public Vector2[] Points
    {
        get { return points; }
    }

    public Renderer PolylineRenderer
    {
        get { return polylineRenderer; }
    }

    public override Texture MainTexture
    {
        get { return null; }
    }

    public void Resize(int count)
    {
        if (points.Length != count)
        {
            Array.Resize(ref points, count);
        }
        appliedCount = Mathf.Min(appliedCount, count);
    }

    public void ApplyPoints(int count, float duration)
    {
        appliedCount = Mathf.Clamp(count, 0, points.Length);
        animationDuration = duration;
        animationStart = Time.realtimeSinceStartup;
        DirtyStructure = true;
    }

    /// <summary>
    /// One quad per segment drawn so far, of the renderer's thickness and colour.
    /// </summary>
    protected override void ComputeMesh()
    {
        if (mesh == null)
        {
            mesh = new Mesh();
        }
        Vector2 size = LastSize;
        float progress = animationDuration > 0f ? Mathf.Clamp01((Time.realtimeSinceStartup - animationStart) / animationDuration) : 1f;
        int segments = Mathf.Max(0, Mathf.CeilToInt(progress * (appliedCount - 1)));
        Vector3[] vertices = new Vector3[4 * segments];
        Color[] colors = new Color[4 * segments];
        int[] triangles = new int[6 * segments];
        for (int i = 0; i < segments; ++i)
        {
            Vector2 a = Vector2.Scale(points[i], size);
            Vector2 b = Vector2.Scale(points[i + 1], size);
            Vector2 direction = b - a;
            Vector2 normal = direction.sqrMagnitude > 0f ? new Vector2(-direction.y, direction.x).normalized * (0.5f * polylineRenderer.Thickness) : Vector2.zero;
            vertices[4 * i] = a + normal;
            vertices[4 * i + 1] = b + normal;
            vertices[4 * i + 2] = b - normal;
            vertices[4 * i + 3] = a - normal;
            for (int j = 0; j < 4; ++j)
            {
                colors[4 * i + j] = polylineRenderer.Color;
            }
            triangles[6 * i] = 4 * i;
            triangles[6 * i + 1] = 4 * i + 1;
            triangles[6 * i + 2] = 4 * i + 2;
            triangles[6 * i + 3] = 4 * i;
            triangles[6 * i + 4] = 4 * i + 2;
            triangles[6 * i + 5] = 4 * i + 3;
        }
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.triangles = triangles;
    }

    protected override void UpdateRenderData()
    {
        // The structure is rebuilt while the line is being drawn out.
        if (animationDuration > 0f && Time.realtimeSinceStartup - animationStart < animationDuration)
        {
            DirtyStructure = true;
        }
        base.UpdateRenderData();
    }
}
