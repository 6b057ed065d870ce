/*
 * Runs the application's startup sequence before handing over to the inherited scene loading.
 * Start forces the static constructors of every loaded subclass of Application, then logs the
 * application name, version and command line. It then runs, in order, the Steam restart check,
 * Steam initialization and the Steam user lookup, loads the registry, optionally applies display
 * settings, and finally calls Bootstrapper.Start. The display settings come from registry values:
 * ChangeDisplaySettings resolves a target resolution and calls Screen.SetResolution, then
 * UpdateWindow adjusts the native window through User32 for the borderless fullscreen-window mode.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;

using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    using Interop;
    using Interop.Steamworks;

    using Unity.Video;

    public class Bootloader : Bootstrapper
    {
        [SerializeField]
        private bool changeDisplaySettings = true;

        /// <summary>
        /// Hook for windowed mode: an override may change width and height through the refs, and
        /// returning true skips Screen.SetResolution altogether. The default returns false, so the
        /// resolution is set.
        /// </summary>
        protected virtual bool AdjustWindowRect(ref int width, ref int height)
        {
            return false;
        }

        protected override IEnumerator Start()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int assemblyIndex = 0; assemblyIndex < assemblies.Length; assemblyIndex++)
            {
                var assembly = assemblies[assemblyIndex];
                var applicationSubClasses = assembly.GetTypes().Where(iterator => iterator.IsSubclassOf(typeof(Application))).ToArray();
                for (int applicationSubClassIndex = 0; applicationSubClassIndex < applicationSubClasses.Length; applicationSubClassIndex++)
                {
                    Diagnostics.Log("[Bootloader] found application subclass in assembly: " + applicationSubClasses[applicationSubClassIndex].AssemblyQualifiedName);
                    // Runs the type's static constructor now, so any static setup in those
                    // subclasses has happened before Application's static members are read below.
                    RuntimeHelpers.RunClassConstructor(applicationSubClasses[applicationSubClassIndex].TypeHandle);
                }
            }

            Diagnostics.Log("[Bootloader] application name: " + Application.Name);
            Diagnostics.Log("[Bootloader] version: " + Application.Version);
            Diagnostics.Log("[Bootloader] command line: " + Environment.CommandLine);

            // Each step is awaited before the next. When the restart check asks to quit, that
            // coroutine never returns, so initialization and the registry load happen only when
            // the process keeps running.
            yield return StartCoroutine(SteamRestartAppIfNecessary());
            yield return StartCoroutine(SteamInitialize());
            yield return StartCoroutine(SteamGetSteamUserName());

            // Loaded before ChangeDisplaySettings, which reads the display values from
            // Application.Registry.
            Application.LoadRegistry();

            if (changeDisplaySettings)
            {
                yield return this.StartCoroutine(this.ChangeDisplaySettings());
            }

            yield return this.StartCoroutine(base.Start());
        }

        protected virtual IEnumerator UpdateWindow(string displayMode)
        {
            // Yields one frame first, so the window is looked up after the frame in which
            // SetResolution was requested.
            yield return null;

            // The window is found by a title equal to Application.Name; if none matches, nothing
            // changes.
            IntPtr windowHandle = User32.FindWindow(null, Application.Name);
            if (windowHandle != IntPtr.Zero)
            {
                int style = (int)User32.GetWindowLongPtr(windowHandle, User32.WindowLongFlags.GWL_STYLE);
                // Only the borderless 'fullscreenwindow' mode changes the window; other modes are
                // left as they are.
                if (displayMode.Equals("fullscreenwindow", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Clears the border and dialog-frame style bits, removing the title bar and
                    // frame. It then moves the window to the top-left corner at the desktop's
                    // size.
                    style &= ~(int)(User32.WindowStylesFlags.WS_BORDER | User32.WindowStylesFlags.WS_DLGFRAME);
                    User32.SetWindowLong(windowHandle, User32.WindowLongFlags.GWL_STYLE, style);

                    int x = 0;
                    int y = 0;
                    User32.SetWindowPos(windowHandle, (IntPtr)User32.SpecialWindowHandles.HWND_NOTOPMOST, x, y, UnityEngine.Screen.currentResolution.width, UnityEngine.Screen.currentResolution.height, User32.SetWindowPosFlags.SWP_DRAWFRAME);

                    User32.SetWindowLongPtr(windowHandle, User32.WindowLongFlags.GWL_STYLE, style);
                    User32.SetWindowLongPtr(windowHandle, User32.WindowLongFlags.GWL_STYLE, style);
                }
            }
        }

        private IEnumerator ChangeDisplaySettings()
        {
            // The display mode defaults to 'fullscreen'. Comparisons ignore case, and any value
            // other than the two modes counts as windowed.
            string displayMode = Application.Registry.GetValue(VideoManager.Registers.DisplayMode, "fullscreen");
            bool fullscreen = displayMode.Equals("fullscreen", StringComparison.InvariantCultureIgnoreCase);
            bool fullscreenWindow = displayMode.Equals("fullscreenwindow", StringComparison.InvariantCultureIgnoreCase);
            int refreshRate = Application.Registry.GetValue(VideoManager.Registers.RefreshRate, UnityEngine.Screen.currentResolution.refreshRate);
            var targetResolution = UnityEngine.Screen.currentResolution;
            try
            {
                // The fallback has the form width x height (refresh), taken from the current
                // desktop mode, and is used when the registry holds no resolution value.
                string fallbackResolution = string.Format("{0}x{1} ({2})", UnityEngine.Screen.currentResolution.width, UnityEngine.Screen.currentResolution.height, UnityEngine.Screen.currentResolution.refreshRate);
                var activeScreenResolutionArray = Application.Registry.GetValue(VideoManager.Registers.Resolution, fallbackResolution).Split(VideoManager.ResolutionSeparators, StringSplitOptions.RemoveEmptyEntries);

                // Fewer than two parts leave the display untouched. For example, parts "1280",
                // "720" and "144" give 1280x720 at 144 Hz, with the third part replacing the
                // refresh rate read from the registry. A non-numeric part throws and is logged by
                // the catch below.
                if (2 <= activeScreenResolutionArray.Length)
                {
                    targetResolution.width = int.Parse(activeScreenResolutionArray[0].Trim());
                    targetResolution.height = int.Parse(activeScreenResolutionArray[1].Trim());
                    targetResolution.refreshRate = refreshRate;

                    if (3 <= activeScreenResolutionArray.Length)
                    {
                        targetResolution.refreshRate = int.Parse(activeScreenResolutionArray[2].Trim());
                    }

                    // Borderless fullscreen-window mode always uses the desktop size, whatever the
                    // stored resolution says.
                    if (fullscreenWindow)
                    {
                        targetResolution.width = UnityEngine.Screen.currentResolution.width;
                        targetResolution.height = UnityEngine.Screen.currentResolution.height;
                    }

                    // Looks for a supported mode with the same size and the refresh rate read from
                    // the registry. On a match, that mode replaces the target; otherwise the
                    // parsed values are kept.
                    foreach(var iterator in UnityEngine.Screen.resolutions)
                    {
                        if(iterator.width == targetResolution.width && iterator.height == targetResolution.height && iterator.refreshRate == refreshRate)
                        {
                            targetResolution = iterator;
                            break;
                        }
                    }

                    Diagnostics.Log("[Bootloader] changing display settings to " + targetResolution.width + "x" + targetResolution.height + ", " + targetResolution.refreshRate + "Hz.");

                    var width = targetResolution.width;
                    var height = targetResolution.height;

                    bool displayResolutionCanBeChanged = true;
                    if (!fullscreen && !fullscreenWindow)
                    {
                        if (AdjustWindowRect(ref width, ref height))
                        {
                            displayResolutionCanBeChanged = false;
                        }
                    }

                    if (displayResolutionCanBeChanged)
                    {
                        // For 'fullscreenwindow' the fullscreen flag is false, so Unity opens a
                        // window that UpdateWindow then makes borderless.
                        UnityEngine.Screen.SetResolution(width, height, fullscreen, targetResolution.refreshRate);
                    }
                }
            }
            catch (Exception exception)
            {
                Diagnostics.LogError("[Bootloader] exception caught: " + exception);
            }

            // Runs after the try block, so the window style is still updated even when parsing
            // failed.
            yield return this.StartCoroutine(UpdateWindow(displayMode));
        }

        private IEnumerator SteamGetSteamUserName()
        {
            // Without a Steam user, the application's user id and name are left unchanged.
            SteamUser steamUser = SteamAPI.SteamUser;
            if (steamUser != null)
            {
                SteamID steamID = steamUser.SteamID;
                string playerName = SteamAPI.SteamFriends.GetFriendPersonaName(steamID);

                Diagnostics.LogWarning("[Bootloader] Steam user id is '{0}'.", playerName);

                // Stores the account id part of the Steam id and the persona name as the
                // application's user identity.
                Application.UserUniqueID = steamID.AccountID;
                Application.UserName = playerName;
            }

            yield break;
        }

        private IEnumerator SteamInitialize()
        {
            SteamAPI.Init();

            yield break;
        }

        private IEnumerator SteamRestartAppIfNecessary()
        {
            // A true result means this process should not continue. When steam_appid.txt exists, a
            // message box is shown first, warning that the file may keep the Steam client from
            // launching.
            if (SteamAPI.RestartAppIfNecessary(Application.SteamAppID))
            {
                if (System.IO.File.Exists("steam_appid.txt"))
                {
                    var messageText =
                        "Steam is not running or the game wasn't started through Steam.\n\nWarning: the Steam client might not be launched automatically unless you delete the 'steam_appid.txt' text file from the game directory.";
                    uint messageType = 0x00001030;
                    User32.MessageBox(new IntPtr(0), messageText, Application.Name, messageType);
                }

                UnityEngine.Application.Quit();

                // Quit does not stop the coroutine at once, so it waits here indefinitely and
                // Start never moves on to initializing Steam.
                while (true)
                    yield return new WaitForSeconds(0.2f);
            }
        }
    }
}
