/*
 * Bends a text string around a circle inside a square box and builds one textured quad per
 * character. Changing the font, size, angle, direction or text calls ComputeText, which localizes
 * the string when needed and forces the box width to equal its height. ComputeMesh then measures
 * the whole string as an angle with TextLengthInRadians and picks a start angle from the
 * alignment. It places each glyph with PositionFromRadialPosition, relative to a center at
 * (OuterRadius, OuterRadius). RegisterMainTexture registers the glyph manager's atlas as the
 * texture for the font's distance-field mode.
 */
using UnityEngine;

public class AgePrimitiveCurvedLabel : AgePrimitiveMesh
{
    public enum Alignment
    {
        Center,
        Left,
        Right
    }

    [SerializeField]
    private string text = string.Empty; // Text to display

    [SerializeField]
    private AgeFont font; // Font

    [SerializeField]
    private uint fontSize; // Font size

    /// <summary>
    /// Start angle in degrees, converted with Deg2Rad in ComputeMesh; Left alignment starts the
    /// text here, Center centres it here and Right ends it here.
    /// </summary>
    [SerializeField]
    private float angle; // Angle of the text start
    
    /// <summary>
    /// True places glyphs inside Radius and steps them to larger angles; false places them outside
    /// OuterRadius and steps them to smaller angles.
    /// </summary>
    [SerializeField]
    private bool clockwise = true;

    [SerializeField]
    private Alignment alignment; // Alignment property

    /// <summary>
    /// Text after optional localization, refreshed by ComputeText; mesh building and width
    /// measuring read this instead of text.
    /// </summary>
    private string translatedText;
    
    /// <summary>
    /// The glyph manager's atlas for the font's distance-field setting, or null when there is no
    /// font, no font material or no glyph manager.
    /// </summary>
    public override Texture MainTexture
    {
        get
        {
            if (Font != null && Font.Material != null)
            {
                AgeGlyphManager glyphManager = AgeManager.Instance.GlyphManager;
                if (glyphManager)
                    return glyphManager.Texture(Font.DistanceField);
            }

            return null;
        }
    }

    [AgeModifierTarget]
    public AgeFont Font
    {
        get { return font; }

        set
        {
            if (font != value)
            {
                // A font change affects both the asset data and the glyph texture, so both flags
                // are set before the text is recomputed.
                DirtyAssetData = true;
                DirtyTexture = true;

                font = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    [AgeScaleDependant]
    public uint FontSize
    {
        get { return fontSize; }

        set
        {
            if (fontSize != value)
            {
                fontSize = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public float Angle
    {
        get { return angle; }
        set
        {
            if (angle != value)
            {
                angle = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool Clockwise
    {
        get { return clockwise; }
        set
        {
            if (clockwise != value)
            {
                clockwise = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public string Text
    {
        get { return text; }

        set
        {
            if (text != value)
            {
                // Null is stored as empty, so later reads of Text and its length need no null
                // check.
                if (value != null)
                    text = value;
                else
                    text = string.Empty;

                ComputeText();
            }
        }
    }

    // Radius property
    public float Radius { get { return OuterRadius - Font.Ascender(FontSize); } }
    /// <summary>
    /// Half the width; since ComputeText copies height into width, this is the radius of the circle
    /// inscribed in the square box.
    /// </summary>
    public float OuterRadius { get { return this.AgeTransform.Width * 0.5f; } }

    public string TranslatedText { get { return translatedText; } }

    /// <summary>
    /// Global circle center: the last global position of the box offset by OuterRadius on both
    /// axes, the same center PositionFromRadialPosition uses locally.
    /// </summary>
    public Vector2 CircleCenter { get { return new Vector2(LastGlobalPosition.x, LastGlobalPosition.y) + new Vector2(OuterRadius, OuterRadius); } }

    /// <summary>
    /// Refreshes translatedText, then makes the box square by copying the height into the width, so
    /// OuterRadius follows the height.
    /// </summary>
    public void ComputeText()
    {
        ComputeText_LocalizeTextIfNecessary();
        this.AgeTransform.Width = this.AgeTransform.Height;
    }

    /// <summary>
    /// Runs only while the texture is dirty: drops the old id, registers the atlas when the font
    /// has a render material, clears the flag and asks for new render data.
    /// </summary>
    protected override void RegisterMainTexture()
    {
        if (!DirtyTexture)
            return;

        textureId = AgeAssetDataId.Invalid;
        if (!textureId.IsValid &&
            Font != null && Font.GetRenderMaterial() != null)
        {
            Texture texture = AgeManager.Instance.GlyphManager.Texture(Font.DistanceField);
            textureId = AgeRenderManager.AssetData.RegisterTexture(texture, null);
        }

        ResetDirtyTexture();
        DirtyRenderData = true;
    }

    protected override void ComputeMesh()
    {
        if (mesh == null)
            mesh = new Mesh();

        UpdatePositionAndSizeIfNeeded();
        // Runs on every rebuild, so the localized string and the square size are current before
        // any glyph is placed.
        ComputeText();
        AgeRenderData renderData = AgeRenderManager.RenderData;

        string str = TranslatedText;
        int textSize = str.Length;

        // build the mesh structure if necessary
        if (mesh.vertexCount != textSize * 4)
        {
            // One quad of four vertices per character; index and attribute arrays are reallocated
            // only when the character count changes.
            mesh.Clear();

            int[] tris = new int[6 * textSize];
            for (int i = 0; i < textSize; i++)
            {
                // Vertices 0 and 1 share the glyph's start angle and 2 and 3 its end angle, while
                // 0 and 2 share one radius and 1 and 3 the other, so triangles (0,1,3) and (0,3,2)
                // cover the quad.
                tris[6 * i] = 4 * i;
                tris[6 * i + 1] = 4 * i + 1;
                tris[6 * i + 2] = 4 * i + 3;

                tris[6 * i + 3] = 4 * i;
                tris[6 * i + 4] = 4 * i + 3;
                tris[6 * i + 5] = 4 * i + 2;
            }

            mesh.vertices = new Vector3[textSize * 4];
            mesh.uv = new Vector2[textSize * 4];
            mesh.triangles = tris;
        }

        Rect boundingRect = new Rect(0, 0, LastSize.x, LastSize.y);
        // Fresh arrays are filled each call; a character whose GetCharInfo fails keeps zero
        // positions, UVs and colors, so its quad collapses to the local origin.
        Vector3[] vertices = new Vector3[textSize * 4];
        Vector2[] uv = new Vector2[textSize * 4];
        Color[] colors = new Color[textSize * 4];

        float angleInRadians = Mathf.Deg2Rad * angle;

        // compute alignment angle
        float textAngle = 0;
        // Example: 100 units of text on an adjusted radius of 50 span 2 radians; with Angle 90°
        // (1.571 rad), Center and clockwise start at 0.571 and advance to 2.571, centred on 90°.
        float widthInRadians = TextLengthInRadians();
        // Clockwise glyphs advance to larger angles, so the start moves back by the width;
        // counterclockwise glyphs advance to smaller angles, so the sign flips.
        float signedWidthInRadians = Clockwise ? -widthInRadians : widthInRadians;

        switch (alignment)
        {
            case Alignment.Left:
                textAngle = angleInRadians;
                break;
            case Alignment.Center:
                textAngle = angleInRadians + signedWidthInRadians * 0.5f;
                break;
            case Alignment.Right:
                textAngle = angleInRadians + signedWidthInRadians;
                break;
        }

        float currentAngle = textAngle;
        for (int i = 0; i < textSize; i++)
        {
            char c = str[i];
            Vector2 baseline, distance;
            Rect texcoords;
            float advanceAngle;
            if (Font.GetCharInfo(c, fontSize, out baseline, out distance, out texcoords, out advanceAngle))
            {
                // The glyph's pixel rectangle divided by the atlas size gives 0..1 texture
                // coordinates, with top taken from yMax.
                float left = (float)texcoords.xMin / MainTexture.width;
                float right = (float)texcoords.xMax / MainTexture.width;
                float top = (float)texcoords.yMax / MainTexture.height;
                float bottom = (float)texcoords.yMin / MainTexture.height;

                // text with color
                Color tint = TintColor;

                // Horizontal metrics are divided by the radius to turn arc length into angle
                // (angle = arc / r), using the same radius as TextLengthInRadians so that
                // placement matches the measured width.
                float adjustedRadius = Clockwise ? Radius : OuterRadius;
                float adjustedBaselineX = distance.x / adjustedRadius;
                float adjustedWidthX = baseline.x / adjustedRadius;
                float adjustedAdvanceAngle = advanceAngle / adjustedRadius;

                if (Clockwise)
                {
                    // The glyph hangs inward: its outer edge is at Radius - distance.y and its
                    // inner edge lies baseline.y closer to the center; baseline.x is used as its
                    // angular width.
                    float angle = currentAngle + adjustedBaselineX;
                    float offset = Radius - distance.y;

                    vertices[i * 4] = PositionFromRadialPosition(angle, offset - baseline.y);
                    vertices[i * 4 + 1] = PositionFromRadialPosition(angle, offset);
                    vertices[i * 4 + 2] = PositionFromRadialPosition(angle + adjustedWidthX, offset - baseline.y);
                    vertices[i * 4 + 3] = PositionFromRadialPosition(angle + adjustedWidthX, offset);

                    uv[i * 4] = new Vector2(left, bottom);
                    uv[i * 4 + 1] = new Vector2(left, top);
                    uv[i * 4 + 2] = new Vector2(right, bottom);
                    uv[i * 4 + 3] = new Vector2(right, top);

                    currentAngle += adjustedAdvanceAngle;
                }
                else
                {
                    // The glyph sits outside the circle, from OuterRadius + distance.y outward by
                    // baseline.y; bearing and width are subtracted because angles decrease in this
                    // direction.
                    float angle = currentAngle - adjustedBaselineX;
                    float offset = OuterRadius + distance.y;

                    vertices[i * 4] = PositionFromRadialPosition(angle, offset + baseline.y);
                    vertices[i * 4 + 1] = PositionFromRadialPosition(angle, offset);
                    vertices[i * 4 + 2] = PositionFromRadialPosition(angle - adjustedWidthX, offset + baseline.y);
                    vertices[i * 4 + 3] = PositionFromRadialPosition(angle - adjustedWidthX, offset);

                    uv[i * 4] = new Vector2(left, bottom);
                    uv[i * 4 + 1] = new Vector2(left, top);
                    uv[i * 4 + 2] = new Vector2(right, bottom);
                    uv[i * 4 + 3] = new Vector2(right, top);

                    currentAngle -= adjustedAdvanceAngle;
                }

                colors[i * 4] = TintColor;
                colors[i * 4 + 1] = TintColor;
                colors[i * 4 + 2] = TintColor;
                colors[i * 4 + 3] = TintColor;
            }

        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.colors = colors;
        mesh.bounds = new Bounds(
            (Vector3)boundingRect.position,
            (Vector3)boundingRect.size
        );

        // Distance-field fonts need the distance-field rendering mode, matching the atlas that
        // MainTexture picks.
        if (font.DistanceField)
            meshInfo.RenderingMode = AgeMeshInfo.MeshRenderingMode.DistanceField;
        else
            meshInfo.RenderingMode = AgeMeshInfo.MeshRenderingMode.Standard;

        ResetDirtyStructure();
    }

    /// <summary>
    /// Adds each glyph's advance except the last, plus the last glyph's width, then divides by the
    /// mesh's radius; two glyphs of width 10 and advance 12 give 10 + (2 + 10) = 22, or 0.5 radians
    /// on radius 44.
    /// </summary>
    private float TextLengthInRadians()
    {
        string str = TranslatedText;
        int textSize = str.Length;
        float adjustedRadius = Clockwise ? Radius : OuterRadius;

        float totalWidth = 0.0f;
        float advance = 0.0f;
        for (int i = 0; i < textSize; i++)
        {
            char c = str[i];
            Cyrotor.Unity.Graphics.FreeTypeFont.GlyphPositioningInformation info;
            Font.FreeTypeFont.GetGlyphPositioningInformation(c, FontSize, out info);
            totalWidth += advance + info.Width;
            advance = info.Advance - info.Width;
        }

        return totalWidth / adjustedRadius;
    }

    private void ComputeText_LocalizeTextIfNecessary()
    {
        // Only text starting with '%' is treated as a localization key, and only when a localizer
        // exists; otherwise the raw text is shown.
        bool localize = false;
        if ((!string.IsNullOrEmpty(Text)) && Text[0] == '%')
            localize = true;

        if (localize && AgeLocalizer.Instance != null)
            AgeLocalizer.Instance.LocalizeString(Text, out translatedText, this.gameObject);
        else
            translatedText = Text;
    }

    /// <summary>
    /// Converts polar to local box coordinates around (OuterRadius, OuterRadius); angle 0 and
    /// radius 30 with OuterRadius 50 give (80, 50).
    /// </summary>
    private Vector2 PositionFromRadialPosition(float angle, float radius)
    {
        float sinus = Mathf.Sin(angle);
        float cosine = Mathf.Cos(angle);
        Vector2 result = new Vector2(cosine, sinus) * radius + new Vector2(OuterRadius, OuterRadius);
        return result;
    }
}
