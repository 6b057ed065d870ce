/*
 * Chat panel for the new-game screen that is active only in sessions that are not single-player.
 * The isSoftShown flag controls both CanHandleInput and the extra input handling. The flag is
 * recomputed whenever a session is created or changes state; at the same point the chat lines are
 * shown or hidden, the text field is enabled or disabled, and its placeholder text is swapped.
 * Load registers the panel as a child input handler of the NewGameScreen; NewGameCategoryPanel
 * calls this overload for custom entries that implement INewGameCustomPanel.
 */
using System;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public class NewGameChatPanel : ChatPanel, INewGameCustomPanel
{
    /// <summary>
    /// Starts out false, so all input goes to the base handling until a session event arrives.
    /// </summary>
    private bool isSoftShown;

    public void Load(NewGameScreen newGameScreen)
    {
        base.Load();
        newGameScreen.RegisterChildInputHandler(this);
        this.defaultContent = Gui.Localize("%ClickToStartChattingTitle");
    }

    public override bool CanHandleInput()
    {
        return this.isSoftShown;
    }

    public override bool HandleInput(StaticString inputAction)
    {
        if (this.isSoftShown)
        {
            // StartChatting focuses the text field, clears its validate target and starts
            // ActivateChatAtNextFrame. It returns true even when the field already has focus, so
            // the action is always consumed.
            if (inputAction == InputAction.StartChatting)
            {
                if (AgeManager.Instance.FocusedControl != this.ChatTextField)
                {
                    this.ChatTextField.OnValidateObject = null;
                    UnityCoroutine.StartCoroutine(this, this.ActivateChatAtNextFrame(), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
                    AgeManager.Instance.FocusedControl = this.ChatTextField;
                }
                return true;
            }
            // While the text field has focus, RightClick and Exit are consumed here and never
            // reach the base handler.
            if ((inputAction == InputAction.RightClick || inputAction == InputAction.Exit) && AgeManager.Instance.FocusedControl == this.ChatTextField)
            {
                return true;
            }
        }
        return base.HandleInput(inputAction);
    }

    protected override void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
    {
        base.SessionService_SessionChange(sender, e);
        if ((e.Action == SessionChangeAction.Created) || (e.Action == SessionChangeAction.StateChanged))
        {
            // A null session or a Single mode disables chat and shows the single-player
            // message instead.
            isSoftShown = e.Session != null && e.Session.SessionMode != SessionMode.Single;
            if (isSoftShown)
            {
                ChatLinesScrollView.AgeTransform.Visible = true;
                ChatTextField.AgeTransform.Enable = true;
                defaultContent = Gui.Localize("%ClickToStartChattingTitle");
                ChatTextField.ReplaceInputText(defaultContent);
                // Only the enabled branch marks the panel dirty.
                Dirty = true;
            }
            else
            {
                ChatLinesScrollView.AgeTransform.Visible = false;
                ChatTextField.AgeTransform.Enable = false;
                defaultContent = Gui.Localize("%ChatDisabledInSinglePlayerTitle");
                ChatTextField.ReplaceInputText(defaultContent);
            }
        }
    }
}
