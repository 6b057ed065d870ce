/*
 * Fixed-capacity circular buffer. index is the next slot to write, and count grows to Capacity and
 * then stays there, so once the buffer is full each Add overwrites the oldest element.
 */
using System;

namespace Cyrotor.Collections
{
    public class RingBuffer<T>
    {
        public RingBuffer(int capacity)
        {
            this.buffer = new T[capacity];
            this.index = 0;
            this.count = 0;
        }

        public int Capacity { get { return this.buffer.Length; } }
        public int Count {  get { return this.count; } }

        public void Add(T element)
        {
            this.buffer[this.index] = element;
            this.index = (this.index + 1) % this.Capacity;
            this.count = System.Math.Min(this.count + 1, this.Capacity);
        }

        public void Add(ref T element)
        {
            this.buffer[this.index] = element;
            this.index = (this.index + 1) % this.Capacity;
            this.count = System.Math.Min(this.count + 1, this.Capacity);
        }

        /// <summary>
        /// Only the counters reset; the old elements stay in the array until they are overwritten.
        /// </summary>
        public void Clear()
        {
            this.index = 0;
            this.count = 0;
        }

        public T Last()
        {
            // Returns default(T) when empty, otherwise the most recently added element.
            return this.count > 0 ? this[this.count - 1] : default(T);
        }

        /// <summary>
        /// 0 is oldest, Count-1 is most recent
        /// </summary>
        public T this[int index]
        {
            get
            {
                // The oldest element sits count slots behind index. With Capacity 4 after six
                // adds, index is 2 and count is 4, so headIndex is 2 and [0] is the third element
                // added.
                int headIndex = (this.index - this.count + this.Capacity) % this.Capacity;
                int actualIndex = (headIndex + index) % this.Capacity;
                return this.buffer[actualIndex];
            }
        }

        private T[] buffer;
        private int index;
        private int count;
    }
}
