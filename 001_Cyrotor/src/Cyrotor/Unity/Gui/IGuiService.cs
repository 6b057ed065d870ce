using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// The GUI as the rest of the program reaches it (GuiManager registers it): the windows by
    /// type or name, shown and hidden through it, the GUI root and the debug switches.
    /// </summary>
    public interface IGuiService : IService
    {
        bool Loaded { get; }

        bool GuiWindowsLoaded { get; }

        bool DebugMode { get; }

        bool DebugFullControlEnabled { get; }

        bool UseDirtyFlag { get; }

        GameObject GuiRoot { get; }

        T GetWindow<T>(bool reportError = true) where T : GuiWindow;

        GuiWindow GetWindow(Type guiWindowType, bool reportError = true);

        GuiWindow GetWindow(StaticString guiWindowName);

        GuiWindow GetFirstVisibleGuiWindowFromFront(Type[] ignoredTypes = null, string[] ignoredStacks = null);

        void ShowWindow(GuiWindow guiWindow, bool instant = false);

        void ShowWindow<T>(bool instant = false) where T : GuiWindow;

        void ShowWindow(Type type, bool instant = false);

        void ShowWindow(StaticString guiWindowName, bool instant = false);

        void HideWindow(GuiWindow guiWindow, bool instant = false);

        void HideWindow<T>(bool instant = false) where T : GuiWindow;

        void HideWindow(Type type, bool instant = false);

        void HideWindow(StaticString guiWindowName, bool instant = false);

        void HideAllWindows(bool instant = false);

        void OnGuiPanelBeginShow(GuiPanel guiPanel);

        void OnGuiPanelEndHide(GuiPanel guiPanel);

        AgeModifierSetTemplate FindModifierSetTemplate(StaticString styleName);
    }
}
