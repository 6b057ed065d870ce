namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// How an HxFx buffer is created, read, written and bound. The names the callers use for the
	/// same option share its value.
	/// </summary>
	[Flags]
	public enum HxFxRwBufferOption
	{
		None = 0,
		Default = None,
		CPUWritable = 1 << 0,
		CPUReadable = 1 << 1,
		GPUWritable = 1 << 2,
		MakeRwBuffer = GPUWritable,
		DoubleBuffer = 1 << 3,
		USE_SWITCH = DoubleBuffer,
		MaterialParameters = 1 << 4,
		MaterialPropertyBlock = MaterialParameters,
		UseIntTextureToHoldContent = 1 << 5,
		SupportHxFxPlugin = 1 << 6,
		BufferResizable = 1 << 7,
		PersistentButRarlyUpToDate = 1 << 8,
		Dynamic = 1 << 9,
		HXFX_RW_BUFFER_OPTION_WRITE_FREQUENTLY = Dynamic,
		DiscardContent = 1 << 10,
		DiscardBack = 1 << 11,
		DiscardTemporary = 1 << 12,
		CreateAsRenderTexture = 1 << 13,
		DisableAutoMipMap = 1 << 14,
		FloatingPointComponents = 1 << 15,
		ForceOneRenderTextureInRWBuffer = 1 << 16,
		RenderTextureForceFilterModePoint = 1 << 17,
		Counter = 1 << 18,
		AllocateCounterBuffer = Counter,
		SupportsIndirectArguments = 1 << 19,
		Structured = 1 << 20,
		UseStructuredBuffer = Structured,
		NoCreate = 1 << 21,
		Storage = 1 << 22,
		Keep = 1 << 23,
		KEEP_A_COPY_OF_DATA = Keep,
		DEBUG_NAME = 1 << 24,
		WriteContentWillNeverBeenModified = 1 << 25,
	}
}
