/*
 * List whose Add and AddRange drop items from the front once MaximumSize is reached, so it keeps
 * the newest entries; -1 means no limit.
 */
using System;
using System.Collections.Generic;

namespace Cyrotor.Collections
{
    public class FixedSizedList<T> : List<T>
    {
        public FixedSizedList()
        {
            this.MaximumSize = -1;
        }

        public FixedSizedList(int maximumSize) : base(maximumSize)
        {
            this.MaximumSize = maximumSize;
        }

        public int MaximumSize
        {
            get;
            private set;
        }

        /// <summary>
        /// These members hide rather than override the List&lt;T&gt; ones, so calls made through a
        /// List&lt;T&gt; reference skip the limit.
        /// </summary>
        public new void Add(T obj)
        {
            if (this.MaximumSize >= 0)
            {
                // With MaximumSize 3 and contents [0, 1, 2], adding 3 removes 0 first.
                while (base.Count + 1 > this.MaximumSize)
                {
                    base.RemoveAt(0);
                }
            }
            base.Add(obj);
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (T item in collection)
            {
                this.Add(item);
            }
        }
    }
}
