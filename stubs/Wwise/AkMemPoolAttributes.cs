namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// AkAllocMask (3) covers the allocator values 0 to 2. AkFixedSizeBlocksMode and
	/// AkBlockMgmtMask share bit 8.
	/// </summary>
	public enum AkMemPoolAttributes : int
	{
		AkNoAlloc = 0,
		AkMalloc = 1,
		AkVirtualAlloc = 2,
		AkAllocMask = 3,
		AkFixedSizeBlocksMode = 8,
		AkBlockMgmtMask = 8,
	}
}
