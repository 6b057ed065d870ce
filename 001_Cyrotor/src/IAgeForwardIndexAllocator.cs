/// <summary>
/// Reserves integer indices, reports count and capacity, checks allocation, and clears.
/// </summary>
public interface IAgeForwardIndexAllocator
{
	int Count { get; }

	int Capacity { get; }

	int ReserveIndex();

	bool CanReserve();

	bool IsIndexAllocated(int index);

	void Clear();
}
