/*
 * Writes semicolon-separated text reports of the Unity textures, render textures, cubemaps,
 * materials and sprites that are currently loaded. Each LogAll method collects every loaded object
 * of one type with Resources.FindObjectsOfTypeAll, creates the file, and hands the array to the
 * matching Log method. That method writes a header and then one description line per object. The
 * optional fill set collects every description produced, and the exclude set suppresses lines it
 * already holds, so a set filled by one run can be passed as the exclude set of a later run to log
 * only new entries. Sizes are estimated from dimensions, mip count and a per-format byte rate, and
 * formats not listed print "?".
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class LogResourceHelper
{
	/// <summary>
	/// File.CreateText overwrites any existing file at logFilename, and the using block closes it
	/// even if logging throws.
	/// </summary>
	public static void LogAllTexture2D(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
	{
		Texture2D[] textures = UnityEngine.Resources.FindObjectsOfTypeAll<Texture2D>();
		using (TextWriter textWriter = File.CreateText(logFilename))
		{
			LogTexture2D(textWriter, textures, true, toFillHashSet, toExcludeHashSet);
		}
	}

	public static void LogAllRenderTexture(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
	{
		RenderTexture[] textures = UnityEngine.Resources.FindObjectsOfTypeAll<RenderTexture>();
		using (TextWriter textWriter = File.CreateText(logFilename))
		{
			LogRenderTextures(textWriter, textures, true, toFillHashSet, toExcludeHashSet);
		}
	}

	public static void LogAllCubemap(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
	{
		Cubemap[] textures = UnityEngine.Resources.FindObjectsOfTypeAll<Cubemap>();
		using (TextWriter textWriter = File.CreateText(logFilename))
		{
			LogCubemaps(textWriter, textures, true, toFillHashSet, toExcludeHashSet);
		}
	}

	public static void LogAllMaterials(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
	{
		Material[] materials = UnityEngine.Resources.FindObjectsOfTypeAll<Material>();
		using (TextWriter textWriter = File.CreateText(logFilename))
		{
			LogMaterials(textWriter, materials, true, toFillHashSet, toExcludeHashSet);
		}
	}

	public static void LogAllSprites(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
	{
		Sprite[] sprites = UnityEngine.Resources.FindObjectsOfTypeAll<Sprite>();
		using (TextWriter textWriter = File.CreateText(logFilename))
		{
			LogSprites(textWriter, sprites, true, toFillHashSet, toExcludeHashSet);
		}
	}

	/// <summary>
	/// Writes each distinct material referenced through any renderer's shared materials, in
	/// renderer order. Any of these materials whose shader is named "Standard" is also reported
	/// through Cyrotor.Diagnostics.Log.
	/// </summary>
	public static void LogAllUnityPBRShaderUsage(string logFilename, HashSet<string> toFillHashSet = null, HashSet<string> toExcludeHashSet = null)
	{
		Renderer[] renderers = UnityEngine.Resources.FindObjectsOfTypeAll<Renderer>();
		// Keyed by Material reference, so a material shared by several renderers or slots is
		// written and checked only once.
		HashSet<Material> alreadyListedMaterials = new HashSet<Material>();
		using (TextWriter textWriter = File.CreateText(logFilename))
		{
			textWriter.WriteLine(LogResourceHelper.GetMaterialHeader());

			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer renderer = renderers[i];
				if (renderer != null)
				{
					for (int j = 0; j < renderer.sharedMaterials.Length; j++)
					{
						Material material = renderer.sharedMaterials[j];
						
						// Empty material slots are null and are skipped before the set lookup.
						if (material != null && !alreadyListedMaterials.Contains(material))
						{
							alreadyListedMaterials.Add(material);

							string desc = LogResourceHelper.GetMaterialDescription(material);
							textWriter.WriteLine(desc);

							if (material != null && material.shader != null)
							{
								string shaderName = material.shader.name;
								if (shaderName == "Standard")
								{
									Cyrotor.Diagnostics.Log("Invalid material usage : {0}", material.name);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes object[] so callers can pass arrays of any element type. Elements that are not
	/// Texture2D, or that Unity treats as null because they were destroyed, are skipped. Each
	/// description goes into the fill set before the exclude check, so the fill set also holds
	/// excluded lines. Exclusion compares the whole line, so a change in size, format or
	/// readability makes the same texture count as new.
	/// </summary>
	public static void LogTexture2D(TextWriter textWriter, object[] textures, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
	{
		if (drawHeader)
		{
			textWriter.WriteLine(GetTexture2DHeader());
		}

		if (textures != null)
		{
			for (int i = 0; i < textures.Length; i++)
			{
				Texture2D texture = textures[i] as Texture2D;
				if (texture == null)
				{
					continue;
				}

				string desc = GetTexture2DDescription(texture);
				if (toFillHashSet != null)
				{
					toFillHashSet.Add(desc);
				}

				if ((toExcludeHashSet == null) || (!toExcludeHashSet.Contains(desc)))
				{
					textWriter.WriteLine(desc);
				}
			}
		}
	}

	/// <summary>
	/// Same filtering and fill/exclude handling as LogTexture2D, applied to RenderTexture elements.
	/// </summary>
	public static void LogRenderTextures(TextWriter textWriter, object[] textures, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
	{
		if (drawHeader)
		{
			textWriter.WriteLine(GetRenderTextureHeader());
		}

		if (textures != null)
		{
			for (int i = 0; i < textures.Length; i++)
			{
				RenderTexture renderTexture = textures[i] as RenderTexture;
				if (renderTexture == null)
				{
					continue;
				}

				string desc = GetRenderTextureDescription(renderTexture);
				if (toFillHashSet != null)
				{
					toFillHashSet.Add(desc);
				}

				if ((toExcludeHashSet == null) || (!toExcludeHashSet.Contains(desc)))
				{
					textWriter.WriteLine(desc);
				}
			}
		}
	}

	/// <summary>
	/// Same filtering and fill/exclude handling as LogTexture2D, applied to Cubemap elements.
	/// </summary>
	public static void LogCubemaps(TextWriter textWriter, object[] cubemaps, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
	{
		if (drawHeader)
		{
			textWriter.WriteLine(GetCubemapHeader());
		}

		if (cubemaps != null)
		{
			for (int i = 0; i < cubemaps.Length; i++)
			{
				Cubemap cubemap = cubemaps[i] as Cubemap;
				if (cubemap == null)
				{
					continue;
				}

				string desc = GetCubemapDescription(cubemap);
				if (toFillHashSet != null)
				{
					toFillHashSet.Add(desc);
				}

				if ((toExcludeHashSet == null) || (!toExcludeHashSet.Contains(desc)))
				{
					textWriter.WriteLine(desc);
				}
			}
		}
	}

	/// <summary>
	/// Same filtering and fill/exclude handling as LogTexture2D, applied to Material elements.
	/// </summary>
	public static void LogMaterials(TextWriter textWriter, object[] materials, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
	{
		if (drawHeader)
		{
			textWriter.WriteLine(GetMaterialHeader());
		}

		if (materials != null)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				Material material = materials[i] as Material;
				if (material == null)
				{
					continue;
				}

				string desc = GetMaterialDescription(material);
				if (toFillHashSet != null)
				{
					toFillHashSet.Add(desc);
				}

				if ((toExcludeHashSet == null) || (!toExcludeHashSet.Contains(desc)))
				{
					textWriter.WriteLine(desc);
				}
			}
		}
	}

	/// <summary>
	/// Same filtering and fill/exclude handling as LogTexture2D, applied to Sprite elements. The
	/// header gets one extra leading column for the sprite name.
	/// </summary>
	public static void LogSprites(TextWriter textWriter, object[] sprites, bool drawHeader, HashSet<string> toFillHashSet, HashSet<string> toExcludeHashSet)
	{
		if (drawHeader)
		{
			textWriter.WriteLine(GetSpriteHeader());
		}

		if (sprites != null)
		{
			for (int i = 0; i < sprites.Length; i++)
			{
				Sprite sprite = sprites[i] as Sprite;
				if (sprite == null)
				{
					continue;
				}

				string desc = GetSpriteDescription(sprite);
				if (toFillHashSet != null)
				{
					toFillHashSet.Add(desc);
				}

				if ((toExcludeHashSet == null) || (!toExcludeHashSet.Contains(desc)))
				{
					textWriter.WriteLine(desc);
				}
			}
		}
	}

	static string GetTexture2DHeader()
	{
		return "Texture name; width; height;mipmap;format;size in Kb;readable";
	}

	static string GetTexture2DDescription(Texture2D texture)
	{
		string textureName = texture.name;
		int width = texture.width;
		int height = texture.height;
		int mipmapCount = texture.mipmapCount;
		TextureFormat textureFormat = texture.format;
		// Returns -1 for formats GetTextureSizeInByte does not list, which prints as "?".
		int textureSize = GetTextureSizeInByte(width, height, mipmapCount, textureFormat);
		string textureSizeString = textureSize > 0 ? textureSize.ToString() : "?";

		bool readableTexture = false;
		// Readability is probed with GetPixel(0, 0): Unity throws for textures without
		// CPU-readable data, and the catch leaves the flag false.
		try
		{
			texture.GetPixel(0, 0);
			readableTexture = true;
		}
		catch (Exception)
		{

		}

		return string.Format("{0};{1};{2};{3};{4};{5};{6}", textureName, width, height, mipmapCount, textureFormat.ToString(), textureSizeString, readableTexture.ToString());
	}

	static string GetRenderTextureHeader()
	{
		return "Texture name; width; height;mipmap;antialiasing;format;size in Kb;created";
	}

	static string GetRenderTextureDescription(RenderTexture renderTexture)
	{
		string textureName = renderTexture.name;
		int width = renderTexture.width;
		int height = renderTexture.height;
		bool useMipmap = renderTexture.useMipMap;
		int antialiasing = renderTexture.antiAliasing;
		RenderTextureFormat textureFormat = renderTexture.format;
		// Without mipmaps only the base level is counted. With mipmaps, levels are counted by
		// halving both sides until either would reach zero. For example 256x64 gives 7 levels: the
		// height goes 64, 32, 16, 8, 4, 2, 1 and stops there.
		int mipmapCount = 1;
		if (useMipmap)
		{
			int textureWidth = renderTexture.width;
			int textureHeight = renderTexture.height;
			while (((textureWidth / 2) > 0) && ((textureHeight / 2) > 0))
			{
				mipmapCount++;
				textureHeight /= 2;
				textureWidth /= 2;
			}
		}
		int textureSize = GetRenderTextureSizeInByte(width, height, mipmapCount, textureFormat);
		// Bytes become kilobytes with one decimal. For example 256x256 ARGB32 without mips is
		// 65536 x 4 = 262144 bytes, printed as "256.0".
		float realTextureSizeInK = textureSize / 1024f;
		string textureSizeString = realTextureSizeInK > 0.0f ? realTextureSizeInK.ToString(".0") : "?";
		string createdString = renderTexture.IsCreated() ? "true" : "false";

		return string.Format("{0};{1};{2};{3};{4};{5};{6};{7}", textureName, width, height, mipmapCount, antialiasing, textureFormat.ToString(), textureSizeString, createdString);
	}

	static string GetCubemapHeader()
	{
		return "Cubemap name; size; format;size in Kb;readable";
	}

	static string GetCubemapDescription(Cubemap cubemap)
	{
		string cubemapName = cubemap.name;
		int width = cubemap.width;
		TextureFormat textureFormat = cubemap.format;
		// One face is sized with a full mip chain down to 1x1, then multiplied by the six faces.
		// For example a 16 RGBA32 cubemap is (256+64+16+4+1) x 4 x 6 = 8184. An unlisted format
		// gives -1 x 6 = -6, which is still not positive and prints "?".
		int textureSize = GetTextureSizeInByte(width, width, GetBaseMipmapCount(width), textureFormat) * 6;
		string textureSizeString = textureSize > 0 ? textureSize.ToString() : "?";

		bool readableTexture = false;
		try
		{
			// Same readability probe as for Texture2D, made on a single face.
			cubemap.GetPixel(CubemapFace.NegativeX, 0, 0);
			readableTexture = true;
		}
		catch (Exception)
		{

		}

		return string.Format("{0};{1};{2};{3};{4}", cubemapName, width, textureFormat.ToString(), textureSizeString, readableTexture.ToString());
	}

	static string GetMaterialHeader()
	{
		return "Material name; shader; supported";
	}

	static string GetMaterialDescription(Material material)
	{
		string materialName = material.name;
		// A material without a shader prints "null" for the shader and "n/a" for supported, so it
		// still yields a full three-column line.
		string shaderName = material.shader != null ? material.shader.name : "null";
		string shaderSupported = material.shader != null ? material.shader.isSupported.ToString() : "n/a";

		return string.Format("{0};{1};{2}", materialName, shaderName, shaderSupported);
	}

	static string GetSpriteHeader()
	{
		return "Sprite name;" + GetTexture2DHeader();
	}

	static string GetSpriteDescription(Sprite sprite)
	{
		string spriteName = sprite.name;
		string textureDesc = string.Empty;
		// With a texture, the line is the sprite name followed by that texture's full description.
		// Without one, the texture column is "null".
		Texture2D texture = sprite.texture;
		if (texture != null)
		{
			textureDesc = GetTexture2DDescription(texture);
		}
		else
		{
			textureDesc = (sprite.texture != null ? sprite.texture.name : "null");
		}

		return string.Format("{0};{1}", spriteName, textureDesc);
	}

	/// <summary>
	/// Multiplies the pixel count over the mip chain by bytes per pixel. RGB24 is counted at 4
	/// bytes, like the 32-bit formats. DXT formats count 4x4 blocks at 8 bytes (DXT1) or 16 bytes
	/// (DXT5) per block, so 64x64 DXT1 with one level is 16 x 16 x 8 = 2048. Levels below 4x4 add
	/// no blocks.
	/// </summary>
	static int GetTextureSizeInByte(int width, int height, int mipmapCount, TextureFormat format)
	{
		int byteSize = -1;

		switch (format)
		{
			case TextureFormat.Alpha8:
				{
					byteSize = GetPixelCount(width, height, mipmapCount) * 1;
				}
				break;
			case TextureFormat.ARGB4444:
			case TextureFormat.RGB565:
				{
					byteSize = GetPixelCount(width, height, mipmapCount) * 2;
				}
				break;
			case TextureFormat.RGB24:
			case TextureFormat.ARGB32:
			case TextureFormat.RGBA32:
				{
					byteSize = GetPixelCount(width, height, mipmapCount) * 4;
				}
				break;
			case TextureFormat.DXT1:
				{
					byteSize = (GetPixelCount(width / 4, height / 4, mipmapCount)) * 8;
				}
				break;
			case TextureFormat.DXT5:
				{
					byteSize = (GetPixelCount(width / 4, height / 4, mipmapCount)) * 16;
				}
				break;
		}

		return byteSize;
	}

	/// <summary>
	/// Starts at 1 rather than -1, so unlisted formats report a one-byte size.
	/// RenderTextureFormat.Default is counted at 4 bytes, like ARGB32.
	/// </summary>
	static int GetRenderTextureSizeInByte(int width, int height, int mipmapCount, RenderTextureFormat format)
	{
		int byteSize = 1;
		switch (format)
		{
			case RenderTextureFormat.R8:
				{
					byteSize = GetPixelCount(width, height, mipmapCount) * 1;
				}
				break;
			case RenderTextureFormat.Default:
			case RenderTextureFormat.ARGB32:
				{
					byteSize = GetPixelCount(width, height, mipmapCount) * 4;
				}
				break;
		}

		return byteSize;
	}

	/// <summary>
	/// The loop runs mipmapCount times and halves both sides each pass. For example, 4x4 with
	/// mipmapCount 2 gives 16 + 4 = 20.
	/// </summary>
	static int GetPixelCount(int width, int height, int mipmapCount)
	{
		int totalPixelCount = 0;
		for (int i = 0; i < mipmapCount; i++)
		{
			totalPixelCount += width * height;
			width /= 2;
			height /= 2;
		}

		return totalPixelCount;
	}

	/// <summary>
	/// Counts one level for size 1 and one more per doubling above it. For example, 16 gives 5 and
	/// 2 gives 2.
	/// </summary>
	static int GetBaseMipmapCount(int size)
	{
		int startSize = 2;
		int mipmapCount = 1;
		// Any size below 2, including zero or negative, gives a count of 1.
		for (int i = startSize; i <= size; i *= 2)
		{
			mipmapCount++;
		}
		return mipmapCount;
	}
}
