/*
 * Supplies a Unity color and whether the main image is tinted with it.
 */
using UnityEngine;
public interface IColorProvider
{
	Color Color { get; }

	bool TintMainImage { get; }
}
