namespace Cyrotor.Unity.Graphics
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// An HxFx effect system: when it loads, it loads the system components on its object and
	/// registers as the IHxFxSystem of its renderer context, where the effects look it up; once a
	/// frame it lets the components prepare the frame with the shared global index and float
	/// values, which it keeps in its global buffers. The compute passes (EvolvePart) bind their parameters and dispatch
	/// to the engine, which runs no GPU work here.
	/// </summary>
	public class HxFxSystemManager : HxFxBehaviour, IHxFxSystem
	{
		public static readonly string GlobalIndexBufferName = "GlobalIndexBuffer";
		public static readonly string GlobalFloatBufferName = "GlobalFloatBuffer";
		public static readonly string AssertBufferName = "AssertBuffer";
		public static readonly int GlobalIndexBufferNameId = EvolvePart.GetStringId(GlobalIndexBufferName);
		public static readonly int GlobalFloatBufferNameId = EvolvePart.GetStringId(GlobalFloatBufferName);
		public static readonly int AssertBufferNameId = EvolvePart.GetStringId(AssertBufferName);

		[SerializeField]
		private string fxSystemName;

		[SerializeField]
		private int globalBufferSize = 64;

		[SerializeField]
		private int rendererContextIndex;

		[NonSerialized]
		private HxFxSystemComponent[] components = new HxFxSystemComponent[0];

		[NonSerialized]
		private HxFxRWBuffer<int> globalIndexBuffer;

		[NonSerialized]
		private HxFxRWBuffer<float> globalFloatBuffer;

		[NonSerialized]
		private HxFxRWBuffer<int> assertBuffer;

		public string FxSystemName
		{
			get
			{
				return string.IsNullOrEmpty(this.fxSystemName) ? this.name : this.fxSystemName;
			}
		}

		public T GetHxFxSystemComponent<T>() where T : HxFxSystemComponent
		{
			return this.GetComponent<T>();
		}

		public IHxFxSystemAssetContentManager GetHxFxSystemAssetContentManager(Type assetType)
		{
			foreach (HxFxSystemComponent component in this.GetComponents<HxFxSystemComponent>())
			{
				IHxFxSystemAssetContentManager contentManager = component as IHxFxSystemAssetContentManager;
				if (contentManager != null && contentManager.GetAssetType() == assetType)
				{
					return contentManager;
				}
			}

			return null;
		}

		public HxFxAbstractRWBuffer GetHxFxRWBuffer(HxFxSystemBufferType bufferType)
		{
			switch (bufferType)
			{
				case HxFxSystemBufferType.GlobalIndex:
					return this.globalIndexBuffer;
				case HxFxSystemBufferType.Float:
					return this.globalFloatBuffer;
				default:
					return this.assertBuffer;
			}
		}

		/// <summary>
		/// The camera of the renderer context, as its pre-render hook handler holds it.
		/// </summary>
		public Camera GetUsedCamera(int rendererContextIndex)
		{
			CameraPreRenderHookHandler hookHandler = Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);
			return hookHandler != null ? hookHandler.WorldCamera : null;
		}

		public void LoadIFN()
		{
			if (this.loaded)
			{
				return;
			}

			this.globalIndexBuffer = new HxFxRWBuffer<int>(GlobalIndexBufferName, this.globalBufferSize, 0, HxFxRwBufferOption.CPUWritable);
			this.globalFloatBuffer = new HxFxRWBuffer<float>(GlobalFloatBufferName, this.globalBufferSize, 0f, HxFxRwBufferOption.CPUWritable);
			this.assertBuffer = new HxFxRWBuffer<int>(AssertBufferName, this.globalBufferSize, 0, HxFxRwBufferOption.CPUReadable | HxFxRwBufferOption.GPUWritable);
			this.globalIndexBuffer.Create(true);
			this.globalFloatBuffer.Create(true);
			this.assertBuffer.Create(true);
			this.components = this.GetComponents<HxFxSystemComponent>();
			for (int index = 0; index < this.components.Length; index++)
			{
				this.components[index].Load(this);
			}

			Services.AddService<IHxFxSystem>(this.rendererContextIndex, this);
			this.loaded = true;
		}

		public void Unload()
		{
			if (!this.loaded)
			{
				return;
			}

			Services.RemoveService<IHxFxSystem>(this.rendererContextIndex, this);
			for (int index = this.components.Length - 1; index >= 0; index--)
			{
				this.components[index].Unload();
			}

			this.components = new HxFxSystemComponent[0];
			this.globalIndexBuffer.Release();
			this.globalFloatBuffer.Release();
			this.assertBuffer.Release();
			this.loaded = false;
		}

		/// <summary>
		/// The particles live in the evolve passes' buffers on the GPU, which the engine stand-in
		/// does not run: there is no particle on this side to kill.
		/// </summary>
		public void KillAllParticle()
		{
			for (int index = 0; index < this.components.Length; index++)
			{
				this.components[index].Restart();
			}
		}

		protected virtual void Update()
		{
			this.LoadIFN();
			int[] globalIndices = this.globalIndexBuffer.WriteContent;
			float[] globalFloats = this.globalFloatBuffer.WriteContent;
			for (int index = 0; index < this.components.Length; index++)
			{
				this.components[index].PreEvolve(this, globalIndices, globalFloats);
			}

			for (int index = 0; index < this.components.Length; index++)
			{
				this.components[index].PostEvolve(this);
			}

			this.globalIndexBuffer.Apply();
			this.globalFloatBuffer.Apply();
		}

		protected virtual void OnDestroy()
		{
			this.Unload();
		}

		/// <summary>
		/// One compute pass of the system: a kernel of a compute shader, with the parameters bound
		/// to it and its dispatch.
		/// </summary>
		[Serializable]
		public class EvolvePart
		{
			public ComputeShader ComputeShader;

			public string KernelName;

			public int BlockWidth = 1;

			public int BlockHeight = 1;

			[NonSerialized]
			private int kernelIndex = -1;

			[Flags]
			public enum SetUniformOptions
			{
				None = 0,
				noOption = None,
				NotFound = 1 << 0,
				gpuReadonly = 1 << 1,
				ReadOnly = gpuReadonly,
				UseMaterial = 1 << 2,
				UseEvolveMaterial = 1 << 3,
				DiscardBuffer = 1 << 4,
				DiscardTexture = 1 << 5,
			}

			/// <summary>
			/// The pass names a compute shader and a kernel.
			/// </summary>
			public bool IsValid
			{
				get
				{
					return this.ComputeShader != null && !string.IsNullOrEmpty(this.KernelName);
				}
			}

			public bool Loaded
			{
				get
				{
					return this.kernelIndex >= 0;
				}
			}

			public static int GetStringId(string name)
			{
				return Shader.PropertyToID(name);
			}

			/// <summary>
			/// Loads the pass if there is one.
			/// </summary>
			public static void LoadIFP(EvolvePart evolvePart, bool verbose)
			{
				if (evolvePart != null)
				{
					evolvePart.Load(verbose);
				}
			}

			public void Load(bool verbose = false)
			{
				this.RefreshKernelIndex(verbose, false);
			}

			/// <summary>
			/// Finds the kernel by its name; false when the pass has no compute shader or kernel.
			/// </summary>
			public bool RefreshKernelIndex(bool verbose, bool force)
			{
				if (this.kernelIndex >= 0 && !force)
				{
					return true;
				}

				this.kernelIndex = (this.ComputeShader != null && !string.IsNullOrEmpty(this.KernelName)) ? this.ComputeShader.FindKernel(this.KernelName) : -1;
				if (this.kernelIndex < 0 && verbose)
				{
					Diagnostics.LogWarning("The evolve part has no kernel '{0}'.", this.KernelName);
				}

				return this.kernelIndex >= 0;
			}

			public void SetFrontBuffer(int nameId, string name, HxFxAbstractRWBuffer buffer, SetUniformOptions options = SetUniformOptions.None)
			{
				if (this.Loaded && buffer != null)
				{
					this.ComputeShader.SetBuffer(this.kernelIndex, nameId, buffer.FrontCBForInternalEvolvePart);
				}
			}

			public void SetBackBuffer(int nameId, string name, HxFxAbstractRWBuffer buffer, SetUniformOptions options = SetUniformOptions.None)
			{
				if (this.Loaded && buffer != null)
				{
					this.ComputeShader.SetBuffer(this.kernelIndex, nameId, buffer.BackCBForInternalEvolvePart);
				}
			}

			public void SetFrontTexture(int nameId, string name, HxFxAbstractRWBuffer2D buffer, SetUniformOptions options = SetUniformOptions.None)
			{
				if (this.Loaded && buffer != null)
				{
					this.ComputeShader.SetTexture(this.kernelIndex, nameId, buffer.FrontTextureForInternalEvolvePart);
				}
			}

			public void SetVector(int nameId, string name, Vector4 value, SetUniformOptions options = SetUniformOptions.None)
			{
				if (this.ComputeShader != null)
				{
					this.ComputeShader.SetVector(nameId, value);
				}
			}

			public void SetFloat(int nameId, string name, float value, SetUniformOptions options = SetUniformOptions.None)
			{
				if (this.ComputeShader != null)
				{
					this.ComputeShader.SetFloat(nameId, value);
				}
			}

			public void SetInt(int nameId, string name, int value, SetUniformOptions options = SetUniformOptions.None)
			{
				if (this.ComputeShader != null)
				{
					this.ComputeShader.SetInt(nameId, value);
				}
			}

			public void Dispatch(int threadGroupsX, int threadGroupsY, int threadGroupsZ)
			{
				if (this.Loaded)
				{
					this.ComputeShader.Dispatch(this.kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ);
				}
			}
		}
	}
}
