using UnityEngine;
using System;

/// <summary>
/// Dynamic index allocator is a stack-like indices allocator. It supports
/// free by random access indices.
/// Resizing is automatically done when buffer if full and needs an ReserveIndex.
/// 
/// </summary>
public struct AgeDynamicIndexAllocator : IAgeRandomIndexAllocator, IAgeForwardIndexAllocator
{
    /// <summary>
    /// Must return more than currentSize or Expand asserts.
    /// </summary>
    public delegate int ExpansionDelegate(ref AgeDynamicIndexAllocator allocator, int currentSize);

    public delegate void AllocatorSizeCallback(ref AgeDynamicIndexAllocator allocator, int previousCapacity, int newCapacity);

    public AllocatorSizeCallback OnCapacityChanged;

    ExpansionDelegate expansionDelegate;

    /// <summary>
    /// Unlike AgeIndexAllocator, index 0 is handed out here.
    /// </summary>
    public const int FirstValidIndex = 0;

    public const int AllocatedIndex = AgeIndexAllocator.AllocatedIndex;

    int count;
    int maxIndex;
    int nextFreeIndex;
    int[] indices;

    public AgeDynamicIndexAllocator(int size) 
    {
        count = 0;
        // -1 means nothing reserved yet; it is never lowered on release or Clear.
        maxIndex = -1;
        indices = new int[size];
        nextFreeIndex = FirstValidIndex;
        expansionDelegate = ExpansionDoubleSize;
        OnCapacityChanged = null;

        // Links slot i to i + 1; the last slot links to Capacity, which triggers growth.
        Clear();
    }

    public AgeDynamicIndexAllocator(int size, ExpansionDelegate expansionDelegate)
    {
        count = 0;
        maxIndex = -1;
        indices = new int[size];
        nextFreeIndex = FirstValidIndex;
        this.expansionDelegate = expansionDelegate;
        OnCapacityChanged = null;

        Clear();
    }

    /// <summary>
    /// Gets the currently allocated index count.
    /// </summary>
    /// <value>The allocated count.</value>
    public int Count { get { return count; } }

    /// <summary>
    /// Gets the maximum index that has been allocated.
    /// </summary>
    /// <value>The allocated count.</value>
    public int MaxIndex { get { return maxIndex; } }

    /// <summary>
    /// Gets the current indices Buffer total size.
    /// </summary>
    /// <value>The capacity.</value>
    public int Capacity { get { return indices.Length; } }

    /// <summary>
    /// Value that defines if indices in this allocator refers to a buffer or not.
    /// This structure does not provide a TData buffer and you are free to do so.
    /// </summary>
    /// <value>true if is allocated; otherwise, false.</value>
    public bool IsAllocated { get { return indices != null; } }


    public static int ExpansionDoubleSize(ref AgeDynamicIndexAllocator allocator, int currentSize)
    {
        return Math.Max(1, currentSize) * 2;
    }

    /// <summary>
    /// Reserve an index.
    /// </summary>
    public int ReserveIndex()
    {
        // Free head equal to Capacity means all slots are taken.
        if (nextFreeIndex >= Capacity)
            Expand();

        Age.Assert(nextFreeIndex >= 0 && nextFreeIndex < indices.Length, "nextFreeIndex is outsized!");

        int idx = nextFreeIndex;
        // Pop from the free list; the slot's value is the next free index.
        nextFreeIndex = indices[idx];
        indices[idx] = AgeDynamicIndexAllocator.AllocatedIndex;
        count++;

        // High-water mark of reserved indices, useful for bounding iteration over a backing
        // buffer.
        maxIndex = (idx > maxIndex) ? idx : maxIndex;

        Age.Assert(idx >= 0);
        return idx;
    }

    /// <summary>
    /// Releases the index.
    /// </summary>
    /// <param name="index">Index.</param>
    public void ReleaseIndex(int index)
    {
        Age.Assert(index >= 0 && index < indices.Length, "index is outsized!");
        Age.Assert(nextFreeIndex >= 0 && nextFreeIndex <= indices.Length, "nextFreeIndex is outsized!");
        Age.Assert(IsIndexAllocated(index), "Age: Releasing an index that is not allocated!", index);

        // LIFO reuse: the last released index is handed out next.
        indices[index] = nextFreeIndex;
        nextFreeIndex = index;
        count--;

        if (count == 0)
        {
            // Rebuilt in order once empty, so reservations restart from 0; maxIndex keeps its old
            // value.
            Clear();
        }
    }

    /// <summary>
    /// Determines whether a free index is available for allocation.
    /// </summary>
    /// <returns>True is a free index is available for allocation; otherwise, false.</returns>
    public bool CanReserve()
    {
        // Always true because ReserveIndex grows on demand.
        return true;
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        Age.Assert(index >= 0 && index < indices.Length, "index is outsized!");
        return indices[index] == AgeDynamicIndexAllocator.AllocatedIndex;
    }

    public bool IsIndexAllocatedCheckBounds(int index)
    {
        // Same as IsIndexAllocated but returns false for out-of-range instead of asserting.
        return (index >= 0 && index < indices.Length && indices[index] == AgeDynamicIndexAllocator.AllocatedIndex);
    }

    public int GetContent(int atIndex)
    {
        // Returns the raw link value: AllocatedIndex for used slots, next free index otherwise.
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
            indices[i] = i + 1;
        }
    }

    /// <summary>
    /// Expand this allocator with a twice the current size.
    /// </summary>
    void Expand()
    {
        // Buffer.BlockCopy counts bytes, so the copy length is slots times the int size.
        int intSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(int));

        var previousSize = Capacity;
        var previousByteSize = intSize * previousSize;

        // Compute new size
        Age.AssertNotNull(expansionDelegate);
        // Passed by ref so a custom delegate reads the live allocator state.
        var newSize = expansionDelegate(ref this, previousSize);
        Age.Assert(newSize > Capacity, "expansionDelegate failed to create a new size");

        int[] newIndices = new int[newSize];

        // Copy old indices
        Buffer.BlockCopy(indices, 0, newIndices, 0, previousByteSize);

        Age.Assert(previousSize >= 1);

        // Fill new buffer
        for (int i = previousSize; i < newSize; i++)
        {
            //release the indices.
            newIndices[i] = i + 1;
        }

        // Replace current values with new buffer.
        indices = newIndices;

        // notify
        if (OnCapacityChanged != null)
        {
            // Callers holding a parallel data array must grow it here; the allocator keeps only
            // indices.
            OnCapacityChanged(ref this, previousSize, newSize);
        }
    }
}
