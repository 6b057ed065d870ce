/*
 * Queue that, after each Enqueue, dequeues the oldest items until Count is within MaximumSize; the
 * default of -1 disables the limit.
 */
using System.Collections.Generic;

namespace Cyrotor.Collections
{
    public class FixedSizedQueue<T> : Queue<T>
    {
        public FixedSizedQueue(int maximumSize = -1)
        {
            this.MaximumSize = maximumSize;
        }

        public int MaximumSize
        {
            get;
            private set;
        }

        public new void Enqueue(T obj)
        {
            // This hides Queue<T>.Enqueue, so the cap applies only to calls made through this
            // type.
            base.Enqueue(obj);
            if (this.MaximumSize >= 0)
            {
                while (base.Count > this.MaximumSize)
                {
                    base.Dequeue();
                }
            }
        }
    }
}
