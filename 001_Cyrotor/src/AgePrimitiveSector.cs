/*
 * Draws a ring sector, the band between two radii and two angles inside the widget rectangle,
 * along one of two paths chosen by UseUberShader or AgeOptions.ForceUberShader. On the uber-shader
 * path, UpdateRenderData reserves eight quads that share one quad description, and DrawGUI draws
 * them all inside a pushed property context carrying angles, radii, position and size. Otherwise
 * DrawGUI defers to the base drawing and ComputeMesh builds a strip of inner and outer vertices.
 * Setters raise dirty flags only when a value actually changes, and Contains repeats the sector
 * geometry for hit testing.
 */
#define ENABLE_DIAGNOSTICS

using UnityEngine;

/// <summary>
/// Basic primitive handling the drawing of quads.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveSector : AgePrimitiveMesh
{
    /// <summary>
    /// Quads reserved and drawn on the uber-shader path, each tagged with its own CompositionIndex
    /// from 0 to 7.
    /// </summary>
    private static readonly int QuadCount = 8;
    public bool UseUberShader;
    private AgeRenderDataId[] quads = new AgeRenderDataId[QuadCount];
    private AgeQuadInfo quadInfo;
    private AgeSmallPropertyBlock propertyBlock;

    [SerializeField]
    private Texture2D image;
    [SerializeField]
    private float privateMinAngle = 0;
    [SerializeField]
    private float privateMaxAngle = 45;
    [SerializeField]
    private float privateMinRadius = 0.7F;
    [SerializeField]
    private float privateMaxRadius = 0.8F;
    [SerializeField]
    private int segmentsPerRevolution = 60;
    [SerializeField]
    private bool clockWise = true;
    [SerializeField]
    private AgeSectorMappingMode mappingMode = AgeSectorMappingMode.TEXTURE_CORNER;

    public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        // Ids are handed back only when the render-data flag is requested and the manager exists;
        // each slot is passed by reference so Release can update it.
        if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.RenderData))
        {
            var renderData = AgeRenderManager.RenderData;
            if (renderData != null)
            {
                for (int i = 0; i < quads.Length; ++i)
                {
                    renderData.Release(ref quads[i]);
                }
            }
        }
        base.CleanGUI(cleanFlags);
    }

    protected override void UpdateRenderData()
    {
        UpdatePositionAndSizeIfNeeded();

        // Construct the all-purpose quad info
        quadInfo.Position = LastGlobalPosition;
        // Size stays zero here; the angles and radii reach the quads only through the property
        // block pushed in DrawGUI.
        quadInfo.Size = Vector2.zero;
        quadInfo.Color = TintColor;
        quadInfo.MaterialId = materialId;
        quadInfo.TextureId = textureId;
        quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Sector;
        var renderData = AgeRenderManager.RenderData;

        for (int i = 0; i < quads.Length; ++i)
        {
            // Reserve the quad
            if (!quads[i].IsValid) //unless we are already valid, then skip this step to avoid useless checks in the AgeRenderData
            {
                quads[i] = renderData.ReserveQuad();
                Age.Assert(quads[i].IsValid);
            }

            quadInfo.CompositionIndex = (uint)i;
            renderData.SetQuadInfo(quads[i], quadInfo);
        }

        base.UpdateRenderData();
    }

    protected override void DrawGUI()
    {
        if (!UseUberShader && !AgeOptions.ForceUberShader)
        {
            base.DrawGUI();
            return;
        }

        UpdatePositionAndSizeIfNeeded();
        // The mapping mode reaches the shader as the sign of the width in Vector1: negative for
        // GLOBAL_BOX, positive otherwise.
        float mappingSign = mappingMode == AgeSectorMappingMode.GLOBAL_BOX ? -1 : 1;
        if (ClockWise)
        {
            // Angles are shifted by -90 degrees and converted to radians, so 0 to 45 degrees
            // becomes -90 to -45 degrees, about -1.571 to -0.785 radians.
            propertyBlock.Vector0 = new Vector4(Mathf.Deg2Rad * (MinAngle - 90), Mathf.Deg2Rad * (MaxAngle - 90), MinRadius, MaxRadius);
        }
        else
        {
            // Counter-clockwise sectors mirror each angle as 360 minus it and swap the ends to
            // stay ascending: 0 to 45 becomes 225 to 270 degrees.
            propertyBlock.Vector0 = new Vector4(Mathf.Deg2Rad * (360 - MaxAngle - 90), Mathf.Deg2Rad * (360 - MinAngle - 90), MinRadius, MaxRadius);
        }
        propertyBlock.Vector1 = new Vector4(LastGlobalPosition.x, LastGlobalPosition.y, mappingSign * LastSize.x, LastSize.y);
        AgeRenderDataId ctxt = AgeRenderManager.CommandBufferContainer.MainCommandBuffer.PushPropertyContext(propertyBlock, null, 0);
        for (int i = 0; i < quads.Length; ++i)
        {
            //Draw Multiple times to artifically increase the number of subdivisions -> Prevent unwanted artifacts
            AgeRenderManager.CommandBufferContainer.MainCommandBuffer.Draw(quads[i], layerIndex.Index);
        }
        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.PopPropertyContext(ctxt);
    }


    protected virtual void CheckQuads()
    {
        // Check the quad is valid
        for (int i = 0; i < quads.Length; ++i)
        {
            if (!quads[i].IsValid)
            {
                quads[i] = AgeRenderManager.RenderData.ReserveQuad();
                Age.Assert(quads[i].IsValid);
            }
        }
    }

    [AgeModifierTarget]
    public AgeSectorMappingMode MappingMode
    {
        get
        {
            return mappingMode;
        }
        set
        {
            if (mappingMode != value) {
                mappingMode = value;
                // Angle, radius, segment, direction and mapping changes all set the structure flag
                // that ComputeMesh clears after rebuilding; Image only flags the texture.
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public Texture2D Image
    {
        get
        {
            return image;
        }
        set
        {
            if (image != value)
            {
                image = value;
                DirtyTexture = true;
            }
        }
    }

    [AgeModifierTarget]
    public float MinAngle
    {
        get
        {
            return privateMinAngle;
        }
        set
        {
            if (privateMinAngle != value)
            {
                privateMinAngle = value;
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public float MinRadius
    {
        get
        {
            return privateMinRadius;
        }
        set
        {
            if (privateMinRadius != value)
            {
                privateMinRadius = value;
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public float MaxAngle
    {
        get
        {
            return privateMaxAngle;
        }
        set
        {
            if (privateMaxAngle != value)
            {
                privateMaxAngle = value;
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public float MaxRadius
    {
        get
        {
            return privateMaxRadius;
        }
        set
        {
            if (privateMaxRadius != value)
            {
                privateMaxRadius = value;
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public int SegmentsPerRevolution
    {
        get
        {
            return segmentsPerRevolution;
        }
        set
        {
            if (segmentsPerRevolution != value)
            {
                segmentsPerRevolution = value;
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public bool ClockWise
    {
        get
        {
            return clockWise;
        }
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

    public override bool Contains(Vector2 localCursorPos)
    {
        //If we exceed the theoretical antialiasing bound, we are not interested anymore in a precise computation
        if (MaxRadius <= 1.0f)
        {
            // The base test runs only when MaxRadius is at most 1, so the sector fits the
            // rectangle; larger sectors are judged by the radius and angle checks alone.
            if (!base.Contains(localCursorPos))
                return false;
        }

        //Transform from canvas coordinates into widget coordinates
		var widgetSpacePos = new Vector2(localCursorPos.x - this.AgeTransform.X - 0.5f * this.AgeTransform.Width,
                                         localCursorPos.y - this.AgeTransform.Y - 0.5f * this.AgeTransform.Height);
        //Transform from widget coordinates to world coordinates
        var worldSpacePos = new Vector2(widgetSpacePos.x / (this.AgeTransform.Width * 0.5f), 
                                        widgetSpacePos.y / (this.AgeTransform.Height * 0.5f));

        //radius check
        float radius = Mathf.Sqrt(worldSpacePos.x * worldSpacePos.x + worldSpacePos.y * worldSpacePos.y);
        // Positions are scaled so the rectangle edge lies at radius 1 on both axes; the right edge
        // midpoint gives (1, 0), radius 1.
        if ((radius < MinRadius) || (radius > MaxRadius))
            return false;

        //angle check
        float angle = Mathf.Acos(-worldSpacePos.y / radius);
        // Acos of -y over the radius gives 0 to 180 degrees from the decreasing-y direction;
        // negating for negative x spreads it to -180 to 180, so (1, 0) gives 90 and (-1, 0) gives
        // -90.
        if (worldSpacePos.x < 0.0f)
            angle = -angle;
        // Counter-clockwise sectors are drawn mirrored, so mirror the cursor angle to match.
        if (!ClockWise)
            angle = -angle;
        angle *= Mathf.Rad2Deg;

        if ((angle >= MinAngle) && (angle <= MaxAngle))
            return true;
        // Negative angles get a second test after adding 360, so -90 is checked as 270, which a
        // 180 to 360 range accepts.
        if (angle < 0)
        {
            angle += 360.0f;
            if ((angle >= MinAngle) && (angle <= MaxAngle))
                return true;
        }
        return false;
    }
    
    protected override void ComputeMesh()
    {
        if (UseUberShader || AgeOptions.ForceUberShader)
        {
            return;
        }

        if (mesh == null)
        {
            mesh = new Mesh();
        }

        UpdatePositionAndSizeIfNeeded();
        float actualMinAngle = (ClockWise ? MinAngle : 360 - MaxAngle) - 90;
        float actualMaxAngle = (ClockWise ? MaxAngle : 360 - MinAngle) - 90;
        float angleAmount = Mathf.Repeat(actualMaxAngle - actualMinAngle, 360);
        // A nonzero span that wraps to 0 modulo 360 is a full ring: 0 to 360 gives -90 and 270,
        // whose difference wraps to 0, so the span is reset to 360 below.
        bool isComplete = actualMaxAngle != actualMinAngle && Mathf.Repeat(actualMaxAngle - actualMinAngle, 360) == 0;

        if (isComplete)
        {
            angleAmount = 360;
        }

        // With 60 segments, 0 to 45 degrees gives 1 + (int)(60 * 45 / 360) = 8 quads and 18
        // vertices; a full ring uses exactly 60; equal angles give one zero-width quad.
        int quadCount = isComplete ? SegmentsPerRevolution : 1 + (int)(SegmentsPerRevolution * angleAmount / 360);

        // Topology depends only on the quad count, so it is rebuilt only when the vertex count
        // differs; vertices are sized first because Unity rejects triangle indices beyond the
        // vertex array.
        if (mesh.vertexCount != 2 * quadCount + 2)
        {
            mesh.Clear();
            int[] triangles = new int[6 * quadCount];
            for (int i = 0; i < quadCount; ++i)
            {
                // Vertex 2i is inner and 2i+1 outer at step i; each quad joins steps i and i+1
                // with triangles (2i, 2i+1, 2i+3) and (2i, 2i+3, 2i+2).
                triangles[6 * i    ] = 2 * i    ;
                triangles[6 * i + 1] = 2 * i + 1;
                triangles[6 * i + 2] = 2 * i + 3;
                triangles[6 * i + 3] = 2 * i    ;
                triangles[6 * i + 4] = 2 * i + 3;
                triangles[6 * i + 5] = 2 * i + 2;
            }
            mesh.vertices = new Vector3[2 * quadCount + 2];
            mesh.triangles = triangles;
        }

        Rect rect = new Rect(0, 0, LastSize.x, LastSize.y);
        Vector3[] newVertices = new Vector3[2 * quadCount + 2];
        Color[] newColors = new Color[2 * quadCount + 2];

        Vector3 vCenter = new Vector3(rect.x + 0.5f * rect.width, rect.y + 0.5f * rect.height);
        float minAngleRad = Mathf.Deg2Rad * actualMinAngle;
        float step = Mathf.Deg2Rad * angleAmount / quadCount;
        for (int i = 0; i <= quadCount; ++i)
        {
            float angle = i * step + minAngleRad;
            // Half-width and half-height scale cos and sin separately, so the ring is elliptical
            // in a non-square rectangle and radius 1 touches its edges.
            Vector3 dir = 0.5f * new Vector3(rect.width * Mathf.Cos(angle), rect.height * Mathf.Sin(angle));
            newVertices[2 * i] = vCenter + MinRadius * dir;
            newVertices[2 * i + 1] = vCenter + MaxRadius * dir;
            newColors[2 * i] = TintColor;
            newColors[2 * i + 1] = TintColor;
        }

        var newUV = new Vector2[2 * quadCount + 2];

        switch (MappingMode)
        {
            case AgeSectorMappingMode.TEXTURE_CORNER:
                // TEXTURE_CORNER runs u from 0 to 1 along the arc in equal steps, with v 0 on the
                // inner edge and 1 on the outer.
                float deltaU = 1.0f / quadCount;
                for (int i = 0; i <= quadCount; ++i)
                {
                    newUV[2 * i] = new Vector2(i * deltaU, 0);
                    newUV[2 * i + 1] = new Vector2(i * deltaU, 1);
                }
                break;
            case AgeSectorMappingMode.GLOBAL_BOX:
                for (int i = 0; i < newVertices.Length; i++)
                {
                    var temp = newVertices[i];
                    // GLOBAL_BOX maps each vertex by its place in the rectangle, with v flipped so
                    // y 0 gives v 1.
                    newUV[i] = new Vector2((temp.x - rect.x) / rect.width,
                                           1.0f - ((temp.y - rect.y) / rect.height));
                }
                break;
        }

        mesh.vertices = newVertices;
        mesh.colors = newColors;
        mesh.uv = newUV;
        mesh.bounds = new Bounds(rect.position, rect.size);

        ResetDirtyStructure();
    }

    #region AgeModifierCallback
    /// <summary>
    /// These callbacks go through the property setters, so each change raises the same dirty flags
    /// as a direct assignment.
    /// </summary>
    private void OnApplyMaxAngle(float maxAngle)
    {
        MaxAngle = maxAngle;
    }

    private void OnApplyMaxRadius(float maxRadius)
    {
        MaxRadius = maxRadius;
    }

    private void OnApplyMinAngle(float minAngle)
    {
        MinAngle = minAngle;
    }

    private void OnApplyMinRadius(float minRadius)
    {
        MinRadius = minRadius;
    }

    private void OnBuildAtlasImages(AgeAtlas atlas)
    {
        if (Image != null)
        {
            atlas.AddTexture(Image, name);
        }
    }
    #endregion
}
