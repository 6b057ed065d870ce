using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyrotor
{
	/// <summary>
	/// Steps an IEnumerator by hand, one step per <see cref="Run"/>, outside the engine's frame loop.
	/// A yielded IEnumerator runs nested until it ends, then its parent goes on; any other yielded
	/// value ends the step. An exception stops the coroutine for good: it is kept in LastException,
	/// handed to the exception handler if there is one, else thrown to the caller of Run.
	/// </summary>
	public class Coroutine
	{
		private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();

		private readonly EventHandler<CoroutineExceptionEventArgs> exceptionHandler;

		public Coroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
		{
			if (enumerator == null)
			{
				throw new ArgumentNullException("enumerator");
			}

			this.enumerators.Push(enumerator);
			this.exceptionHandler = exceptionHandler;
		}

		/// <summary>
		/// The value yielded by the last step, that an engine running <see cref="EnumerableRun"/> waits on.
		/// </summary>
		public object Current { get; private set; }

		public bool IsFinished { get; private set; }

		public System.Exception LastException { get; private set; }

		/// <summary>
		/// Creates the coroutine and runs its first step.
		/// </summary>
		public static Coroutine StartCoroutine(IEnumerator enumerator, EventHandler<CoroutineExceptionEventArgs> exceptionHandler = null)
		{
			Coroutine coroutine = new Coroutine(enumerator, exceptionHandler);
			coroutine.Run();
			return coroutine;
		}

		/// <summary>
		/// Yields until the given time (real time) has passed.
		/// </summary>
		public static IEnumerator WaitForSeconds(float seconds)
		{
			System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
			while (stopwatch.Elapsed.TotalSeconds < seconds)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Yields for the given number of steps (frames, when the engine runs it).
		/// </summary>
		public static IEnumerator WaitForNumberOfFrames(uint frames)
		{
			for (uint i = 0; i < frames; i++)
			{
				yield return null;
			}
		}

		public void Run()
		{
			if (this.IsFinished || this.LastException != null)
			{
				return;
			}

			try
			{
				while (this.enumerators.Count > 0)
				{
					IEnumerator enumerator = this.enumerators.Peek();
					if (!enumerator.MoveNext())
					{
						this.enumerators.Pop();
						continue;
					}

					IEnumerator nested = enumerator.Current as IEnumerator;
					if (nested != null)
					{
						this.enumerators.Push(nested);
						continue;
					}

					this.Current = enumerator.Current;
					return;
				}

				this.Current = null;
				this.IsFinished = true;
			}
			catch (System.Exception exception)
			{
				this.LastException = exception;
				if (this.exceptionHandler == null)
				{
					throw;
				}

				this.exceptionHandler(this, new CoroutineExceptionEventArgs(exception));
			}
		}

		public void RunUntilIsFinished()
		{
			while (!this.IsFinished && this.LastException == null)
			{
				this.Run();
			}
		}

		/// <summary>
		/// The coroutine as an enumerator for the engine: each engine step runs one step of it and
		/// hands the engine what it yielded.
		/// </summary>
		public IEnumerator EnumerableRun()
		{
			while (true)
			{
				this.Run();
				if (this.IsFinished || this.LastException != null)
				{
					yield break;
				}

				yield return this.Current;
			}
		}
	}
}
