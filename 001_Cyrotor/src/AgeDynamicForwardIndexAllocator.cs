using System;

/// <summary>
/// Allocate sequentially indices from 0 (zero) to Capacity in a "buffer-like" pattern.
/// This data structure is not designed to support free by random access indices.
/// </summary>
public struct AgeDynamicForwardIndexAllocator : IAgeForwardIndexAllocator
{
    /// <summary>
    /// Passed by ref so the handler sees the allocator that just grew, not a copy.
    /// </summary>
    public delegate void ExpansionCallback(ref AgeDynamicForwardIndexAllocator allocator, int previousCapacity, int newCapacity);

    public ExpansionCallback OnCapacityChanged;
    int firstValidIndex;
    int nextIndex;
    int capacity;

    public AgeDynamicForwardIndexAllocator(int capacity, int firstValidIdx = 0)
    {
        this.OnCapacityChanged = null;
        this.firstValidIndex = firstValidIdx;
        // Count returns nextIndex, so it includes the skipped indices below firstValidIdx.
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
        // Grows rather than fails: capacity doubles (0 → 2, 5 → 10), so ReserveIndex never returns
        // -1.
        if (nextIndex >= capacity)
            Expand();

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
        // Always true since ReserveIndex grows first; callers cannot use it to cap usage.
        return true;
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
        // Starts at 0, not FirstValidIndex, so skipped leading indices read as allocated.
        return (index >= 0) && (index < nextIndex);
    }

    /// <summary>
    /// Clears all allocated indices releasing buffer space.
    /// </summary>
    public void Clear()
    {
        // Rewinds to FirstValidIndex; indices are only reclaimed all at once.
        nextIndex = FirstValidIndex;
    }

    /// <summary>
    /// Expand this allocator with a twice the current size.
    /// </summary>
    void Expand()
    {
        var previousSize = capacity;

        // Only the number grows; any backing data array must be grown by the OnCapacityChanged
        // handler.
        capacity = Math.Max(1, previousSize) * 2;

        // notify
        if (OnCapacityChanged != null)
        {
            // ref this hands over the struct itself, so the handler sees the new capacity.
            OnCapacityChanged(ref this, previousSize, capacity);
        }
    }
}
