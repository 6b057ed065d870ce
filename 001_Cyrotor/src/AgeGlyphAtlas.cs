/*
 * Caches rasterised glyphs in one render texture, packing each new code point, font and size into
 * a rectangle with a bin packer. GetOrCreateGlyph looks the glyph up, and on a miss asks the
 * renderer for the slot size, packs the slot and queues it in glyphsToUpdate.
 * RenderRequestedGlyphs later hands that queue, or every slot, to the renderer. When a slot does
 * not fit, the atlas grows by doubling one side and requeues every glyph, since their normalised
 * coordinates change with the size. Clear empties the cache but keeps the current size.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Graphics;

public class AgeGlyphAtlas
{
    private readonly IAgeGlyphRenderer glyphRenderer;

    private Cyrotor.Unity.Graphics.BinPacker<GlyphSlot> binPacker = null;
    private RenderTexture texture = null;
    private uint width;
    private uint height;
    /// <summary>
    /// Set whenever the texture content is stale; RenderRequestedGlyphs then clears the texture to
    /// black and resets the flag.
    /// </summary>
    private bool clearTexture;

    private Dictionary<AgeGlyphKey, GlyphSlot> glyphSlots = new Dictionary<AgeGlyphKey, GlyphSlot>(new AgeGlyphKeyComparer());
    /// <summary>
    /// Glyphs placed since the last incremental render, with coordinates computed at the atlas size
    /// in effect when they were queued.
    /// </summary>
    private List<AgeGlyphRenderInfo> glyphsToUpdate = new List<AgeGlyphRenderInfo>();

	/// <summary>
	/// Replaced in the constructor by the renderer's SlotBorderThickness. The same value pads slots
	/// in GetOrCreateGlyph and insets them in GlyphPixelCoords.
	/// </summary>
	private uint slotBorderTickness = 1u;

    #region Public API

    /// <summary>
    /// Packing unit for one glyph. Width and Height include the border on both sides, and Left and
    /// Top change only through SetPosition.
    /// </summary>
    class GlyphSlot : IBinPackerSlot
    {
        public GlyphSlot(uint width, uint height, uint charUnicode, AgeFont font, uint fontSize)
        {
            this.width = width;
            this.height = height;
            this.charUnicode = charUnicode;
            this.font = font;
            this.fontSize = fontSize;
        }

        public uint Left { get; private set; }
        public uint Top { get; private set; }

        private readonly uint width;
        public uint Width { get { return width; } }

        private readonly uint height;
        public uint Height { get { return height; } }

        private readonly uint charUnicode;
        public uint CharUnicode { get { return this.charUnicode; } }

        private readonly AgeFont font;
        public AgeFont Font { get { return this.font; } }

        private readonly uint fontSize;
        public uint FontSize { get { return this.fontSize; } }

        public void SetPosition(uint left, uint top)
        {
            this.Left = left;
            this.Top = top;
        }
    }

    public AgeGlyphAtlas(string name, uint width, uint height, RenderTextureFormat format, IAgeGlyphRenderer glyphRenderer)
    {
        Cyrotor.Diagnostics.Log("Creating atlas [{0}] from {1}x{2}x{3}", name, width, height, format);
        this.width = width;
        this.height = height;
        this.binPacker = new Cyrotor.Unity.Graphics.BinPacker<GlyphSlot>(this.width, this.height);
        this.texture = new RenderTexture((int)this.width, (int)this.height, 0, format, RenderTextureReadWrite.Linear);
        this.texture.name = name;
        this.texture.Create();
        this.clearTexture = true;
        this.glyphRenderer = glyphRenderer;

		this.slotBorderTickness = glyphRenderer.SlotBorderThickness;
    }

    public uint Width { get { return this.width; } }
    public uint Height { get { return this.height; } }
    public RenderTexture Texture { get { return this.texture; } }

    /// <summary>
    /// Returns the glyph's pixel rectangle without its border. With the renderer's 24 by 40 slot
    /// and a border of 1, the packed slot is 26 by 42, and the result starts 1 pixel inside it at
    /// 24 by 40.
    /// </summary>
    public Rect GetOrCreateGlyph(uint charUnicode, AgeFont font, uint fontSize)
    {
        GlyphSlot glyph = null;

        AgeGlyphKey glyphKey = new AgeGlyphKey(charUnicode, font, fontSize, false);

        if (!this.glyphSlots.TryGetValue(glyphKey, out glyph))
        {
            this.statistics.MissCount++;

            Vector2 glyphSlotSizeInPixels = this.glyphRenderer.GlyphSlotSizeInPixels(charUnicode, font, fontSize);

            glyph = new GlyphSlot((uint)Mathf.CeilToInt(glyphSlotSizeInPixels.x) + 2u * this.slotBorderTickness, (uint)Mathf.CeilToInt(glyphSlotSizeInPixels.y) + 2u * this.slotBorderTickness, charUnicode, font, fontSize);

            bool r = this.binPacker.Add(glyph);
            if (r)
            {
                this.glyphsToUpdate.Add(new AgeGlyphRenderInfo(charUnicode, this.GlyphTexCoords(glyph), this.SlotTexCoords(glyph), font, fontSize));
                this.glyphSlots.Add(glyphKey, glyph);
            }
            else
            {
                // Stored before the growth attempts, so if no size fits, the key stays cached and
                // later calls count a hit for it.
                this.glyphSlots.Add(glyphKey, glyph);

                uint newWidth = this.width;
                uint newHeight = this.height;
                // Doubles the shorter side, or the width on a tie. From 512 by 512 the tries are
                // 1024 by 512, then 1024 by 1024, then 2048 by 1024, until the glyph fits or a
                // side passes the limit.
                while(newWidth <= GrowAtlasMaximumWidth && newHeight <= GrowAtlasMaximumHeight)
                {
                    if (newHeight < newWidth)
                    {
                        newHeight *= 2;
                    }
                    else
                    {
                        newWidth *= 2;
                    }

                    binPacker.Grow(newWidth, newHeight);

                    r = this.binPacker.Add(glyph);
                    if (r)
                    {
                        Cyrotor.Diagnostics.Log("Resizing atlas [{0}] from {1}x{2} to {3}x{4}x{5}", this.texture.name, this.texture.width, this.texture.height, newWidth, newHeight, this.texture.format);

                        // The texture is released before it gets its new size and Create, since a
                        // created RenderTexture cannot be resized.
                        if (this.texture.IsCreated())
                            this.texture.Release();

                        this.clearTexture = true;

                        // width and height are updated before the requeue because GlyphTexCoords
                        // and SlotTexCoords divide by them. The queue is rebuilt from every slot,
                        // including the new one, as the old content is lost.
                        this.width = newWidth;
                        this.height = newHeight;
                        this.glyphsToUpdate.Clear();
                        foreach (KeyValuePair<AgeGlyphKey, GlyphSlot> e in this.glyphSlots)
                        {
                            this.glyphsToUpdate.Add(new AgeGlyphRenderInfo(e.Value.CharUnicode, this.GlyphTexCoords(e.Value), this.SlotTexCoords(e.Value), e.Value.Font, e.Value.FontSize));
                        }
                        
                        this.texture.width = (int)newWidth;
                        this.texture.height = (int)newHeight;
                        this.texture.Create();
                        AgeRenderManager.AssetData.UpdateTextureSize(this.texture, null);

                        break;
                    }

                    Cyrotor.Diagnostics.Log("Failed resizing atlas [{0}] from {1}x{2} to {3}x{4}x{5}", this.texture.name, this.texture.width, this.texture.height, newWidth, newHeight, this.texture.format);
                }
            }
        }
        else
        {
            this.statistics.HitCount++;
        }

        return this.GlyphPixelCoords(glyph);
    }

    /// <summary>
    /// The bin packer is rebuilt at the current, possibly grown, size; the texture is cleared on
    /// the next RenderRequestedGlyphs.
    /// </summary>
    public void Clear()
    {
        this.binPacker = new Cyrotor.Unity.Graphics.BinPacker<GlyphSlot>(this.width, this.height);
        this.clearTexture = true;
        this.glyphSlots.Clear();
        this.glyphsToUpdate.Clear();
        this.statistics.HitCount = 0;
        this.statistics.MissCount = 0;
    }

    /// <summary>
    /// Draws the queued glyphs, or every cached glyph when alwaysRedraw is set or the texture had
    /// to be recreated, because a recreated RenderTexture has lost its content. The queue is
    /// emptied only after an incremental draw.
    /// </summary>
    internal void RenderRequestedGlyphs(bool alwaysRedraw)
    {
        bool doAllGlyphsRedraw = alwaysRedraw;

        if (!this.texture.IsCreated())
        {
            this.texture.Create();
            doAllGlyphsRedraw = true;
        }

        List<AgeGlyphRenderInfo> glyphsToUpdate = null;
        RenderTexture previousRenderTexture = RenderTexture.active;
        if(doAllGlyphsRedraw || this.clearTexture)
        {
            // The target must be bound before GL.Clear; the previous active texture is restored
            // further down under the same condition.
            Graphics.SetRenderTarget(this.Texture);
            GL.Clear(false, true, Color.black);
        }

        if(doAllGlyphsRedraw)
        {
            glyphsToUpdate = new List<AgeGlyphRenderInfo>(this.glyphSlots.Count);
            foreach (KeyValuePair<AgeGlyphKey, GlyphSlot> e in this.glyphSlots)
            {
                glyphsToUpdate.Add(new AgeGlyphRenderInfo(e.Value.CharUnicode, this.GlyphTexCoords(e.Value), this.SlotTexCoords(e.Value), e.Value.Font, e.Value.FontSize));
            }
        }
        else
        {
            glyphsToUpdate = this.glyphsToUpdate;
        }

        this.glyphRenderer.RenderGlyphs(glyphsToUpdate, this.Texture);
        if(!doAllGlyphsRedraw)
        {
            this.glyphsToUpdate.Clear();
        }

        if (doAllGlyphsRedraw || this.clearTexture)
        {
            RenderTexture.active = previousRenderTexture;
            this.clearTexture = false;
        }
    }
    #endregion

    #region Debug
    public class Statistics
    {
        public float FillRatio;
        public uint GlyphCount;
        public uint HitCount;
        public uint MissCount;
    }

    internal Statistics GetStatistics()
    {
        float sumGlyphArea = 0.0f;
        foreach (GlyphSlot slot in this.glyphSlots.Values)
        {
            sumGlyphArea += slot.Width * slot.Height;
        }

        // Slot areas include borders. For 100 slots of 26 by 42 in a 512 by 512 atlas, 109200 /
        // 262144 gives about 0.42.
        this.statistics.FillRatio = sumGlyphArea / (this.width * this.height);
        this.statistics.GlyphCount = (uint)this.glyphSlots.Count;

        return this.statistics;
    }

    /// <summary>
    /// Returns the side of a square whose area is the summed slot area divided by 0.95; a slot area
    /// of 109200 gives about 339 pixels.
    /// </summary>
    Vector2 EstimateNoFailureWidthHeight() // assuming glyphs are perfectly rectangular, this gives some wasted space around them
    {
        float sumGlyphArea = 0.0f;
        foreach (GlyphSlot slot in this.glyphSlots.Values)
        {
            sumGlyphArea += slot.Width * slot.Height;
        }

        const float rectangleAtlasEfficiency = 0.95f;
        float noFailureSize = (float)Mathf.Sqrt((float)sumGlyphArea / rectangleAtlasEfficiency);
        return new Vector2(noFailureSize, noFailureSize);
    }

    /// <summary>
    /// Normalised by the current atlas size, which is why growth requeues everything. A 24 pixel
    /// wide glyph at x 1 in a 512 atlas gives x of about 0.002 and a width of about 0.047.
    /// </summary>
    private Rect GlyphTexCoords(GlyphSlot slot)
    {
        Rect glyphPixelCoords = this.GlyphPixelCoords(slot);

        return new Rect(glyphPixelCoords.x / this.width, glyphPixelCoords.y / this.height, glyphPixelCoords.width / this.width, glyphPixelCoords.height / this.height);
    }

    private Rect GlyphPixelCoords(GlyphSlot slot)
    {
		uint borderInPixels = 2u * this.slotBorderTickness;
		return new Rect(slot.Left + this.slotBorderTickness, slot.Top + this.slotBorderTickness, slot.Width - borderInPixels, slot.Height - borderInPixels);
    }

    /// <summary>
    /// Like GlyphTexCoords but for the whole slot including its border; the renderer draws its quad
    /// over this area.
    /// </summary>
    private Rect SlotTexCoords(GlyphSlot slot)
    {
        return new Rect((float)slot.Left / this.width, (float)slot.Top / this.height, (float)slot.Width / this.width, (float)slot.Height / this.height);
    }

    private Statistics statistics = new Statistics();

    private static readonly uint GrowAtlasMaximumWidth = 4096u;
    private static readonly uint GrowAtlasMaximumHeight = 4096u;
    #endregion
}
