using System;

/// <summary>
/// Fixed-capacity sequential allocator: once capacity is reached, ReserveIndex returns -1 until
/// Clear.
/// </summary>
public struct AgeForwardIndexAllocator : IAgeForwardIndexAllocator
{
    int firstValidIndex;
    int nextIndex;
    int capacity;

    public AgeForwardIndexAllocator(int capacity, int firstValidIdx = 0)
    {
        this.firstValidIndex = firstValidIdx;
        // Count returns nextIndex, so it includes the skipped leading indices.
        this.nextIndex = firstValidIndex;
        this.capacity = capacity;
    }

    /// <summary>
    /// Gets the currently allocated indices count.
    /// </summary>
    /// <value>The indices count.</value>
    public int Count { get { return nextIndex; } }

    /// <summary>
    /// Gets the current indices Buffer total size.
    /// </summary>
    /// <value>The capacity.</value>
    public int Capacity { get { return capacity; } }

    public int FirstValidIndex { get { return firstValidIndex; } }

    /// <summary>
    /// Reserves an index to be allocated.
    /// </summary>
    /// <returns>The index.</returns>
    public int ReserveIndex()
    {
        int ret;
        if (CanReserve())
        {
            ret = nextIndex++;
        }
        else
        {
            ret = -1;
        }
        return ret;
    }

    /// <summary>
    /// Determines whether a free index is available for allocation.
    /// </summary>
    /// <returns>True is a free index is available for allocation; otherwise, false.</returns>
    public bool CanReserve()
    {
        // Never grows; capacity is fixed at construction.
        return nextIndex < capacity;
    }

    /// <summary>
    /// Determines whether the specified index is valid.
    /// </summary>
    /// <returns>True if the specified index is valid; otherwise, false.</returns>
    /// <param name="idx">Index.</param>
    public bool IsIndexValid(int idx)
    {
        return (idx >= FirstValidIndex) && (idx < Count);
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        // Checks from 0, so indices below FirstValidIndex also read as allocated.
        return (index >= 0) && (index < nextIndex);
    }

    /// <summary>
    /// Clears all allocated indices releasing buffer space.
    /// </summary>
    public void Clear()
    {
        // Bulk reset only; single indices cannot be freed.
        nextIndex = FirstValidIndex;
    }
}
