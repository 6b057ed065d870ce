using UnityEngine;
using System;

/// <summary>
/// Dynamic buffer is a stack-like data structure. Supporting operations are
/// Add and ReleaseIndex.
/// Resizing is automatically done when buffer if full and needs an Add.
/// </summary>
public class AgeDynamicBuffer<TData>
{
    /// <summary>
    /// Must return a size larger than the current one, or Expand asserts.
    /// </summary>
    public delegate int ExpansionDelegate(AgeDynamicBuffer<TData> allocator, int currentSize);

    public delegate void AllocatorSizeCallback(AgeDynamicBuffer<TData> buffer, int previousCapacity, int newCapacity);

    public AllocatorSizeCallback OnCapacityChanged;

    ExpansionDelegate expansionDelegate;

    /// <summary>
    /// Unused: Clear resets the free head to 0, so index 0 is handed out too.
    /// </summary>
    public const int FirstValidIndex = 1;

    /// <summary>
    /// Marks a used slot; free slots instead hold the index of the next free slot.
    /// </summary>
    public const int AllocatedIndex = -2;

    private int count;
    int nextFreeIndex;
    int[] indices;
    TData[] data;


    public AgeDynamicBuffer(int size) 
    {
        count = 0;
        indices = new int[size];
        data = new TData[size];
        nextFreeIndex = FirstValidIndex;
        expansionDelegate = ExpansionDoubleSize;

        // Builds the free list 0 → 1 → … → size; the last link equals Capacity, which triggers
        // Expand.
        Clear();
    }

    public AgeDynamicBuffer(int size, ExpansionDelegate expansionDelegate)
    {
        count = 0;
        indices = new int[size];
        data = new TData[size];
        nextFreeIndex = FirstValidIndex;
        this.expansionDelegate = expansionDelegate;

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


    public static int ExpansionDoubleSize(AgeDynamicBuffer<TData> allocator, int currentSize)
    {
        // Doubling with a floor of 1 lets a zero-size buffer grow: 0 → 2, 2 → 4.
        return Math.Max(1, currentSize) * 2;
    }

    /// <summary>
    /// Adds a value into a reserved index.
    /// </summary>
    /// <returns>The index where the value was stored.</returns>
    public int Add(TData data)
    {
        // A free head equal to Capacity means every slot is taken, so growing is needed before
        // taking one.
        if (nextFreeIndex >= Capacity)
            Expand();

        Age.Assert(nextFreeIndex >= 0 && nextFreeIndex < indices.Length, "nextFreeIndex is outsized!");

        int idx = nextFreeIndex;
        // Pop the head of the free list; its stored value is the next free slot.
        nextFreeIndex = indices[idx];
        indices[idx] = AgeDynamicBuffer<TData>.AllocatedIndex;
        this.data[idx] = data;
        count++;

        Age.Assert(idx >= 0);
        return idx;
    }

    /// <summary>
    /// Releases the index.
    /// </summary>
    /// <param name="index">Index.</param>
    public void ReleaseIndex(int index)
    {
        // Releasing an index twice would corrupt the free list; the asserts catch it in checked
        // builds.
        Age.Assert(index >= 0 && index < indices.Length, "index is outsized!");
        Age.Assert(nextFreeIndex >= 0 && nextFreeIndex <= indices.Length, "nextFreeIndex is outsized!");
        Age.Assert(indices[index] == AgeDynamicBuffer<TData>.AllocatedIndex, "Age: Releasing an index that is not allocated!", index);

        // Push the released slot on the free list; it is reused first (LIFO).
        indices[index] = nextFreeIndex;
        // Drops the stored reference so released slots do not keep objects alive.
        data[index] = default(TData);
        nextFreeIndex = index;
        count--;

        if (count == 0)
        {
            // On empty, the free list is rebuilt in order so new Adds start again from 0.
            Clear();
        }
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        Age.Assert(index >= 0 && index < indices.Length, "index is outsized!");
        return indices[index] == AgeDynamicBuffer<TData>.AllocatedIndex;
    }

    public TData GetContent(int atIndex)
    {
        // No allocation check: a released slot returns default(TData).
        return data[atIndex];
    }

    /// <summary>
    /// Clears all allocated indices releasing buffer space.
    /// </summary>
    public void Clear()
    {
        count = 0;
        nextFreeIndex = 0;

        for (int i = 0; i < indices.Length; i++)
        {
            // Each free slot links to the next; the last links to Length, the "full" sentinel.
            indices[i] = i + 1;
            data[i] = default(TData);
        }
    }

    /// <summary>
    /// Expand this allocator with a twice the current size.
    /// </summary>
    void Expand()
    {
        var previousSize = Capacity;

        // Compute new size
        Age.AssertNotNull(expansionDelegate);
        // A custom delegate must grow strictly, or the old free-list tail would point outside the
        // array.
        var newSize = expansionDelegate(this, previousSize);
        Age.Assert(newSize > Capacity, "expansionDelegate failed to create a new size");

        int[] newIndices = new int[newSize];
        TData[] newData = new TData[newSize];

        // Copy old values
        Array.Copy(indices, newIndices, indices.Length);
        Array.Copy(data, newData, data.Length);

        Age.Assert(previousSize >= 1);

        // Fill new buffer
        for (int i = previousSize; i < newSize; i++)
        {
            //release the indices.
            newIndices[i] = i + 1;
        }

        // Replace current values with new buffer.
        indices = newIndices;
        data = newData;

        // notify
        if (OnCapacityChanged != null) {
            // Called after the swap so listeners see the new Capacity.
            OnCapacityChanged(this, previousSize, newSize);
        }
    }
}
