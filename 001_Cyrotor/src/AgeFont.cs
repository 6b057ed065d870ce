using System.Text;
using Cyrotor.Unity.Graphics;
using UnityEngine;

/// <summary>
/// A font asset: the font file, read through FreeType on first use, its material and whether its
/// glyphs are drawn as distance fields. Metrics are in pixels for a given font size; a font that
/// can't be read measures every text as empty.
/// </summary>
public class AgeFont : ScriptableObject
{
    [SerializeField] private TextAsset fontFile;
    [SerializeField] private bool distanceField;
    [SerializeField] private int defaultFontSize = 14;
    [SerializeField] private Material material;
    [SerializeField] private Material renderMaterial;

    private FreeTypeFont freeTypeFont;
    private bool readable;

    public bool DistanceField { get { return distanceField; } set { distanceField = value; } }
    public int DefaultFontSize { get { return defaultFontSize; } set { defaultFontSize = value; } }
    public Material Material { get { return material; } set { material = value; } }

    public FreeTypeFont FreeTypeFont
    {
        get
        {
            if (freeTypeFont == null)
            {
                freeTypeFont = new FreeTypeFont();
                readable = fontFile != null && freeTypeFont.LoadFontFromMemory(fontFile.bytes, name);
            }
            return freeTypeFont;
        }
    }

    /// <summary>
    /// The material text is drawn with: the render material when one is set, else the font's.
    /// </summary>
    public Material GetRenderMaterial()
    {
        return renderMaterial != null ? renderMaterial : material;
    }

    public static char RaiseChar(char c)
    {
        return char.ToUpperInvariant(c);
    }

    public float Ascender(uint fontSize)
    {
        float ascender, capHeight, lineHeight, descender, underlineOffset;
        GlobalMetrics(fontSize, out ascender, out capHeight, out lineHeight, out descender, out underlineOffset);
        return ascender;
    }

    public float DescenderFromFont(uint fontSize)
    {
        float ascender, capHeight, lineHeight, descender, underlineOffset;
        GlobalMetrics(fontSize, out ascender, out capHeight, out lineHeight, out descender, out underlineOffset);
        return descender;
    }

    public float LineHeight(uint fontSize)
    {
        float ascender, capHeight, lineHeight, descender, underlineOffset;
        GlobalMetrics(fontSize, out ascender, out capHeight, out lineHeight, out descender, out underlineOffset);
        return lineHeight;
    }

    /// <summary>
    /// Metrics from the glyphs: the ascender from 'H' and 'd', the descender from 'p'; the line
    /// height is their sum and the underline sits a tenth of the size below the baseline.
    /// </summary>
    public void GlobalMetrics(uint fontSize, out float ascender, out float capHeight, out float lineHeight, out float descender, out float underlineOffset)
    {
        FreeTypeFont.GlyphPositioningInformation glyph;
        capHeight = GetGlyph('H', fontSize, out glyph) ? glyph.BearingY : 0f;
        ascender = GetGlyph('d', fontSize, out glyph) ? Mathf.Max(capHeight, glyph.BearingY) : capHeight;
        descender = GetGlyph('p', fontSize, out glyph) ? Mathf.Max(0f, glyph.Height - glyph.BearingY) : 0f;
        lineHeight = ascender + descender;
        underlineOffset = 0.1f * fontSize;
    }

    /// <summary>
    /// The glyph of c: its size, its offset from the pen position, its place in the glyph atlas
    /// and the advance to the next glyph, kerning with next included.
    /// </summary>
    public bool GetCharInfo(char c, char next, uint fontSize, out Vector2 size, out Vector2 offset, out Rect texCoords, out float advance)
    {
        FreeTypeFont.GlyphPositioningInformation glyph;
        if (!GetGlyph(c, fontSize, out glyph))
        {
            size = Vector2.zero;
            offset = Vector2.zero;
            texCoords = new Rect();
            advance = 0f;
            return false;
        }
        size = new Vector2(glyph.Width, glyph.Height);
        offset = new Vector2(glyph.BearingX, -glyph.BearingY);
        advance = glyph.Advance + (next != '\0' ? FreeTypeFont.ExtractKerning(c, next, fontSize) : 0f);
        IGlyphManager glyphManager = AgeManager.Instance != null ? AgeManager.Instance.GlyphManager : null;
        texCoords = glyphManager != null ? glyphManager.GetOrCreateInAtlas(c, this, fontSize, distanceField) : new Rect();
        return true;
    }

    public bool GetCharInfo(char c, uint fontSize, out Vector2 size, out Vector2 offset, out Rect texCoords, out float advance)
    {
        return GetCharInfo(c, '\0', fontSize, out size, out offset, out texCoords, out advance);
    }

    public float ComputeTextWidth(string text, uint fontSize, bool forceCaps, bool makeClean = false)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0f;
        }
        StringBuilder builder = new StringBuilder(text.Length);
        if (makeClean)
        {
            AgeUtils.CleanLine(text, ref builder);
        }
        else
        {
            builder.Append(text);
        }
        if (forceCaps)
        {
            for (int i = 0; i < builder.Length; ++i)
            {
                builder[i] = RaiseChar(builder[i]);
            }
        }
        return ComputeTextWidth(builder, fontSize, false);
    }

    public float ComputeTextWidth(StringBuilder text, uint fontSize, bool forceCaps)
    {
        float width = 0f;
        for (int i = 0; i < text.Length; ++i)
        {
            char c = forceCaps ? RaiseChar(text[i]) : text[i];
            char next = i + 1 < text.Length ? text[i + 1] : '\0';
            width += Advance(c, next, fontSize);
        }
        return width;
    }

    /// <summary>
    /// The index of the character of line under the horizontal position x, measured from the line's
    /// start; past the end it is the line's length.
    /// </summary>
    public int GetCharIndexInLineAtPosition(string line, uint fontSize, float x)
    {
        float pen = 0f;
        for (int i = 0; i < line.Length; ++i)
        {
            float advance = Advance(line[i], i + 1 < line.Length ? line[i + 1] : '\0', fontSize);
            if (x < pen + 0.5f * advance)
            {
                return i;
            }
            pen += advance;
        }
        return line.Length;
    }

    // A font that can't be read has no glyph: FreeType is not asked for one.
    private bool GetGlyph(char c, uint fontSize, out FreeTypeFont.GlyphPositioningInformation glyph)
    {
        FreeTypeFont font = FreeTypeFont;
        glyph = new FreeTypeFont.GlyphPositioningInformation();
        return readable && font.GetGlyphPositioningInformation(c, fontSize, out glyph);
    }

    private float Advance(char c, char next, uint fontSize)
    {
        FreeTypeFont.GlyphPositioningInformation glyph;
        if (!GetGlyph(c, fontSize, out glyph))
        {
            return 0f;
        }
        return glyph.Advance + (next != '\0' ? FreeTypeFont.ExtractKerning(c, next, fontSize) : 0f);
    }
}
