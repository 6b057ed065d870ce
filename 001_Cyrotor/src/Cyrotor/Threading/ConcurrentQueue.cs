using System.Collections.Generic;

namespace Cyrotor.Threading
{
    /// <summary>
    /// A queue that can be used by multiple thread concurrently.
    /// </summary>
    public class ConcurrentQueue<T>
    {
        /// <summary>
        /// The underlying queue.
        /// </summary>
        private readonly Queue<T> items = new Queue<T>();
        /// <summary>
        /// The object used to synchronize threads.
        /// </summary>
        private object padlock = new object();

        /// <summary>
        /// Initializes a new instance of the Cyrotor.Threading.ConcurrentQueue{T} class.
        /// </summary>
        public ConcurrentQueue()
        {
        }

        /// <summary>
        /// Gets the count of entries in the queue.
        /// </summary>
        public int Count
        {
            // The count is only a snapshot; another thread may dequeue before the caller acts on
            // it.
            get { lock(padlock) return this.items.Count; }
        }
        /// <summary>
        /// Removes and returns the object at the beginning of the queue.
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            T value;

            value = default(T);
            lock(padlock)
            {
                // Dequeuing an empty queue throws InvalidOperationException, so the caller must
                // know an item exists.
                value = this.items.Dequeue();
            }
            
            return value;
        }
        /// <summary>
        /// Adds an object to the end of the queue.
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(T item)
        {
            lock(padlock)
            {
                // Enqueue and Dequeue share one lock, so they never touch the underlying queue at
                // the same time.
                this.items.Enqueue(item);
            }
        }
    }
}
