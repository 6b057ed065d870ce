/*
 * Hands out reusable MemoryStreams under a lock on the pool list. A stream is taken while its
 * PooledStream has a User and free when User is null. GetStream reuses the first free stream or
 * appends a new one, so the pool only grows. ReleaseStream and ReleaseStreams empty streams and
 * mark them free, and Dispose disposes them all.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class MemoryStreamPool : IMemoryStreamPool, IDisposable
{
	private class PooledStream
	{
		public MemoryStream Stream;

		public object User;

		public PooledStream(object user = null)
		{
			this.User = user;
			this.Stream = new MemoryStream();
		}

		public void Release()
		{
			this.Stream.Dispose();
			this.Stream = null;
			this.User = null;
		}
	}

	private List<MemoryStreamPool.PooledStream> pool;

	private bool disposed;

	public int NumberOfStreamPooled
	{
		get
		{
			// Counts every stream the pool holds, whether in use or free.
			List<MemoryStreamPool.PooledStream> poolLock = this.pool;
			int count;
			lock (poolLock)
			{
				count = this.pool.Count;
			}
			return count;
		}
	}

	public MemoryStreamPool(int initialStreamCount = 0)
	{
		this.pool = new List<MemoryStreamPool.PooledStream>(initialStreamCount);
		for (int i = 0; i < initialStreamCount; i++)
		{
			this.pool.Add(new MemoryStreamPool.PooledStream(null));
		}
	}

	~MemoryStreamPool()
	{
		this.Dispose(false);
	}

	public MemoryStream GetStream(object user)
	{
		MemoryStream memoryStream = null;
		List<MemoryStreamPool.PooledStream> poolLock = this.pool;
		lock (poolLock)
		{
			for (int i = 0; i < this.pool.Count; i++)
			{
				if (this.pool[i].User == null)
				{
					// A null user leaves the slot marked free, so the same stream can be handed
					// out again.
					this.pool[i].User = user;
					memoryStream = this.pool[i].Stream;
					break;
				}
			}
			if (memoryStream == null)
			{
				MemoryStreamPool.PooledStream pooledStream = new MemoryStreamPool.PooledStream(user);
				this.pool.Add(pooledStream);
				memoryStream = pooledStream.Stream;
			}
		}
		return memoryStream;
	}

	public bool ReleaseStream(MemoryStream stream)
	{
		List<MemoryStreamPool.PooledStream> poolLock = this.pool;
		lock (poolLock)
		{
			for (int i = 0; i < this.pool.Count; i++)
			{
				if (this.pool[i].Stream == stream)
				{
					// Length is cut to 0 so the next user starts empty; MemoryStream keeps its
					// allocated capacity.
					this.pool[i].Stream.SetLength(0L);
					this.pool[i].User = null;
					return true;
				}
			}
		}
		// False means the stream did not come from this pool.
		return false;
	}

	public int ReleaseStreams(object user)
	{
		int count = 0;
		List<MemoryStreamPool.PooledStream> poolLock = this.pool;
		lock (poolLock)
		{
			for (int i = 0; i < this.pool.Count; i++)
			{
				// Passing null also matches the free slots and counts them.
				if (this.pool[i].User == user)
				{
					this.pool[i].Stream.SetLength(0L);
					this.pool[i].User = null;
					count++;
				}
			}
		}
		return count;
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			// Streams are disposed only on an explicit Dispose; the finalizer path just marks the
			// pool disposed.
			if (disposing && this.pool != null)
			{
				for (int i = 0; i < this.pool.Count; i++)
				{
					this.pool[i].Release();
				}
				this.pool = null;
			}
			this.disposed = true;
		}
	}
}
