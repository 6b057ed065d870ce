/*
 * Shows the localized text of LocKey in a label and closes on a right-click or exit input.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using UnityEngine;

public class TestLocKeyDebugWindow : GuiWindow, IInputHandler
{
    public AgePrimitiveLabel Label;

    public string LocKey { get; set; }

    public virtual bool HandleInput(StaticString inputAction)
    {
        // Both actions close the window and report the input as handled.
        if ((inputAction == InputAction.RightClick) || (inputAction == InputAction.Exit))
        {
            this.OnCloseCb(null);
            return true;
        }
        return false;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // When the accessibility value is above 1 the window asks to close, yet the button
        // alignment and label setup below still run.
        if ((int)Cyrotor.Unity.Framework.Application.Version.Accessibility > 1)
        {
            this.OnCloseCb(null);
        }
        GuiButtonAligner[] buttonAligners = base.GetComponentsInChildren<GuiButtonAligner>();
        for (int i = 0; i < buttonAligners.Length; i++)
        {
            buttonAligners[i].Align();
        }
        this.Label.Text = Gui.Localize(this.LocKey);
    }

    protected virtual void OnCloseCb(GameObject obj = null)
    {
        Gui.GuiService.HideWindow(this, false);
    }
}
