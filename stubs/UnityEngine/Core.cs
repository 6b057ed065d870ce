// Stand-in for the Unity engine: application, time, logging, preferences, screen, system info and input (no key is ever pressed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
    public static class Application
    {
        // The host sets it to the data folder inside the game's folder, as in a player build: dataPath + "/.." is the game's folder.
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");
        // Under the user's data folder, which is created as it is asked for (a new user's first start has none yet).
        public static string persistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Cyrotor");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static bool isPlaying { get; set; } = true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static int targetFrameRate { get; set; } = -1;
        public static string unityVersion => "5.6.0f3";
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Cyrotor";
        internal static bool quitRequested;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        /// <summary>
        /// Both events run on the thread that logged, in this order, and always with an empty stack
        /// trace. Unity raises logMessageReceived only on the main thread and hands both events the
        /// stack trace.
        /// </summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        // Quit is asked: the frame loop ends the frame, sends OnApplicationQuit and stops.
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// Only writes the address to standard output, unlike Unity, which opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        /// <summary>
        /// No file is written, unlike Unity, which saves the game view as a PNG.
        /// </summary>
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
    }

    public static class Time
    {
        /// <summary>
        /// Starts when Time is first set up, so realtimeSinceStartup counts from then rather than
        /// from the start of the game as in Unity.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        // Advanced by the frame loop at each frame.
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float smoothDeltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get; internal set; }
        // Above 0, each frame advances time by 1 / captureFramerate whatever the real time taken.
        public static int captureFramerate { get; set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            var line = type switch { LogType.Log => text, LogType.Warning => "Warning: " + text, _ => type + ": " + text };
            if (type == LogType.Log || type == LogType.Warning) Console.WriteLine(line); else Console.Error.WriteLine(line);
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        /// <summary>
        /// Formats with the invariant culture, where Unity uses the current one. For example, 1.5
        /// through "{0}" gives "1.5" here even on a machine whose culture writes "1,5".
        /// </summary>
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, message);
        /// <summary>
        /// Always checked here. In Unity, Debug.Assert calls are compiled out of builds without
        /// assertions.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    // Stored in an XML file under persistentDataPath, written at each Save.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var e in XDocument.Load(FilePath).Root.Elements())
                        values[(string)e.Attribute("key")] = e.Name.LocalName switch
                        {
                            "int" => int.Parse(e.Value, CultureInfo.InvariantCulture),
                            "float" => float.Parse(e.Value, CultureInfo.InvariantCulture),
                            _ => e.Value
                        };
                return values;
            }
        }

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        // At quit, as Unity does.
        internal static void SaveIfUsed() { if (values != null) Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XDocument(new XElement("PlayerPrefs", Values.Select(kv => new XElement(kv.Value is int ? "int" : kv.Value is float ? "float" : "string",
                new XAttribute("key", kv.Key), Convert.ToString(kv.Value, CultureInfo.InvariantCulture))))).Save(FilePath);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    // A fixed screen: 1920 x 1080 windowed, resolution changes are recorded.
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
        public static bool showCursor { get; set; } = true;
        public static bool lockCursor { get; set; }
        /// <summary>
        /// Takes effect at once, while Unity switches only after the current frame ends.
        /// currentResolution then follows the new size, always at 60 Hz.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public static int graphicsShaderLevel => 50;
        public static int graphicsMemorySize => 1024;
        public static string graphicsDeviceVersion => "Null device";
        public static string graphicsDeviceName => "Null device";
        public static string graphicsDeviceVendor => "None";
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static bool graphicsMultiThreaded => false;
        public static bool supportsComputeShaders => false;
        /// <summary>
        /// Reports the memory the garbage collector may use, not the installed memory as in Unity.
        /// For example, 17179869184 bytes give 17179869184 / 1048576 = 16384.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string processorType => "Unknown";
        public static string operatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// Uses the machine name, so two computers with the same name share it, where Unity gives a
        /// per-device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
    }

    public static class QualitySettings
    {
        static int level;
        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => level;
        /// <summary>
        /// The index is only stored, unchecked, and no rendering setting changes, unlike Unity,
        /// which applies the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
    }


    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    // No device: no key or button is ever down, the mouse stays where it is, no text is typed.
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool anyKeyDown => false;
        public static string inputString => "";
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Keypad0 = 256, Keypad1 = 257, Keypad2 = 258,
        Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F2 = 283,
        F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, Alpha0 = 48, Alpha1 = 49,
        Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57, Hash = 35, Plus = 43, Minus = 45, Equals = 61,
        Greater = 62, A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107,
        L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119,
        X = 120, Y = 121, Z = 122, Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, AltGr = 313, Help = 315, Print = 316, Break = 318, Menu = 319, Mouse0 = 323, Joystick1Button0 = 350
    }
}
