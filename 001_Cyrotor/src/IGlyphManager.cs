/*
 * Service returning glyph rectangles in plain or distance-field textures, creating entries on
 * demand, and giving per-glyph positioning metrics.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGlyphManager : IService
{
	Texture Texture(bool distanceField);

	Rect GetOrCreateInAtlas(uint charUnicode, AgeFont font, uint fontSize, bool distanceField);

	void PrepareGlyphs();

	void GetGlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, bool distanceField, out Vector2 bearing, out Vector2 widthHeight, out float advance);
}
