/*
 * Stores baked lighting as an asset: spherical-harmonic floats, a prefiltered environment cubemap
 * kept as encoded per-face, per-mip images, its HDR encoding vector and an optional
 * high-resolution cubemap. FillPrefilteredCubemap rebuilds a runtime Cubemap from those images. It
 * decodes each image through a temporary Texture2D and copies the pixels into the matching face
 * and mip level.
 */
using System;

using UnityEngine;



public class GlobalIlluminationData : ScriptableObject
{
	[SerializeField]
	[HideInInspector]
	private float[] shParameter;
	public float[] SHParameter
	{
		get
		{
			return this.shParameter;
		}
	}
	[SerializeField]
	[HideInInspector]
	private GlobalIlluminationData.TextureBinaryData[] prefilteredEnvmapDatas;
	public TextureBinaryData[] PrefilteredEnvmapDatas
	{
		get
		{
			return this.prefilteredEnvmapDatas;
		}
	}
	[SerializeField]
	[HideInInspector]
	private int prefilteredEnvmapWidthHeight;
	[SerializeField]
	[HideInInspector]
	private int prefilteredEnvmapMipmapCount;
	[SerializeField]
	[HideInInspector]
	private Vector4 encodingHDRParam = new Vector4(4f, 0.5f, 1f, 1f);
	public Vector4 EncodingHDRParam
	{
		get
		{
			return this.encodingHDRParam;
		}
	}
	[SerializeField]
	[HideInInspector]
	private Cubemap highResolutionEnvmap;
	public Cubemap HighResolutionEnvmap
	{
		get
		{
			return this.highResolutionEnvmap;
		}
	}
	/// <summary>
	/// The caller's cubemap is reused only when its width equals the stored size. Otherwise it is
	/// destroyed, with asset destruction allowed, and a new mipmapped ARGB32 cubemap replaces it
	/// through the ref parameter. Apply(false, false) keeps each mip level as loaded instead of
	/// regenerating it.
	/// </summary>
	public void FillPrefilteredCubemap(ref Cubemap cubemap)
	{
		if (cubemap != null)
		{
			if (cubemap.width != this.prefilteredEnvmapWidthHeight)
			{
				UnityEngine.Object.DestroyImmediate(cubemap, true);
				cubemap = null;
			}
		}
		if (cubemap == null)
		{
			cubemap = new Cubemap(this.prefilteredEnvmapWidthHeight, TextureFormat.ARGB32, true);
		}
		for (int i = 0; i < this.prefilteredEnvmapMipmapCount; i++)
		{
			// Mip i is the base size shifted right by i, e.g. 256 >> 3 = 32 pixels per side. One
			// temporary texture serves all six faces of a level and is then destroyed.
			Texture2D texture2D = new Texture2D(this.prefilteredEnvmapWidthHeight >> i, this.prefilteredEnvmapWidthHeight >> i, TextureFormat.ARGB32, false);
			for (int j = 0; j < 6; j++)
			{
				int textureBinaryDataIndex = this.GetTextureBinaryDataIndex(j, i);
				GlobalIlluminationData.TextureBinaryData textureBinaryData = this.prefilteredEnvmapDatas[textureBinaryDataIndex];
				texture2D.LoadImage(textureBinaryData.Bytes);
				texture2D.Apply();
				cubemap.SetPixels(texture2D.GetPixels(), (CubemapFace)j, i);
			}
			UnityEngine.Object.DestroyImmediate(texture2D);
			texture2D = null;
		}
		cubemap.Apply(false, false);
	}
	public void SetHighResolutionCubemap(Cubemap cubemap)
	{
		this.highResolutionEnvmap = cubemap;
	}
	/// <summary>
	/// Entries are laid out face-major, so lookup follows array order, not the stored FaceIndex or
	/// MipLevel. With 8 mips, face 2 mip 3 is entry 3 + 8 * 2 = 19, and the array needs 6 * mip
	/// count entries.
	/// </summary>
	private int GetTextureBinaryDataIndex(int faceIndex, int mipmapIndex)
	{
		return mipmapIndex + this.prefilteredEnvmapMipmapCount * faceIndex;
	}
	[Serializable]
	public class TextureBinaryData
	{
		[SerializeField]
		private int formatIndex;
		[SerializeField]
		[HideInInspector]
		private byte[] bytes;
		[SerializeField]
		private int faceIndex;
		[SerializeField]
		private int mipLevel;
		[SerializeField]
		private int widthHeight;
		public TextureBinaryData(int formatIndex, int faceIndex, int mipLevel, int widthHeight, byte[] bytes)
		{
			this.faceIndex = faceIndex;
			this.mipLevel = mipLevel;
			this.widthHeight = widthHeight;
			this.formatIndex = formatIndex;
			this.bytes = bytes;
		}
		public int FaceIndex
		{
			get
			{
				return this.faceIndex;
			}
		}
		public int MipLevel
		{
			get
			{
				return this.mipLevel;
			}
		}
		public int WidthHeight
		{
			get
			{
				return this.widthHeight;
			}
		}
		public int BinarySize
		{
			get
			{
				return (this.bytes != null) ? this.bytes.Length : 0;
			}
		}
		public int FormatIndex
		{
			get
			{
				return this.formatIndex;
			}
		}
		public byte[] Bytes
		{
			get
			{
				return this.bytes;
			}
		}
		/// <summary>
		/// Drops the encoded bytes, so BinarySize reports 0, and sets every index field to -1.
		/// </summary>
		public void Unload()
		{
			this.bytes = null;
			this.faceIndex = -1;
			this.mipLevel = -1;
			this.widthHeight = -1;
			this.formatIndex = -1;
		}
	}
}
