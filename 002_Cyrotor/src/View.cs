/*
 * Static front for the View diagnostics channel: each call forwards to Cyrotor.Diagnostics tagged
 * with the View flag. Asserts and message logs capture a StackTrace that skips one frame, so the
 * reported frames start at the code that called these helpers and not inside this class.
 * LogException passes the exception on without building a trace here.
 */
#region

using System;
using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

#endregion

/// <summary>
///     Simple and effect diagnostics, logging and exception handling API.
/// </summary>
public static class View
{
    #region Constants

    /// <summary>
    /// A single flag tags every message and assert sent from this class.
    /// </summary>
    private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.View;

    #endregion

    #region Public Methods

    /// <summary>
    /// Asserts the specified condition.
    /// </summary>
    /// <param name="condition">if set to <c>true</c> the condition.</param>
    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition)
    {
        if (!condition)
        {
            // StackTrace(1, true) skips this method's own frame and includes file and line
            // information.
            StackTrace stackTrace = new StackTrace(1, true);
            Cyrotor.Diagnostics.OnAssertReached(DiagnosticsFlags, stackTrace.GetFrames());
        }
    }


    /// <summary>
    /// Asserts the specified message format.
    /// </summary>
    /// <param name="format">The message format.</param>
    /// <param name="args">The arguments.</param>
    [ContractAnnotation("halt <=")]
    public static void Assert(string format, params object[] args)
    {
        // This overload has no condition, so every call reports an assert; the annotation tells
        // JetBrains analysis that it does not return normally.
        StackTrace stackTrace = new StackTrace(1, true);
        Cyrotor.Diagnostics.OnAssertReached(DiagnosticsFlags, stackTrace.GetFrames());
    }

    /// <summary>
    /// Asserts the specified condition.
    /// </summary>
    /// <param name="condition">if set to <c>true</c> the condition.</param>
    /// <param name="format">The message format.</param>
    /// <param name="args">The arguments.</param>
    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition, string format, params object[] args)
    {
        if (!condition)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            Cyrotor.Diagnostics.OnAssertReached(DiagnosticsFlags, stackTrace.GetFrames());
        }
    }

    /// <summary>
    /// Reports an assert when the reference is null, as used on services and empires throughout the
    /// view code.
    /// </summary>
    [ContractAnnotation("halt <= objectReference: null")]
    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            StackTrace stackTrace = new StackTrace(1, true);
            Cyrotor.Diagnostics.OnAssertReached(DiagnosticsFlags, stackTrace.GetFrames());
        }
    }

    public static void Log(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        // The message is built with string.Format before logging, so Log("{0} ships", 3) logs "3
        // ships", and a malformed placeholder makes string.Format throw a FormatException.
        Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogError(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        // Same path as Log, tagged as an error.
        Cyrotor.Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    public static void LogException(Exception exception)
    {
        // The exception goes through unchanged, with no stack capture here.
        Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    public static void LogWarning(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        // Same path as Log, tagged as a warning.
        Cyrotor.Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }
    #endregion
}
