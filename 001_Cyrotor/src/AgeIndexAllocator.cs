using System;
using System.Collections;

/// <summary>
/// Stack-like indices allocator. Ignores intial and last index. Indices are allocated using
/// ReserveIndex method, and released using ReleaseIndex.
/// Does not expose a buffer of TData, and is not responsible of buffers managment.
/// See AgeIndexAllocatorBucket to start allocation at random position in the buffer.
/// </summary>
public struct AgeIndexAllocator : IAgeRandomIndexAllocator, IAgeForwardIndexAllocator
{
    /// <summary>
    /// Index 0 is never handed out, so a capacity of n gives at most n - 1 indices.
    /// </summary>
    public const int FirstValidIndex = 1;

    /// <summary>
    /// Marks the end of the free list; the last slot holds it.
    /// </summary>
    public const int OutOfBoundIndex = -1;

    public const int AllocatedIndex = -2;

    int count;
    int nextFreeIndex;
    int[] indices;

    public AgeIndexAllocator(int size) 
    {
        count = 0;
        indices = new int[size];
        nextFreeIndex = FirstValidIndex;

        Clear();
    }

    /// <summary>
    /// Gets the currently allocated index count.
    /// </summary>
    /// <value>The allocated count.</value>
    public int Count { get { return count; } }

    /// <summary>
    /// Gets the current indices Buffer total size.
    /// </summary>
    /// <value>The capacity.</value>
    public int Capacity { get { return indices.Length; } }

    /// <summary>
    /// Value that defines if indices in this allocator refers to a buffer or not.
    /// This structure does not provide a TData buffer and you are free to do so.
    /// </summary>
    /// <value><c>true</c> if is allocated; otherwise, <c>false</c>.</value>
    public bool IsAllocated { get { return indices != null; } }


    /// <summary>
    /// Reservan index from the set of free indices for use.
    /// </summary>
    public int ReserveIndex()
    {
        Age.Assert(CanReserve());
        // Reservation needs a free index; on a full allocator this assert fires before the
        // OutOfBound guard.
        Age.Assert(nextFreeIndex > 0 && nextFreeIndex < indices.Length, "nextFreeIndex is outsized!");

        int idx = nextFreeIndex;
        // Without asserts, a full allocator returns -1 yet still bumps count.
        if (idx != OutOfBoundIndex)
        {
            nextFreeIndex = indices[idx];
            indices[idx] = AgeIndexAllocator.AllocatedIndex;
        }
        count++;

        Age.Assert(idx > 0);
        return idx;
    }

    /// <summary>
    /// Releases the index.
    /// </summary>
    public void ReleaseIndex(int index)
    {
        Age.Assert(index > 0 && index < indices.Length, "index is outsized!");
        Age.Assert(nextFreeIndex == OutOfBoundIndex || nextFreeIndex > 0 && nextFreeIndex < indices.Length, "nextFreeIndex is outsized!");
        Age.Assert(IsIndexAllocated(index), "Age: Releasing an index that is not allocated!");

        // Pushed on the free-list head, so the freed index is reused next.
        indices[index] = nextFreeIndex;
        nextFreeIndex = index;
        count--;

        if (count == 0)
        {
            // Once empty, the list is rebuilt so reservations restart from 1.
            Clear();
        }
    }

    /// <summary>
    /// Determines whether a free index is available for allocation.
    /// </summary>
    /// <returns>True is a free index is available for allocation; otherwise, false.</returns>
    public bool CanReserve()
    {
        // No growth: false once every slot from 1 to Length - 1 is taken.
        return nextFreeIndex != OutOfBoundIndex;
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        Age.Assert(index > 0 && index < indices.Length,"index is outsized!");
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
        nextFreeIndex = FirstValidIndex;


        for (int i = 0; i < indices.Length; i++)
        {
            // Slot 0 is linked too but never reached, since the head starts at 1; the last slot
            // ends the chain.
            indices[i] = (i < indices.Length - 1) ? i + 1 : OutOfBoundIndex;
        }
    }
}
