/*
 * Base for a 2D GPU resource that holds front and back textures, render textures, a Texture2D and
 * native front and back pointers, and leaves their creation, swapping, upload and release to
 * subclasses. The constructor records the element size and the dimensions, and computes TexelInfo
 * through InternalResize. Reading either native pointer marks the buffer dirty when it is
 * GPUWritable, and FrontTexture or ForceGPUUpload then push that content through
 * SynchroniseBufferCPPToRenderBuffer. Static and instance helpers bind front render textures as
 * Unity render targets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;
using UnityEngine.Rendering;

namespace Cyrotor.Unity.Graphics
{
	public abstract class HxFxAbstractRWBuffer2D
	{
		protected bool temporaryDirtyFlag; 

		protected Texture frontTexture;
		protected Texture backTexture;

		protected RenderTexture frontRT;
		protected RenderTexture backRT;

		protected Texture2D frontTex2D;

		protected IntPtr frontBufferCPP = IntPtr.Zero;
		protected IntPtr backBufferCPP = IntPtr.Zero;
		protected IntPtr frontTextureNativePtr = IntPtr.Zero;

		protected bool hasAskedForAnUpload;

		private string name;
		private HxFxRwBuffer2DOption options;

		/// <summary>
		/// Shared by all instances and reallocated only when the number of buffers changes.
		/// </summary>
		private static RenderBuffer[] renderBufferArrayCache;

		private int width;
		private int height;
		private int stride;
		private Vector4 texelInfo;

		#region ctors

		public HxFxAbstractRWBuffer2D(string name, int width, int height, Type typeOfT, HxFxRwBuffer2DOption options)
		{
			this.name = name;
			// Adds SupportHxFxPlugin when the plugin is supported by default.
			this.options = options | (HxFxPlugin.DefaultSupportHxFxPlugin ? HxFxRwBuffer2DOption.SupportHxFxPlugin : 0);

			this.stride = Marshal.SizeOf(typeOfT);
			this.InternalResize(width, height);
		}

		#endregion

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public HxFxRwBuffer2DOption Options
		{
			get
			{
				return this.options;
			}
		}

		public int Width
		{
			get
			{
				return this.width;
			}
		}
		public int Height
		{
			get
			{
				return this.height;
			}
		}

		public Vector4 TexelInfo
		{
			get
			{
				return this.texelInfo;
			}
		}
		public int Stride
		{
			get
			{
				return this.stride;
			}
		}

		public Texture FrontTextureForDebugPurpose
		{
			get
			{
				return this.frontTexture;
			}
		}

		public Texture BackTextureForDebugPurpose
		{
			get
			{
				return this.backTexture;
			}
		}

		public RenderTexture FrontRenderTextureForDebugPurpose
		{
			get
			{
				return this.frontRT;
			}
		}

		public RenderTexture BackRenderTextureForDebugPurpose
		{
			get
			{
				return this.backRT;
			}
		}

		public IntPtr FrontBufferCPPForInternalEvolvePart
		{
			get
			{
				// Assigns rather than ORs, so the flag becomes exactly whether the buffer is
				// GPUWritable.
				this.temporaryDirtyFlag = ((this.Options & HxFxRwBuffer2DOption.GPUWritable) != 0x00);

				return frontBufferCPP;
			}
		}
		public IntPtr BackBufferCPPForInternalEvolvePart
		{
			get
			{
				this.temporaryDirtyFlag = ((this.Options & HxFxRwBuffer2DOption.GPUWritable) != 0x00);

				return backBufferCPP;
			}
		}

		public Texture FrontTextureForInternalEvolvePart
		{
			get
			{
				return frontTexture;
			}
		}
		public Texture BackTextureForInternalEvolvePart
		{
			get
			{
				return backTexture;
			}
		}

		public Texture FrontTexture
		{
			get
			{
				// The flag is cleared before the upload, which is made without a copy part.
				if (this.temporaryDirtyFlag)
				{
					this.temporaryDirtyFlag = false;
					this.SynchroniseBufferCPPToRenderBuffer(null, 0, 0);
				}
				return this.frontTexture;
			}
		}

		#region for fun: render targets and input

		public static void SetUnityRenderTargetToFrontRenderTarget(List<HxFxAbstractRWBuffer2D> buffers)
		{
			// Reuses the cached array when the list size is unchanged, so the same frame's calls
			// allocate nothing.
			if ((renderBufferArrayCache == null) || (renderBufferArrayCache.Length != buffers.Count))
			{
				renderBufferArrayCache = new RenderBuffer[buffers.Count];
			}

			for (int i = 0; i < buffers.Count; i++)
			{
				ref RenderBuffer targetCache = ref renderBufferArrayCache[i];
				targetCache = buffers[i].frontRT.colorBuffer;
			}

			if (buffers.Count > 0)
			{
				// Binds every front colour buffer, with depth taken from the first buffer; an
				// empty list clears random write targets instead.
				UnityEngine.Graphics.SetRenderTarget(renderBufferArrayCache, buffers[0].frontRT.depthBuffer);
			}
			else
			{
				UnityEngine.Graphics.ClearRandomWriteTargets();
			}
		}

		public void SetUnityRenderTargetToFrontRenderTarget()
		{
			// Does nothing when plugin support is set.
			if ((this.options & HxFxRwBuffer2DOption.SupportHxFxPlugin) != 0x00)
			{
				return;
			}

			UnityEngine.Graphics.SetRenderTarget(this.frontRT.colorBuffer, this.frontRT.depthBuffer);
		}

		public void ForceGPUUpload(HxFxAbstractRWBuffer copyPartBuffer, int copyPartOffset, int copyPartCount)
		{
			// Uploads only pending writes, and only with plugin support, passing along the copy
			// part range.
			if (temporaryDirtyFlag && (this.options & HxFxRwBuffer2DOption.SupportHxFxPlugin) != 0x00)
			{
				temporaryDirtyFlag = false;
				this.SynchroniseBufferCPPToRenderBuffer(copyPartBuffer, copyPartOffset, copyPartCount);
			}
		}

		#endregion

		public abstract void Create(bool apply);
		public abstract void Switch();
		public abstract void SynchroniseBufferCPPToRenderBuffer(HxFxAbstractRWBuffer copyPartBuffer, int copyPartOffset, int copyPartCount);
		public abstract void Release();

		protected void InternalResize(int width, int height)
		{
			this.width = width;
			this.height = height;
			int shiftForX = 0;
			int shiftForY = 0;
			// Because i counts down, the last match is the smallest power of two at least the
			// size. A width of 100 gives 7 (128), while a width of 1 or 0 gives 0.
			for (int i = 30; i >= 0; i--)
			{
				if ((1 << i) >= this.width)
				{
					shiftForX = i;
				}

				if ((1 << i) >= this.height)
				{
					shiftForY = i;
				}
			}
			// The first two components hold the shift exponents, at construction and after a resize.
			this.texelInfo = new Vector4(shiftForX, shiftForY, width, height);
		}
	}
}
