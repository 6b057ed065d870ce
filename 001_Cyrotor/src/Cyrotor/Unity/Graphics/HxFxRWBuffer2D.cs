namespace Cyrotor.Unity.Graphics
{
	using UnityEngine;

	/// <summary>
	/// A typed HxFx 2D buffer. With ExternalContent it wraps a texture that it does not own and
	/// that ChangeExternalContent may replace; the front and the back texture are then that one.
	/// </summary>
	public class HxFxRWBuffer2D<T> : HxFxAbstractRWBuffer2D where T : struct
	{
		public HxFxRWBuffer2D(string name, Texture externalContent, HxFxRwBuffer2DOption options)
			: base(name, externalContent != null ? externalContent.width : 0, externalContent != null ? externalContent.height : 0, typeof(T), options | HxFxRwBuffer2DOption.ExternalContent)
		{
			this.ChangeExternalContent(externalContent);
		}

		public void ChangeExternalContent(Texture externalContent)
		{
			this.frontTexture = externalContent;
			this.backTexture = externalContent;
			if (externalContent != null)
			{
				this.InternalResize(externalContent.width, externalContent.height);
			}
		}

		public override void Create(bool apply)
		{
		}

		public override void Switch()
		{
			Texture front = this.frontTexture;
			this.frontTexture = this.backTexture;
			this.backTexture = front;
		}

		/// <summary>
		/// An external texture holds its own content: there is nothing to upload.
		/// </summary>
		public override void SynchroniseBufferCPPToRenderBuffer(HxFxAbstractRWBuffer copyPartBuffer, int copyPartOffset, int copyPartCount)
		{
		}

		/// <summary>
		/// The buffer forgets the texture; the texture is its owner's to destroy.
		/// </summary>
		public override void Release()
		{
			this.frontTexture = null;
			this.backTexture = null;
		}
	}
}
