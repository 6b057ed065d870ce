/*
 * Holds, persists and applies the video options: display mode, resolution, refresh rate, vsync,
 * quality level, target frame rate, cursor confinement and battle film grain. Each value is stored
 * in Application.Registry under a "Settings/Video/" key. BindServices registers the manager as
 * IVideoOptionsService, loads the saved values and applies them through ChangeDisplaySettings and
 * the property setters. ChangeDisplaySettings matches the wanted mode against Screen.resolutions,
 * saves it and calls Screen.SetResolution. It then starts a coroutine that, one frame later,
 * restyles the Win32 window, re-confines the cursor and raises ResolutionChange. With
 * ApplyImmediate false, the display setters only record values until ChangeDisplaySettings runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Interop;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;
using Cyrotor.Xml.Serialization;

using UnityEngine;


namespace Cyrotor.Unity.Video
{
    public class VideoManager : Manager, IVideoOptionsService, IService
    {
        #region Constants

        /// <summary>
        /// Registry keys, each made of the "Settings/Video/" prefix and an option name. The
        /// BattleFilmGrain key is also read directly by VideoBattleFilmGrainChangeEventArgs.
        /// </summary>
        public static class Registers
        {
            #region Constants

            public static StaticString BattleFilmGrain = VideoManager.RegistryPathPrefix + "BattleFilmGrain";
            public static StaticString DisplayMode = VideoManager.RegistryPathPrefix + "DisplayMode";
            public static StaticString Fullscreen = VideoManager.RegistryPathPrefix + "Fullscreen";
            public static StaticString LockCursor = VideoManager.RegistryPathPrefix + "LockCursor";
            public static StaticString QualityLevel = VideoManager.RegistryPathPrefix + "QualityLevel";
            public static StaticString RefreshRate = VideoManager.RegistryPathPrefix + "RefreshRate";
            public static StaticString Resolution = VideoManager.RegistryPathPrefix + "Resolution";
            public static StaticString TargetFrameRate = VideoManager.RegistryPathPrefix + "TargetFrameRate";
            public static StaticString VSyncCount = VideoManager.RegistryPathPrefix + "VSyncCount";

            #endregion
        }

        /// <summary>
        /// Splitting on these characters with RemoveEmptyEntries turns "1920x1080 (60 Hz)" into
        /// "1920", "1080", "60", "Hz". Parsers in this file read only the first three tokens.
        /// </summary>
        public static char[] ResolutionSeparators = new char[] { 'x', ' ', '(', ')' };
        private static readonly StaticString RegistryPathPrefix = "Settings/Video/";

        /// <summary>
        /// Win32 values passed to SetWindowPos and MonitorFromWindow.
        /// </summary>
        private const int HWND_NOTOPMOST = -2;
        private const uint MONITOR_DEFAULTTONEAREST = 2u;

        #endregion

        #region Fields

        private bool lockCursor;
        /// <summary>
        /// Set while an OnVideoResolutionChange coroutine is pending, so that repeated
        /// ChangeDisplaySettings calls within the same frame start it only once.
        /// </summary>
        private bool resolutionChanged;
        /// <summary>
        /// Compared case-insensitively against "fullscreen" (exclusive), "fullscreenwindow"
        /// (borderless at desktop size) and "window".
        /// </summary>
        private string displayMode = "Fullscreen";
        /// <summary>
        /// Empty until the QualityLevel getter or setter resolves a name; empty means no level has
        /// been chosen yet.
        /// </summary>
        private string qualityLevel = string.Empty;
        private int qualityLevelIndex = -1;
        /// <summary>
        /// All zeros until BindVideoOptionsService seeds it from Screen.currentResolution.
        /// </summary>
        private UnityEngine.Resolution resolution = new UnityEngine.Resolution() { width = 0, height = 0, refreshRate = 0 };
        private int vsyncCount = 1;
        private bool battleFilmGrain = true;

        #endregion

        #region Public events

        public event EventHandler<VideoResolutionChangeEventArgs> ResolutionChange;
        public event EventHandler<VideoQualityLevelChangeEventArgs> BeforeQualityChange;
        public event EventHandler<VideoQualityLevelChangeEventArgs> QualityChange;
        public event EventHandler<VideoBattleFilmGrainChangeEventArgs> BattleFilmGrainChange;

        #endregion

        #region Constructors

        public VideoManager()
        {
            // Off by default, so the display setters used during loading or option editing do not
            // reapply the screen mode on every change.
            this.ApplyImmediate = false;
        }

        #endregion

        #region Public properties

        public bool ApplyImmediate { get; set; }

        public bool BattleFilmGrain
        {
            get
            {
                return this.battleFilmGrain;
            }

            set
            {
                // The registry is written before the event is raised, because the event args read
                // the value back from the registry.
                if (value != this.battleFilmGrain)
                {
                    this.battleFilmGrain = value;
                    Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.BattleFilmGrain, this.battleFilmGrain);
                    this.OnBattleFilmGrainChange();
                }
            }
        }

        public string DisplayMode
        {
            get
            {
                return this.displayMode;
            }

            set
            {
                if (value != this.displayMode)
                {
                    this.displayMode = value;
                    if (this.ApplyImmediate)
                    {
                        this.ChangeDisplaySettings();
                    }
                }
            }
        }

        public bool LockCursor
        {
            get
            {
                return this.lockCursor;
            }

            set
            {
                if (value != this.lockCursor)
                {
                    this.lockCursor = value;
                    Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.LockCursor, this.lockCursor);
                }

                // The cursor lock state is applied even when the value is unchanged.
                // OnApplicationFocus relies on this to re-confine the cursor.
                if (lockCursor)
                {
                    Cursor.lockState = CursorLockMode.Confined;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                }
            }
        }

        public string QualityLevel
        {
            get
            {
                // On first read with nothing chosen, the getter asks the overridable first-launch
                // hook for an index and caches the name. It does not write the registry.
                if (!string.IsNullOrEmpty(this.qualityLevel))
                {
                    return this.qualityLevel;
                }

                this.qualityLevelIndex = GetQualitySettingsIndexForFirstLaunch();
                this.qualityLevel = QualitySettings.names[this.qualityLevelIndex];
                return this.qualityLevel;
            }

            set
            {
                // A name not found in QualitySettings.names is silently ignored. A matching name
                // is applied even if it is already current, so both quality events fire again.
                for (int i = 0; i < QualitySettings.names.Length; ++i)
                {
                    string qualityLevelName = QualitySettings.names[i];
                    if (qualityLevelName == value)
                    {
                        this.qualityLevel = value;
                        this.qualityLevelIndex = i;
                        OnBeforeQualityLevelChange();
                        Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.QualityLevel, this.qualityLevel);
                        Diagnostics.Log("Setting the general quality level to '{0}'.", i);
                        QualitySettings.SetQualityLevel(i, true);
                        // vSyncCount is reassigned after the level switch, since a Unity quality
                        // level carries its own vsync setting, which would otherwise replace the
                        // user's choice.
                        QualitySettings.vSyncCount = this.vsyncCount;
                        OnQualityLevelChange();
                        break;
                    }
                }
            }
        }

        public int RefreshRate
        {
            get
            {
                return this.resolution.refreshRate;
            }

            // Only a mode listed in Screen.resolutions at the current width and height with the
            // requested rate is accepted; otherwise the resolution stays as it is.
            set
            {
                if (value != this.resolution.refreshRate)
                {
                    Resolution[] resolutions = Screen.resolutions;
                    foreach (Resolution r in resolutions)
                    {
                        if (r.width == this.resolution.width && r.height == this.resolution.height && r.refreshRate == value)
                        {
                            this.resolution = r;
                            if (this.ApplyImmediate)
                            {
                                this.ChangeDisplaySettings();
                            }
                        }
                    }
                }
            }
        }

        public string Resolution
        {
            get
            {
                // Produces "width x height (rate)" with no spaces around the x, for example
                // "1920x1080 (60)". This is the form saved under Registers.Resolution and parsed
                // back by the setter.
                return string.Format("{0}x{1} ({2})", this.resolution.width, this.resolution.height, this.resolution.refreshRate);
            }

            set
            {
                // Let's parse "value", be it "1024x7688 (60 Hz)", "1024x7688", "1024x 7688" or "1024 x 7688" ...
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // For "1280x720" only two tokens come back, so the current refresh rate is
                        // kept. "1280x720 (144)" sets it to 144.
                        string[] resolutions = value.Split(VideoManager.ResolutionSeparators, StringSplitOptions.RemoveEmptyEntries);
                        if (2 <= resolutions.Length)
                        {
                            int width = int.Parse(resolutions[0].Trim());
                            int height = int.Parse(resolutions[1].Trim());
                            int refreshRate = this.resolution.refreshRate;
                            if (3 <= resolutions.Length)
                            {
                                refreshRate = int.Parse(resolutions[2].Trim());
                            }

                            // The new value is accepted only if an exact width, height and rate
                            // match exists in Screen.resolutions. A non-numeric token makes
                            // int.Parse throw, and the catch below leaves the resolution
                            // untouched.
                            if ((width != this.resolution.width) || (height != this.resolution.height) || (refreshRate != this.resolution.refreshRate))
                            {
                                Resolution[] screenResolutions = Screen.resolutions;
                                foreach (Resolution r in screenResolutions)
                                {
                                    if (r.width == width && r.height == height && r.refreshRate == refreshRate)
                                    {
                                        this.resolution = r;
                                        if (this.ApplyImmediate)
                                        {
                                            this.ChangeDisplaySettings();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Keep the current resolution.
                    }
                }
            }
        }

        public float TargetFrameRate
        {
            get
            {
                return UnityEngine.Application.targetFrameRate;
            }

            set
            {
                // The cast truncates, so 59.9 becomes 59. The stored string is read back from
                // Unity after assignment.
                UnityEngine.Application.targetFrameRate = (int)value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.TargetFrameRate, UnityEngine.Application.targetFrameRate.ToString());
            }
        }

        public int VSyncCount
        {
            get
            {
                return this.vsyncCount;
            }

            set
            {
                if (value != this.vsyncCount)
                {
                    this.vsyncCount = value;
                    if (this.ApplyImmediate)
                    {
                        this.ChangeDisplaySettings();
                    }
                }
            }
        }

        #endregion

        #region Public methods

        public void ChangeDisplaySettings()
        {
            // In borderless mode the wanted resolution is replaced by the current desktop mode,
            // which is why CheckResolution disables the resolution option there.
            bool borderless = displayMode.Equals("fullscreenwindow", StringComparison.InvariantCultureIgnoreCase);
            if (borderless && Screen.resolutions.Length > 0)
            {
                this.resolution = Screen.currentResolution;
            }

            Diagnostics.Log("Changing display settings to " + this.resolution.width + "x" + this.resolution.height + ", " + this.resolution.refreshRate + "Hz...");

            Resolution currentResolution = Screen.currentResolution;
            bool resolutionExists = false;

            Resolution[] resolutions = Screen.resolutions;
            // The first pass looks for an exact match on width, height and rate.
            foreach (Resolution r in resolutions)
            {
                if (r.width == this.resolution.width && r.height == this.resolution.height && r.refreshRate == this.resolution.refreshRate)
                {
                    resolutionExists = true;
                    currentResolution = r;
                    break;
                }
            }
            if (!resolutionExists)
            {
                // Fallback pass: if the rate is not offered at that size, the first listed mode
                // with the same width and height wins. For example, 1920x1080 at 75 becomes
                // 1920x1080 at 60 when only 60 is listed.
                foreach (Resolution r in resolutions)
                {
                    if (r.width == this.resolution.width && r.height == this.resolution.height)
                    {
                        resolutionExists = true;
                        currentResolution = r;
                        break;
                    }
                }
            }

            // Vsync is saved and applied even when no matching resolution is found.
            Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.VSyncCount, this.vsyncCount.ToString());
            QualitySettings.vSyncCount = this.vsyncCount;

            if (resolutionExists)
            {
                this.resolution = currentResolution;

                Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.DisplayMode, displayMode.ToString());
                Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.RefreshRate, this.resolution.refreshRate.ToString());
                Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.Resolution, this.Resolution);

                bool fullscreen = this.displayMode.Equals("fullscreen", StringComparison.InvariantCultureIgnoreCase);
                // The call is skipped only when the request is exclusive fullscreen and the screen
                // is already fullscreen at the same size and rate. Windowed and borderless modes
                // always go through SetResolution.
                if (fullscreen && Screen.currentResolution.width == this.resolution.width && Screen.currentResolution.height == this.resolution.height && Screen.fullScreen == fullscreen && Screen.currentResolution.refreshRate == this.resolution.refreshRate)
                {
                    Diagnostics.Log("... skipped change because resolution remains the same.");
                }
                else
                {
                    Diagnostics.Log("... switching to " + this.Resolution + " " + this.displayMode.ToString() + "...");
    
                    int width = this.resolution.width;
                    int height = this.resolution.height;
    
                    // For windowed and borderless modes, the overridable AdjustWindowRect hook may
                    // change the size passed to Unity.
                    if (!fullscreen)
                    {
                        this.AdjustWindowRect(ref width, ref height);
                    }
    
                    // The fullscreen flag is true only for "fullscreen". Borderless therefore runs
                    // as a desktop-sized window, and UpdateWindow strips its caption afterwards.
                    Screen.SetResolution(width, height, fullscreen, this.resolution.refreshRate);
    
                    if (!this.resolutionChanged)
                    {
                        this.resolutionChanged = true;
                        this.StartCoroutine(this.OnVideoResolutionChange());
                    }
                }
            }
            else
            {
                Diagnostics.LogWarning("... failed to set matching resolution.");
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Empty extension point. Subclasses may rewrite the width and height used for
        /// non-fullscreen modes before Screen.SetResolution is called.
        /// </summary>
        protected virtual void AdjustWindowRect(ref int width, ref int height)
        {
        }

        /// <summary>
        /// Order matters here. The service is published first, then the display values are loaded
        /// and applied in one ChangeDisplaySettings call. Only after that are quality, frame rate,
        /// cursor lock and film grain assigned through their setters, which persist them and raise
        /// their events. Each registry read falls back to the current field or getter value when
        /// nothing is saved.
        /// </summary>
        protected virtual IEnumerator BindVideoOptionsService()
        {
            Services.AddService<IVideoOptionsService>(this);

            // Display mode
            this.displayMode = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Registers.DisplayMode, DisplayMode);

            // Resolution and refresh rate
            this.resolution = Screen.currentResolution;
            // The resolution starts as the current desktop mode, but with the saved refresh rate,
            // if any.
            this.resolution.refreshRate = Cyrotor.Unity.Framework.Application.Registry.GetValue<int>(Registers.RefreshRate, this.resolution.refreshRate);

            this.vsyncCount = Cyrotor.Unity.Framework.Application.Registry.GetValue<int>(Registers.VSyncCount, this.VSyncCount);
            try
            {
                string resolutions = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Registers.Resolution, this.Resolution);
                string[] resolutionString = resolutions.Split(VideoManager.ResolutionSeparators, StringSplitOptions.RemoveEmptyEntries);
                if (2 <= resolutionString.Length)
                {
                    int width = int.Parse(resolutionString[0].Trim());
                    int height = int.Parse(resolutionString[1].Trim());
                    int refreshRate = this.resolution.refreshRate;
                    if (3 <= resolutionString.Length)
                    {
                        refreshRate = int.Parse(resolutionString[2].Trim());
                    }

                    // The saved width and height are searched only when they differ from the
                    // screen's current mode. The search uses the refresh rate loaded above, not
                    // the one parsed from the string. A parse failure keeps the current
                    // resolution.
                    if (width != Screen.currentResolution.width || height != Screen.currentResolution.height || refreshRate != Screen.currentResolution.refreshRate)
                    {
                        Resolution[] screenResolutions = Screen.resolutions;
                        foreach (Resolution r in screenResolutions)
                        {
                            if (r.width == width && r.height == height && r.refreshRate == this.resolution.refreshRate)
                            {
                                this.resolution = r;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Keep the current resolution.
            }

            this.ChangeDisplaySettings();

            // QualityLevel
            this.QualityLevel = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(Registers.QualityLevel, this.QualityLevel);

            // TargetFrameRate
            this.TargetFrameRate = Cyrotor.Unity.Framework.Application.Registry.GetValue<int>(Registers.TargetFrameRate, 100);

            // LockCursor
            this.LockCursor = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.LockCursor, false);

            // BattleFilmGrain
            this.BattleFilmGrain = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(Registers.BattleFilmGrain, this.battleFilmGrain);

            yield return null;
        }

        /// <summary>
        /// The Check methods report whether each option can be used in the options UI; subclasses
        /// may override them.
        /// </summary>
        protected virtual OptionTypeConstrainedResult CheckBattleFilmGrain()
        {
            return OptionTypeConstrainedResult.Ok;
        }

        protected virtual OptionTypeConstrainedResult CheckDisplayMode()
        {
            return OptionTypeConstrainedResult.Ok;
        }

        protected virtual OptionTypeConstrainedResult CheckLockCursor()
        {
            return OptionTypeConstrainedResult.Ok;
        }

        protected virtual OptionTypeConstrainedResult CheckResolution()
        {
            // In borderless mode the resolution is forced to the desktop mode, so the choice is
            // disabled.
            if (this.displayMode.Equals("fullscreenwindow", StringComparison.InvariantCultureIgnoreCase))
            {
                return OptionTypeConstrainedResult.Disable;
            }

            return OptionTypeConstrainedResult.Ok;
        }

        /// <summary>
        /// The default first-launch quality is whatever level Unity is currently running at.
        /// </summary>
        protected virtual int GetQualitySettingsIndexForFirstLaunch()
        {
            return QualitySettings.GetQualityLevel();
        }

        #endregion

        #region Private method

        /// <summary>
        /// This is a Unity message. When focus returns, reassigning LockCursor reapplies the cursor
        /// confinement, because its setter sets Cursor.lockState every time.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                LockCursor = this.LockCursor;
            }
        }

        private void OnBattleFilmGrainChange()
        {
            if (this.BattleFilmGrainChange != null)
            {
                this.BattleFilmGrainChange(this, new VideoBattleFilmGrainChangeEventArgs());
            }
        }

        /// <summary>
        /// VideoQualityLevelChangeEventArgs reads Unity's live quality level. Raised after
        /// SetQualityLevel, these args name the new level.
        /// </summary>
        private void OnQualityLevelChange()
        {
            if (this.QualityChange != null)
            {
                this.QualityChange(this, new VideoQualityLevelChangeEventArgs());
            }
        }

        /// <summary>
        /// Raised before SetQualityLevel, so the args built here still name the previous level.
        /// </summary>
        private void OnBeforeQualityLevelChange()
        {
            if (this.BeforeQualityChange != null)
            {
                this.BeforeQualityChange(this, new VideoQualityLevelChangeEventArgs());
            }
        }

        /// <summary>
        /// Waits one frame after Screen.SetResolution before restyling the window and notifying
        /// listeners.
        /// </summary>
        private IEnumerator OnVideoResolutionChange()
        {
            yield return null;

            this.UpdateWindow();

            // The lock state is reset to None before being set to Confined, so confinement is
            // reapplied to the resized window.
            Cursor.lockState = CursorLockMode.None;
            if (this.LockCursor)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }

            Diagnostics.Log("Resolution has been changed.");

            if (this.ResolutionChange != null)
            {
                this.ResolutionChange(this, new VideoResolutionChangeEventArgs(this.resolution));
            }

            // The flag is cleared last, so any ChangeDisplaySettings call made before this point
            // does not start a second coroutine.
            this.resolutionChanged = false;
        }

        /// <summary>
        /// Win32 restyling of the game window, found by its title, which must equal
        /// Application.Name. If no window is found, nothing happens. Exclusive fullscreen is left
        /// to Unity.
        /// </summary>
        private void UpdateWindow()
        {
            // Update window style
            IntPtr mainWindowHandle = Cyrotor.Interop.User32.FindWindow(null, Cyrotor.Unity.Framework.Application.Name);
            
            if (mainWindowHandle != IntPtr.Zero)
            {
                if (this.DisplayMode.Equals("fullscreen", StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                int windowLong = (int)Cyrotor.Interop.User32.GetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE);
                if (this.DisplayMode.Equals("fullscreenwindow", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For borderless mode, the caption bit is removed and the window is placed at
                    // 0,0 with the resolution's size, not topmost.
                    windowLong &= ~(int)Cyrotor.Interop.User32.WindowStyles.WS_CAPTION;
                    Cyrotor.Interop.User32.SetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, windowLong);

                    int x = 0;
                    int y = 0;
                    Cyrotor.Interop.User32.SetWindowPos(mainWindowHandle, VideoManager.HWND_NOTOPMOST, x, y, this.resolution.width, this.resolution.height, Cyrotor.Interop.User32.SetWindowPosFlags.SWP_DRAWFRAME);
                    Cyrotor.Interop.User32.SetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, windowLong);
                    Cyrotor.Interop.User32.SetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, windowLong);
                }

                if (this.DisplayMode.Equals("window", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For windowed mode, the caption bit is restored. A window as large as the
                    // desktop is then resized so that it, frame included, fits the screen.
                    windowLong |= (int)Cyrotor.Interop.User32.WindowStyles.WS_CAPTION;
                    Cyrotor.Interop.User32.SetWindowLong(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, windowLong);

                    int horizontalResolution = this.resolution.width;
                    int verticalResolution = this.resolution.height;

                    if ((horizontalResolution == UnityEngine.Screen.currentResolution.width) && (verticalResolution == UnityEngine.Screen.currentResolution.height))
                    {
                        Cyrotor.Interop.User32.RECT area = new Cyrotor.Interop.User32.RECT()
                        {
                            left = 0,
                            top = 0,
                            right = horizontalResolution,
                            bottom = verticalResolution
                        };

                        Cyrotor.Interop.User32.WindowStyles dwStyle = Cyrotor.Interop.User32.WindowStyles.WS_OVERLAPPED;
                        dwStyle |= Cyrotor.Interop.User32.WindowStyles.WS_CAPTION;
                        dwStyle |= Cyrotor.Interop.User32.WindowStyles.WS_CLIPCHILDREN;
                        dwStyle |= Cyrotor.Interop.User32.WindowStyles.WS_SYSMENU;
                        dwStyle |= Cyrotor.Interop.User32.WindowStyles.WS_THICKFRAME;
                        dwStyle |= Cyrotor.Interop.User32.WindowStyles.WS_VISIBLE;

                        // First choice: fit the window to the monitor's work area, with a full
                        // overlapped-window style.
                        if (VideoManager.GetWorkAreaFromWindow(mainWindowHandle, ref area))
                        {
                            horizontalResolution = area.right - area.left;
                            verticalResolution = area.bottom - area.top;
                            Cyrotor.Interop.User32.SetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, (int)dwStyle);
                            int x = area.left;
                            int y = area.top;
                            Cyrotor.Interop.User32.SetWindowPos(mainWindowHandle, VideoManager.HWND_NOTOPMOST, x, y, horizontalResolution, verticalResolution, Cyrotor.Interop.User32.SetWindowPosFlags.SWP_DRAWFRAME );
                            Cyrotor.Interop.User32.SetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, (int)dwStyle);
                            Cyrotor.Interop.User32.SetWindowLongPtr(mainWindowHandle, Cyrotor.Interop.User32.WindowLongFlags.GWL_STYLE, (int)dwStyle);
                        }
                        else
                        {
                            Cyrotor.Interop.User32.RECT adjustedWindowRectangle = new Cyrotor.Interop.User32.RECT()
                            {
                                left = 0,
                                top = 0,
                                right = horizontalResolution,
                                bottom = verticalResolution
                            };

                            if (Cyrotor.Interop.User32.AdjustWindowRect(ref adjustedWindowRectangle, dwStyle, false))
                            {
                                // Fallback: AdjustWindowRect grows the client rectangle by the
                                // frame size, and that growth is subtracted from the client size.
                                // For example, a 1920x1080 client that grows to a rectangle from
                                // -8,-31 to 1928,1088 is 16 wider and 39 taller, so Unity gets
                                // 1904x1041.
                                horizontalResolution -= adjustedWindowRectangle.right - adjustedWindowRectangle.left - horizontalResolution;
                                verticalResolution -= adjustedWindowRectangle.bottom - adjustedWindowRectangle.top - verticalResolution;
                                UnityEngine.Screen.SetResolution(horizontalResolution, verticalResolution, false);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Gets the work area of the monitor nearest to the window, which on Windows is the monitor
        /// area minus the taskbar. The method returns false, leaving area unchanged, for a zero
        /// handle or when GetMonitorInfo fails.
        /// </summary>
        public static bool GetWorkAreaFromWindow(IntPtr handle, ref Cyrotor.Interop.User32.RECT area)
        {
            if (handle != IntPtr.Zero)
            {
                Cyrotor.Interop.User32.MONITORINFOEX monitorEx = new Cyrotor.Interop.User32.MONITORINFOEX();
                monitorEx.Clear();
                IntPtr hMonitor = Cyrotor.Interop.User32.MonitorFromWindow(handle, VideoManager.MONITOR_DEFAULTTONEAREST);
                if (Cyrotor.Interop.User32.GetMonitorInfo(hMonitor, ref monitorEx))
                {
                    area = monitorEx.rcWork;
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region IService implementation

        public override IEnumerator BindServices()
        {
            // The base manager's services are bound before the video options are loaded and
            // applied.
            yield return base.BindServices();
            yield return this.BindVideoOptionsService();
        }

        #endregion
    }
}
