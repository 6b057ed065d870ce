/*
 * Creates the GUI windows listed in a GuiWindowsStackDefinition from Resources prefabs, parents
 * them under this object and keeps them in creation order. Lookups and back-to-front or
 * front-to-back enumeration go through that list. ShowWindow postpones showing, via coroutines,
 * until a window is loaded and, for an in-game window, game-ready. Subclasses override ShowWindow
 * and HideWindow for exclusive or modal behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    using Resources = UnityEngine.Resources;
    public class GuiWindowsStack : Framework.Behaviour
    {
        /// <summary>
        /// Kept in creation order; index 0 is treated as the back and the last entry as the front.
        /// </summary>
        protected List<GuiWindow> guiWindows = new List<GuiWindow>();

        internal GuiWindowsStackDefinition GuiWindowsStackDefinition { get; set; }

        private AgeScreen Screen { get; set; }

        internal void InstantiateWindows()
        {
            // Earlier windows are destroyed first, so calling this again replaces the set rather
            // than adding duplicates; a definition with no Windows leaves the stack empty.
            this.DestroyWindows();
            if (this.GuiWindowsStackDefinition.Windows == null)
            {
                return;
            }
            foreach (GuiWindowsStackDefinition.Window window in this.GuiWindowsStackDefinition.Windows)
            {
                // Debug windows are skipped only when the build's accessibility level is above
                // Public; other windows are always created.
                bool activateWindow = !window.DebugWindow || !(Cyrotor.Unity.Framework.Application.Version.Accessibility > Cyrotor.Accessibility.Public);
                if (activateWindow)
                {
                    // A prefab that fails to load or lacks a GuiWindow gives null and is skipped;
                    // the other windows are still created.
                    GuiWindow guiWindow = this.InstantiatePrefab(window.PrefabPath);
                    if (guiWindow != null)
                    {
                        this.guiWindows.Add(guiWindow);

                        // Stores this stack and the OutGame flag, which ShowWindow later uses to
                        // decide whether to wait for GameReady.
                        guiWindow.Initialize(this, window.OutGame);
                    }
                }
            }
        }

        internal void DestroyWindows()
        {
            for (int i = 0; i < this.guiWindows.Count; ++i)
            {
                // Unity destroys objects at the end of the frame; the list is cleared right away,
                // so lookups stop finding them at once.
                UnityEngine.Object.Destroy(this.guiWindows[i].gameObject);
            }
            this.guiWindows.Clear();
        }

        /// <summary>
        /// Returns the first window, in list order, that is a T or derives from T; null if none is.
        /// </summary>
        internal T GetWindow<T>() where T : GuiWindow
        {
            for (int indexGuiWindow = 0, countGuiWindows = this.guiWindows.Count; indexGuiWindow < countGuiWindows; indexGuiWindow++)
            {
                GuiWindow guiWindow = this.guiWindows[indexGuiWindow];
                if (guiWindow is T)
                {
                    return guiWindow as T;
                }
            }

            return null;
        }

        internal GuiWindow GetWindow(Type type)
        {
            for (int indexGuiWindow = 0, countGuiWindows = this.guiWindows.Count; indexGuiWindow < countGuiWindows; indexGuiWindow++)
            {
                GuiWindow guiWindow = this.guiWindows[indexGuiWindow];
                // Unlike GetWindow<T>, this matches only the exact type, since it compares
                // assembly-qualified names, so a derived window does not match its base type.
                if (guiWindow.GetType().AssemblyQualifiedName == type.AssemblyQualifiedName)
                {
                    return guiWindow;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows at once only if the window is loaded and is either out-of-game or game-ready.
        /// Otherwise a coroutine waits and calls ShowWindow again, so both conditions are checked
        /// in turn. For example, an unloaded in-game window first waits for Loaded, then for
        /// GameReady.
        /// </summary>
        internal virtual void ShowWindow(GuiWindow guiWindow, bool instant = false)
        {
            if (!guiWindow.Loaded)
            {
                UnityCoroutine.StartCoroutine(this, this.ShowWindowWhenLoaded(guiWindow, instant));
            }
            else if (!guiWindow.OutGame && !guiWindow.GameReady)
            {
                UnityCoroutine.StartCoroutine(this, this.ShowWindowWhenGameReady(guiWindow, instant));
            }
            else
            {
                guiWindow.InternalShow(instant);
            }
        }

        internal virtual void HideWindow(GuiWindow guiWindow, bool instant = false)
        {
            guiWindow.InternalHide(instant);
        }

        /// <summary>
        /// Count is read on every step, so the sequence sees windows added or removed while it is
        /// being enumerated.
        /// </summary>
        internal IEnumerable<GuiWindow> GetWindowsFromBackToFront()
        {
            int indexWindow = 0;
            while (indexWindow < this.guiWindows.Count)
            {
                yield return this.guiWindows[indexWindow];
                ++indexWindow;
            }
        }

        internal IEnumerable<GuiWindow> GetWindowsFromFrontToBack()
        {
            int indexWindow = this.guiWindows.Count - 1;
            while (indexWindow >= 0)
            {
                yield return this.guiWindows[indexWindow];
                --indexWindow;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The stack needs an AgeScreen on the same GameObject; the assert catches a stack set
            // up without one.
            this.Screen = base.GetComponent<AgeScreen>();
            Gui.AssertNotNull(this.Screen);
        }

        private GuiWindow InstantiatePrefab(string prefabPath)
        {
            Gui.LogDebug("Loading prefab {0} under window stack {1}", prefabPath, base.name);
            UnityEngine.Object prefab = UnityEngine.Resources.Load(prefabPath);
            if (prefab == null)
            {
                Gui.LogError("Could not find GuiWindow prefab at '{0}'.", prefabPath);
                return null;
            }

            GameObject gameObject = Instantiate(prefab) as GameObject;
            if (gameObject == null)
            {
                Gui.LogError("Could not instantiate prefab '{0}'.", prefab.name);
                return null;
            }

            // Unity appends "(Clone)" to instantiated objects; removing it makes Name match the
            // prefab's own name.
            gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);
            gameObject.transform.SetParent(this.transform, false);

            GuiWindow guiWindow = gameObject.GetComponent<GuiWindow>();
            if (guiWindow == null)
            {
                Gui.LogError("The prefab '{0}' is not a GuiWindow.", prefabPath);
                // An instance without a GuiWindow component is destroyed rather than left under
                // the stack.
                Destroy(gameObject);
                return null;
            }

            guiWindow.Name = gameObject.name;

            return guiWindow;
        }

        private IEnumerator ShowWindowWhenLoaded(GuiWindow guiWindow, bool instant)
        {
            Gui.LogWarning("GuiWindow '{0}' is not loaded yet when trying to show it.", guiWindow.name);
            // Polls once per frame with no time limit until the flag is set.
            while (!guiWindow.Loaded)
            {
                yield return null;
            }

            Gui.LogWarning("GuiWindow '{0}' is finally loaded.", guiWindow.name);
            this.ShowWindow(guiWindow, instant);
        }

        private IEnumerator ShowWindowWhenGameReady(GuiWindow guiWindow, bool instant)
        {
            Gui.LogWarning("GuiWindow '{0}' is not game-ready yet when trying to show it.", guiWindow.name);
            while (!guiWindow.GameReady)
            {
                yield return null;
            }

            Gui.LogWarning("GuiWindow '{0}' is finally game-ready.", guiWindow.name);
            this.ShowWindow(guiWindow, instant);
        }
    }
}
