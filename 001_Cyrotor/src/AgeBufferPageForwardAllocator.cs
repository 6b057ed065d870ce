using System;

/// <summary>
/// Allocate indices sequentially into a page of a buffer. This "forward" index allocator
/// does not offer the ability to release indices, once allocated, indices can't be freed.
/// See <see cref="AgeBufferPage"/> for explanation about buffer page.
/// </summary>
public struct AgeBufferPageForwardAllocator : IAgeForwardIndexAllocator
{
    /// <summary>
    /// Gets the offset of the page this allocator manages.
    /// </summary>
    /// <value>The begining index.</value>
    public readonly int Offset;

    /// <summary>
    /// Gets the size of the page this allocator manages.
    /// </summary>
    /// <value>The actual page size for the indices being managed.</value>
    public readonly int Size;

    /// <summary>
    /// Gets the last valid index for this page.
    /// </summary>
    public readonly int End;

    /// <summary>
    /// Global index, from Offset up to End; Count is its distance from Offset.
    /// </summary>
    int nextIndex;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgeBufferPageForwardAllocator"/> struct.
    /// </summary>
    /// <param name="offset">Page begin index.</param>
    /// <param name="size">Page size.</param>
    public AgeBufferPageForwardAllocator(int offset, int size)
    {
        Offset = offset;
        Size = size;
        End = Offset + Size;
        nextIndex = Offset;
    }

    /// <summary>
    /// Gets the currently allocated indices count.
    /// </summary>
    /// <value>The indices count.</value>
    public int Count { get { return nextIndex - Offset; } }

    /// <summary>
    /// Retrieves the next valid index to reserve.
    /// </summary>
    /// <value>The next free global index.</value>
    public int NextFreeGlobalIndex { get { return nextIndex; } }

    /// <summary>
    /// Gets the page capacity.
    /// </summary>
    /// <value>The capacity</value>
    public int Capacity { get { return Size; } }

    /// <summary>
    /// Determines whether this instance is a valid page/Allocate
    /// </summary>
    /// <value><c>true</c> if this instance is page valid; otherwise, <c>false</c>.</value>
    public bool IsPageValid
    {
        get
        {
            return Offset >= 0 && Size >= 0;
        }
    }

    public static implicit operator AgeBufferPageForwardAllocator(AgeBufferPage page)
    {
        // Conversion drops allocation progress: the new allocator starts empty at the page offset.
        return new AgeBufferPageForwardAllocator(page.Offset, page.Size);
    }

    public static implicit operator AgeBufferPage(AgeBufferPageForwardAllocator allocator)
    {
        // Only the page bounds survive; the allocated count is lost.
        return new AgeBufferPage(allocator.Offset, allocator.Size);
    }

    /// <summary>
    /// Reserves the index.
    /// </summary>
    /// <returns>The allocated index</returns>
    public int ReserveIndex()
    {
        int ret;
        if (CanReserve())
        {
            // Indices are global buffer positions, not page-relative; page (10, 2) hands out 10,
            // 11, then -1.
            ret = nextIndex++;
        } else {
            // -1 signals the page is full; callers must check for it before indexing.
            ret = -1;
        }

        return ret;
    }

    /// <summary>
    /// Determines whether a free index is available for allocation.
    /// </summary>
    /// <returns> True is a free index is available for allocation; otherwise, false.</returns>
    public bool CanReserve()
    {
        return nextIndex < Offset + Size;
    }

    /// <summary>
    /// Determines whether this allocator's page contains the specified index.
    /// </summary>
    /// <returns>
    /// True if the specified index is whithin the allocator's page; otherwise, false.
    /// </returns>
    /// <param name="idx">Index.</param>
    public bool IsIndexValid(int idx)
    {
        // Checks only page bounds; use IsIndexAllocated to know whether the index was handed out.
        return (idx >= Offset) && (idx < Offset + Size);
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        return (index >= Offset) && (index < nextIndex);
    }

    /// <summary>
    /// Clears the allocator page space.
    /// </summary>
    public void Clear()
    {
        // Nothing is freed one by one; rewinding reuses the whole page from Offset.
        nextIndex = Offset;
    }
}
