/*
 * Growable array-backed list that exposes its element count and backing array as public fields, so
 * callers can read Data directly. Add and Insert double the capacity through SetCapacity when
 * Count reaches it. RemoveAt keeps order by shifting, while UnsortedRemoveAt fills the gap with
 * the last element. The non-generic IList surface supports only Count, indexing and enumeration;
 * its other members throw NotSupportedException.
 */
namespace Cyrotor.Collections
{
    using System;
    using System.Collections;

    public class FastList<T> : IList
    {
        /// <summary>
        /// Number of live elements; slots at or beyond Count in Data are not part of the list.
        /// </summary>
        public int Count;

        private const int DefaultSize = 4;
        /// <summary>
        /// Replaced whenever capacity changes, so a reference to Data taken earlier may point at an
        /// outdated array after a later Add, Insert or EnsureCapacity.
        /// </summary>
        public T[] Data = new T[4];

        protected int capacity = DefaultSize;

        /// <summary>
        /// A non-positive argument falls back to 4; a capacity of 10 makes SetCapacity swap the
        /// initial 4-slot array for a 10-slot one.
        /// </summary>
        public FastList(int capacity = -1)
        {
            if (capacity <= 0)
            {
                capacity = FastList<T>.DefaultSize;
            }

            this.SetCapacity(capacity);
        }

        int ICollection.Count
        {
            get
            {
                return this.Count;
            }
        }

        bool IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        bool IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return false;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return this.Data.SyncRoot;
            }
        }

        /// <summary>
        /// Reads and writes Data directly, so any index below the array length is accepted,
        /// including slots past Count; the setter's cast throws InvalidCastException for a value
        /// that is not a T.
        /// </summary>
        public object this[int index]
        {
            get { return this.Data[index]; }
            set { this.Data[index] = (T) value; }
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            throw new NotSupportedException();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        int IList.IndexOf(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates only the first Count elements of the backing array.
            for (var i = 0; i < this.Count; i++)
            {
                yield return this.Data[i];
            }
        }

        public void Add(T element)
        {
            if (this.Count == this.capacity)
            {
                // With capacity 4, the fifth Add grows the array to 8 before storing.
                this.SetCapacity(this.capacity*2);
            }

            this.Data[this.Count] = element;
            this.Count++;
        }

        public void Clear()
        {
            // Only the count is reset; old references stay in Data until overwritten.
            this.Count = 0;
        }

        public void Insert(int index, T element)
        {
            // index may equal Count, which appends at the end.
            if (index > this.Count || index < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (this.Count == this.capacity)
            {
                this.SetCapacity(this.capacity*2);
            }

            if (index < this.Count)
            {
                // Shifts the tail one slot right; Array.Copy handles the overlapping ranges.
                Array.Copy(this.Data, index, this.Data, index + 1, this.Count - index);
            }

            this.Data[index] = element;
            this.Count++;
        }

        public void RemoveAt(int index)
        {
            if (index >= this.Count || index < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (index == this.Count - 1)
            {
                // Set to default so the vacated slot no longer holds the removed element.
                this.Data[index] = default(T);
            }
            else
            {
                Array.Copy(this.Data, index + 1, this.Data, index, this.Count - index - 1);
                this.Data[this.Count - 1] = default(T);
            }

            this.Count--;
        }

        public void UnsortedRemoveAt(int index)
        {
            if (index >= this.Count || index < 0)
            {
                throw new IndexOutOfRangeException();
            }

            if (index == this.Count - 1)
            {
                this.Data[index] = default(T);
            }
            else
            {
                // Constant-time removal that changes order: removing index 1 from [a,b,c,d] gives
                // [a,d,c].
                this.Data[index] = this.Data[this.Count - 1];
                this.Data[this.Count - 1] = default(T);
            }

            this.Count--;
        }

        public void EnsureCapacity(int estimatedCapacity)
        {
            // Returns only when the estimate is below the current capacity; otherwise capacity
            // becomes the larger of double and estimate: from 4, an estimate of 5 gives 8 and 20
            // gives 20.
            if (estimatedCapacity < this.capacity)
            {
                return;
            }

            this.capacity = Math.Max(this.capacity*2, estimatedCapacity);
            var newArray = new T[this.capacity];
            Array.Copy(this.Data, newArray, this.Count);
            this.Data = newArray;
        }

        private void SetCapacity(int newCapacity)
        {
            var oldCapacity = this.capacity;

            // Capacity never drops below Count, so no live element is lost, and the array is
            // reallocated only when the value changes.
            this.capacity = Math.Max(newCapacity, this.Count);
            if (this.capacity != oldCapacity)
            {
                var newArray = new T[this.capacity];
                Array.Copy(this.Data, newArray, this.Count);
                this.Data = newArray;
            }
        }
    }
}
