//-----------------------------------------------------------------------------
// Begin AgePrimitiveArc.cs
//-----------------------------------------------------------------------------

using UnityEngine;
using UnityEngine.Scripting;

//-----------------------------------------------------------------------------
// AgePrimitiveArc
//-----------------------------------------------------------------------------

[ExecuteInEditMode]
public class AgePrimitiveArc : AgePrimitiveMesh
{
    //-------------------------------------------------------------------------
    // Private Constants
    //-------------------------------------------------------------------------

    private static readonly int QuadCount = 8;

    //-------------------------------------------------------------------------
    // Public Members
    //-------------------------------------------------------------------------

    public bool UseUberShader = false;

    //-------------------------------------------------------------------------
    // Private Members
    //-------------------------------------------------------------------------

    private AgeRenderDataId [] quads = new AgeRenderDataId [QuadCount];

    /// <summary>
    /// Template reused for every quad: UpdateRenderData fills it once and sends it to each reserved
    /// quad, changing only CompositionIndex between them.
    /// </summary>
    private AgeQuadInfo         quadInfo;
    /// <summary>
    /// Carries the angle range, ring radii and rect position and size to the shader on the
    /// uber-shader path in DrawGUI.
    /// </summary>
    private AgeSmallPropertyBlock propertyBlock;

    [SerializeField] private Texture2D image;

    /// <summary>
    /// Angles are in degrees. Both drawing paths subtract 90 before converting to radians, so in
    /// mesh coordinates an angle of 0 starts at direction (cos -90°, sin -90°) = (0, -1).
    /// </summary>
    [SerializeField] private float privateMinAngle = 0.0f;
    [SerializeField] private float privateMaxAngle = 45.0f;
    /// <summary>
    /// Radius scales the half-size of the rect. The mesh path multiplies it by 0.5 * size, and the
    /// uber path centres the ring on it.
    /// </summary>
    [SerializeField] private float privateRadius   = 0.7f; // [0, 1]
    /// <summary>
    /// The mesh path adds and subtracts Thickness in the same units as LastSize. The uber path
    /// turns it into a fraction of the width, 4 * Thickness / LastSize.x.
    /// </summary>
    [SerializeField] private float privateThickness= 0.7f;

    /// <summary>
    /// Segment count for a full 360-degree ring. Partial arcs get a proportional share of it in
    /// ComputeMesh.
    /// </summary>
    [SerializeField] private int segmentsPerRevolution = 60;
    /// <summary>
    /// When false, both drawing paths mirror the range to [360 - MaxAngle, 360 - MinAngle] before
    /// applying the -90 offset.
    /// </summary>
    [SerializeField] private bool clockWise            = true;

    //-------------------------------------------------------------------------
    // Public Properties
    //-------------------------------------------------------------------------

    [AgeModifierTarget]
    public Texture2D Image
    {
        get
        {
            return image;
        }

        set
        {
            // DirtyTexture is raised only on an actual change, so assigning the same texture
            // triggers no texture refresh.
            if(image != value)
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
            if(privateMinAngle != value)
            {
	            privateMinAngle = value;
	
	            // DirtyStructure requests a geometry rebuild. ComputeMesh clears it through
	            // ResetDirtyStructure, so setting the current value again is skipped to avoid
	            // needless rebuilds.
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
            if(privateMaxAngle != value)
            {
	            privateMaxAngle = value;

	            DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public float Radius
    {
        get
        {
            return privateRadius;
        }

        set
        {
            if(privateRadius != value)
            {
				privateRadius = value;

				DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public float Thickness
    {
        get
        {
            return privateThickness;
        }

        set
        {
            if(privateThickness != value)
            {
                privateThickness = value;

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
            if(segmentsPerRevolution != value)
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
            if(clockWise != value)
            {
                clockWise = value;

                DirtyStructure = true;
            }
        }
    }

    /// <summary>
    /// Exposes Image as the texture the base primitive registers and draws with.
    /// </summary>
    public override Texture MainTexture
    {
        get
        {
            return Image;
        }
    }

    //-------------------------------------------------------------------------
    // AgePrimitiveArc API
    //-------------------------------------------------------------------------

    public override void CleanGUI (AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        // Quad ids are released only for the RenderData clean flag. If no render data exists,
        // release is skipped and the ids stay in the array.
        if (AgeRenderingUtils.HasCleanFlag (cleanFlags, AgeCleanFlags.RenderData))
        {
            AgeRenderData renderData = AgeRenderManager.RenderData;

            if (renderData != null)
            {
                for (int i = 0; i < quads.Length; ++i)
                {
                    // Release takes the array slot by reference so it can update the stored id in
                    // place.
                    renderData.Release (ref quads [i]);
                }
            }
        }

		base.CleanGUI (cleanFlags);
	}

	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------

	protected override void UpdateRenderData ()
	{
        // Refreshes LastGlobalPosition and LastSize before they are copied into the quad template.
        UpdatePositionAndSizeIfNeeded ();

        quadInfo.Position            = LastGlobalPosition;
        // The quad size is left at zero. On the uber-shader path, the rect size reaches the shader
        // through Vector1 in DrawGUI.
        quadInfo.Size                = Vector2.zero;
        quadInfo.Color               = TintColor;
        quadInfo.MaterialId          = materialId;
        quadInfo.TextureId           = textureId;
        quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Sector;

        AgeRenderData renderData = AgeRenderManager.RenderData;

        for (int i = 0; i < quads.Length; ++i)
        {
            // Quads are reserved lazily on first update. After that the same ids are reused every
            // update until CleanGUI releases them.
            if (quads [i].IsValid == false)
            {
                quads [i] = renderData.ReserveQuad ();

                Age.Assert (quads [i].IsValid);
            }

            // Indices 0 to 7 tell the eight quads of the sector apart.
            quadInfo.CompositionIndex = (uint) i;

            renderData.SetQuadInfo (quads [i], quadInfo);
        }

		base.UpdateRenderData ();
	}

	protected override void DrawGUI ()
	{
        // Two exclusive drawing paths exist. With neither flag set, the base draws the mesh built
        // by ComputeMesh. Otherwise the eight sector quads are drawn with the property block, and
        // ComputeMesh returns early under exactly this opposite condition.
        if (UseUberShader == false && AgeOptions.ForceUberShader == false)
        {
            base.DrawGUI ();

            return;
        }

        // Ring width as a fraction of the width. For example, Thickness 0.7 and LastSize.x 100
        // give 0.028, so the ring spans Radius ± 0.014 (0.686 to 0.714 for Radius 0.7).
        float invSize          = 4.0f * Thickness / LastSize.x;

        if(ClockWise == true)
        {
            // Clockwise example: MinAngle 0 and MaxAngle 45 become -90° and -45°, about -1.5708
            // and -0.7854 radians.
            propertyBlock.Vector0  = new Vector4(Mathf.Deg2Rad * (MinAngle - 90),
                                                 Mathf.Deg2Rad * (MaxAngle - 90),
                                                 Radius - 0.5f * invSize, 
                                                 Radius + 0.5f * invSize);
        }
        else
        {
            // Counter-clockwise example: MinAngle 0 and MaxAngle 45 become 360 - 45 - 90 = 225°
            // and 360 - 0 - 90 = 270°, keeping the start lower than the end.
            propertyBlock.Vector0  = new Vector4(Mathf.Deg2Rad * (360.0f - MaxAngle - 90),
                                                 Mathf.Deg2Rad * (360.0f - MinAngle - 90),
                                                 Radius - 0.5f * invSize,
                                                 Radius + 0.5f * invSize);
        }

        propertyBlock.Vector1  = new Vector4 (LastGlobalPosition.x, LastGlobalPosition.y, LastSize.x, LastSize.y);

        // The pushed context applies the block to the draws that follow. The returned id is
        // required to pop it afterwards.
        AgeRenderDataId propertyContexId = AgeRenderManager.CommandBufferContainer.MainCommandBuffer.PushPropertyContext (propertyBlock);

        for (int i = 0; i < quads.Length; ++i)
        {
            AgeRenderManager.CommandBufferContainer.MainCommandBuffer.Draw (quads [i], layerIndex.Index);
        }

        // Pops the context pushed above so the block does not leak into later draws.
        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.PopPropertyContext (propertyContexId);
    }

    //-------------------------------------------------------------------------
    // MonoBehaviour
    //-------------------------------------------------------------------------

    protected override void Awake ()
    {
		base.Awake();

        // When an upscale factor other than 1 is already active at startup, the geometry is marked
        // for rebuild through the same callback used on later changes.
        if (AgeUtils.CurrentUpscaleFactor() != 1.0f)
        {
            OnApplyHighDefinition(AgeUtils.CurrentUpscaleFactor());
        }
    }

    //-------------------------------------------------------------------------
    // AgePrimitiveMesh Virtual Impl
    //-------------------------------------------------------------------------

    protected override void ComputeMesh ()
    {
        // On the uber-shader path no mesh is built, and the existing mesh is left untouched.
        if (UseUberShader == true || AgeOptions.ForceUberShader == true)
        {
            return;
        }

        // The mesh is created once and then reused across rebuilds.
        if (mesh == null)
        {
            mesh = new Mesh ();
        }

        UpdatePositionAndSizeIfNeeded ();

		var     size          = LastSize;

        // Same mirroring as in DrawGUI, in degrees, so both paths cover the same range.
        float   localMinAngle = (ClockWise == true ? MinAngle : 360.0f - MaxAngle) - 90.0f;
        float   localMaxAngle = (ClockWise == true ? MaxAngle : 360.0f - MinAngle) - 90.0f;

        // The angle shown as [minAngle, maxAngle] is equivalent to the one shown as [minAngle + 360n, maxAngle + 360n]
        // We compute a range between both node that will be showed once the mesh is computed
        float   showedRange   = Mathf.Repeat (localMaxAngle - localMinAngle, 360.0f);

        // True when the angles differ by a nonzero multiple of 360. MinAngle 0 with MaxAngle 360
        // gives Repeat(360, 360) = 0, a full ring. Equal angles give false and a showedRange of 0.
        bool    toFillArc     = (localMaxAngle != localMinAngle) && (Mathf.Repeat (localMaxAngle - localMinAngle, 360.0f) == 0.0f);

        // When intervalAngle = minAngle - maxAngle = 0 [360], we are filling the arc
        if (toFillArc == true)
        {
            showedRange = 360.0f;
        }

        // When toFillArc is false, we compute the number of segment in proportion to the agnle of the arc
        // else it depends only of SegmentsPerRevolution. The difference is due to the fact that the overlap
        // occuring when the arc fill the full circle
        int segmentCount = toFillArc == true ? SegmentsPerRevolution : (1 + (int)(SegmentsPerRevolution * showedRange / 360.0f));

        // We recompute trianges only  if needed
        if (mesh.vertexCount != 2 * segmentCount + 2)
        {
            // Topology is rebuilt only when the vertex count changes. For example, 60 segments per
            // revolution and a 45° range give 1 + (int)(60 * 45 / 360) = 8 segments, so 18
            // vertices and 48 indices. A full ring gives 60 segments and 122 vertices.
            mesh.Clear();

            int [] triangles = new int[6 * (segmentCount)];

            for (int i = 0; i < segmentCount; ++i)
            {
                // Segment i is a quad between vertex pairs i and i + 1 (even indices inner, odd
                // outer), split into the triangles (2i, 2i+1, 2i+3) and (2i, 2i+3, 2i+2).
                triangles [6 * i]     = 2 * i + 0;
                triangles [6 * i + 1] = 2 * i + 1;
                triangles [6 * i + 2] = 2 * i + 3;

                triangles [6 * i + 3] = 2 * i + 0;
                triangles [6 * i + 4] = 2 * i + 3;
                triangles [6 * i + 5] = 2 * i + 2;
            }

			// Vertices are sized before the triangles are set, because Unity rejects triangle
			// indices that exceed the current vertex count.
			mesh.vertices  = new Vector3 [2 * segmentCount + 2];
			mesh.triangles = triangles;
        }

		var vertices   = new Vector3 [2 * segmentCount + 2];
		var colors     = new Color [2 * segmentCount + 2];
		var uvs        = new Vector2 [2 * segmentCount + 2];

		// Centre of the rect in local mesh coordinates. All ring vertices are offset from it.
		var origin     = new Vector3 (size.x * 0.5f, size.y * 0.5f);

		// U runs from 0 to 1 along the arc, and V is 0 on the inner edge and 1 on the outer edge.
		float uvScale        = 1.0f / segmentCount;

		float minAngle       = Mathf.Deg2Rad * localMinAngle;
		// Radians covered by each segment. With Min equal to Max this is 0, so every vertex pair
		// lies on one direction and the single segment has no area.
		float indicatorScale = Mathf.Deg2Rad * showedRange / segmentCount;

		// segmentCount + 1 vertex pairs are written. On a full ring the last pair lands on the
		// first, which is why that case uses SegmentsPerRevolution without the extra +1.
		for (int i = 0; i <= segmentCount; i++) 
        {
			float indicatorAngle  = i * indicatorScale + minAngle;

			var   indicatorVector = new Vector3 (Mathf.Cos (indicatorAngle), Mathf.Sin (indicatorAngle));

			// Each axis uses its own half-size, so a non-square rect gives an elliptical ring. For
			// size 200x100, Radius 0.7 and Thickness 0.7, the inner radii are 69.3 on x and 34.3
			// on y.
			vertices [2 * i]         = origin + new Vector3 ((0.5f * Radius * size.x - Thickness) * indicatorVector.x, (0.5f * Radius * size.y - Thickness) * indicatorVector.y);
			vertices [2 * i + 1]     = origin + new Vector3 ((0.5f * Radius * size.x + Thickness) * indicatorVector.x, (0.5f * Radius * size.y + Thickness) * indicatorVector.y);

			colors [2 * i]           = TintColor;
			colors [2 * i + 1]       = TintColor;
        }

        for (int i = 0; i <= segmentCount; i++) 
        {
            uvs [2 * i]               = new Vector2 (i * uvScale, 0);
            uvs [2 * i + 1]           = new Vector2 (i * uvScale, 1);
        }

        mesh.vertices = vertices;
        mesh.colors   = colors;
        mesh.uv       = uvs;

        mesh.bounds   = new Bounds (LastGlobalPosition, size);

        // Clears the structure flag so the mesh is not rebuilt until a setter or the
        // high-definition callback raises it again.
        ResetDirtyStructure ();
    }

    //-------------------------------------------------------------------------
    // Callbacks
    //-------------------------------------------------------------------------

    private void OnApplyMaxAngle (float maxAngle)
    {
        // Routes through the property so the change marks the structure dirty.
        MaxAngle = maxAngle;
    }

    //-------------------------------------------------------------------------

    private void OnApplyMaxRadius (float maxRadius)
    {
        // Both the max- and min-radius callbacks write the single Radius, so whichever is applied
        // last wins.
        Radius = maxRadius;
    }

    //-------------------------------------------------------------------------

    private void OnApplyMinAngle (float minAngle)
    {
        MinAngle = minAngle;
    }

    //-------------------------------------------------------------------------

    private void OnApplyMinRadius (float minRadius)
    {
        Radius = minRadius;
    }

    //-------------------------------------------------------------------------

    private void OnBuildAtlasImages (AgeAtlas atlas)
    {
        if (Image != null)
        {
            // Registers Image in the atlas under this object's name. Nothing is added when Image
            // is null.
            atlas.AddTexture (Image, name);
        }
    }

    //-------------------------------------------------------------------------

    private void OnApplyHighDefinition (float scale)
    {
        // Only transforms without a fixed size rebuild their geometry on an upscale change.
        if (AgeTransform != null && !AgeTransform.FixedSize)
        {
            DirtyStructure = true;
        }
    }
}

//-----------------------------------------------------------------------------
// End AgePrimitiveArc.cs
//-----------------------------------------------------------------------------
