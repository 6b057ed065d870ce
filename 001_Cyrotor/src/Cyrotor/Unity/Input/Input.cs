#define ENABLE_DIAGNOSTICS

namespace Cyrotor.Unity.Input
{
    using System;
    using System.Diagnostics;
    using Cyrotor.Unity.Framework;
    using UnityEngine;

    public class Input
    {
        private static Cyrotor.WeakReference<IInputService> inputServiceWeakRef = null;

        private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Input;

        public enum KeyModifier
        {
            None = 0,
            Ctrl = 1,
            Shift = 2,
            Alt = 4,
            WindowsOrApple = 8
        }

        public enum MouseButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
            None = 4
        }

        public static void Assert(bool condition)
        {
            #if ENABLE_DIAGNOSTICS
            if (!condition)
            {
                StackTrace callstack = new StackTrace(1, true);
            }
            #endif
        }

        public static void Assert(string format, params object[] args)
        {
            #if ENABLE_DIAGNOSTICS
            StackTrace callstack = new StackTrace(1, true);
            #endif
        }

        public static void Assert(bool condition, string format, params object[] args)
        {
            #if ENABLE_DIAGNOSTICS
            if (!condition)
            {
                StackTrace callstack = new StackTrace(1, true);
            }
            #endif
        }

        public static void AssertNotNull(object objectReference)
        {
            #if ENABLE_DIAGNOSTICS
            if (objectReference == null)
            {
                StackTrace callstack = new StackTrace(1, true);
            }
            #endif
        }

        public static void Log(string format, params object[] args)
        {
            #if ENABLE_DIAGNOSTICS
            StackTrace callstack = new StackTrace(1, true);
            Diagnostics.LogInternal(LogType.Log, Diagnostics.Flags.Input, string.Format(format, args), callstack.GetFrames(), false);
            #endif
        }

        public static void LogError(string format, params object[] args)
        {
            #if ENABLE_DIAGNOSTICS
            StackTrace callstack = new StackTrace(1, true);
            Diagnostics.LogInternal(LogType.Error, Diagnostics.Flags.Input, string.Format(format, args), callstack.GetFrames(), false);
            #endif
        }

        public static void LogException(Exception exception)
        {
            Diagnostics.LogException(Diagnostics.Flags.Input, exception);
        }

        public static void LogWarning(string format, params object[] args)
        {
            #if ENABLE_DIAGNOSTICS
            StackTrace callstack = new StackTrace(1, true);
            Diagnostics.LogInternal(LogType.Warning, Diagnostics.Flags.Input, string.Format(format, args), callstack.GetFrames(), false);
            #endif
        }

        public static IInputService InputService
        {
            get
            {
                if (inputServiceWeakRef == null || !inputServiceWeakRef.IsAlive || inputServiceWeakRef.Target == null)
                {
                    Cyrotor.Unity.Input.Input.inputServiceWeakRef = Services.GetServiceWeakRef<IInputService>();
                    Cyrotor.Unity.Input.Input.AssertNotNull(Cyrotor.Unity.Input.Input.inputServiceWeakRef);
                    Cyrotor.Unity.Input.Input.AssertNotNull(Cyrotor.Unity.Input.Input.inputServiceWeakRef.Target);
                }
                return Cyrotor.Unity.Input.Input.inputServiceWeakRef.Target;
            }
        }

        public static bool IsControlKeyDown()
        {
            return UnityEngine.Input.GetKey(KeyCode.LeftControl) || UnityEngine.Input.GetKey(KeyCode.RightControl);
        }

        public static bool IsShiftKeyDown()
        {
            return UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);
        }

        public static bool IsAltKeyDown()
        {
            return UnityEngine.Input.GetKey(KeyCode.LeftAlt) || UnityEngine.Input.GetKey(KeyCode.RightAlt);
        }

        public static bool IsWindowsAppleKeyDown()
        {
            return UnityEngine.Input.GetKey(KeyCode.LeftCommand) || UnityEngine.Input.GetKey(KeyCode.RightCommand);
        }
    }
}
