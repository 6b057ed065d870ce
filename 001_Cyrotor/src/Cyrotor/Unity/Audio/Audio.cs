/*
 * Audio-tagged logging helpers. Each Log method captures the caller's stack with file info by
 * skipping its own frame, formats the message with string.Format, and passes both to
 * Cyrotor.Diagnostics.LogInternal under the Audio flag. string.Format throws when args do not
 * match the format placeholders.
 */
namespace Cyrotor.Unity.Audio
{
    #region Using Directives

    using System;

    using JetBrains.Annotations;

    using Diag = System.Diagnostics;

    #endregion

    public class Audio
    {
        #region Constants

        /// <summary>
        /// Name keys for audio module events; the field is static but not readonly, so it can be
        /// reassigned.
        /// </summary>
        public static class ModuleEvents
        {
            #region Constants

            public static StaticString ChangeMusicIntervalDuration = (StaticString)"ChangeMusicIntervalDuration";

            #endregion
        }

        private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Audio;

        #endregion

        [ContractAnnotation("halt <= condition: false")]
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                var stackTrace = new Diag.StackTrace(1, true);
            }
        }

        [ContractAnnotation("halt <=")]
        public static void Assert(string format, params object[] args)
        {
            var stackTrace = new Diag.StackTrace(1, true);
        }

        [ContractAnnotation("halt <= condition: false")]
        public static void Assert(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                var stackTrace = new Diag.StackTrace(1, true);
            }
        }

        [ContractAnnotation("halt <= objectReference: null")]
        public static void AssertNotNull(object objectReference)
        {
            if (objectReference == null)
            {
                var stackTrace = new Diag.StackTrace(1, true);
            }
        }

        /// <summary>
        /// Builds the stack trace before formatting, so the frames start at the caller of Log.
        /// </summary>
        public static void Log(string format, params object[] args)
        {
            var stackTrace = new Diag.StackTrace(1, true);
            Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Log, Diagnostics.Flags.Audio, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
        }

        public static void LogError(string format, params object[] args)
        {
            var stackTrace = new Diag.StackTrace(1, true);
            Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Error, Diagnostics.Flags.Audio, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
        }

        /// <summary>
        /// Passes the exception as is, with no stack capture or formatting of its own.
        /// </summary>
        public static void LogException(System.Exception exception)
        {
            Cyrotor.Diagnostics.LogException(Diagnostics.Flags.Audio, exception);
        }

        public static void LogWarning(string format, params object[] args)
        {
            var stackTrace = new Diag.StackTrace(1, true);
            Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Warning, Diagnostics.Flags.Audio, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
        }
    }
}
