/*
 * One atlas element: the owning atlas and its coordinates packed into a Vector4.
 */
using UnityEngine;
public interface IAtlasElement
{
	IAtlas Atlas { get; }

	Vector4 Coordinates { get; }
}
