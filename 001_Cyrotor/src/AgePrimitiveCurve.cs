//-----------------------------------------------------------------------------
// Begin AgePrimitiveCurve.cs
//-----------------------------------------------------------------------------

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

//-----------------------------------------------------------------------------
// AgePrimitiveCurve
//-----------------------------------------------------------------------------

public class AgePrimitiveCurve : AgePrimitive
{
	//-------------------------------------------------------------------------
	// Public Struture
	//-------------------------------------------------------------------------

	[System.Serializable]
	public struct CurvePoint
	{
		/// <summary>
		/// Point in the rect's local space. BuildHexagon fills it from AgeTransform.Width and
		/// Height.
		/// </summary>
		public Vector2 Position;

		/// <summary>
		/// Half the arc length of the rounded corner at this point, set by RecomputeAllCorners and
		/// added to both adjacent segment lengths.
		/// </summary>
		public float CornerHalfPerimeter { get; set; }

		/// <summary>
		/// Tangent length trimmed from each adjacent straight segment where the corner rounding
		/// starts. It is 0 at the end points and at straight corners.
		/// </summary>
		public float DistanceToCurveEnd { get; set; }

		/// <summary>
		/// Cumulative length from point 0 up to this point, written by
		/// RecomputeCurviLinearAbscissa.
		/// </summary>
		public float CurviLinearAbscissa { get; set; }
	}

    //-------------------------------------------------------------------------
    // Public Type
    //-------------------------------------------------------------------------

    public enum CurveType
    {
        Polyline,
        Curve,
        /// <summary>
        /// Line is an alias with the same value as Polyline, so the switch in UpdateRenderData
        /// treats both alike.
        /// </summary>
        Line = Polyline,
    }

	//-------------------------------------------------------------------------
	// Public Members
	//-------------------------------------------------------------------------

    [HideInInspector]
    public float LeftTipInset = 0.0f;
    /// <summary>
    /// Both tip insets are sent to the shader in the second vector of the curve-wide property block
    /// in DrawGUI.
    /// </summary>
    [HideInInspector]
    public float RightTipInset = 0.0f;

	//-------------------------------------------------------------------------
	// Private Members
	//-------------------------------------------------------------------------
    [HideInInspector]    
    [SerializeField]
    [FormerlySerializedAs("Thickness")]    
    private float thickness;
    /// <summary>
    /// When true, OnApplyHighDefinition multiplies Thickness by the upscale factor, since Thickness
    /// carries no scale attribute.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private bool  isThicknessScaleDependant;

    [HideInInspector]
	[SerializeField]
    private Texture texture;

    /// <summary>
    /// Never negative: the setter clamps it to 0. Switching to Polyline resets it to 0.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float cornerRadius;

    [HideInInspector]
    [SerializeField]
    private CurveType curveType;

    [HideInInspector]
    [SerializeField]
    private bool loop;

    [HideInInspector]
    [SerializeField]
    private bool snapPixel;

    [HideInInspector]
    [SerializeField]
    private List<CurvePoint> points = new List<CurvePoint>();

    private AgeSmallPropertyBlock propertyBlock;

    private AgeQuadInfo      cacheQuadInfo;

    /// <summary>
    /// Holds three quads per point minus one, plus three more when Loop is set. ExpandQuadIFN only
    /// grows it, and only a CacheData clean empties it.
    /// </summary>
    private List<AgeRenderDataId> quadIds = new List<AgeRenderDataId>();

    /// <summary>
    /// When set, DrawGUI recomputes corner values and abscissas before drawing.
    /// </summary>
    private bool  dirtyPoints = true;

    /// <summary>
    /// Total length from point 0 to the last point, plus the closing segment when Loop is set. Used
    /// to normalise the abscissas sent to the shader.
    /// </summary>
    private float curveLength;

    /// <summary>
    /// Taken from the texture's mipmap count in RegisterMainTexture and passed to the shader as a
    /// packed flag.
    /// </summary>
    private bool  useMipmap;

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------

    public Texture Texture
    {
        get
        {
            return texture;
        }

        set
        {
            if ( texture != value)
            {
                texture = value;

                DirtyTexture = true;
            }
        }
    }

    public override Texture MainTexture
    {
        get
        {
            return texture;
        }
    }

    [AgeScaleDependant]
    public float CornerRadius
    {
        get
        {
            return cornerRadius;
        }

        set
        {
            // Negative values are clamped to 0 so the corner computations never get a negative
            // radius.
            cornerRadius = Mathf.Max (0, value); 
        }
    }

    public float Thickness
    {
        get
        {
            return thickness;
        }

        // No dirty flag is raised here. The value is read again on every DrawGUI, so it takes
        // effect on the next draw.
        set
        {
            thickness = value;
        }
    }

    public bool IsThicknessScaleDependant
    {
        get
        {
            return isThicknessScaleDependant;
        }

        set
        {
            isThicknessScaleDependant = value;
        }
    }

    public CurveType Type
    {
        get
        {
            return curveType;
        }

        set
        {
            if (curveType != value)
            {
                curveType  = value;

                // Corner lengths depend on the curve type, so the points must be recomputed.
                dirtyPoints = true;

                if (curveType == CurveType.Polyline)
                {
                    // Polyline corners are sharp: with radius 0, RecomputeAllCorners yields zero
                    // tangent and zero arc length.
                    CornerRadius = 0;
                }
            }
        }
    }

    public bool Loop
    {
        get
        {
            return loop;
        }

        set
        {
            if (loop != value)
            {
                loop = value;

                // Loop changes the quad count and the total length, so both the render data and
                // the points are marked dirty.
                dirtyPoints = true;

                DirtyRenderData = true;
            }
        }
    }

    public bool SnapPixel
    {
        get
        {
            return snapPixel;
        }
        set
        {
            snapPixel = value;
        }
    }

    public int PointCount
    {
        get
        {
            // The list is recreated lazily when it is null, so the count is 0 rather than an
            // exception.
            if (points == null)
            {
                points = new List<CurvePoint> ();
            }

            return points.Count;
        }
    }

    public bool DirtyPoints
    {
        get
        {
            return dirtyPoints;
        }
    }

    //-------------------------------------------------------------------------
    // Public
    //-------------------------------------------------------------------------

    public void AddPoint (CurvePoint point)
    {
        if (points == null)
        {
            points = new List<CurvePoint> ();
        }

        points.Add (point);

        // Adding a point changes the quad count, so the render data must be rebuilt as well as the
        // point metrics.
        DirtyRenderData = true;

        dirtyPoints        = true;
    }

    public void BuildHexagon()
    {
        Type        = CurveType.Polyline;

        // Replaces any existing points.
        points      = new List<CurvePoint>();

        // Seven points at 60° steps starting from -30. The seventh (330°) coincides with the
        // first, which closes the outline without Loop. For i = 0, cos(120°) = -0.5 and sin(120°)
        // ≈ 0.866, giving (centerX - 0.5 * radius, centerY - 0.866 * invAspect).
        float angle = -30;


        float centerX    = 0.5f * AgeTransform.Width;
        float centerY    = 0.5f * AgeTransform.Height;
        float radius     = 0.5f * AgeTransform.Width;
        // Half the height, used as the vertical radius, so the hexagon spans the rect's ellipse
        // rather than a circle.
        float invAspect  = 0.5f * AgeTransform.Height;

        var point = new CurvePoint ();


        for (int i = 0; i < 7; i++)
        {
            point.Position.x =  centerX + radius * Mathf.Cos (Mathf.Deg2Rad * (90 - angle));
            point.Position.y =  centerY - invAspect * Mathf.Sin (Mathf.Deg2Rad * (90 - angle));

            points.Add(point);

            angle += 60;
        }

        DirtyRenderData = true;

        dirtyPoints        = true;
    }

    public void RemovePointAt ( int index)
    {
        if (points == null)
        {
            return;
        }

        Age.Assert (index >= 0 && index < points.Count);

        points.RemoveAt (index);

        DirtyRenderData = true;

        dirtyPoints        = true;
    }

    public void RemovePointRange ( int startIndex, int count)
    {
        if (points == null)
        {
            return;
        }

        Age.Assert (startIndex >= 0 && startIndex + count <= points.Count);

        points.RemoveRange ( startIndex, count);

        DirtyRenderData = true;

        dirtyPoints        = true;
    }

    public void ClearPoints ()
    {
        if (points == null)
        {
            return;
        }

        points.Clear ();

        DirtyRenderData = true;

        dirtyPoints        = true;
    }

    public CurvePoint GetPointAt (int index)
    {
        if (points == null)
        {
            // Returns a default point when the list is null, instead of asserting.
            return new CurvePoint ();
        }

        Age.Assert (index >= 0 && index < points.Count);

        return points [index];
    }

    public void SetPointPositionAt ( int index, Vector2 position)
    {
        if (points == null)
        {
            return;
        }

        Age.Assert (index >= 0 && index < points.Count);

        // A fresh point is stored, so this point's computed corner and abscissa values are
        // discarded until the next UpdatePoints. The render data is not touched because the count
        // is unchanged.
        points [index] = new CurvePoint () { Position = position };

        dirtyPoints        = true;
    }

    public void SetPointAt (int index, CurvePoint point)
    {
        if (points == null)
        {
            return;
        }

        Age.Assert (index >= 0 && index < points.Count);

        points [index] = point;

        dirtyPoints        = true;
    }

    //-------------------------------------------------------------------------
    // AgeGuiApi Virtual Members
    //-------------------------------------------------------------------------

    public override void CleanGUI (AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        AgeRenderData renderData = AgeRenderManager.RenderData;

        if (AgeRenderingUtils.HasCleanFlag (cleanFlags, AgeCleanFlags.RenderData) &&
            renderData != null)
        {
            for (int i = 0; i < quadIds.Count; i++)
            {
                var quadId = quadIds [i];

                // The list indexer returns a copy of the id, so it is released by reference and
                // then written back to keep the invalidated id.
                renderData.Release (ref quadId);

                quadIds [i] = quadId;
            }
        }

        if (AgeRenderingUtils.HasCleanFlag (cleanFlags, AgeCleanFlags.CacheData))
        {
            // Dropping the ids forces ExpandQuadIFN to regrow the list, and dirtyPoints forces the
            // metrics to be recomputed on the next draw.
            quadIds.Clear ();

            dirtyPoints = true;
        }

        base.CleanGUI (cleanFlags);
    }

    //-------------------------------------------------------------------------
    // MonoBehaviour Virtual Callbacks
    //-------------------------------------------------------------------------

    protected override void Awake ()
    {
        base.Awake ();;

        if (AgeUtils.CurrentUpscaleFactor () != 1.0f)
        {
            OnApplyHighDefinition (AgeUtils.CurrentUpscaleFactor());
        }
    }

    //-------------------------------------------------------------------------
    // AgeGuiApi Virtual
    //-------------------------------------------------------------------------

    protected override void UpdateRenderData ()
    {
        base.UpdateRenderData ();

        AgeRenderData renderData = AgeRenderManager.RenderData;

        // Grows the id list before it is indexed below.
        ExpandQuadIFN ();

        UpdatePositionAndSizeIfNeeded ();

        cacheQuadInfo.Position            = LastGlobalPosition;
        cacheQuadInfo.Size                = Vector2.zero;
        cacheQuadInfo.Color               = TintColor;
        cacheQuadInfo.TextureId           = textureId;
        cacheQuadInfo.MaterialId          = materialId;

        switch (Type)
        {
        case CurveType.Polyline:
            cacheQuadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Polyline;
            break;
        case CurveType.Curve:
            cacheQuadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Curve;
            break;
        default:
            Age.LogError ("Unsupported curve type");
            break;
        }

        // Each point owns two quads, and each pair of consecutive points shares one more. For 4
        // points that is 3 * 4 - 1 = 11, and Loop adds 3 for 14. With no points the count is -1
        // and the loop does not run.
        int quadCount = 3 * points.Count - 1;

        Age.Assert (quadCount <= quadIds.Count);

        for (int i = 0; i < quadCount; i++)
        {
            if (quadIds [i].IsValid == false)
            {
                quadIds [i] = renderData.ReserveQuad ();

                Age.Assert (quadIds [i].IsValid);
            }

            cacheQuadInfo.CompositionIndex = (uint) i;

            renderData.SetQuadInfo (quadIds [i], cacheQuadInfo);
        }

        if ( Loop == true && points.Count > 0)
        {
            Age.Assert (quadCount + 3 <= quadIds.Count);

            for ( int i = 0; i < 3; ++i)
            {
                int quadIndex = quadCount + i;

                if ( quadIds [quadIndex].IsValid == false)
                {
                    // The three closing quads are reserved lazily, like the others.
                    quadIds [quadIndex] = renderData.ReserveQuad ();

                    Age.Assert (quadIds [quadIndex].IsValid);
                }
            }

            cacheQuadInfo.CompositionIndex = (uint) quadCount;

            AgeRenderManager.RenderData.SetQuadInfo ( quadIds [quadCount], cacheQuadInfo);

            cacheQuadInfo.CompositionIndex = (uint) (quadCount + 1);

            AgeRenderManager.RenderData.SetQuadInfo ( quadIds [quadCount + 1], cacheQuadInfo);

            cacheQuadInfo.CompositionIndex = (uint) (quadCount + 2);

            AgeRenderManager.RenderData.SetQuadInfo ( quadIds [quadCount + 2], cacheQuadInfo);
        }
    }

    protected override void RegisterMainTexture ()
    {
        base.RegisterMainTexture ();

        Texture2D image = null;

        if ((image = MainTexture as Texture2D) != null)
        {
            // useMipmap changes only when the main texture is a Texture2D. Otherwise it keeps its
            // previous value.
            useMipmap = image.mipmapCount > 1;
        }
    }

    protected override void DrawGUI () 
    {
        Age.Assert ( 3 * points.Count - 1 <= quadIds.Count);

        base.DrawGUI ();

        if (dirtyPoints == true)
        {
            // Corner lengths and abscissas must be current before the lengths below are read.
            UpdatePoints ();
        }

        // Multiplying by this maps each abscissa onto [0, 1] along the whole curve.
        float invLength  = 1.0f / curveLength;

        float curviLiAbscissa = 0;

        float textureWidth  = 0;
        float textureHeight = 0;

        if (texture != null)
        {
            textureWidth  = texture.width;
            textureHeight = texture.height;
        }

        AgeCommandBuffer commandBuffer  = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
        // The first block holds the curve-wide values. Then one block per point follows, all
        // within this composition context.
        AgeRenderDataId  compositionId = commandBuffer.PushCompositionContext();

        // The first vector carries thickness, corner radius and texture size. The second carries
        // the tip insets and curveLength / textureWidth, the number of texture repeats along the
        // curve: a length of 512 with a 128-wide texture gives 4.
        propertyBlock.SetVector4(0, new Vector4(Thickness, cornerRadius, textureWidth, textureHeight));
        propertyBlock.SetVector4(1, new Vector4(LeftTipInset, RightTipInset, curveLength / textureWidth, 0));
        // The three flags are packed into the same block with indices 0, 1 and 2.
        propertyBlock.PackBool (0, loop, 0);
        propertyBlock.PackBool (0, snapPixel, 1);
        propertyBlock.PackBool (0, useMipmap, 2);

        commandBuffer.AddCompositionPropertyBlock(propertyBlock);

        for (int i = 0; i < points.Count; ++i)
        {
            int PropertyIndex = 0;
            // The same block object is reused per point, so slot 1 is zeroed to keep the tip
            // insets and repeat count out of the point entries.
            propertyBlock.SetVector4(PropertyIndex, new Vector4(points[i].Position.x, points[i].Position.y, curviLiAbscissa * invLength, 0));
            propertyBlock.SetVector4(1, Vector4.zero);
            commandBuffer.AddCompositionPropertyBlock(propertyBlock);

            // Point i draws quads 3i and 3i + 1. Quad 3i + 2 joins point i to point i + 1, so it
            // is skipped for the last point.
            commandBuffer.Draw(quadIds[3 * i],           layerIndex.Index);
            commandBuffer.Draw(quadIds[3 * i + 1],       layerIndex.Index);

            if ( i < points.Count - 1)
            {
                commandBuffer.Draw(quadIds[3 * i + 2],   layerIndex.Index);
            }

            // For the last point, index Count wraps to the closing segment (last to first). With
            // Loop set, the running total then equals curveLength.
            curviLiAbscissa += CurveDistanceFromPreviousPoint (i + 1);
        }


        if ( Loop == true && points.Count > 0)
        {
            int loopOffset = 3 * points.Count - 1;

            Age.Assert ( loopOffset + 3 <= quadIds.Count);

            int PropertyIndex = 0;
            // The closing entry repeats point 0 with the full accumulated abscissa, which
            // normalises to 1 when Loop is set.
            propertyBlock.SetVector4(PropertyIndex, new Vector4(points[0].Position.x, points[0].Position.y, curviLiAbscissa * invLength, 0));
            propertyBlock.SetVector4(1, Vector4.zero);
            commandBuffer.AddCompositionPropertyBlock(propertyBlock);

            commandBuffer.Draw(quadIds[loopOffset],     layerIndex.Index);
            commandBuffer.Draw(quadIds[loopOffset + 1], layerIndex.Index);
            commandBuffer.Draw(quadIds[loopOffset + 2], layerIndex.Index);
        }

        commandBuffer.PopCompositionContext (compositionId);
    }

    //-------------------------------------------------------------------------
    // Private
    //-------------------------------------------------------------------------

    private void ExpandQuadIFN ()
    {
        // Must match the count used by UpdateRenderData and DrawGUI, including the three closing
        // quads for Loop.
        int quadCount = 3 * points.Count - 1;

        if (Loop == true)
        {
            quadCount += 3;
        }

        if (quadIds.Count >= quadCount)
        {
            return;
        }

        for (int i = 0, count = quadCount - quadIds.Count; i < count; ++i)
        {
            // New slots start invalid so UpdateRenderData reserves them on its next pass.
            quadIds.Add (AgeRenderDataId.Invalid);
        }
    }

    private void UpdatePoints ()
    {
        // Corners must be computed first, because the abscissas subtract tangent lengths and add
        // corner arc lengths.
        RecomputeAllCorners ();

        RecomputeCurviLinearAbscissa ();

        dirtyPoints = false;
    }

    private void RecomputeCurviLinearAbscissa ()
    {
        if (points == null || points.Count < 1)
        {
            return;
        }

        var firstPoint = points [0];

        firstPoint.CurviLinearAbscissa = 0;

        points [0] = firstPoint;

        float curviLinearAbscissa = 0.0f;

        for (int i = 1; i < points.Count; ++i)
        {
            curviLinearAbscissa += CurveDistanceFromPreviousPoint ( i);
            
            var   point = points [i];
            point.CurviLinearAbscissa = curviLinearAbscissa;

            points [i] = point;
        }

        // The closing segment counts toward the total length, but no point stores an abscissa for
        // it.
        if ( Loop == true)
        {
            curviLinearAbscissa    += CurveDistanceFromPreviousPoint ( points.Count);
        }

        curveLength = curviLinearAbscissa;
    }

    private float CurveDistanceFromPreviousPoint ( int pointIndex)
    {
        // Index 0 wraps its previous point to the last one, and index Count wraps to 0 through the
        // modulo, giving the closing segment.
        int firstPointIndex = pointIndex == 0 ? points.Count - 1 : pointIndex - 1;
        int secondPointIndex = pointIndex % points.Count;

        Vector2 firstPointPosition  = points [firstPointIndex ].Position;
        Vector2 secondPointPosition = points [secondPointIndex].Position;

        Vector2 from = firstPointPosition  - secondPointPosition;

        var       distance  = from.magnitude;

        // The straight distance minus the tangent trimmed at each end, plus half of each corner
        // arc. For points 100 apart with tangents 10 and 0 and half-arcs 7.85 and 0, the result is
        // 100 - 10 + 7.85 = 97.85.
        distance -= points [firstPointIndex].DistanceToCurveEnd;
        distance -= points [secondPointIndex].DistanceToCurveEnd;
        distance += points [firstPointIndex].CornerHalfPerimeter;
        distance += points [secondPointIndex].CornerHalfPerimeter;

        return distance;
    }

    private void RecomputeAllCorners ()
    {
        // With two or fewer points there are no interior corners. The end points and loop corners
        // are never rounded here, so their corner values are reset to zero.
        if (points.Count > 0)
        {
            // End points never get rounding, so their values are reset whatever was stored before.
            var firstPoint = points [0];
            firstPoint.DistanceToCurveEnd  = 0;
            firstPoint.CornerHalfPerimeter = 0;
            points [0] = firstPoint;

            var lastPoint = points [points.Count - 1];
            lastPoint.DistanceToCurveEnd  = 0;
            lastPoint.CornerHalfPerimeter = 0;
            points [points.Count - 1] = lastPoint;
        }

        if (points.Count <= 2)
        {
            return;
        }


        for ( int i = 1; i < points.Count - 1; ++i)
        {
            var     point  = points [i];

            var     aPos   = points [i - 1].Position;
            var     bPos   = point.Position;
            var     cPos   = points [i + 1].Position;

            var     aVect  = aPos - bPos;
            var     cVect  = cPos - bPos;

            // Theta is the angle between the two incoming directions. Half-angle values come from
            // the identities cos²(θ/2) = (1 + cos θ) / 2 and sin²(θ/2) = (1 − cos θ) / 2.
            // Collinear points with the middle point between its neighbours give cosHalfTheta = 0,
            // a straight corner that gets no rounding.
            float   cosTheta = Mathf.Clamp (Vector2.Dot (-aVect.normalized, -cVect.normalized), -1f, 1f);
            // For a right angle, cosTheta is 0 and both half values are about 0.7071. With
            // CornerRadius 10, the ideal tangent is 10 / 0.7071 * 0.7071 = 10.
            float   cosHalfTheta = Mathf.Sqrt (.5f*(1 + cosTheta));
            float   sinHalfTheta = Mathf.Sqrt (.5f*(1 - cosTheta));

            if (cosHalfTheta <= 0)
            {
                point.DistanceToCurveEnd  = 0;
                point.CornerHalfPerimeter = 0;
                points [i] = point;
                continue;
            }

            float   idealLocalRadiusDistance = CornerRadius / sinHalfTheta; 
            float   idealTangentLength = idealLocalRadiusDistance * cosHalfTheta;

            // Caps the tangent at half the shorter adjacent segment so two neighbouring corners
            // never trim past each other. If the neighbours fold back (cosTheta 1), the ideal
            // tangent is unbounded and this cap decides it.
            float   realTangentLength = Mathf.Min (idealTangentLength, 0.5f*Mathf.Min(cVect.magnitude, aVect.magnitude));

            float   realLocalRadiusDistance   = realTangentLength / cosHalfTheta;
            float   realBaseSegmentHalfLength = realLocalRadiusDistance * sinHalfTheta;

            point.DistanceToCurveEnd  = realTangentLength;
            // Half the arc of the rounded corner. Continuing the right-angle example: 10 *
            // acos(0.7071) = 10 * π/4 ≈ 7.85, half of a quarter circle of radius 10.
            point.CornerHalfPerimeter = realBaseSegmentHalfLength * Mathf.Acos (cosHalfTheta);

            points [i] = point;
        }
    }

    //-------------------------------------------------------------------------
    // Callbacks
    //-------------------------------------------------------------------------

    private void OnApplyHighDefinition (float scale)
    {
        if (AgeTransform != null && !AgeTransform.FixedSize)
        {
            // Scales the members marked with the scale attribute, such as CornerRadius.
            AgeScaleDependantAttribute.ApplyScaleOnRelevantAttributes (this, scale);

            // Apply scale on non Age Modifiable attributes
            if ( isThicknessScaleDependant)
            {
                Thickness = scale * Thickness;
            }

            for ( int i = 0; i < points.Count; ++i)
            {
                var p = points [i].Position;
                // Scaled positions are rounded to whole units.
                p.x = Mathf.Round (scale * points [i].Position.x);
                p.y = Mathf.Round (scale * points [i].Position.y);
                CurvePoint c = points [i];
                c.Position = p;
                points [i] = c;
            }

            // Force recompute of texture
            DirtyTexture = true;        }
    }
}

//-----------------------------------------------------------------------------
// End AgePrimitiveCurve.cs
//-----------------------------------------------------------------------------
