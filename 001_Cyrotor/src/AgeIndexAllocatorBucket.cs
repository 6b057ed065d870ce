using System;

/// <summary>
/// Free list over one page of a shared index array; links are global indices, so pages can share
/// one buffer without clashing.
/// </summary>
public struct AgeIndexAllocatorBucket : IAgeRandomIndexAllocator, IAgeForwardIndexAllocator
{
    public const int OutOfBoundIndex = AgeIndexAllocator.OutOfBoundIndex;

    public const int AllocatedIndex = AgeIndexAllocator.AllocatedIndex;

    int count;
    int nextFreeIndex;
    int[] indices;

    AgeBufferPage indexBufferPage;

    public AgeIndexAllocatorBucket(int[] indexBuffer, int startIndex, int size)
    {
        count = 0;
        // The array is shared, not copied; Clear writes only this page's slots.
        this.indices = indexBuffer;
        indexBufferPage = new AgeBufferPage(startIndex, size);
        nextFreeIndex = indexBufferPage.Offset;

        // Overwrites the page's range in the shared array, wiping whatever was there.
        Clear();
    }

    public AgeBufferPage IndexBufferPage { get { return indexBufferPage; } }

    /// <summary>
    /// Gets the currently allocated index count.
    /// </summary>
    /// <value>The allocated count.</value>
    public int Count { get { return count; } }

    /// <summary>
    /// Gets the current indices Buffer total size.
    /// </summary>
    /// <value>The capacity.</value>
    public int Capacity { get { return indexBufferPage.Size; } }

    /// <summary>
    /// Value that defines if indices in this allocator refers to a buffer or not.
    /// This structure does not provide a TData buffer and you are free to do so.
    /// </summary>
    /// <value><c>true</c> if is allocated; otherwise, <c>false</c>.</value>
    public bool IsAllocated { get { return indices != null; } }

    /// <summary>
    /// Gets or sets the index buffer this allocator will read from and write in.
    /// </summary>
    /// <value>The index buffer.</value>
    public int[] IndexBuffer { get { return indices; } set { indices = value; } }

    /// <summary>
    /// Reservan index from the set of free indices for use.
    /// </summary>
    public int ReserveIndex()
    {
        Age.Assert(CanReserve());
        // Full buckets must be caught by CanReserve first; OutOfBound falls outside the page
        // range.
        Age.Assert(nextFreeIndex >= indexBufferPage.Offset && nextFreeIndex < indexBufferPage.End , "nextFreeIndex is outsized!");

        int idx = nextFreeIndex;
        if (idx != OutOfBoundIndex)
        {
            nextFreeIndex = indices[idx];
            // Unlike AgeIndexAllocator, the page's first slot is handed out.
            indices[idx] = AgeIndexAllocator.AllocatedIndex;
        }
        count++;

        Age.Assert(idx >= indexBufferPage.Offset);
        return idx;
    }

    /// <summary>
    /// Releases the index.
    /// </summary>
    public void ReleaseIndex(int index)
    {
        Age.Assert(index >= indexBufferPage.Offset && index < indexBufferPage.End, "index is outsized!");
        Age.Assert(nextFreeIndex == OutOfBoundIndex || 
                   nextFreeIndex >= indexBufferPage.Offset && nextFreeIndex < indexBufferPage.End, "nextFreeIndex is outsized!");
        Age.Assert(IsIndexAllocated(index), "Age: Releasing an index that is not allocated!");

        // LIFO reuse within the page.
        indices[index] = nextFreeIndex;
        nextFreeIndex = index;
        count--;

        if (count == 0)
        {
            Clear();
        }
    }

    /// <summary>
    /// Determines whether a free index is available for allocation.
    /// </summary>
    /// <returns>True is a free index is available for allocation; otherwise, false.</returns>
    public bool CanReserve()
    {
        bool canReserve = nextFreeIndex != OutOfBoundIndex;
        // An empty free list must mean every page slot is taken, or the list is corrupt.
        Age.Assert(canReserve || count == Capacity);
        return canReserve;
    }

    public bool IsIndexValid(int index)
    {
        return (index >= indexBufferPage.Offset) && (index < indexBufferPage.End);
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        Age.Assert(index >= indexBufferPage.Offset && index < indexBufferPage.End, "index is outsized!");
        return indices[index] == AgeIndexAllocator.AllocatedIndex;
    }

    public int GetContent(int atIndex)
    {
        return indices[atIndex];
    }

    /// <summary>
    /// Clears all allocated indices releasing buffer space.
    /// </summary>
    public void Clear()
    {
        count = 0;
        nextFreeIndex = indexBufferPage.Offset;

        for (int i = 0; i < indexBufferPage.Size; i++)
        {
            int ii = indexBufferPage.Offset + i;
            // Page (6, 3) links 6 → 7 → 8 → OutOfBound.
            indices[ii] = (i < indexBufferPage.Size - 1) ? ii + 1 : OutOfBoundIndex;
        }
    }
}
