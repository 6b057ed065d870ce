/*
 * Overlay for the outro cutscene that relays its two button callbacks as events. As an input
 * handler it claims left clicks and returns false for every other action.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;


public class OutroCutsceneOverlay : GuiBehaviour, IInputHandler
{
    public event System.Action Game2GetherButtonClicked;
    public event System.Action BackToMenuButtonClicked;

    #region IInputHandler implementations

    bool IInputHandler.CanHandleInput()
    {
        return true;
    }

    bool IInputHandler.HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.LeftClick)
        {
            return true;
        }
        return false;
    }

    #endregion

    /// <summary>
    /// Each callback raises its event only when a subscriber exists, since an event with no
    /// subscribers is null.
    /// </summary>
    private void OnGame2GetherButtonCb()
    {
        if (Game2GetherButtonClicked != null)
        {
            Game2GetherButtonClicked();
        }
    }

    private void OnBackToMenuButtonCb()
    {
        if (BackToMenuButtonClicked != null)
        {
            BackToMenuButtonClicked();
        }
    }
}
