/*
 * Describes one quad to draw: placement, colour, material and texture ids, UV and flip modes. It
 * also holds a four-component vector whose meaning depends on the UV mode: border insets for
 * StretchBorder, and a UV rectangle for explicit mapping or glyphs. A rendering mode and a
 * composition index are packed together into one uint by bit masks. The SetUVMode helpers set the
 * mode first and then fill the vector, which is the order the Border and UV setters require.
 */
using System;
using UnityEngine;
using Color = UnityEngine.Color;

[Serializable]
public struct AgeQuadInfo
{
    public enum QuadStandardRenderingMode
    {
        None,
        DistanceField,
        Glyph,
        Line,
        LineIndented,
        Sector,
        Frame,
        Grid,
        Polyline,
        Curve,
        GlyphDistanceField,
    }

    public enum QuadUVMode
    {
        NoStretch,
        StretchBorder,
        StretchRatio,
        StretchBidirectional,
        MappingScreenPosition,
        MappingExplicitUV,
        Glyph,
    }

    /// <summary>
    /// Several names are aliases of the same two values, so comparisons cannot tell them apart and
    /// Enum.ToString may print any alias.
    /// </summary>
    public enum QuadFlipMode
    {
        None = 0,
        FlipHorizontal = 1,
        FlipVertical = 2,
        Horizontal = FlipHorizontal,
        Vertical = FlipVertical,
        FlipUVHorizontal = FlipHorizontal,
        FlipUVVertical = FlipVertical,
        VertFlip = FlipVertical,
    }

    public Vector3 Position;

    public Vector2 Size;

    public Color Color;

    public AgeAssetDataId MaterialId;

    public AgeAssetDataId TextureId;

    public QuadUVMode UVMode;

    public QuadFlipMode FlipMode;

    /// <summary>
    /// One storage slot shared by Border and UV. Only UVMode records which meaning is current.
    /// </summary>
    public Vector4 InternalBorderOrUV;

    #region Composition data

    /// <summary>
    /// The rendering mode uses bits 0–3 (mask 0xF, offset 0 by default), and the composition index
    /// uses bits 4–9 (mask 0x3F). The two fields do not overlap.
    /// </summary>
    static uint renderingModeMask = 0xF;
    static int renderingModeOffset;

    static int compositionIndexOffset = 4;
    static uint compositionIndexMask = 0x3F;

    uint compositionData;


    /// <summary>
    /// Reads still return the stored vector after a warning. Writes are dropped unless UVMode is
    /// already StretchBorder.
    /// </summary>
    public Vector4 Border
    {
        get
        {
            if (UVMode != QuadUVMode.StretchBorder)
            {
                Age.LogWarning("Quad's uv mode is not QuadUVMode.StretchBorder. Value of AgeQuadInfo.Border might not be what you expect");
            }
            return InternalBorderOrUV;
        }
        set
        {
            if (UVMode != QuadUVMode.StretchBorder)
            {
                Age.LogWarning("Quad's uv mode is not QuadUVMode.StretchBorder. Set the uv mode to StretchBorder before setting the Border value or use SetUVModeFromStretchMode");
                return;
            }

            InternalBorderOrUV = value;
        }
    }

    /// <summary>
    /// Like Border, but valid for MappingExplicitUV or Glyph. In any other mode the write is
    /// skipped.
    /// </summary>
    public Vector4 UV
    {
        get
        {
            if(UVMode != QuadUVMode.MappingExplicitUV && UVMode != QuadUVMode.Glyph)
            {
                Age.LogWarning("Quad's uv mode is neither QuadUVMode.ExplicitUV nor QuadMode.Glyph. Value of AgeQuadInfo.UV might not be what you expect");
            }
            return InternalBorderOrUV;
        }
        set
        {
            if (UVMode != QuadUVMode.MappingExplicitUV && UVMode != QuadUVMode.Glyph)
            {
                Age.LogWarning("Quad's uv mode is neither QuadUVMode.ExplicitUV nor QuadMode.Glyph. Value of AgeQuadInfo.UV might not be what you expect");
                return;
            }

            InternalBorderOrUV = value;
        }
    }

    /// <summary>
    /// Replaces only bits 4–9. For example, index 5 with rendering mode 2 gives compositionData (5
    /// &lt;&lt; 4) | 2 = 82, and reading back gives (82 &gt;&gt; 4) &amp; 63 = 5.
    /// </summary>
    public uint CompositionIndex
    {
        get
        {
            return (compositionData >> compositionIndexOffset) & compositionIndexMask;
        }
        set
        {
            Age.Assert(value <= compositionIndexMask);
            uint mask = ~(compositionIndexMask << compositionIndexOffset);
            compositionData = (compositionData & mask);
            compositionData |= (value & compositionIndexMask) << compositionIndexOffset;
        }
    }

    public uint RenderingMode
    {
        get
        {
            return (compositionData >> renderingModeOffset) & renderingModeMask;
        }
        set
        {
            // Values above 15 fail the assert. The masking below then keeps only the low four
            // bits, so neighbouring bits are never overwritten.
            Age.Assert(value <= renderingModeMask);
            uint mask = ~(renderingModeMask << renderingModeOffset);
            compositionData = (compositionData & mask);
            compositionData |= (value & renderingModeMask) << renderingModeOffset;
        }
    }

    /// <summary>
    /// All eleven enum values (0–10) fit in the four mode bits. Stored values 11–15 cast to unnamed
    /// enum values.
    /// </summary>
    public QuadStandardRenderingMode StandardRenderingMode
    {
        get
        {
            return (QuadStandardRenderingMode)RenderingMode;
        }
        set
        {
            RenderingMode = (uint)value;
        }
    }

    public uint CompositionData
    {
        get
        {
            return compositionData;
        }
    }

    /// <summary>
    /// Maps the stretch mode to a UV mode, then stores the border as (left, top, right, bottom);
    /// for example, insets 4, 2, 4, 2 become (4, 2, 4, 2). An unsupported mode leaves UVMode as it
    /// was.
    /// </summary>
    public void SetUVModeFromStretchMode(AgeImageStretchMode stretchMode, RectOffset border)
    {
        switch (stretchMode)
        {
            case AgeImageStretchMode.NONE: UVMode = QuadUVMode.NoStretch; break;
            case AgeImageStretchMode.PRESERVE_RATIO: UVMode = QuadUVMode.StretchRatio; break;
            case AgeImageStretchMode.STRETCH_BIDIRECTIONAL: UVMode = QuadUVMode.StretchBidirectional; break;
            case AgeImageStretchMode.STRETCH_BORDER: UVMode = QuadUVMode.StretchBorder; break;
            default: Age.LogError("Unsupported AgeImageStretchMode {0}", stretchMode); break;
        }

        if (UVMode == QuadUVMode.StretchBorder)
        {
            InternalBorderOrUV = new Vector4(border.left, border.top, border.right, border.bottom);
        }
    }

    /// <summary>
    /// Explicit and RegionNoRepeat both become MappingExplicitUV. The rectangle is stored as (x, y,
    /// width, height), not as two corners. FullImage and ScreenPosition leave the vector untouched.
    /// </summary>
    public void SetUVModeFromMappingMode(AgePrimitive.TextureMappingMode mappingMode, Rect explicitUV)
    {
        switch (mappingMode)
        {
            case AgePrimitive.TextureMappingMode.Explicit: UVMode = QuadUVMode.MappingExplicitUV; break;
            case AgePrimitive.TextureMappingMode.RegionNoRepeat: UVMode = QuadUVMode.MappingExplicitUV; break;
            case AgePrimitive.TextureMappingMode.FullImage: UVMode = QuadUVMode.StretchBidirectional; break;
            case AgePrimitive.TextureMappingMode.ScreenPosition: UVMode = QuadUVMode.MappingScreenPosition; break;
            default: Age.LogError("Unsupported TextureMappingMode {0}", mappingMode); break;
        }

        if (UVMode == QuadUVMode.MappingExplicitUV)
        {
            InternalBorderOrUV = new Vector4(explicitUV.x, explicitUV.y, explicitUV.width, explicitUV.height);
        }
    }

    /// <summary>
    /// Sets the mode before the UV, so this path always writes the vector, unlike the UV setter.
    /// </summary>
    public void SetUVModeGlyph(Vector4 glyphUV)
    {
        UVMode = QuadUVMode.Glyph;
        InternalBorderOrUV = glyphUV;
    }

    #endregion

    /// <summary>
    /// Prints compositionData as the raw packed number, not as its separate mode and index.
    /// </summary>
    public override string ToString()
    {
        return string.Format(
            "AgeQuadInfo Position:{0}, Size:{1}, Color:{2}, MaterialId:{3}, TextureId:{4}, UVMode:{5}, FlipMode:{6}, " +
            "InternalBorderOrUV:{7}, CompositionData:{8}",
            Position,
            Size,
            Color,
            MaterialId.ToString(), TextureId.ToString(),
            UVMode, FlipMode,
            InternalBorderOrUV,
             CompositionData);
    }
}
