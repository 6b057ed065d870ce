namespace Cyrotor.Unity.Graphics
{
	using UnityEngine;

	/// <summary>
	/// A typed HxFx buffer. Its content lives in managed memory: WriteContent and SetData mark it
	/// dirty, and Apply or the next render-facing access uploads it to the engine's compute buffer;
	/// ReadData reads the compute buffer back into it. A double buffer keeps a back compute buffer
	/// that Switch swaps with the front one.
	/// </summary>
	public class HxFxRWBuffer<T> : HxFxAbstractRWBuffer where T : struct
	{
		public HxFxRWBuffer(string name, int size, T defaultValue, HxFxRwBufferOption options, int textureWidth = 64)
			: base(name, size, typeof(T), options, textureWidth)
		{
			this.content = new T[size];
			for (int index = 0; index < size; index++)
			{
				this.content[index] = defaultValue;
			}
		}

		private readonly T[] content;

		/// <summary>
		/// The content, to be written: the buffer is uploaded at the next Apply or render access.
		/// </summary>
		public T[] WriteContent
		{
			get
			{
				this.temporaryDirtyFlag = true;
				return this.content;
			}
		}

		public T[] ReadContent
		{
			get
			{
				return this.content;
			}
		}

		public T[] ReadContentForDrawIndirect
		{
			get
			{
				return this.content;
			}
		}

		public void Apply()
		{
			this.SynchroniseBufferCPPToRenderBuffer();
			this.temporaryDirtyFlag = false;
		}

		/// <summary>
		/// Uploads the content to the back compute buffer of a double buffer as well.
		/// </summary>
		public void ApplyToBack()
		{
			if (this.backCB != null)
			{
				this.backCB.SetData(this.content);
			}
		}

		public void ReadData()
		{
			if (this.frontCB != null)
			{
				this.frontCB.GetData(this.content);
			}
		}

		/// <summary>
		/// Creates the engine-side storage; with apply, the content is uploaded at once.
		/// </summary>
		public void Create(bool apply = false)
		{
			this.Release();
			if ((this.options & HxFxRwBufferOption.UseIntTextureToHoldContent) != 0)
			{
				this.frontCBTexture = new Texture2D(this.frontCBTextureWidth, this.frontCBTextureHeight);
			}

			this.frontCB = new ComputeBuffer(this.size, this.strideOfT);
			if ((this.options & HxFxRwBufferOption.DoubleBuffer) != 0)
			{
				this.backCB = new ComputeBuffer(this.size, this.strideOfT);
			}

			this.temporaryDirtyFlag = true;
			if (apply)
			{
				this.SynchroniseBufferCPPToRenderBuffer();
				this.temporaryDirtyFlag = false;
			}
		}

		public void SetData(T[] data)
		{
			System.Array.Copy(data, this.content, System.Math.Min(data.Length, this.content.Length));
			this.temporaryDirtyFlag = true;
		}

		public void Switch()
		{
			ComputeBuffer front = this.frontCB;
			this.frontCB = this.backCB;
			this.backCB = front;
		}

		public void Release()
		{
			if (this.frontCB != null)
			{
				this.frontCB.Release();
				this.frontCB = null;
			}

			if (this.backCB != null)
			{
				this.backCB.Release();
				this.backCB = null;
			}

			this.frontCBTexture = null;
		}

		public override void SynchroniseBufferCPPToRenderBuffer()
		{
			if (this.frontCB != null)
			{
				this.frontCB.SetData(this.content);
			}
		}
	}
}
