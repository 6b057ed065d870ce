/*
 * Keeps a queue of jobs and a pool of threads that take jobs from it, with all shared state
 * guarded by one lock that is also the Monitor the threads wait on. Register queues a job and
 * wakes one thread, adding a thread when none is idle. Each thread runs a job outside the lock,
 * then under the lock records its state and either requeues or drops it. Initialize or
 * ChangeNumberOfThread must run first: until then MaximumNumberOfThread is 0 and Register starts
 * no thread.
 */
namespace Cyrotor.AI.Common.Threading
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// Runs registered jobs on a pool of threads kept between a minimum and a maximum count. A job
	/// is Running from its registration until its Run answers; registered twice, it is queued
	/// once. A job that answers Paused goes back to the queue, any other answer ends it. A job
	/// that throws ends Dead and ExceptionRaised is raised. The status list shows every registered
	/// job InProgress.
	/// </summary>
	public class JobScheduler
	{
		private readonly object criticalSection = new object();
		private readonly Queue<IJob> queue = new Queue<IJob>();
		private readonly List<IJob> jobs = new List<IJob>();
		private readonly List<Thread> threads = new List<Thread>();
		/// <summary>
		/// Set by Release and read by every thread loop; Initialize clears it so the pool can start
		/// again.
		/// </summary>
		private bool released;

		public enum JobState
		{
			Pooled,
			InProgress,
			Running,
			Paused,
			Stopped,
			Done,
			Dead,
		}

		public event EventHandler<JobExceptionEventArgs> ExceptionRaised;

		public int MinimumNumberOfThread { get; private set; }

		public int MaximumNumberOfThread { get; private set; }

		public int NumberOfActiveThreads { get; private set; }

		public int NumberOfWaitingThread
		{
			get
			{
				lock (this.criticalSection)
				{
					return this.threads.Count - this.NumberOfActiveThreads;
				}
			}
		}

		public List<JobStatus> JobStatus
		{
			get
			{
				lock (this.criticalSection)
				{
					return this.jobs.Select(job => new JobStatus(job, JobState.InProgress)).ToList();
				}
			}
		}

		public void Initialize()
		{
			lock (this.criticalSection)
			{
				this.released = false;
				// With both counts unset, at 0, this gives a minimum and a maximum of 1.
				this.MinimumNumberOfThread = Math.Max(1, this.MinimumNumberOfThread);
				this.MaximumNumberOfThread = Math.Max(this.MinimumNumberOfThread, this.MaximumNumberOfThread);
				this.StartThreads(this.MinimumNumberOfThread);
			}
		}

		public void ChangeNumberOfThread(int minimum, int maximum)
		{
			lock (this.criticalSection)
			{
				this.MinimumNumberOfThread = Math.Max(1, minimum);
				// ChangeNumberOfThread(3, 2) gives 3 and 3; lowering the counts stops no thread,
				// since StartThreads only adds.
				this.MaximumNumberOfThread = Math.Max(this.MinimumNumberOfThread, maximum);
				this.StartThreads(this.MinimumNumberOfThread);
			}
		}

		public bool HasJobRunning()
		{
			lock (this.criticalSection)
			{
				return this.jobs.Count > 0;
			}
		}

		public void Register(IJob job)
		{
			lock (this.criticalSection)
			{
				if (this.jobs.Contains(job))
				{
					return;
				}

				this.jobs.Add(job);
				job.CurrentJobState = JobState.Running;
				this.queue.Enqueue(job);
				// Every thread is busy, so the pool grows by one up to the maximum; with 2 threads
				// and a maximum of 2 none is added and the job waits.
				if (this.NumberOfWaitingThread == 0)
				{
					this.StartThreads(Math.Min(this.threads.Count + 1, this.MaximumNumberOfThread));
				}

				Monitor.Pulse(this.criticalSection);
			}
		}

		public void Unregister(IJob job)
		{
			lock (this.criticalSection)
			{
				// The job stays in the queue; the thread that dequeues it, or finishes running it,
				// finds it missing from jobs and drops it.
				this.jobs.Remove(job);
			}
		}

		/// <summary>
		/// Stops the threads once they finish the job in hand; queued jobs are dropped.
		/// </summary>
		public void Release()
		{
			List<Thread> stopping;
			lock (this.criticalSection)
			{
				this.released = true;
				this.queue.Clear();
				this.jobs.Clear();
				stopping = new List<Thread>(this.threads);
				Monitor.PulseAll(this.criticalSection);
			}

			// Joining happens outside the lock, because each thread must take it to see released
			// and return; the calling thread is skipped so a Release made from inside a job does
			// not wait on itself.
			foreach (Thread thread in stopping)
			{
				if (thread != Thread.CurrentThread)
				{
					thread.Join();
				}
			}

			lock (this.criticalSection)
			{
				this.threads.Clear();
			}
		}

		private void StartThreads(int count)
		{
			while (this.threads.Count < count)
			{
				Thread thread = new Thread(this.ThreadLoop);
				thread.IsBackground = true;
				thread.Name = "JobScheduler " + this.threads.Count;
				this.threads.Add(thread);
				thread.Start();
			}
		}

		private void ThreadLoop()
		{
			while (true)
			{
				IJob job;
				lock (this.criticalSection)
				{
					// The loop rechecks after waking, since another thread may already have taken
					// the job.
					while (!this.released && this.queue.Count == 0)
					{
						Monitor.Wait(this.criticalSection);
					}

					if (this.released)
					{
						return;
					}

					job = this.queue.Dequeue();
					if (!this.jobs.Contains(job))
					{
						continue;
					}

					// Counted as active so that NumberOfWaitingThread tells Register whether an
					// idle thread is left.
					this.NumberOfActiveThreads++;
				}

				JobState state;
				Exception exception = null;
				try
				{
					// Run is called without the lock so that other threads can take and finish
					// jobs meanwhile.
					state = job.Run();
				}
				catch (Exception e)
				{
					exception = e;
					state = JobState.Dead;
				}

				bool finished;
				lock (this.criticalSection)
				{
					this.NumberOfActiveThreads--;
					job.CurrentJobState = state;
					// A Paused job is requeued only while it is still registered.
					finished = state != JobState.Paused || !this.jobs.Contains(job);
					if (finished)
					{
						this.jobs.Remove(job);
					}
					else
					{
						this.queue.Enqueue(job);
						Monitor.Pulse(this.criticalSection);
					}
				}

				// The event and OnJobFinished run outside the lock, so slow handlers hold up no
				// other thread.
				if (exception != null && this.ExceptionRaised != null)
				{
					this.ExceptionRaised(this, new JobExceptionEventArgs(exception));
				}

				if (finished)
				{
					job.OnJobFinished();
				}
			}
		}
	}
}
