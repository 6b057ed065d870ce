/*
 * Static helpers that route assertions and log messages to Cyrotor Diagnostics under the _Gui
 * flag, each with a stack trace of the caller. Messages are built with string.Format from a format
 * string and arguments, and LogDebug only emits while the GUI service is in debug mode.
 */
using System;
using System.Diagnostics;

using Diagnostics = Cyrotor.Diagnostics;

public class Data
{
    /// <summary>
    /// Diagnostics category attached to every assertion and log sent from this class.
    /// </summary>
    private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags._Gui;

    public static void Assert(bool condition)
    {
        if (condition != true)
        {
            // Skipping one frame starts the trace at the caller of Assert rather than at this
            // helper, and true asks for file and line information.
            StackTrace stackTrace = new StackTrace(1, true);
            Diagnostics.AssertInternal(Data.DiagnosticsFlags, "Assertion failed.", stackTrace.GetFrames(), false, null, 0);
        }
    }

    /// <summary>
    /// Unlike the other overloads this one has no condition and reports a failure every time it is
    /// called.
    /// </summary>
    public static void Assert(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.AssertInternal(Data.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void Assert(bool condition, string format, params object[] args)
    {
        if (condition != true)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            Diagnostics.AssertInternal(Data.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
        }
    }

    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            Diagnostics.AssertInternal(Data.DiagnosticsFlags, "Argument should not be null.", stackTrace.GetFrames(), false, null, 0);
        }
    }

    public static void Log(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(UnityEngine.LogType.Log, Data.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogError(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(UnityEngine.LogType.Error, Data.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogException(Exception exception)
    {
        Diagnostics.LogException(Data.DiagnosticsFlags, exception);
    }

    public static void LogWarning(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(UnityEngine.LogType.Warning, Data.DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogDebug(string format, params object[] args)
    {
        if (Gui.GuiService.DebugMode == true)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            // The prefix is joined to the format before formatting, so the arguments still fill
            // the placeholders of the caller's format.
            Diagnostics.LogInternal(UnityEngine.LogType.Log, Data.DiagnosticsFlags, string.Format("[Debug] " + format, args), stackTrace.GetFrames(), false, null, 0);
        }
    }

    public static void CoroutineExceptionCb(object sender, Cyrotor.CoroutineExceptionEventArgs e)
    {
        // The exception text is passed as an argument to "{0}" rather than used as the format, so
        // braces inside it are not read as format items.
        Gui.LogError("{0}", e.Exception.ToString());
    }
}
