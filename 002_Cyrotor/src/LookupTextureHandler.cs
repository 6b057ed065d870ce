/*
 * Keeps a CPU-editable lookup texture: an ARGB32 Texture2D mirrored by a Color32 buffer and, when
 * given a name, published as a global shader texture. Callers edit the buffer, call MarkAsDirty,
 * and Update uploads it. Update also recreates lost render targets and can draw the texture into
 * them through materials loaded by name from Resources. With double buffering, each draw writes
 * the target that is not current, exposes the current one as _PreviousTex, then flips the index,
 * so RenderTexture returns the newest result. Unload destroys the GPU objects and resets global
 * bindings, and Reload rebuilds them from the stored sizes.
 */
using System;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Video;

using UnityEngine;

public class LookupTextureHandler
{
	#region Private variables
	string textureShaderName = string.Empty;
	int textureWidth;
	int textureHeight;
	int renderTextureWidth;
	int renderTextureHeight;
	FilterMode textureFilterMode;
	FilterMode renderTextureFilterMode;

	Texture2D texture;
	/// <summary>
	/// Row layout matches SetPixels32 and the length is width x height. Resize and Reload allocate
	/// a new array, so references taken earlier from ColorBuffer stop affecting the texture.
	/// </summary>
	Color32[] colorBuffer;
	RenderTexture renderTexture0;
	RenderTexture renderTexture1;
	/// <summary>
	/// Either 0 or 1. It selects the current render texture and flips after each double-buffered
	/// draw.
	/// </summary>
	int renderTextureIndex;
	bool doubleBufferRenderTexture;

	/// <summary>
	/// Shared by all instances and created lazily. It is never destroyed by Unload.
	/// </summary>
	static Texture2D whiteTexture = null;

	string renderTextureShaderName = string.Empty;
	/// <summary>
	/// Resources paths for the draw materials. It starts empty, so without
	/// AddARenderLookupRenderTexture no materials are loaded.
	/// </summary>
	string[] updateRenderTextureMaterialNames = new string[0];
	Material[] updateRenderTextureMaterials;

	bool dirty;
	bool materialIsCopied;
	bool loaded = false;

	TextureWrapMode textureWrapMode;
	#endregion

	#region Constructors / Destructors
	/// <summary>
	/// Creates and publishes only the Texture2D here. Render targets exist only after
	/// AddARenderLookupRenderTexture.
	/// </summary>
	public LookupTextureHandler(string textureShaderName, int width, int height, TextureWrapMode textureWrapMode = TextureWrapMode.Repeat, FilterMode textureFilterMode = FilterMode.Point)
	{
		this.textureShaderName = textureShaderName;
		textureWidth = width;
		textureHeight = height;
		loaded = true;
		this.textureWrapMode = textureWrapMode;
		this.textureFilterMode = textureFilterMode;

		renderTextureFilterMode = FilterMode.Point;

		CreateTexture();
		CreateWhiteTextureIFN();
	}
	#endregion
	
	#region Properties
	/// <summary>
	/// A 2x2 white texture, recreated on access if Unity has destroyed it.
	/// </summary>
	public static Texture2D WhiteTexture
	{
		get
		{
			CreateWhiteTextureIFN();
			return whiteTexture;
		}
	}

	public Color32[] ColorBuffer
	{
		get
		{
			return colorBuffer;
		}
	}

	public int TextureWidth
	{
		get
		{
			return textureWidth;
		}
	}

	public int TextureHeight
	{
		get
		{
			return textureHeight;
		}
	}

	public int RenderTextureWidth
	{
		get
		{
			return renderTextureWidth;
		}
	}

	public int RenderTextureHeight
	{
		get
		{
			return renderTextureHeight;
		}
	}

	public Texture2D Texture
	{
		get
		{
			return texture;
		}
	}

	public RenderTexture RenderTexture
	{
		get
		{
			return renderTextureIndex == 0 ? renderTexture0 : renderTexture1;
		}
	}

	public bool Loaded
	{
		get
		{
			return loaded;
		}
	}
	#endregion

	#region Public methods
	public void Fill(Color32 color)
	{
		for (int i = 0; i < colorBuffer.Length; i++)
		{
			colorBuffer[i] = color;
		}
	}

	/// <summary>
	/// Rebuilds the texture at the new size, clearing its contents to transparent black. Render
	/// targets are left unchanged.
	/// </summary>
	public void Resize(int width, int height)
	{
		if (this.textureShaderName.Length > 0)
		{
			HxGlobalShaderState.ResetGlobalTexture(this.textureShaderName);
		}

		UnityEngine.Object.DestroyImmediate(texture, true);
		texture = null;
		colorBuffer = null;

		textureWidth = width;
		textureHeight = height;

		CreateTexture();
	}

	/// <summary>
	/// Also reloads the draw materials, because CreateRenderTexture rebuilds that array.
	/// </summary>
	public void ResizeRenderTexture(int width, int height)
	{
		this.renderTextureWidth = width;
		this.renderTextureHeight = height;

		if (renderTexture0 != null)
		{
			HxGlobalShaderState.ResetGlobalTexture(renderTextureShaderName);
			UnityEngine.Object.DestroyImmediate(renderTexture0, true);
			renderTexture0 = null;
		}

		if (renderTexture1 != null)
		{
			UnityEngine.Object.DestroyImmediate(renderTexture1, true);
			renderTexture1 = null;
		}

		CreateRenderTexture();
	}

	public void AddARenderLookupRenderTexture(string renderTextureShaderName, int width, int height, string materialName, FilterMode filterMode, bool doubleBufferRenderTexture)
	{
		AddARenderLookupRenderTexture(renderTextureShaderName, width, height, new string[] { materialName }, filterMode, doubleBufferRenderTexture);
	}

	public void AddARenderLookupRenderTexture(string renderTextureShaderName, int width, int height, string[] materialNames, FilterMode filterMode, bool doubleBufferRenderTexture)
	{
		this.renderTextureWidth = width;
		this.renderTextureHeight = height;

		this.renderTextureShaderName = renderTextureShaderName;
		this.renderTextureFilterMode = filterMode;
		// The names are copied, so later edits to the caller's array have no effect. A null array
		// gives no materials.
		this.updateRenderTextureMaterialNames = new string[materialNames != null ? materialNames.Length : 0];
		for (int i = 0; i < this.updateRenderTextureMaterialNames.Length; i++)
		{
			this.updateRenderTextureMaterialNames[i] = materialNames[i];
		}
		this.doubleBufferRenderTexture = doubleBufferRenderTexture;

		CreateRenderTexture();
	}

	public void MarkAsDirty()
	{
		dirty = true;
	}

	/// <summary>
	/// Uploads the whole buffer. The texture must exist, so this cannot run after Unload unless
	/// Reload was called first.
	/// </summary>
	public void Apply()
	{
		texture.SetPixels32(colorBuffer);
		texture.Apply();

		dirty = false;
	}

	public void Update(IVideoStateService videoStateService, bool doBlit)
	{
		// The buffer is uploaded before drawing so the draw samples the latest data.
		if (dirty)
		{
			Apply();
		}

		if (renderTexture0 != null)
		{
			// A render texture that is no longer created has lost its contents. The service is
			// told about the lost device before the texture is recreated.
			if (!renderTexture0.IsCreated())
			{
				if (videoStateService != null)
				{
					videoStateService.OnDeviceLostDetected();
				}
				renderTexture0.Create();
			}

			if ((renderTexture1 != null) && (!renderTexture1.IsCreated()))
			{
				if (videoStateService != null)
				{
					videoStateService.OnDeviceLostDetected();
				}
				renderTexture1.Create();
			}

			if (doBlit)
			{
				ApplyMaterial(updateRenderTextureMaterials);
			}
		}
	}

	/// <summary>
	/// Overwrites the buffer with the texture's current pixels. The buffer must be at least as long
	/// as the pixel array, or CopyTo throws.
	/// </summary>
	public void FillColorBufferFromTexture()
	{
		Color32[] textureColor = texture.GetPixels32();
		textureColor.CopyTo(ColorBuffer, 0);
	}

	public void ApplyMaterial(Material[] materials)
	{
		for (int i = 0; i < materials.Length; i++)
		{
			ApplyMaterial(materials[i]);
		}
	}

	public void ApplyMaterial(Material material)
	{
		// Draws over the full render target in pixels with the full UV range.
		ApplyMaterial(material, new Rect(0.0f, 0.0f, this.RenderTextureWidth, this.RenderTextureHeight), new Rect(0.0f, 0.0f, 1.0f, 1.0f));
	}

	/// <summary>
	/// The source is always the lookup texture. In double-buffered mode the whole target is drawn
	/// and screenRect and uvRect are not used.
	/// </summary>
	public void ApplyMaterial(Material material, Rect screenRect, Rect uvRect)
	{
		Texture2D textureUsed = this.texture;

		if (doubleBufferRenderTexture)
		{
			RenderTexture renderTexture = renderTextureIndex == 0 ? renderTexture1 : renderTexture0;
			RenderTexture previousRenderTexture = renderTextureIndex == 0 ? renderTexture0 : renderTexture1;

			HxGlobalShaderState.SetGlobalTexture("_PreviousTex", previousRenderTexture);

			Blit(textureUsed, renderTexture, material);

			if (renderTextureShaderName.Length > 0)
			{
				HxGlobalShaderState.SetGlobalTexture(renderTextureShaderName, renderTexture);
			}

			renderTextureIndex = 1 - renderTextureIndex;
		}
		else
		{
			RenderTexture renderTexture = renderTexture0;

			Blit(textureUsed, renderTexture, material, screenRect, uvRect);
		}
	}

	public void CaptureRenderTextureToTexture()
	{
		// Only the Texture2D is updated. Call FillColorBufferFromTexture afterwards to bring the
		// buffer in line.
		CaptureRenderTextureToTexture(texture);
	}

	public void CaptureRenderTextureToTexture(Texture2D textureDestination)
	{
		RenderTexture oldRt = RenderTexture.active;
		// ReadPixels reads from RenderTexture.active, so the current target is made active and the
		// previous one restored.
		RenderTexture.active = renderTextureIndex == 0 ? renderTexture0 : renderTexture1;

		textureDestination.ReadPixels(new Rect(0, 0, textureDestination.width, textureDestination.height), 0, 0);
		textureDestination.Apply();

		RenderTexture.active = oldRt;
	}

	public void Unload()
	{
		if (textureShaderName.Length > 0)
		{
			HxGlobalShaderState.ResetGlobalTexture(textureShaderName);
		}

		UnityEngine.Object.DestroyImmediate(texture, true);
		texture = null;
		colorBuffer = null;

		if (renderTexture0 != null)
		{
			if (renderTextureShaderName.Length > 0)
			{
				HxGlobalShaderState.ResetGlobalTexture(renderTextureShaderName);
			}
			UnityEngine.Object.DestroyImmediate(renderTexture0, true);
			renderTexture0 = null;
		}

		if (renderTexture1 != null)
		{
			UnityEngine.Object.DestroyImmediate(renderTexture1, true);
			renderTexture1 = null;
		}

		if (materialIsCopied)
		{
			if (updateRenderTextureMaterials != null)
			{
				for (int i = 0; i < this.updateRenderTextureMaterials.Length; i++)
				{
					UnityEngine.Object.DestroyImmediate(this.updateRenderTextureMaterials[i], true);
					this.updateRenderTextureMaterials[i] = null;
				}
				updateRenderTextureMaterials = null;
			}
		}

		loaded = false;
	}

	public void Reload()
	{
		CreateTexture();
		// Render targets are rebuilt only if their size was set earlier.
		if (renderTextureWidth > 0 && renderTextureHeight > 0)
		{
			CreateRenderTexture();
		}
	}
	#endregion

	#region Private static method
	static void CreateWhiteTextureIFN()
	{
		if (whiteTexture == null)
		{
			whiteTexture = new Texture2D(2, 2);
			whiteTexture.name = "LookupTextureHandler.whiteTexture";

			for (int x = 0; x < whiteTexture.width; x++)
			{
				for (int y = 0; y < whiteTexture.height; y++)
				{
					whiteTexture.SetPixel(x, y, Color.white);
				}
			}
			whiteTexture.Apply();
		}
	}
	#endregion

	#region Private methods
	private void Blit(Texture source, RenderTexture destination, Material material)
	{
		Blit(source, destination, material, new Rect(0.0f, 0.0f, destination.width, destination.height), new Rect(0.0f, 0.0f, 1.0f, 1.0f));
	}
	/// <summary>
	/// LoadPixelMatrix with bottom set to the height and top to 0 puts pixel (0,0) at the top-left
	/// of screenRect. The previous render target is restored afterwards.
	/// </summary>
	private void Blit(Texture source, RenderTexture destination, Material material, Rect screenRect, Rect uvRect)
	{
		RenderTexture oldRt = RenderTexture.active;
		Graphics.SetRenderTarget(destination);

		GL.PushMatrix();
		GL.LoadPixelMatrix(0, destination.width, destination.height, 0);

		Graphics.DrawTexture(screenRect, source, uvRect, 0, 0, 0, 0, material);

		GL.PopMatrix();

		Graphics.SetRenderTarget(oldRt);
	}

	void CreateTexture()
	{
		Color32 clearColor = new Color32(0, 0, 0, 0);

		// A single mip level in linear color space. The cleared buffer is uploaded so the texture
		// starts transparent black rather than undefined.
		bool mipmap = false;
		bool linear = true;

		texture = new Texture2D(this.textureWidth, this.textureHeight, TextureFormat.ARGB32, mipmap, linear);
		colorBuffer = new Color32[this.textureWidth * this.textureHeight];
		for (int i = 0; i < colorBuffer.Length; i++)
		{
			colorBuffer[i] = clearColor;
		}
		texture.SetPixels32(colorBuffer);
		texture.filterMode = this.textureFilterMode;
		texture.wrapMode = textureWrapMode;

		texture.Apply();

		if (this.textureShaderName.Length > 0)
		{
			HxGlobalShaderState.SetGlobalTexture(this.textureShaderName, texture);
		}
	}

	void CreateRenderTexture()
	{
		RenderTextureFormat renderTextureFormat = RenderTextureFormat.ARGB32;

		// Depth 0 means no depth buffer. Linear read/write matches the linear lookup texture.
		renderTexture0 = new RenderTexture(this.renderTextureWidth, this.renderTextureHeight, 0, renderTextureFormat, RenderTextureReadWrite.Linear);
		renderTexture0.filterMode = this.renderTextureFilterMode;
		renderTexture0.useMipMap = false;
		renderTexture0.wrapMode = textureWrapMode;
		renderTexture0.Create();

		if (doubleBufferRenderTexture)
		{
			renderTexture1 = new RenderTexture(this.renderTextureWidth, this.renderTextureHeight, 0, renderTextureFormat, RenderTextureReadWrite.Linear);
			renderTexture1.filterMode = this.renderTextureFilterMode;
			renderTexture1.useMipMap = false;
			renderTexture1.wrapMode = textureWrapMode;
			renderTexture1.Create();
		}

		HxGlobalShaderState.SetGlobalTexture(renderTextureShaderName, renderTexture0);

		updateRenderTextureMaterials = new Material[updateRenderTextureMaterialNames.Length];
		for (int i = 0; i < this.updateRenderTextureMaterials.Length; i++)
		{
			updateRenderTextureMaterials[i] = UnityEngine.Resources.Load(updateRenderTextureMaterialNames[i], typeof(Material)) as Material;
		}
	}
	#endregion
}
