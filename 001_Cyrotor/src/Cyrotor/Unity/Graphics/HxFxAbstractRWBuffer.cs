/*
 * Base for a GPU buffer of fixed-size elements that pairs front and back ComputeBuffers with
 * native front and back pointers, and can expose its front content as a texture instead. The
 * constructor measures the element size, sizes that texture when UseIntTextureToHoldContent is
 * set, and adjusts the options depending on HxFxPlugin support. Writers take the native front
 * pointer through FrontBufferCPPForInternalEvolvePart, which marks the buffer dirty unless the
 * request is read-only. The syncing getters then call the subclass's
 * SynchroniseBufferCPPToRenderBuffer before handing out the front buffer or texture. The binding
 * helpers attach whichever form the options select to global shader state, a material or a
 * material property block.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;
using UnityEngine.Rendering;

namespace Cyrotor.Unity.Graphics
{
	public abstract class HxFxAbstractRWBuffer
	{
		protected string name;
		protected HxFxRwBufferOption options;
		protected int size;

		/// <summary>
		/// Unmanaged byte size of one element, from Marshal.SizeOf of the element type.
		/// </summary>
		protected int strideOfT;

		/// <summary>
		/// Set when the native front pointer was handed out for writing; the syncing getters upload
		/// and clear it.
		/// </summary>
		protected bool temporaryDirtyFlag;
		/// <summary>
		/// Records whether SetGlobalShaderState bound this buffer, so that a reset only clears a
		/// binding this buffer made.
		/// </summary>
		protected bool boundToGlobalState;

		protected ComputeBuffer frontCB;
		protected ComputeBuffer backCB;
		/// <summary>
		/// Both stay 0 unless UseIntTextureToHoldContent is set.
		/// </summary>
		protected int frontCBTextureWidth;
		protected int frontCBTextureHeight;
		protected Texture frontCBTexture;

		protected IntPtr frontBufferCPP = IntPtr.Zero;
		protected IntPtr backBufferCPP = IntPtr.Zero;

		protected IntPtr frontCBTextureNativePtr = IntPtr.Zero;

		public HxFxAbstractRWBuffer(string name, int size, Type typeOfT, HxFxRwBufferOption options, int textureWidth = 64)
		{
			this.name = name;
			this.size = size;

            this.strideOfT = Marshal.SizeOf(typeOfT);

			bool supportHxFxPlugin = HxFxPlugin.DefaultSupportHxFxPlugin;

			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				this.frontCBTextureWidth = textureWidth;

				// Total bytes the texture must hold.
				int maxSize = this.Stride * size;

				this.frontCBTextureHeight = 4;
				// Doubles the height from 4, counting four bytes per texel. For example, with
				// stride 16, size 1000 and width 64 (16000 bytes), the height goes 4, 8, 16, 32,
				// 64 and stops at 64, which holds 16384 bytes.
				while ((this.frontCBTextureHeight * this.frontCBTextureWidth * 4) < maxSize)
				{
					this.frontCBTextureHeight = this.frontCBTextureHeight << 1;
				}
			}
			else
			{
				this.frontCBTextureWidth = 0;
				this.frontCBTextureHeight = 0;
			}

			// With the plugin the SupportHxFxPlugin flag is added. Without it, the resizable and
			// persistent options are removed.
			if (supportHxFxPlugin)
			{
				this.options = options | HxFxRwBufferOption.SupportHxFxPlugin;
			}
			else
			{
				this.options = options & ~HxFxRwBufferOption.BufferResizable;
				this.options = this.options & ~HxFxRwBufferOption.PersistentButRarlyUpToDate;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}
		public HxFxRwBufferOption Options
		{
			get
			{
				return this.options;
			}
		}

		/// <summary>
		/// Returns the buffer without uploading pending CPU writes.
		/// </summary>
		public ComputeBuffer FrontCBForDispatchIndirect
		{
			get
			{
				return this.frontCB;
			}
		}
		/// <summary>
		/// Client needs a compute buffer to things on?
		/// </summary>
		public ComputeBuffer FrontCBForDrawIndirect
		{
			get
			{
				// Uploads pending CPU writes before the buffer is drawn from.
				if (this.temporaryDirtyFlag)
				{
					this.SynchroniseBufferCPPToRenderBuffer();
					this.temporaryDirtyFlag = false;
				}
				return this.frontCB;
			}
		}
		/// <summary>
		/// Client needs access to the CPP buffer to populate 'indirect arguments'? (to remove since it is redundant with the 'FrontCBForDispatchIndirect' getter?)
		/// </summary>
		public IntPtr FrontBufferCPPForDispatchIndirect
		{
			get
			{
				return this.frontBufferCPP;
			}
		}

		/// <summary>
		/// Client needs a compute buffer to create constant evolver (used only by FrontFxPart object?)
		/// </summary>
		public ComputeBuffer FrontCBForInternalEvolvePart
		{
			get
			{
				return this.frontCB;
			}
		}

		/// <summary>
		/// Client needs a compute buffer to create constant evolver (used only by FrontFxPart object?)
		/// </summary>
		public ComputeBuffer BackCBForInternalEvolvePart
		{
			get
			{
				return this.backCB;
			}
		}

		public int Size
		{
			get
			{
				return this.size;
			}
		}
        public int Stride
        {
            get
            {
                return this.strideOfT;
            }
        }

		/// <summary>
		/// Syncing accessor used by the binding helpers.
		/// </summary>
		protected ComputeBuffer FrontCB
		{
			get
			{
				if (this.temporaryDirtyFlag)
				{
					this.SynchroniseBufferCPPToRenderBuffer();
					this.temporaryDirtyFlag = false;
				}
				return this.frontCB;
			}
		}
		protected Texture FrontCBTexture
		{
			get
			{
				if (this.temporaryDirtyFlag)
				{
					this.SynchroniseBufferCPPToRenderBuffer();
					this.temporaryDirtyFlag = false;
				}
				return this.frontCBTexture;
			}
		}

		/// <summary>
		/// Returns the buffer without syncing.
		/// </summary>
		protected ComputeBuffer FrontCBForDebugPurpose
		{
			get
			{
				return this.frontCB;
			}
		}

		#region global/material/material property block state update helpers

		// 1
		public void SetGlobalShaderState(string propertyName)
		{
			// Goes through the syncing getters, so pending CPU writes are uploaded before binding.
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				HxGlobalShaderState.SetGlobalTexture(propertyName, this.FrontCBTexture);
			}
			else
			{
				HxGlobalShaderState.SetGlobalBuffer(propertyName, this.FrontCB);
			}
			this.boundToGlobalState = true;
		}
		// 2
		public void ResetGlobalShaderState(string propertyName)
		{
			// Clears the binding only if this buffer made it; the flag ends false either way.
			if (boundToGlobalState)
			{
				if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
				{
					HxGlobalShaderState.ResetGlobalTexture(propertyName);
				}
				else
				{
					HxGlobalShaderState.ResetGlobalBuffer(propertyName);
				}
			}
			this.boundToGlobalState = false;
		}
		
		// 3
		public void SetGlobalShaderState(int propertyId)
		{
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				HxGlobalShaderState.SetGlobalTexture(propertyId, this.FrontCBTexture);
			}
			else
			{
				HxGlobalShaderState.SetGlobalBuffer(propertyId, this.FrontCB);
			}
			this.boundToGlobalState = true;
		}
		// 3
		public void ResetGlobalShaderState(int propertyId)
		{
			if (boundToGlobalState)
			{
				if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
				{
					HxGlobalShaderState.ResetGlobalTexture(propertyId);
				}
				else
				{
					HxGlobalShaderState.ResetGlobalBuffer(propertyId);
				}
			}
			this.boundToGlobalState = false;
		}

		// 4
		public void AddToMaterial(string propertyName, Material material)
		{
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				material.SetTexture(propertyName, this.FrontCBTexture);
			}
			else
			{
				material.SetBuffer(propertyName, this.FrontCB);
			}
		}
		// 5
		public void AddToMaterialPropertyBlock(string propertyName, MaterialPropertyBlock materialPropertyBlock)
		{
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				materialPropertyBlock.SetTexture(propertyName, this.FrontCBTexture);
			}
			else
			{
				materialPropertyBlock.SetBuffer(propertyName, this.FrontCB);
			}
		}
		// 4+5
		public void AddToMaterialForDebugPurpose(string propertyName, Material material, MaterialPropertyBlock materialPropertyBlock)
		{
			// A non-null property block takes priority over the material. The texture path syncs
			// first, while the buffer path uses the non-syncing debug getter.
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				if (materialPropertyBlock != null)
				{
                    materialPropertyBlock.SetTexture(propertyName, this.FrontCBTexture);
				}
				else
				{
					material.SetTexture(propertyName, this.FrontCBTexture);
				}
			}
			else
			{
				if (materialPropertyBlock != null)
				{
					materialPropertyBlock.SetBuffer(propertyName, this.FrontCBForDebugPurpose);
				}
				else
				{
					material.SetBuffer(propertyName, this.FrontCBForDebugPurpose);
				}
			}
		}

		// 6
		public void AddToMaterial(int propertyId, Material material)
		{
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				material.SetTexture(propertyId, this.FrontCBTexture);
			}
			else
			{
				material.SetBuffer(propertyId, this.FrontCB);
			}
		}
		// 7
		public void AddToMaterialPropertyBlock(int propertyId, MaterialPropertyBlock materialPropertyBlock)
		{
			if ((options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				materialPropertyBlock.SetTexture(propertyId, this.FrontCBTexture);
			}
			else
			{
				materialPropertyBlock.SetBuffer(propertyId, this.FrontCB);
			}
		}

		#endregion

        public IntPtr FrontBufferCPPForInternalEvolvePart(bool bufferReadonly)
		{
			// |= means a read-only request never clears a pending write. For example, a write
			// followed by a read still leaves the buffer dirty.
			this.temporaryDirtyFlag |= !bufferReadonly;

			return this.frontBufferCPP;
		}
		/// <summary>
		/// Unlike the front accessor, this leaves the dirty flag unchanged.
		/// </summary>
		public IntPtr BackBufferCPPForInternalEvolvePart(bool bufferReadonly)
		{
			return this.backBufferCPP;
		}

		/// <summary>
		/// Implemented by subclasses to push native front content to the GPU-side resource.
		/// </summary>
		public abstract void SynchroniseBufferCPPToRenderBuffer();
	}
}
