/// <summary>
/// Extends forward allocation with releasing an index and reading content at one.
/// </summary>
public interface IAgeRandomIndexAllocator : IAgeForwardIndexAllocator
{
	int GetContent(int atIndex);

	void ReleaseIndex(int index);
}
