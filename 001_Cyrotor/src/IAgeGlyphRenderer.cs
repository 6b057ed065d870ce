/*
 * Sizes glyph slots and reports bearing, size and advance per character, font and font size, then
 * draws glyph batches into a render texture.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAgeGlyphRenderer
{
	uint SlotBorderThickness { get; }

	void Init();

	Vector2 GlyphSlotSizeInPixels(uint charUnicode, AgeFont font, uint fontSize);

	void GlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, out Vector2 bearing, out Vector2 widthHeight, out float advance);

	void RenderGlyphs(List<AgeGlyphRenderInfo> glyphs, RenderTexture texture);
}
