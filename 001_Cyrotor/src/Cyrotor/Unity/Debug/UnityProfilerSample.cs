/*
 * A disposable struct for using blocks around a named sample; its constructor and Dispose both
 * test Thread.IsMainThread.
 */
namespace Cyrotor.Unity.Debug
{
	using System;
	using Cyrotor.Threading;
	using UnityEngine;

	public struct UnityProfilerSample : IDisposable
	{
		public UnityProfilerSample(string sampleName)
		{
			if (Thread.IsMainThread)
			{
			}
		}

		public void Dispose()
		{
			if (Thread.IsMainThread)
			{
			}
		}
	}
}
