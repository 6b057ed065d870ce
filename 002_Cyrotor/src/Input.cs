/*
 * Static helper for the input layer. Log, LogWarning and LogError format a message and pass it,
 * with the caller's stack frames, to Diagnostics.LogInternal under the InputServices flag.
 * LogException forwards an exception under the same flag, and the keyboard methods forward
 * modifier-key queries to Cyrotor.Unity.Input.Input.
 */
using System;
using System.Diagnostics;
using Cyrotor;


public class Input
{
    private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.InputServices;

    public static void Assert(bool condition)
    {
        if (condition == false)
        {
            // Skipping one frame leaves this method out of the trace, and true asks for file and
            // line information in each frame.
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void Assert(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
    }

    public static void Assert(bool condition, string format, params object[] args)
    {
        if (condition == false)
        {  
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    public static void Log(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        // string.Format throws a FormatException when the format refers to an index past the end
        // of args, and an ArgumentNullException for a null format, so callers must match
        // placeholders to arguments.
        Diagnostics.LogInternal(UnityEngine.LogType.Log, Diagnostics.Flags.InputServices, string.Format(format, args), stackTrace.GetFrames());
    }

    public static void LogError(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(UnityEngine.LogType.Error, Diagnostics.Flags.InputServices, string.Format(format, args), stackTrace.GetFrames());
    }

    public static void LogException(Exception exception)
    {
        Diagnostics.LogException(Diagnostics.Flags.InputServices, exception);
    }

    public static void LogWarning(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(UnityEngine.LogType.Warning, Diagnostics.Flags.InputServices, string.Format(format, args), stackTrace.GetFrames());
    }

    #region Keyboard interface

    /// <summary>
    /// Each keyboard query returns the Unity-side answer unchanged, with nothing cached here.
    /// </summary>
    public static bool IsControlKeyDown()
    {
        return Cyrotor.Unity.Input.Input.IsControlKeyDown();
    }

    public static bool IsShiftKeyDown()
    {
        return Cyrotor.Unity.Input.Input.IsShiftKeyDown();
    }

    public static bool IsAltKeyDown()
    {
        return Cyrotor.Unity.Input.Input.IsAltKeyDown();
    }

    #endregion
}
