/*
 * Fills a whole texture with one color by writing a full pixel array and uploading it with Apply.
 */
namespace Cyrotor.Extensions
{
    using UnityEngine;

	public static class Texture2DExtension
	{
		public static void SetColor(this Texture2D texture, Color color)
		{
            Color[] pixels = new Color[texture.width * texture.height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = color;
			}
			texture.SetPixels(pixels);
			texture.Apply();
		}
	}
}
