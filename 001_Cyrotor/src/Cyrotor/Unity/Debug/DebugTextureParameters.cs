namespace Cyrotor.Unity.Debug
{
	using System;
	using UnityEngine;

	public class DebugTextureParameters
	{
		public static Material DefaultMaterial;
		private bool directTexture2DReference;

		public delegate string ValueDelegate(Color32[] color);

		public enum DebugRenderMode
		{
			Hide,
			Default,
			Custom
		}

		public enum DebugValueMode
		{
			Bit8_Float,
			Bit8_Dec,
			Bit16_Float,
			Bit16_Dec,
			Hide
		}

		public bool ShouldRepaint { get; set; }

		public RenderTexture RenderTexture { get; private set; }

		public DebugRenderMode RenderMode { get; set; }

		public DebugValueMode ValueMode { get; set; }

		public int CenterX { get; set; }

		public int CenterY { get; set; }

		public int LineCount { get; set; }

		public int ColumnCount { get; set; }

		public int PixelGrouping { get; set; }

		public Texture2D DebugTexture { get; private set; }

		public Material DebugMaterial { get; set; }

		public Vector2 ValuesScrollPosition { get; set; }

		public int ChannelMask { get; set; }

		public float InvertY { get; set; }

		public float HueDisplay { get; set; }
		public Vector4 Scale { get; set; }

		#region Constructors

		/// <summary>
		/// Starts hidden with values hidden; the view grid is 5x5 around pixel (0,0) with no
		/// grouping. InvertY 1 and Scale (1,1,0,0) are passed unchanged to the material.
		/// </summary>
		public static DebugTextureParameters Default()
		{
			return new DebugTextureParameters
			{
				CenterX = 0,
				CenterY = 0,
				LineCount = 5,
				ColumnCount = 5,
				PixelGrouping = 1,
				RenderMode = DebugRenderMode.Hide,
				ValueMode = DebugValueMode.Hide,
				InvertY = 1.0f,
				ChannelMask = 0,
				DebugMaterial = DefaultMaterial,
				Scale = new Vector4(1.0f, 1.0f, 0.0f, 0.0f),
			};
		}

		/// <summary>
		/// Same as Default but shown, with values read as 8-bit decimals.
		/// </summary>
		public static DebugTextureParameters DefaultVisible()
		{
			DebugTextureParameters param = DebugTextureParameters.Default();
			param.RenderMode = DebugRenderMode.Default;
			param.ValueMode = DebugValueMode.Bit8_Dec;
			return param;
		}

		#endregion Constructors

		/// <summary>
		/// Uses the given Texture2D as is and drops any render target. The flag keeps
		/// RefreshTexture from destroying a texture that belongs to the caller.
		/// </summary>
		public void SetDebugTexture(Texture2D tex2D)
		{
			this.RenderTexture = null;
			this.DebugTexture = tex2D;
			this.directTexture2DReference = true;
		}

		/// <summary>
		/// Copying from the GPU is costly, so assigning the same render target again does nothing.
		/// </summary>
		public void SetDebugTexture(RenderTexture rtex)
		{
			if (this.RenderTexture == rtex)
			{
				// Nothing changes, we don't need to do anything
				return;
			}
			this.RenderTexture = rtex;
			this.RefreshTexture();
		}

		/// <summary>
		/// Warning: Performance alert
		/// The warning is a bit over dramatized.
		/// 
		/// - We use a Texture2D in ARGB32 for r/w, might be able to use the native texture format. But it's just debug.
		/// - This function should not be called every frame. Let's just store a readable texture at the appropriate moment in the graphic pipeline.
		/// </summary>
		public void RefreshTexture()
		{
			if (this.RenderTexture == null)
			{
				return;
			}

			// A fresh readable texture is needed when none exists, when the current one belongs to
			// the caller, or when the sizes differ, because ReadPixels copies a rectangle of the
			// texture's own size.
			if (this.DebugTexture == null ||
				this.directTexture2DReference ||
				this.DebugTexture.width != this.RenderTexture.width ||
				this.DebugTexture.height != this.RenderTexture.height)
			{
				if (this.DebugTexture != null)
				{
					// Do not destroy the Texture2D if it is referenced outside
					if (!this.directTexture2DReference)
					{
						UnityEngine.Object.DestroyImmediate(this.DebugTexture, true);
					}

					this.DebugTexture = null;
				}

				// ARGB32 with no mipmaps, so one ReadPixels call fills the whole texture.
				this.DebugTexture = new Texture2D(this.RenderTexture.width, this.RenderTexture.height, TextureFormat.ARGB32, false);
				this.directTexture2DReference = false;
			}

			// convert to readable texture
			RenderTexture actRenderTexture = RenderTexture.active;
			// ReadPixels reads from the active render target, so the previous one is put back
			// afterwards and the caller's state is left as it was.
			RenderTexture.active = RenderTexture;
			DebugTexture.ReadPixels(new Rect(0, 0, DebugTexture.width, DebugTexture.height), 0, 0, false);
			DebugTexture.Apply();
			RenderTexture.active = actRenderTexture;
		}
	}
}
