/*
 * Keeps two glyph atlases, one filled by a distance-field renderer and one by a software-raster
 * renderer, and serves their textures, materials, atlas rectangles and glyph metrics through
 * IGlyphManager. Start registers it as a service and OnDestroy removes it. OnEnable must run
 * before GetOrCreateInAtlas or PrepareGlyphs. Those two use the atlases without null checks, and
 * OnEnable is what creates them. Metrics come from the matching renderer and are cached per
 * character, font, size and mode.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Key equality for the positioning cache: two keys match only when the character code, font size,
/// font and distance-field flag all compare equal.
/// </summary>
public class AgeGlyphKeyComparer : IEqualityComparer<AgeGlyphKey>
{
    public bool Equals(AgeGlyphKey x, AgeGlyphKey y)
    {
        return x.CharUnicode == y.CharUnicode && x.FontSize == y.FontSize && x.Font == y.Font && x.DistanceField == y.DistanceField;
    }

    /// <summary>
    /// The hash XORs the character code, the font size shifted left by 24, the font's hash, and 1
    /// for distance field. Only the low 8 bits of the size survive the shift, so sizes 12 and 268
    /// hash alike, yet Equals still keeps them apart.
    /// </summary>
    public int GetHashCode(AgeGlyphKey obj)
    {
        return (int)(obj.CharUnicode) ^ ((int)(obj.FontSize)) << 24 ^ obj.Font.GetHashCode() ^ (obj.DistanceField ? 1 : 0);
    }
}

/// <summary>
/// This also runs in the editor, so OnEnable builds the atlases and Start registers the service
/// outside play mode too.
/// </summary>
[ExecuteInEditMode]
public class AgeGlyphManager : AgeComponent, IGlyphManager, IService
{
    // Public fields
    public bool AlwaysRedraw = false;

    public bool ShowAtlas = false;

    public Material BaseRenderGlyphMaterial;

    public Material ShowAtlasMaterial;

    // Privates fields
    [SerializeField]
    private AgeDistanceFieldGlyphRenderer distanceFieldRenderer = new AgeDistanceFieldGlyphRenderer();
    [SerializeField]
    private AgeSoftwareRasterGlyphRenderer softwareRasterRenderer = new AgeSoftwareRasterGlyphRenderer();
    /// <summary>
    /// The atlas size is read only when OnEnable creates an atlas, so changing it later leaves
    /// existing atlases unchanged.
    /// </summary>
    [SerializeField]
    private uint defaultAtlasWidth = 2048;
    [SerializeField]
    private uint defaultAtlasHeight = 1024;
    private Material distanceFieldRenderGlyphMaterial;
    private Material softwareRasterRenderGlyphMaterial;

    private AgeGlyphAtlas distanceFieldAtlas;
    private AgeGlyphAtlas softwareRasterAtlas;

    // The cache of glyphs position.
    private Dictionary<AgeGlyphKey, GlyphPositioning> glyphPositioningCache = new Dictionary<AgeGlyphKey, GlyphPositioning>(64, new AgeGlyphKeyComparer());
    /// <summary>
    /// When set, the cache is neither read nor written, and every call goes to a renderer.
    /// </summary>
    [SerializeField]
    private bool disableGlyphPositioningCache = false;

    #region Debug
    private int debugShowAtlasTextureCurrentStatus;

    private AgeGlyphAtlas.Statistics debugCurrentStatistics;
    #endregion

    #region IGlyphManager
    /// <summary>
    /// If distance field is asked for but its atlas is missing, this falls back to the
    /// software-raster texture. It returns null only when neither atlas exists yet.
    /// </summary>
    public Texture Texture(bool distanceField)
    {
        // Return the good texture.
        if (distanceField && distanceFieldAtlas != null)
        {
            return distanceFieldAtlas.Texture;
        }
        // Fallback to the software raster.
        else if (softwareRasterAtlas != null)
        {
            return softwareRasterAtlas.Texture;
        }

        // else return null.
        return null;
    }

    /// <summary>
    /// Both materials are null until OnEnable has run.
    /// </summary>
    public Material RenderMaterial(bool distanceField)
    {
        return distanceField ? distanceFieldRenderGlyphMaterial : softwareRasterRenderGlyphMaterial;
    }

    public void GetGlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, bool distanceField, out Vector2 bearing, out Vector2 widthHeight, out float advance)
    {
        // We create an AgeGlyphKey to access the cache.
        AgeGlyphKey key = new AgeGlyphKey(charUnicode, font, fontSize, distanceField);
        GlyphPositioning positioning;
        bool inCache = this.glyphPositioningCache.TryGetValue(key, out positioning);

        // The glyph is in the cache
        // And we must use the cache
        if (inCache && !this.disableGlyphPositioningCache)
        {
            bearing = positioning.Bearing;
            widthHeight = positioning.WidthHeigh;
            advance = positioning.Advance;
        }
        else
        {
            if (distanceField)
            {
                this.distanceFieldRenderer.GlyphPositioning(charUnicode, font, fontSize, out bearing, out widthHeight, out advance);
            }
            else
            {
                this.softwareRasterRenderer.GlyphPositioning(charUnicode, font, fontSize, out bearing, out widthHeight, out advance);
            }

            // Add the result into the cache.
            if (!this.disableGlyphPositioningCache)
            {
                // Add cannot meet a duplicate here, because with caching on this branch runs only
                // after the lookup missed.
                this.glyphPositioningCache.Add(key, new GlyphPositioning(bearing, widthHeight, advance));
            }
        }
    }

    /// <summary>
    /// The chosen atlas is used without a null check, so OnEnable must have run. Its rectangle is
    /// returned unchanged.
    /// </summary>
    public Rect GetOrCreateInAtlas(uint charUnicode, AgeFont font, uint fontSize, bool distanceField)
    {
        Rect texCoords = new Rect();
        // Create glyph and return its texture coordinates
        if (distanceField)
        {
            texCoords = this.distanceFieldAtlas.GetOrCreateGlyph(charUnicode, font, fontSize);
        }
        else
        {
            texCoords = this.softwareRasterAtlas.GetOrCreateGlyph(charUnicode, font, fontSize);
        }

        return texCoords;
    }

    #endregion

    #region AgeComponent
    /// <summary>
    /// Unity method. Occurs once: when the object start.
    /// </summary>
    public void Start()
    {
        // Add the glyph manager as a service. It's stable.
        Services.AddService<IGlyphManager>(this);
    }
    #endregion

    /// <summary>
    /// Should be called at the end of a frame in order to render the requested.glyph
    /// </summary>
    public void PrepareGlyphs()
    {
        // Both atlases are processed on every call, whichever mode was used, and each is passed
        // AlwaysRedraw.
        distanceFieldAtlas.RenderRequestedGlyphs(this.AlwaysRedraw);
        softwareRasterAtlas.RenderRequestedGlyphs(this.AlwaysRedraw);
    }

    private void OnDestroy()
    {
        // Remove the glyph manager as a service when this game object is destroyed
        Services.RemoveService<IGlyphManager>();
    }

    /// <summary>
    /// Only the distance-field renderer releases resources here. Atlases and materials are kept,
    /// and OnEnable runs Init on both renderers again.
    /// </summary>
    private void OnDisable()
    {
        distanceFieldRenderer.ReleaseResources();
    }

    private void OnEnable()
    {
        if (this.distanceFieldAtlas == null)
        {
            this.distanceFieldAtlas = new AgeGlyphAtlas("AgeAtlas:distanceFieldAtlas", this.defaultAtlasWidth, this.defaultAtlasHeight, RenderTextureFormat.ARGBFloat, this.distanceFieldRenderer);
            // Each atlas gets its own copy of the base material, so setting mainTexture leaves the
            // shared asset unchanged.
            this.distanceFieldRenderGlyphMaterial = new Material(this.BaseRenderGlyphMaterial);
            this.distanceFieldRenderGlyphMaterial.mainTexture = this.distanceFieldAtlas.Texture;
        }

        if (this.softwareRasterAtlas == null)
        {
            this.softwareRasterAtlas = new AgeGlyphAtlas("AgeAtlas:softwareRasterAtlas", this.defaultAtlasWidth, this.defaultAtlasHeight, RenderTextureFormat.ARGBFloat, this.softwareRasterRenderer);

            this.softwareRasterRenderGlyphMaterial = new Material(this.BaseRenderGlyphMaterial);

            this.softwareRasterRenderGlyphMaterial.mainTexture = this.softwareRasterAtlas.Texture;
        }
        // Renderers are initialised on every enable, after the atlases exist, which pairs with
        // ReleaseResources in OnDisable.
        distanceFieldRenderer.Init();
        softwareRasterRenderer.Init();
    }

    private enum ShowTextureEnum
    {
        Nothing,
        SoftwareRaster,
        DistanceField
    }

    private struct GlyphPositioning
    {
        public readonly Vector2 Bearing;

        public readonly Vector2 WidthHeigh;

        public readonly float Advance;

        /// <summary>
        /// Init a new instance of the GlyphPositioning struct with default value.
        /// </summary>
        /// <param name="bearing"></param>
        /// <param name="widthHeigh"></param>
        /// <param name="advance"></param>
        public GlyphPositioning(Vector2 bearing, Vector2 widthHeigh, float advance)
        {
            this.Bearing = bearing;

            this.WidthHeigh = widthHeigh;

            this.Advance = advance;
        }
    }
}
