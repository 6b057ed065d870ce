using static Cyrotor.Unity.Graphics.FreeTypeFont;
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class AgeSoftwareRasterGlyphRenderer : IAgeGlyphRenderer
{
    private Material runtimeCopyGlyphMaterial;
    
    [SerializeField]
    private Material copyGlyphMaterial;

    private List<Texture2D> usedTexture = new List<Texture2D>();

    private int frameIndexOfUsedTexture = -1;

    public uint SlotBorderThickness
    {
        get
        {
            // Glyphs are copied edge to edge with no padding around each slot.
            return 0;
        }
    }

    /// <summary>
    /// Works on a copy so per-glyph SetTexture and SetVector calls leave the serialized material
    /// unchanged.
    /// </summary>
    public void Init()
    {
        this.runtimeCopyGlyphMaterial = new Material(this.copyGlyphMaterial);
    }

    /// <summary>
    /// This method return the size of a glyph slot in the texture.
    /// </summary>
    /// <param name="charUnicode"></param>
    /// <param name="font"></param>
    /// <param name="fontSize"></param>
    /// <returns></returns>
    public Vector2 GlyphSlotSizeInPixels(uint charUnicode, AgeFont font, uint fontSize)
    {
        GlyphPositioningInformation position;
        font.FreeTypeFont.GetGlyphPositioningInformation(charUnicode, fontSize, out position);

        return new Vector2(position.Width, position.Height);
    }

    /// <summary>
    /// Rasterises each glyph on the CPU, uploads it to a temporary texture and blits it into the
    /// atlas at its texture coordinates; glyphs whose rasterisation fails are skipped.
    /// </summary>
    public void RenderGlyphs(List<AgeGlyphRenderInfo> glyphs, RenderTexture texture)
    {
        // Sauvegarde temporaire de la render texture.
        RenderTexture saveTemporaryTarget = RenderTexture.active;

        for (int i = 0; i < glyphs.Count; ++i)
        {
            AgeGlyphRenderInfo glyphInfo = glyphs[i];
            byte[] glyphData;
            uint upperTileLeftX, upperTileLeftY;

            // Retreive buffer from.
            bool res = glyphInfo.Font.FreeTypeFont.RasterGlyph(glyphInfo.CharUnicode, glyphInfo.FontSize, out glyphData, out upperTileLeftX, out upperTileLeftY);

            // Go go go!
            if (res)
            {
                // The output array holds width times height pixels, both dimensions coming from
                // the rasteriser.
                Color32[] rgba = new Color32[upperTileLeftX * upperTileLeftY];
                for (uint ligne = 0; ligne < upperTileLeftY; ++ligne)
                {
                    for (uint col = 0; col < upperTileLeftX; ++col)
                    {
                        byte value = glyphData[col + ligne * upperTileLeftX];
                        // Rows are flipped vertically, since the raster buffer starts at the top
                        // row while Unity textures start at the bottom; e.g. with height 10,
                        // source row 0 goes to row 9.
                        uint index = col + (upperTileLeftY - ligne - 1) * upperTileLeftX;
                        // Coverage is written to all four channels so the copy material can read
                        // it from any of them.
                        rgba[index].r = value;
                        rgba[index].g = value;
                        rgba[index].b = value;
                        rgba[index].a = value;
                    }
                }

                // Create a texture with the good format.
                Texture2D glyphTex = new Texture2D(
                     (int)upperTileLeftX,
                     (int)upperTileLeftY,
                     TextureFormat.ARGB32,
                     false,
                     true);

                glyphTex.name = "AgeSoftwareRasterGlyphStagingTexture";

                glyphTex.filterMode = FilterMode.Bilinear;

                // Clamp is *MUCH* better for these glyph textures.
                glyphTex.wrapMode = TextureWrapMode.Clamp;

                // Set glyph pixels
                glyphTex.SetPixels32(rgba);

                // Apply.
                glyphTex.Apply(false, true);

                // Pass the glyphcoordinates for a perfect fit.
                Vector4 glyphCoord = new Vector4(
                    glyphInfo.GlyphTexCoords.xMin,
                    glyphInfo.GlyphTexCoords.yMin,
                    glyphInfo.GlyphTexCoords.width,
                    glyphInfo.GlyphTexCoords.height);

                // The copy material places the glyph using _GlyphCoords as (xMin, yMin, width,
                // height) in the target atlas.
                this.runtimeCopyGlyphMaterial.SetTexture("_MainTex", glyphTex);
                this.runtimeCopyGlyphMaterial.SetVector("_GlyphCoords", glyphCoord);

                // Copy the new glyphTex to the target rendertexture with the good copy material. 
                Graphics.Blit(glyphTex, texture, this.runtimeCopyGlyphMaterial);

                // The staging texture is not destroyed straight away, because the blit may still
                // be using it this frame.
                this.AddUsedTexture(glyphTex);
            }
        }

        // Restore the render texture
        RenderTexture.active = saveTemporaryTarget;
    }

    /// <summary>
    /// Staging textures are destroyed only once a later frame has been rendered, so textures made
    /// during the current frame stay alive.
    /// </summary>
    private void ClearUsedTextureIFN()
    {
        if (usedTexture.Count > 0 // which means it was previously in use
            && Time.renderedFrameCount > this.frameIndexOfUsedTexture) // but at a previous frame
        {
            for (int i = 0; i < usedTexture.Count; i++)
            {
                UnityEngine.Object.DestroyImmediate(usedTexture[i]);
            }
            usedTexture.Clear();
        }
    }

    private void AddUsedTexture(Texture2D texture)
    {
        this.ClearUsedTextureIFN();
        this.frameIndexOfUsedTexture = Time.renderedFrameCount;
        this.usedTexture.Add(texture);
    }

}
