/*
 * Declares the game's GUI service on top of the framework's own IGuiService and IService. It
 * covers message boxes and a rename prompt, showing, hiding, enabling and disabling the screens
 * stacked behind a given screen, an overlay of failure infos, and chat, cursor, movie-texture,
 * quick save and quick load helpers. Failure infos are set with or without a leading message and
 * cleared with ClearFailureInfos, and OverlayFailureInfosChanged passes FailureInfosEventArgs to
 * its listeners.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public interface IGuiService : Cyrotor.Unity.Gui.IGuiService, Cyrotor.Unity.Framework.IService
{
    event EventHandler<FailureInfosEventArgs> OverlayFailureInfosChanged;

    DraggableItem ActiveDraggableItem { get; set; }

    List<Color> EmpireColors { get; }

    bool ModdingDisclaimerAcknowledged { get; set; }

    bool ChangeMouseCursor(Cyrotor.StaticString cursorName);

    /// <summary>
    /// LoadMovieTexture returns void and hands the Texture to the Action callback instead of
    /// returning it.
    /// </summary>
    void LoadMovieTexture(GuiElement guiElement, Cyrotor.StaticString size, Action<Texture> action);

    void SendMessageToChat(string message);

    /// <summary>
    /// The three ShowMessage variants share the same '%'-prefixed default titles. Only this one
    /// takes alternativeTitle, which defaults to null, and only ShowMessageWithTimeout takes an int
    /// timeoutDuration.
    /// </summary>
    void ShowMessage(string message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle", string alternativeTitle = null);

    void ShowMessageWithTimeout(string message, MessageBoxType type, int timeoutDuration, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle");

    void ShowMessageNonBlocking(string message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle");

    void ShowErrorMessageWithG2GButton(string message, bool delayed = false);

    void RequestNewName(string message, string originalName, int maxChars, RenameModalWindow.RenameInputChanged onInputChanged, RenameModalWindow.RenameInputValidated onValidated);

    void ShowError(string logFlags, string logMessage, string stackTrace, LogType logType);

    /// <summary>
    /// The four AllAgeScreensBehind methods form show/hide and enable/disable pairs, each taking
    /// the IAgeScreen the stack is measured from.
    /// </summary>
    void ShowAllAgeScreensBehind(IAgeScreen screen);

    void HideAllAgeScreensBehind(IAgeScreen screen);

    void EnableAllAgeScreensBehind(IAgeScreen screen);

    void DisableAllAgeScreensBehind(IAgeScreen screen);

    void HideAllModalWindows(bool instant = false);

    void ClearFailureInfos();

    void SetFailureInfos(List<FailureInfo> failureInfos);

    void SetFailureInfos(string message, List<FailureInfo> failureInfos);

    void DoQuickSave();

    void DoQuickLoad();
}
