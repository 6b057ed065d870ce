using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Has the same restrictions as AgeDynamicIndexAllocator.
/// </summary>
public struct AgePartitionnedIndexAllocator : IAgeRandomIndexAllocator, IAgeForwardIndexAllocator
{
    public delegate void AllocatorSizeCallback(ref AgePartitionnedIndexAllocator allocator, int oldCapacity, int newCapacity);

    public AllocatorSizeCallback OnCapacityChanged;

    /// <summary>
    /// Buckets with free room that are not current.
    /// </summary>
    Queue<int> freeBucketQueue;

    AgeIndexAllocatorBucket[] buckets;

    int[] indices;

    int count;
    int bucketSize;

    int currentBucketIndex;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgePartitionnedIndexAllocator"/> struct.
    /// </summary>
    /// <param name="size">Initial capacity (multiple of <paramref name="bucketSize"/>.</param>
    /// <param name="bucketSize">Bucket size.</param>
    public AgePartitionnedIndexAllocator(int size, int bucketSize)
    {
        // So that Indices = [ B | B | B ] --- example bucketSize = 3

        // size must be a multiple of bucketSize
        Age.Assert(size % bucketSize == 0);
        // A size of 0 still gets one bucket; other sizes must divide evenly or slots are lost.
        size = Math.Max(size, bucketSize);

        // Initial capacity
        int bucketCount = size / bucketSize;

        // Initialize
        count = 0;
        currentBucketIndex = 0;
        this.bucketSize = bucketSize;
        OnCapacityChanged = null;
        indices = new int[size];

        freeBucketQueue = new Queue<int>();

        // Filling buckets.
        buckets = new AgeIndexAllocatorBucket[bucketCount];
        for (int i = 0; i < bucketCount; i++ )
        {
            // All buckets share this.indices, each owning a contiguous run of bucketSize.
            buckets[i] = new AgeIndexAllocatorBucket(this.indices, i * this.bucketSize, this.bucketSize);
            // Bucket 0 starts as current, so it is left out of the queue.
            if (i != 0)
            {
                freeBucketQueue.Enqueue(i);
            }
        }
    }

    /// <summary>
    /// Gets the currently allocated index count.
    /// </summary>
    /// <value>The allocated count.</value>
    public int Count { get { return count;} }

    /// <summary>
    /// Gets the current indices Buffer total size.
    /// </summary>
    /// <value>The capacity.</value>
    public int Capacity { get { return indices.Length; } }

    /// <summary>
    /// Reserve an index from the buffer.
    /// </summary>
    /// <returns>The reserved index.</returns>
    public int ReserveIndex()
    {
        // Move to next bucket if current is full
        if (!buckets[currentBucketIndex].CanReserve())
        {
            // If all buckets are full ...
            if(freeBucketQueue.Count == 0)
            {
                // Doubles the bucket count, queueing the new buckets.
                AddBuckets();   
            }

            // Now let's try again
            Age.Assert(freeBucketQueue.Count > 0);
            // Queued buckets may have filled up since; only the log catches it, with no retry.
            currentBucketIndex = freeBucketQueue.Dequeue();
            if (currentBucketIndex < 0 || currentBucketIndex >= buckets.Length || !buckets[currentBucketIndex].CanReserve())
            {
                Age.LogError("Failed to expand allocator");
            }
        }

        int index = buckets[currentBucketIndex].ReserveIndex();
        Age.Assert(index >= 0);
        count++;

        return index;
    }

    /// <summary>
    /// Releases the index.
    /// </summary>
    public void ReleaseIndex(int index)
    {
        // Index is within the current tab
        int tabIndex = index / bucketSize;

        Age.Assert(tabIndex >= 0 && tabIndex < buckets.Length);

        // Set to false, when the bucket is released
        // not full anymore.
        bool wasBucketFull = (!buckets[tabIndex].CanReserve());

        buckets[tabIndex].ReleaseIndex(index);
        count--;

        // Only a bucket going from full to not full is queued, so it is not queued twice; the
        // current bucket is reached without the queue.
        if (wasBucketFull /* became released */ && tabIndex != currentBucketIndex)
        {
            freeBucketQueue.Enqueue(tabIndex);
        }
    }

    /// <summary>
    /// Determines whether a free index is available for allocation.
    /// </summary>
    /// <returns>True is a free index is available for allocation; otherwise, false.</returns>
    public bool CanReserve()
    {
        // Always true because ReserveIndex adds buckets as needed.
        return true;
    }

    /// <summary>
    /// Determines whether the specified index is valid.
    /// </summary>
    /// <returns>True if the specified index is valid; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexValid(int index)
    {
        int tabIndex = index / bucketSize;
        return (tabIndex >= 0 && tabIndex < buckets.Length) && buckets[tabIndex].IsIndexValid(index);
    }

    /// <summary>
    /// Determines whether the specified index has been allocated.
    /// </summary>
    /// <returns>True if the index has been allocated; otherwise, false.</returns>
    /// <param name="index">Index.</param>
    public bool IsIndexAllocated(int index)
    {
        int tabIndex = index / bucketSize;
        Age.Assert(tabIndex >= 0 && tabIndex < buckets.Length);
        return buckets[tabIndex].IsIndexAllocated(index);
    }

    /// <summary>
    /// Clears all allocated indices releasing buffer space.
    /// </summary>
    public void Clear()
    {
        count = 0;
        // Every bucket but the current one is requeued, as in the constructor.
        freeBucketQueue.Clear();

        for (int i = 0; i < buckets.Length; i++)
        {
            buckets[i].Clear();
            if (i != currentBucketIndex)
            {
                freeBucketQueue.Enqueue(i);
            }
        }
    }

    public int GetContent(int atIndex)
    {
        Age.Assert(atIndex >= 0 && atIndex < indices.Length);
        return indices[atIndex];
    }

    private void AddBuckets()
    {
        int intSize = Marshal.SizeOf(typeof(int));

        int previousBucketCount = buckets.Length;
        int newBucketCount = 2 * previousBucketCount;
        int previousSize = previousBucketCount * bucketSize;
        int newSize = newBucketCount * bucketSize;

        int[] newIndices = new int[newSize];
        // Byte count for Buffer.BlockCopy: slots times int size.
        Buffer.BlockCopy(indices, 0, newIndices, 0, intSize * previousSize);

        AgeIndexAllocatorBucket[] newBuckets = new AgeIndexAllocatorBucket[newBucketCount];
        Array.Copy(buckets, newBuckets, previousBucketCount);

        for(int i = 0; i < newBucketCount; i++)
        {
            if (i >= previousBucketCount)
            {
                newBuckets[i] = new AgeIndexAllocatorBucket(newIndices, i * bucketSize, bucketSize);
                freeBucketQueue.Enqueue(i);
            }
            else {
                // Existing buckets keep their page and free list but must point at the new array,
                // or they would write to the old one.
                newBuckets[i].IndexBuffer = newIndices;
            }
        }

        buckets = newBuckets;
        indices = newIndices;

        // notify
        if (OnCapacityChanged != null)
        {
            // Capacities are given in slots, not buckets.
            OnCapacityChanged(ref this, previousSize, newSize);
        }
    }
}
