/*
 * Static logging and profiling helpers for AGE. Every public method except CoroutineExceptionCb
 * has two Conditional attributes, so a call is compiled in when either ENABLE_DIAGNOSTICS or
 * UNITY_EDITOR is defined where the call is made, and is dropped otherwise, along with the
 * evaluation of its arguments. The log methods format the message with string.Format, capture the
 * caller's stack and pass both to Cyrotor.Diagnostics.LogInternal under the AGE flag. Profiling
 * shares one static table of stopwatches keyed by identifier: StartProfiling creates an entry,
 * PauseProfiling and ResumeProfiling stop and restart it, and StopProfiling logs the total time
 * and removes the entry.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Diag = System.Diagnostics;
using Cyrotor;


public class Age
{
    /// <summary>
    /// Holds only profilings that have been started and not yet stopped. Because it is static,
    /// every caller shares it, so identifiers must be unique across all callers.
    /// </summary>
    private static Dictionary<string, Stopwatch> stopwatchesByIdentifiers = new Dictionary<string, Stopwatch>();


    /// <summary>
    /// Flag passed with every message and exception logged here, so all of them are filed under
    /// AGE.
    /// </summary>
    const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.AGE;

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void Assert(bool condition)
    {
        if (!condition)
        {
            Diag.StackTrace stack = new Diag.StackTrace(1, true);
        }
    }

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void Assert(string format, params object[] args)
    {
        Diag.StackTrace stack = new Diag.StackTrace(1, true);
    }


    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void Assert(bool condition, string format, params object[] args)
    {
        if (!condition)
        {
            Diag.StackTrace stack = new Diag.StackTrace(1, true);
        }

    }

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            Diag.StackTrace stack = new Diag.StackTrace(1, true);
        }
    }


    #region Diagnostics/Debugging functions : user API
    /// <summary>
    /// Classic log.
    /// </summary>

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void Log(string format, params object[] args)
    {
        // Skipping one frame leaves out Log itself, so the trace starts at the caller; true asks
        // for file and line information.
        Diag.StackTrace stack = new Diag.StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Log, DiagnosticsFlags, string.Format(format, args), stack.GetFrames(), false, null, 0);
    }
    /// <summary>
    /// Error log.
    /// </summary>

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void LogError(string format, params object[] args)
    {
        Diag.StackTrace stack = new Diag.StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Error, DiagnosticsFlags, string.Format(format, args), stack.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Log an exception, whether thrown by AGE or from your own code.
    /// </summary>

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void LogException(System.Exception exception)
    {
        Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    /// <summary>
    /// Warning log.
    /// </summary>

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void LogWarning(string format, params object[] args)
    {
        Diag.StackTrace stack = new Diag.StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Warning, DiagnosticsFlags, string.Format(format, args), stack.GetFrames(), false, null, 0);
    }


    /// <summary>
    /// Classic log.
    /// Same as Age.Log, but only active when the AGE manager is in debug mode.
    /// </summary>

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void LogDebug(string format, params object[] args)
    {
        // The manager's debug mode is read on each call, so nothing is printed unless it reports
        // debug mode at that moment.
        if (AgeManager.Instance.IsDebugMode)
        {
            Diag.StackTrace stack = new Diag.StackTrace(1, true);
            Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Log, DiagnosticsFlags, string.Format(format, args), stack.GetFrames(), false, null, 0);
        }
    }


    /// <summary>
    /// Trace logs for profiling performance, started by [Profiling]. Only active when the AGE manager is in debug mode.
    /// </summary>

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void LogProfiling(string format, params object[] args)
    {
        if (AgeManager.Instance.IsDebugMode)
        {
            Diag.StackTrace stack = new Diag.StackTrace(1, true);
            Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Log, DiagnosticsFlags, "[Profiling] " + string.Format(format, args), stack.GetFrames(), false, null, 0);
        }
    }

    /// <summary>
    /// Start to profile a portion of code. An identifier is required to track nested profilings. To end a given profiling, call Age.StopProfiling() with the same identifier.
    /// </summary>
    /// <param name="identifier"></param>
    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void StartProfiling(string identifier, bool startNow = true)
    {
        // The Begin line is logged before the duplicate check, so it appears even when the start
        // is rejected.
        LogProfiling(identifier + " - Begin");
        // A duplicate identifier leaves the existing stopwatch as it is: it is neither reset nor
        // restarted.
        if (!stopwatchesByIdentifiers.ContainsKey(identifier))
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatchesByIdentifiers.Add(identifier, stopwatch);

            // With startNow false, the stopwatch is registered stopped and measures nothing until
            // ResumeProfiling starts it.
            if (startNow)
            {
                stopwatch.Start();
            }
        }
        else
        {
            LogWarning("Trying to start a profiling using an identifier that already exists.");
        }
    }

    /// <summary>
    /// Stop to profile a portion of code that was started with Age.StartProfiling.
    /// </summary>
    /// <param name="identifier"></param>
    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void StopProfiling(string identifier)
    {
        Stopwatch stopwatch;
        if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
        {

            // The elapsed time is the sum of all running intervals. For example, run 40 ms, pause,
            // resume, run 25 ms more, then stop, and 65 ms is logged.
            stopwatch.Stop();
            LogProfiling(identifier + " - End ({0} ms)", stopwatch.ElapsedMilliseconds);
            // Removing the entry frees the identifier, so the same name can be profiled again.
            stopwatchesByIdentifiers.Remove(identifier);
        }
        else
        {
            LogWarning("Trying to stop a profiling using an identifier that doesn't exist.");
        }
    }

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void PauseProfiling(string identifier)
    {
        Stopwatch stopwatch;
        if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
        {
            // Stopping keeps the elapsed total, and ResumeProfiling continues counting from it.
            stopwatch.Stop();
        }
        else
        {
            LogWarning("Trying to pause a profiling using an identifier that doesn't exist.");
        }
    }

    [Diag.Conditional("ENABLE_DIAGNOSTICS")]
    [Diag.Conditional("UNITY_EDITOR")]
    public static void ResumeProfiling(string identifier)
    {
        Stopwatch stopwatch;
        if (stopwatchesByIdentifiers.TryGetValue(identifier, out stopwatch))
        {
            stopwatch.Start();
        }
        else
        {
            LogWarning("Trying to resume a profiling using an identifier that doesn't exist.");
        }
    }
    #endregion



   
    /// <summary>
    /// Has the shape of an event handler for coroutine failures and forwards the exception. Unlike
    /// the rest of the class it has no Conditional attribute, so calls to it are always kept.
    /// </summary>
    public static void CoroutineExceptionCb(object sender, CoroutineExceptionEventArgs e)
    {
        Cyrotor.Diagnostics.LogException(DiagnosticsFlags, e.Exception);
    }
}
