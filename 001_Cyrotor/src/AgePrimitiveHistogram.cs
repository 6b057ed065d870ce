/*
 * Builds meshes that plot an array of float values, either as a thick polyline across the box or
 * as a filled radial shape around its center. The base class holds the texture and the values, and
 * the subclasses turn them into geometry. Setting Values, Thickness, StartAngle or ClockWise marks
 * the structure dirty, and each subclass's ComputeMesh rebuilds from LastSize. Both subclasses
 * reallocate index data only when the vertex count changes, but recompute positions and colors on
 * every build. Values are read as fractions of the box, so 0 to 1 spans it.
 */
using System;
using UnityEngine;
using Cyrotor;



[ExecuteInEditMode]
public class AgePrimitiveHistogramBase : AgePrimitiveMesh
{
    [SerializeField]
    private Texture2D image = null; // Texture

    [SerializeField]
    private float[] privateValues = null; // Histogram raw values (ex: elements between 0 & 1)

    [AgeModifierTarget]
    public Texture2D Image
    {
        get { return image; }

        set
        {
            if (image != value)
            {
                image = value;
                DirtyTexture = true;
            }
        }
    }

    /// <summary>
    /// Assigning the same array again still sets DirtyStructure, so a caller can edit the array in
    /// place and assign it back to force a rebuild.
    /// </summary>
    public float[] Values
    {
        get { return privateValues; }
        set
        {
            if (privateValues != value)
            {
                privateValues = value;
                DirtyStructure = true;
            }
            else
            {
                for (int i = 0; privateValues != null && i < privateValues.Length; i++)
                    privateValues[i] = value[i];

                DirtyStructure = true;
            }
        }
    }

    /// <summary>
    /// The base builds no geometry; each subclass supplies its own.
    /// </summary>
    protected override void ComputeMesh()
    {
    }

    // Build images
    private void OnBuildAtlasImages(AgeAtlas atlas)
    {
        if (Image != null)
            atlas.AddTexture(Image, base.name);
    }

    /// <summary>
    /// Writes def.Value at index def.Rank only when values exist, the rank is below the length and
    /// the stored value differs.
    /// </summary>
    private void OnApplyValue(AgeHistogramValueDefinition def)
    {
        if (Values != null &&
            def.Rank < Values.Length &&
            Values[def.Rank] != def.Value)
        {
            Values[def.Rank] = def.Value;
        }
    }

    /// <summary>
    /// Pairs an index into Values with the value to store there.
    /// </summary>
    public struct AgeHistogramValueDefinition
    {
        public int Rank;
        public float Value;
    }
}

[ExecuteInEditMode]
public class AgePrimitiveHistogramLinear : AgePrimitiveHistogramBase
{
    [SerializeField]
    private float privateThickness = 0.7f; // Histogram lines thickness

    [AgeModifierTarget]
    public float Thickness
    {
        get { return privateThickness; }
        set
        {
            if (privateThickness != value)
            {
                privateThickness = value;
                DirtyStructure = true;
            }
        }
    }

    public override Texture MainTexture
    {
        get
        {
            return Image;
        }
    }

    /// <summary>
    /// One quad per pair of neighbouring values, so N values give N-1 segments; a single value
    /// leaves an empty mesh, and null or empty values return before any rebuild.
    /// </summary>
    protected override void ComputeMesh()
    {
        if (mesh == null)
            mesh = new Mesh();

        if (Values == null)
            return;
        if (Values.Length == 0)  // Do not recompute mesh if no values
            return;

        UpdatePositionAndSizeIfNeeded();

        Rect boundingRect = new Rect(0, 0, LastSize.x, LastSize.y);
        int size = Values.Length - 1;
        int vertCount = 4 * size;
        Vector3[] vertices = null;
        // Index and UV data depend only on the segment count, so they are rebuilt only when it
        // changes; each quad uses triangles (0,1,2) and (0,2,3).
        if (mesh.vertices.Length != vertCount)
        {
            mesh.Clear();
            Vector2[] uv = new Vector2[vertCount];
            vertices = new Vector3[vertCount];
            int[] tris = new int[6 * size];
            for (int i = 0; i < size; i++)
            {
                tris[6 * i] = 4 * i;
                tris[6 * i + 1] = 4 * i + 1;
                tris[6 * i + 2] = 4 * i + 2;
                tris[6 * i + 3] = 4 * i;
                tris[6 * i + 4] = 4 * i + 2;
                tris[6 * i + 5] = 4 * i + 3;
                uv[4 * i] = new Vector2(0f, 0f);
                uv[4 * i + 1] = new Vector2(0f, 1f);
                uv[4 * i + 2] = new Vector2(1f, 1f);
                uv[4 * i + 3] = new Vector2(1f, 0f);
            }
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = tris;

            mesh.bounds = new Bounds(
                (Vector3)boundingRect.position,
                (Vector3)boundingRect.size
            );
        }

        if (vertices == null)
            vertices = new Vector3[vertCount];

        Color[] colors = new Color[vertCount];

        // x steps evenly across the width, and y is negated from pos on the bottom edge, so 0 lies
        // at the bottom and 1 at the top; a 100x50 box with values 0, 0.5 and 1 gives points
        // (0,50), (50,25) and (100,0).
        float xStep = boundingRect.width / size;
        float yStep = -boundingRect.height;
        Vector2 pos = new Vector2(boundingRect.x, boundingRect.y + boundingRect.height);
        for (int i = 0; i < size; i++)
        {
            Vector2 p1 = new Vector2(i * xStep, Values[i] * yStep);
            Vector2 p2 = new Vector2((i + 1) * xStep, Values[i + 1] * yStep);

            // The perpendicular (-dy, dx) is normalised, scaled by Thickness, then added and
            // subtracted, so each line is 2 × Thickness wide; the default 0.7 gives 1.4 units.
            Vector2 normal = new Vector2(-(p2.y - p1.y), p2.x - p1.x);
            normal.Normalize();
            normal *= Thickness;

            vertices[4 * i] = (Vector3)(pos + p1 + normal);
            vertices[4 * i + 1] = (Vector3)(pos + p1 - normal);
            vertices[4 * i + 2] = (Vector3)(pos + p2 - normal);
            vertices[4 * i + 3] = (Vector3)(pos + p2 + normal);

            colors[4 * i] = TintColor;
            colors[4 * i + 1] = TintColor;
            colors[4 * i + 2] = TintColor;
            colors[4 * i + 3] = TintColor;
        }

        mesh.vertices = vertices;
        mesh.colors = colors;

        ResetDirtyStructure();
    }
}

[ExecuteInEditMode]
public class AgePrimitiveHistogramRadial : AgePrimitiveHistogramBase
{
    [SerializeField]
    private float privateStartAngle = 0; // Histogram start angle
    [SerializeField]
    private bool clockWise = true; // Histogram base jump order

    [AgeModifierTarget]
    public float StartAngle
    {
        get { return privateStartAngle; }
        set
        {
            if (privateStartAngle != value)
            {
                privateStartAngle = value;
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public bool ClockWise
    {
        get { return clockWise; }
        set
        {
            if (clockWise != value)
            {
                clockWise = value;
                DirtyStructure = true;
            }
        }
    }

    public override Texture MainTexture
    {
        get
        {
            return Image;
        }
    }

    /// <summary>
    /// A triangle fan: vertex 0 is the box center and vertices 1..N are the values, giving N
    /// triangles and N + 1 vertices.
    /// </summary>
    protected override void ComputeMesh()
    {
        if (mesh == null)
            mesh = new Mesh();

        if (Values == null)
            return;
        if (Values.Length == 0)
            return;

        UpdatePositionAndSizeIfNeeded();

        Rect boundingRect = new Rect(0, 0, LastSize.x, LastSize.y);
        int vertCount = Values.Length + 1;
        Vector3[] vertices = null;
        if (mesh.vertices.Length != vertCount)
        {
            mesh.Clear();
            vertices = new Vector3[vertCount];
            int[] tris = new int[3 * Values.Length];
            for (int i = 0; i < Values.Length; i++)
            {
                tris[3 * i] = 0;
                tris[3 * i + 1] = i + 1;
                // The last triangle wraps back to vertex 1 to close the shape; 4 values give
                // (0,1,2), (0,2,3), (0,3,4) and (0,4,1).
                tris[3 * i + 2] = i + 2 - (i < Values.Length - 1 ? 0 : Values.Length);
            }
            mesh.vertices = vertices;
            mesh.triangles = tris;
        }

        if (vertices == null)
            vertices = new Vector3[vertCount];
        Vector2[] uv = new Vector2[vertCount];
        Color[] colors = new Color[vertCount];


        Vector2 radialCenterPosition = new Vector2(boundingRect.x + 0.5f * boundingRect.width, boundingRect.y + 0.5f * boundingRect.height);
        vertices[0] = radialCenterPosition;
        uv[0] = 0.5f * Vector2.one;
        colors[0] = TintColor;

        // Angles start at StartAngle - 90 degrees and step by 2π/N; StartAngle 0 puts the first
        // value along (0, -1) from the center, and 4 values step by 90 degrees.
        float angle = Mathf.Deg2Rad * (StartAngle - 90);
        float angleStep = 2f * Mathf.PI / Values.Length;
        for (int i = 0; i < Values.Length; i++)
        {
            // Negative values clamp to 0; a value of 1 reaches half the box width and height from
            // the center, which is the box edge.
            float radius = Mathf.Max(0, Values[i]);
            Vector2 p1 = new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
            // UVs map the same unit offset into 0..1 with v flipped, centring the texture on the
            // fan as vertex 0's (0.5, 0.5) does.
            uv[i + 1] = new Vector2(0.5f * p1.x + 0.5f, 0.5f - 0.5f * p1.y);
            vertices[i + 1] = radialCenterPosition + new Vector2(0.5f * boundingRect.width * p1.x, 0.5f * boundingRect.height * p1.y);
            colors[i + 1] = TintColor;

            angle += angleStep;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.colors = colors;
        mesh.bounds = new Bounds(
            (Vector3)boundingRect.position,
            (Vector3)boundingRect.size
        );

        ResetDirtyStructure();
    }
}
