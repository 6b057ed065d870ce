namespace Cyrotor.IO
{
	/// <summary>
	/// How an archive entry is stored: as is, or deflated.
	/// </summary>
	public enum CompressionMethod
	{
		Store,
		Deflate,
	}
}
