// Stand-in for the AI module's object pool (namespace Cyrotor.AI.Common.Pooling): a pooled object asks to
// go back through the callback the pool gives it.
using System;
using System.Collections.Generic;

namespace Cyrotor.AI.Common.Pooling
{
    public interface IPoolable
    {
        Action<IPoolable> NeedPoolReleaseCallback { get; set; }

        void ResetForReuse();
    }

    /// <summary>
    /// Objects are made by the factory when the pool is empty and kept for ever: OverallCount is how
    /// many were made, CurrentStackSize how many are back in the pool.
    /// </summary>
    public class Pool<T> where T : class, IPoolable
    {
        private readonly Func<T> factory;
        private readonly Stack<T> stack = new Stack<T>();
        private readonly object criticalSection = new object();

        public Pool(Func<T> factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            this.factory = factory;
        }

        public int OverallCount { get; private set; }

        public int CurrentStackSize
        {
            get
            {
                lock (this.criticalSection)
                {
                    return this.stack.Count;
                }
            }
        }

        public T GetInstance()
        {
            T instance = null;
            lock (this.criticalSection)
            {
                if (this.stack.Count > 0)
                {
                    instance = this.stack.Pop();
                }
                else
                {
                    this.OverallCount++;
                }
            }

            if (instance == null)
            {
                instance = this.factory();
                instance.NeedPoolReleaseCallback = this.Release;
            }

            return instance;
        }

        private void Release(IPoolable poolable)
        {
            poolable.ResetForReuse();
            lock (this.criticalSection)
            {
                this.stack.Push((T)poolable);
            }
        }
    }
}
