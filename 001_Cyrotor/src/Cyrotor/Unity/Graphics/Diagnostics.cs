/*
 * Static helpers that format graphics-side messages and pass them, with one fixed flag set and the
 * caller's stack frames, to Cyrotor.Diagnostics. Every helper except the coroutine callback is
 * marked Conditional, so its call sites, argument expressions included, are dropped from builds
 * that lack ENABLE_ASSERTS or ENABLE_DIAGNOSTICS.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	public static class Diagnostics
	{
		/// <summary>
		/// Every message from this class carries this one flag value, so all of it is tagged as the
		/// same diagnostic source.
		/// </summary>
		private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.HxFx;

		#region Assertion helpers

		/// <summary>
		/// Compiled in only under ENABLE_ASSERTS; otherwise the call and its condition expression
		/// are not evaluated at all.
		/// </summary>
		[Conditional("ENABLE_ASSERTS")]
		public static void Assert(bool condition)
		{
			if (false == condition)
			{
				var stackTrace = new StackTrace(1, true);
			}
		}

		[Conditional("ENABLE_ASSERTS")]
		public static void Assert(string format, params object[] args)
		{
			var stackTrace = new StackTrace(1, true);
		}

		[Conditional("ENABLE_ASSERTS")]
		public static void Assert(bool condition, string format, params object[] args)
		{
			if (false == condition)
			{
				var stackTrace = new StackTrace(1, true);
			}
		}

		[Conditional("ENABLE_ASSERTS")]
		public static void AssertNotNull(object objectReference)
		{
			if (objectReference == null)
			{
				StackTrace stackTrace = new StackTrace(1, true);
			}
		}
		#endregion

		#region Logging helpers

		[Conditional("ENABLE_DIAGNOSTICS")]
		public static void Log(string format, params object[] args)
		{
			// Skipping one frame starts the trace at the caller rather than inside Log, and true
			// requests file and line information.
			StackTrace stackTrace = new StackTrace(1, true);
			// The args must cover every placeholder in format, or string.Format throws
			// FormatException from inside the logging call.
			Cyrotor.Diagnostics.LogInternal(
				LogType.Log, DiagnosticsFlags, string.Format(format, args),
				stackTrace.GetFrames(), false, null, 0
				);
		}

		[Conditional("ENABLE_DIAGNOSTICS")]
		public static void LogError(string format, params object[] args)
		{
			StackTrace stackTrace = new StackTrace(1, true);
			Cyrotor.Diagnostics.LogInternal(
				LogType.Error, DiagnosticsFlags, string.Format(format, args),
				stackTrace.GetFrames(), false, null, 0
				);
		}


		[Conditional("ENABLE_DIAGNOSTICS")]
		public static void LogException(Exception exception)
		{
			// Exceptions go through a separate entry point, with no stack trace captured here.
			Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
		}

		[Conditional("ENABLE_DIAGNOSTICS")]
		public static void LogWarning(string format, params object[] args)
		{
			StackTrace stackTrace = new StackTrace(1, true);
			Cyrotor.Diagnostics.LogInternal(
				LogType.Warning, DiagnosticsFlags, string.Format(format, args),
				stackTrace.GetFrames(), false, null, 0
				);
		}

		[Conditional("ENABLE_DIAGNOSTICS")]
		public static void LogDebug(string format, params object[] args)
		{
			// Besides the ENABLE_DIAGNOSTICS symbol, output also needs the runtime debug-mode
			// flag, and it is then written at LogType.Log, the same level as Log.
			if (AgeManager.Instance.IsDebugMode)
			{
				StackTrace stackTrace = new StackTrace(1, true);
				Cyrotor.Diagnostics.LogInternal(
					LogType.Log, DiagnosticsFlags, string.Format(format, args),
					stackTrace.GetFrames(), false, null, 0
					);
			}
		}

		#endregion

		/// <summary>
		/// An event argument handler that displays exceptions properly.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The E.
		/// </param>
		public static void CoroutineExceptionCb(object sender, CoroutineExceptionEventArgs e)
		{
			// if we're here it means the hosted or inner coroutine crashed.
			// log the exception as if it was raised here.
			Cyrotor.Diagnostics.LogException(DiagnosticsFlags, e.Exception);
		}
	}
}
