namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// How an HxFx 2D buffer is created and bound; ExternalContent wraps a texture that the buffer
	/// does not own.
	/// </summary>
	[Flags]
	public enum HxFxRwBuffer2DOption
	{
		None = 0,
		GPUWritable = 1 << 0,
		MaterialParameters = 1 << 1,
		ExternalContent = 1 << 2,
		SupportHxFxPlugin = 1 << 3,
	}
}
