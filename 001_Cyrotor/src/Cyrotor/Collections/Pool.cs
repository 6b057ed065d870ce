/*
 * Recycles objects through a free list linked by index: each item stores its own IndexInPool and
 * the next free index in NextIndexInPool, next holds the head, and -1 marks the list empty.
 * Allocate pops the head, first adding a chunk of chunkSize new items when the list is empty, and
 * Release pushes the item back. Chunks are never freed, and neither call clears the item's other
 * data.
 */
using System.Collections.Generic;

namespace Cyrotor.Collections
{
    public class Pool<T> where T : class, IPoolable, new()
    {
        public Pool(int chunkSize = 16)
        {
            this.chunkSize = chunkSize;
            this.chunks = new List<T[]>();
        }

        public int Capacity
        {
            get { return this.chunks.Count * this.chunkSize; }
        }

        public T Allocate()
        {
            if (this.next == -1)
            {
                this.Grow();
            }

            var item = this[this.next];
            this.next = item.NextIndexInPool;
            return item;
        }

        public void Release(T item)
        {
            // Release relies on item.IndexInPool, so the item must have come from this pool.
            item.NextIndexInPool = this.next;
            this.next = item.IndexInPool;
        }

        private void Grow()
        {
            var chunk = new T[this.chunkSize];
            // Indices continue after the existing chunks: with chunkSize 16, the second chunk
            // takes 16..31, each item linked to the next, and 31 ends the list with -1.
            int firstIndex = this.Capacity;
            for (int i = 0; i < this.chunkSize - 1; i++)
            {
                chunk[i] = new T();
                chunk[i].IndexInPool = firstIndex + i;
                chunk[i].NextIndexInPool = firstIndex + i + 1;
            }
            chunk[this.chunkSize - 1] = new T();
            chunk[this.chunkSize - 1].IndexInPool = firstIndex + chunkSize - 1;
            chunk[this.chunkSize - 1].NextIndexInPool = -1;

            this.chunks.Add(chunk);

            this.next = firstIndex;
        }

        private T this[int index]
        {
            get
            {
                // With chunkSize 16, index 37 maps to chunk 2, slot 5.
                int chunkIndex = index / this.chunkSize;
                int itemIndex = index - chunkIndex*this.chunkSize;
                var chunk = this.chunks[chunkIndex];
                return chunk[itemIndex];
            }
        }

        private readonly int chunkSize;
        private readonly List<T[]> chunks;
        private int next = -1;
    }
}
