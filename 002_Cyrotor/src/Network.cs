/*
 * Static logging helpers for networking code, all tagged with the Debug diagnostics flag. Log,
 * LogWarning and LogError format their message with string.Format and pass it to
 * Diagnostics.LogInternal with the frames of a stack trace starting at the caller. LogException
 * forwards the exception directly.
 */
using System.Diagnostics;
using Cyrotor;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

public class Network
{
    /// <summary>
    /// Passed with every log call here, grouping these messages under one diagnostics flag.
    /// </summary>
    private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Debug;

    public static void Assert(bool condition)
    {
        if (condition)
        {
            return;
        }

        StackTrace diagnosticsStackTrace = new StackTrace(1, true);
    }

    public static void Assert(string format, params object[] args)
    {
        StackTrace diagnosticsStackTrace = new StackTrace(1, true);
    }

    public static void Assert(bool condition, string format, params object[] args)
    {
        if (!condition)
        {
            StackTrace diagnosticsStackTrace = new StackTrace(1, true);
        }
    }

    public static void AssertNotNull(object objectReference)
    {
        if (objectReference != null)
        {
            return;
        }

        StackTrace diagnosticsStackTrace = new StackTrace(1, true);
    }

    public static void Log(string format, params object[] args)
    {
        // Skipping one frame drops this method, so the first frame is the caller; true asks for
        // file and line information.
        StackTrace diagnosticsStackTrace = new StackTrace(1, true);
        // A placeholder index beyond the supplied args makes string.Format throw a FormatException
        // before anything is logged.
        Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args),
            diagnosticsStackTrace.GetFrames(), false, null, 0);
    }

    public static void LogError(string format, params object[] args)
    {
        // The same frame skipping applies, so error reports point at the calling line.
        StackTrace diagnosticsStackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args),
            diagnosticsStackTrace.GetFrames(), false, null, 0);
    }

    public static void LogException(System.Exception exception)
    {
        Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    public static void LogWarning(string format, params object[] args)
    {
        StackTrace diagnosticsStackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args),
            diagnosticsStackTrace.GetFrames(), false, null, 0);
    }

    public static void LogDebug(string format, params object[] args)
    {
    }
}
