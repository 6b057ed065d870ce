/*
 * Atlas description: its texture, whether it uses a distance field, and that field's size in
 * pixels.
 */
using UnityEngine;
public interface IAtlas
{
	Texture Texture { get; }

	bool UseDistanceField { get; }

	int DistanceFieldSizeInPixel { get; }
}
