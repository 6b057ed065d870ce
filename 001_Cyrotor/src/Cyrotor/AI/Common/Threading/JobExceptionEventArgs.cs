namespace Cyrotor.AI.Common.Threading
{
	using System;

	/// <summary>
	/// Carries the exception that a job's Run threw.
	/// </summary>
	public class JobExceptionEventArgs : EventArgs
	{
		public JobExceptionEventArgs(Exception exception)
		{
			this.Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
