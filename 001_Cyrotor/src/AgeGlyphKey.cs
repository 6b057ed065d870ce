/*
 * Identifies one cached glyph by code point, font, size and a distance-field flag; the atlas uses
 * it as its dictionary key with the flag false.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;

public struct AgeGlyphKey
{
    public readonly uint CharUnicode;
    public readonly AgeFont Font;
    public readonly uint FontSize;
    public readonly bool DistanceField;

    public AgeGlyphKey(uint charUnicode, AgeFont font, uint fontSize, bool distanceField)
    {
        this.CharUnicode = charUnicode;
        this.Font = font;
        this.FontSize = fontSize;
        this.DistanceField = distanceField;
    }
}
