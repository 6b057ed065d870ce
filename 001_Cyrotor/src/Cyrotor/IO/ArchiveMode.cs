namespace Cyrotor.IO
{
	/// <summary>
	/// Create writes a new archive (an existing file is replaced); ReadOnly reads its entries.
	/// </summary>
	public enum ArchiveMode
	{
		Create,
		ReadOnly,
	}
}
