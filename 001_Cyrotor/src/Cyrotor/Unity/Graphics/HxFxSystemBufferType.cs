namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// The buffers that an HxFx system shares with its components: the global index and float
	/// values and the assert buffer. Index names the global index buffer too.
	/// </summary>
	public enum HxFxSystemBufferType
	{
		GlobalIndex,
		Index = GlobalIndex,
		Float,
		Assert,
	}
}
