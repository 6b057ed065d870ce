/*
 * Extends the framework runtime by registering its state machine states at construction and
 * provides static logging helpers. Log, LogWarning and LogError format the message with
 * string.Format, capture the caller's stack frames and forward both to the diagnostics logger
 * under the runtime-logs flag, while LogException passes the exception straight through. The
 * public static fields hold shared network ports, a mod directory and a version string that any
 * code can read or change.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor;
using System;
using System.Diagnostics;

public class Runtime : Cyrotor.Unity.Runtime.Runtime
{
    /// <summary>
    /// Every message from these helpers is tagged with this one flag, so filtering on it selects
    /// all runtime logs.
    /// </summary>
    private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.RuntimeLogs;

    public static ushort SteamPort = 8766;
    public static ushort GamePort = 27015;
    public static ushort QueryPort = 27016;
    public static string ModDir = "endlessspace2";
    public static string Version = "1.0.0.0";

    public Runtime()
    {
        // The bootstrapper is registered as the initial state, so the machine starts there, and
        // the other two are registered as ordinary states.
        this.FiniteStateMachine.RegisterInitialState(new RuntimeState_Bootstrapper());
        this.FiniteStateMachine.RegisterState(new RuntimeState_OutGame());
        this.FiniteStateMachine.RegisterState(new RuntimeState_Lobby());
    }

    public static void Assert(bool condition)
    {
        if (!condition)
        {
            var stackTrace = new StackTrace(1, true);
        }
    }

    public static void Assert(string format, params object[] args)
    {
        var stackTrace = new StackTrace(1, true);
    }

    public static void Assert(bool condition, string format, params object[] args)
    {
      if (!condition)
      {
        var stackTrace = new StackTrace(1, true);
      }
    }

    public static void AssertNotNull(object objectReference)
    {
      if (objectReference == null)
      {
        var stackTrace = new StackTrace(1, true);
      }
    }

    public static void Log(string format, params object[] args)
    {
        // Skipping one frame drops this helper itself, so the first frame passed on is the
        // caller's, and true requests file and line info.
        var stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Log, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogError(string format, params object[] args)
    {
        var stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Error, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogException(Exception exception)
    {
        Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    public static void LogWarning(string format, params object[] args)
    {
        var stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Warning, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogDebug(string format, params object[] args)
    {
    }
}
