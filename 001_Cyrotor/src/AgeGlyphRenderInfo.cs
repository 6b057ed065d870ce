/*
 * Immutable description of one glyph to draw: its character, font and size, plus the rectangles of
 * the glyph and of its slot in the atlas.
 */
using UnityEngine;

public struct AgeGlyphRenderInfo
{
    public readonly uint CharUnicode;

    public readonly Rect GlyphTexCoords;

    public readonly Rect SlotTexCoords;

    public readonly AgeFont Font;

    public readonly uint FontSize;

    public AgeGlyphRenderInfo(uint charUnicode, Rect glyphTexCoord, Rect slotTexCoords, AgeFont font, uint fontSize)
    {
        CharUnicode = charUnicode;
        GlyphTexCoords = glyphTexCoord;
        SlotTexCoords = slotTexCoords;
        Font = font;
        FontSize = fontSize;
    }
    
}
