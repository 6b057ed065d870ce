/*
 * Renders glyphs into an atlas render texture. It uploads each glyph's outline curves to a GPU
 * buffer and draws one procedural quad per glyph with a distance-field material. Init copies the
 * serialized material and reserves the curve buffer, RenderGlyphs needs both, and ReleaseResources
 * frees the buffer. GlyphSlotSizeInPixels sizes every slot to a fixed glyph height plus a margin
 * on each side, whatever font size is asked for. RenderGlyphs derives its font-unit scale from the
 * same two settings, so the slot the atlas reserves and the area the shader fills agree.
 */
using Cyrotor.Unity.Graphics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class AgeDistanceFieldGlyphRenderer : IAgeGlyphRenderer
{
    public AgeDistanceFieldGlyphRenderer() { }

    #region Public members

    /// <summary>
    /// Read once by AgeGlyphAtlas when it is built. The atlas adds this many pixels on each side of
    /// every slot, and RenderGlyphs widens the drawn area by the same amount.
    /// </summary>
    public uint SlotBorderThickness { get { return 1; } }

    /// <summary>
    /// Must run before RenderGlyphs, because ResizeComputeBuffer reads glyphShapeBuffer.Size
    /// without a null check. It must also run again after ReleaseResources.
    /// </summary>
    public void Init()
    {
        // Works on a copy, so the per-glyph SetFloat calls in RenderGlyphs leave the serialized
        // material asset unchanged.
        runtimeDistanceFieldGlyphMaterial = new Material(distanceFieldGlyphMaterial);

        // Starts with room for 0x400 curves; RenderGlyphs grows the buffer when one batch needs
        // more.
        this.ReserveComputeBuffer(0x400);
    }

    public void ReleaseResources()
    {
        if (glyphShapeBuffer != null)
        {
            glyphShapeBuffer.Release();
            // Nulled so a second call does nothing and a later Init reserves a fresh buffer.
            glyphShapeBuffer = null;
        }
    }

    /// <summary>
    /// Ignores fontSize: the glyph is queried with size 0 only for its width-to-height ratio, and
    /// the shape height is always distanceFieldSlotSize. With the defaults 32 and 4, an aspect
    /// ratio of 0.5 gives a 16 pixel wide shape and a 24 by 40 slot. A glyph whose height is zero
    /// gets Vector2.zero, which the atlas still pads to 2 by 2.
    /// </summary>
    public Vector2 GlyphSlotSizeInPixels(uint charUnicode, AgeFont font, uint fontSize)
    {
        FreeTypeFont.GlyphPositioningInformation glyph;

        bool r = font.FreeTypeFont.GetGlyphPositioningInformation(charUnicode, 0u, out glyph);
        if (glyph.Height > 0)
        {
            float glyphAspectRatio = glyph.Width / glyph.Height;

            int desiredGlyphHeightInPixels = distanceFieldSlotSize;
            int desiredGlyphWidthInPixels = Mathf.CeilToInt(distanceFieldSlotSize * glyphAspectRatio);

            int glyphHeightInPixels = desiredGlyphHeightInPixels + distanceFieldTickness * 2;
            int glyphWidthInPixels  = desiredGlyphWidthInPixels  + distanceFieldTickness * 2;

            return new Vector2(glyphWidthInPixels, glyphHeightInPixels);
        }

        return Vector2.zero;
    }

    /// <summary>
    /// The glyph is measured at the requested size, as it is drawn; only its slot is scaled.
    /// </summary>
    public void GlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, out Vector2 bearing, out Vector2 widthHeight, out float advance)
    {
        FreeTypeFont.GlyphPositioningInformation glyph;
        font.FreeTypeFont.GetGlyphPositioningInformation(charUnicode, fontSize, out glyph);
        bearing = new Vector2(glyph.BearingX, glyph.BearingY);
        widthHeight = new Vector2(glyph.Width, glyph.Height);
        advance = glyph.Advance;
    }

    /// <summary>
    /// Batches every glyph's curves into one buffer, each glyph starting where the previous one
    /// ended. For each glyph it then sets the material parameters and draws the quad into texture,
    /// and it restores the previously active render texture at the end.
    /// </summary>
    public void RenderGlyphs(List<AgeGlyphRenderInfo> glyphs, RenderTexture texture)
    {

        RenderTexture previousRenderTexture = RenderTexture.active;
        RenderTexture.active = texture;

        int curveBufferUsedSize = 0;
        for (int i = 0; i < glyphs.Count; i++)
        {
            AgeGlyphRenderInfo glyph = glyphs[i];

            FreeTypeFont.GlyphShape shape;
            bool r = glyph.Font.FreeTypeFont.ExtractGlyphShape(glyph.CharUnicode, out shape);

            // curveBufferUsedSize accumulates over the whole list, so _CurvesStart tells the
            // shader which slice belongs to the current glyph. For glyphs with 10 and 7 curves,
            // the second starts at 10 and the buffer must hold 17.
            uint startOffset = (uint)curveBufferUsedSize;
            uint curveCount = (uint)shape.Curves.Count;

            curveBufferUsedSize += shape.Curves.Count;

            this.ResizeComputeBuffer(startOffset + curveCount);

            for (int j = 0; j < curveCount; j++)
            {
                FreeTypeFont.GlyphCurve curve = shape.Curves[j];
                Curve curveBuffer = new Curve();
                // Unused fields keep the zero values of new Curve(), and Type 0, 1 and 2 tell the
                // kinds apart. Quadratic and cubic ends come from the last point, and their
                // control points from the middle ones.
                switch (curve.Type)
                {
                    case FreeTypeFont.GlyphCurveType.Linear:
                        curveBuffer.Type = 0x0u;
                        curveBuffer.Start = curve.Points[0];
                        curveBuffer.End = curve.Points[1];
                        break;

                    case FreeTypeFont.GlyphCurveType.Quadratic:
                        curveBuffer.Type = 0x1u;
                        curveBuffer.Start = curve.Points[0];
                        curveBuffer.End = curve.Points[2];
                        curveBuffer.Control0 = curve.Points[1];
                        break;

                    case FreeTypeFont.GlyphCurveType.Cubic:
                        curveBuffer.Type = 0x2u;
                        curveBuffer.Start = curve.Points[0];
                        curveBuffer.End = curve.Points[3];
                        curveBuffer.Control0 = curve.Points[1];
                        curveBuffer.Control1 = curve.Points[2];
                        break;
                }

                this.glyphShapeBuffer.WriteContent[startOffset + j] = curveBuffer;
            }

            // Uploads the written entries before the material reads the buffer for this glyph's
            // draw.
            this.glyphShapeBuffer.Apply();

            FreeTypeFont.GlyphPositioningInformation glyphData;

            r = glyph.Font.FreeTypeFont.GetGlyphPositioningInformation(glyph.CharUnicode, 0u, out glyphData);

            float glyphRatio = glyphData.Width / glyphData.Height;

            int glyphHeightInPixels = distanceFieldSlotSize;
            int glyphWidthInPixels = Mathf.CeilToInt(distanceFieldSlotSize * glyphRatio);

            // normalizedGlyphSize is font units per texel: the glyph's unscaled height spread over
            // distanceFieldSlotSize texels. For a height of 640 units and the default 32 texels it
            // is 20. The margin of 4 texels plus 1 border texel then becomes 100 units, and the
            // quad spans the glyph plus 100 units on every side.
            float normalizedGlyphSize = glyphData.Height / glyphHeightInPixels;
            float normalizedGlyphWidth = normalizedGlyphSize * glyphWidthInPixels;
            float normalizedGlyphHeight = normalizedGlyphSize * glyphHeightInPixels;
            float normalizedGlyphTickness = normalizedGlyphSize * (this.distanceFieldTickness + this.SlotBorderThickness);

            this.glyphShapeBuffer.AddToMaterial("_Curves", this.runtimeDistanceFieldGlyphMaterial);

            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_CurvesStart", startOffset);
            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_CurvesCount", curveCount);
            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_GlyphWidth", normalizedGlyphWidth + 2f * normalizedGlyphTickness);
            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_GlyphHeight", normalizedGlyphHeight + 2f * normalizedGlyphTickness);
            // The bearing moves left and up by the margin, so the enlarged box stays centred on
            // the outline.
            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_GlyphBearingX", glyphData.BearingX - normalizedGlyphTickness);
            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_GlyphBearingY", glyphData.BearingY + normalizedGlyphTickness);
            this.runtimeDistanceFieldGlyphMaterial.SetFloat("_GlyphOneTexelSizeInFontUnits", normalizedGlyphSize);
            
            // The quad lands on the whole slot rectangle, border included, in normalised atlas
            // coordinates.
            Vector4 glyphTexCoords = new Vector4(glyph.SlotTexCoords.xMin, glyph.SlotTexCoords.yMin, glyph.SlotTexCoords.width, glyph.SlotTexCoords.height);
            this.runtimeDistanceFieldGlyphMaterial.SetVector("_GlyphCoords", glyphTexCoords);
            
            this.runtimeDistanceFieldGlyphMaterial.SetPass(0);

            // One quad (2 triangles, 6 vertices) per glyph
            Graphics.DrawProcedural(MeshTopology.Triangles, 6, 1);
        }
        
        RenderTexture.active = previousRenderTexture;
    }
    #endregion

    #region Private members

    /// <summary>
    /// Sequential layout with 4-byte packing gives 36 bytes per entry: one uint followed by four
    /// Vector2 values, in the order the buffer stores them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct Curve
    {
        public uint Type;
        public Vector2 Start;
        public Vector2 End;
        public Vector2 Control0;
        public Vector2 Control1;
    }

    /// <summary>
    /// Row width passed to the buffer, which holds its content in an integer texture.
    /// </summary>
    private static readonly int GlyphShapeBufferTextureWidth = 64;

    private Material runtimeDistanceFieldGlyphMaterial;

    private HxFxRWBuffer<Curve> glyphShapeBuffer;

#pragma warning disable 649
    [SerializeField]
    private Material distanceFieldGlyphMaterial;

    [SerializeField]
    private int distanceFieldSlotSize = 32; // height in pixels of the Glyph shape inside the slot EXCLUDING the distance field tickness

    /// <summary>
    /// Distance-field margin in pixels on each side of the glyph shape, counted inside the slot in
    /// addition to the 1 pixel border.
    /// </summary>
    [SerializeField]
    private int distanceFieldTickness = 4;
#pragma warning restore 649

    /// <summary>
    /// Only ever grows. When newCapacity exceeds the current size, the old buffer is released and a
    /// new one of exactly newCapacity entries is created; a smaller or equal request does nothing.
    /// </summary>
    private void ReserveComputeBuffer(uint newCapacity)
    {
        uint actualCapacity = (this.glyphShapeBuffer != null) ? (uint)this.glyphShapeBuffer.Size : 0;
        if(newCapacity > actualCapacity)
        {
            if(this.glyphShapeBuffer != null)
            {
                this.glyphShapeBuffer.Release();
                Cyrotor.Unity.Graphics.Diagnostics.Log("Release ComputeBuffer");
            }
            this.glyphShapeBuffer = new HxFxRWBuffer<Curve>("AgeDistanceFieldGlyphRenderer.glyphShapeBuffer",
                (int)newCapacity, new Curve(),
                HxFxRwBufferOption.CPUWritable | HxFxRwBufferOption.MaterialParameters | HxFxRwBufferOption.UseIntTextureToHoldContent,
                AgeDistanceFieldGlyphRenderer.GlyphShapeBufferTextureWidth);
            this.glyphShapeBuffer.Create(true);
        }
    }

    /// <summary>
    /// Precondition: the buffer already exists. For a size of 1024 and a need of 1100, the new
    /// capacity is max(2048, 1100) = 2048, while a need of 3000 gives 3000.
    /// </summary>
    private void ResizeComputeBuffer(uint newSize)
    {
        if (this.glyphShapeBuffer.Size < newSize)
        {
            // Doubles to amortise growth.
            this.ReserveComputeBuffer((uint)Math.Max(this.glyphShapeBuffer.Size * 2, newSize));
        }
    }

    #endregion
}
