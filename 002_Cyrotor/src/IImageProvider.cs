/*
 * Returns a Texture2D image for a size given as a StaticString.
 */
using UnityEngine;

public interface IImageProvider
{
    Texture2D GetImage(Cyrotor.StaticString size);
}
