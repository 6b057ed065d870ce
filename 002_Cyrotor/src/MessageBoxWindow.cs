/*
 * Displays a modal message box whose title, message, button captions, type, handler and optional
 * timeout are set through properties before it is shown. Each button is visible only when its
 * caption is non-empty, and the type selects the background tint and whether the G2G button shows.
 * The validate, cancel and alternative callbacks pass their result to ActiveEventHandler, stop the
 * timeout coroutine and hide the window. When the timeout gauge finishes, the box cancels itself.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public class MessageBoxWindow : GuiModalWindow
{
    public AgePrimitiveLabel TitleLabel;

    public AgePrimitiveLabel MessageLabel;

    public AgeControlScrollView MessageScrollView;

    public AgeControlButton ValidateButton;

    public AgeControlButton CancelButton;

    public AgeControlButton AlternativeButton;

    public AgeControlButton G2GButton;

    public AgePrimitiveLabel ValidateLabel;

    public AgePrimitiveLabel CancelLabel;

    public AgePrimitiveLabel AlternativeLabel;

    public AgeTransform TimeoutGroup;

    public AgeModifierSet TimeoutGaugeModifier;

    public Color WarningColor = Color.red;

    public Color ImportantColor = Color.blue;

    public Color InformativeColor = Color.gray;

    public string Message
    {
        get;
        set;
    }

    public MessageBoxType Type
    {
        get;
        set;
    }

    public string ValidateMethod
    {
        get;
        set;
    }

    public GameObject ValidateTarget
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    }

    public string ValidateTitle
    {
        get;
        set;
    }

    public string CancelTitle
    {
        get;
        set;
    }

    public string AlternativeTitle
    {
        get;
        set;
    }

    public MessageBoxResultEventArgs.EventHandler ActiveEventHandler
    {
        get;
        set;
    }

    public int TimeoutDuration
    {
        get;
        set;
    }

    /// <summary>
    /// Returns true for every input action while open; right-click and Exit cancel, and Validate
    /// confirms.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            this.OnCancelCb();
        }
        else if (inputAction == InputAction.Validate)
        {
            this.OnValidateCb();
        }
        return true;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.TitleLabel.Text = this.Title;
        // Text is laid out left-aligned first, and only a message that takes fewer than two lines
        // is centered.
        this.MessageLabel.Alignement = AgeTextAnchor.MIDDLE_LEFT;
        this.MessageLabel.Text = this.Message;
        if (this.MessageLabel.TextLines.Count < 2)
        {
            this.MessageLabel.Alignement = AgeTextAnchor.MIDDLE_CENTER;
        }
        this.MessageScrollView.OnPositionRecomputed();
        // A nonzero TimeoutDuration runs the gauge for that duration and starts the countdown
        // coroutine; zero hides the timeout group.
        if (this.TimeoutDuration != 0f)
        {
            this.TimeoutGroup.Visible = true;
            this.TimeoutGaugeModifier.ModifierItems[0].Duration = this.TimeoutDuration;
            this.TimeoutGaugeModifier.StartModifiers(true);
            // Started by name so the button callbacks can stop it by the same name.
            base.StartCoroutine("RefreshTimeout");
        }
        else
        {
            this.TimeoutGroup.Visible = false;
        }
        this.ValidateLabel.Text = this.ValidateTitle;
        this.CancelLabel.Text = this.CancelTitle;
        this.AlternativeLabel.Text = this.AlternativeTitle;
        this.ValidateButton.AgeTransform.Visible = !string.IsNullOrEmpty(this.ValidateTitle);
        this.CancelButton.AgeTransform.Visible = !string.IsNullOrEmpty(this.CancelTitle);
        this.AlternativeButton.AgeTransform.Visible = !string.IsNullOrEmpty(this.AlternativeTitle);
        // A type outside these four cases leaves the tint and the G2G button as they were.
        switch (this.Type)
        {
            case MessageBoxType.WARNING:
                this.Background.TintColor = this.WarningColor;
                this.G2GButton.Visible = false;
                break;
            case MessageBoxType.IMPORTANT:
                this.Background.TintColor = this.ImportantColor;
                this.G2GButton.Visible = false;
                break;
            case MessageBoxType.INFORMATIVE:
                this.Background.TintColor = this.InformativeColor;
                this.G2GButton.Visible = false;
                break;
            case MessageBoxType.WARNINGWITHG2G:
                this.Background.TintColor = this.WarningColor;
                this.G2GButton.Visible = true;
                break;
        }
        // With no alternative button, the G2G button spans the cancel and alternative widths
        // together; otherwise it matches the validate button.
        if (!this.AlternativeButton.AgeTransform.Visible && this.G2GButton.Visible)
        {
            this.G2GButton.AgeTransform.Width = (this.CancelButton.AgeTransform.Width + this.AlternativeButton.AgeTransform.Width);
        }
        else
        {
            this.G2GButton.AgeTransform.Width = this.ValidateButton.AgeTransform.Width;
        }
        // Widens the validate button for its caption before the container arranges its children.
        this.ResizeButton(this.ValidateButton.AgeTransform, this.ValidateLabel);
        this.MainContainer.ArrangeChildren(false);
        // Shifts the container up by half its height to center it, e.g. height 300 gives an offset
        // of -150.
        this.MainContainer.PixelOffsetTop = -0.5f * this.MainContainer.Height;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
    }

    /// <summary>
    /// Each frame, formats Message with the time left on the first gauge item, e.g. duration 10 at
    /// current time 3.4 passes 6.6; once the gauge stops, the box cancels.
    /// </summary>
    private IEnumerator RefreshTimeout()
    {
        while (this.TimeoutGaugeModifier.ModifiersRunning)
        {
            float remainingDuration = this.TimeoutGaugeModifier.ModifierItems[0].Duration - this.TimeoutGaugeModifier.ModifierItems[0].CurrentTime;
            this.MessageLabel.Text = Gui.Localize(this.Message, new object[]
            {
                remainingDuration.ToString(0, false, false)
            });
            yield return null;
        }
        this.OnCancelCb();
        yield break;
    }

    /// <summary>
    /// Validate, cancel and alternative differ only in the result passed to ActiveEventHandler,
    /// which may be null.
    /// </summary>
    private void OnValidateCb()
    {
        if (this.ActiveEventHandler != null)
        {
            this.ActiveEventHandler(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
        }
        base.StopCoroutine("RefreshTimeout");
        Gui.GuiService.HideWindow(this, false);
    }

    private void OnCancelCb()
    {
        if (this.ActiveEventHandler != null)
        {
            this.ActiveEventHandler(this, new MessageBoxResultEventArgs(MessageBoxResult.Cancel));
        }
        base.StopCoroutine("RefreshTimeout");
        Gui.GuiService.HideWindow(this, false);
    }

    private void OnAlternativeCb()
    {
        if (this.ActiveEventHandler != null)
        {
            this.ActiveEventHandler(this, new MessageBoxResultEventArgs(MessageBoxResult.Alternative));
        }
        base.StopCoroutine("RefreshTimeout");
        Gui.GuiService.HideWindow(this, false); 
    }

    /// <summary>
    /// Opens an external page and closes without calling ActiveEventHandler, so no result is
    /// reported.
    /// </summary>
    private void OnGames2GetherCb()
    {
        UnityEngine.Application.OpenURL("https://www.community.example/");
        base.StopCoroutine("RefreshTimeout");
        Gui.GuiService.HideWindow(this, false);
    }

    /// <summary>
    /// Only grows the button so that the label's fitted width plus its left margin fits; e.g. a
    /// label of 90 with margin 10 widens an 80-wide button to 100.
    /// </summary>
    private void ResizeButton(AgeTransform buttonWidth, AgePrimitiveLabel label)
    {
        if (!string.IsNullOrEmpty(label.Text))
        {
            label.ComputeTextWidth(label.Text, false);
            label.FitToTextWidth();
            if (buttonWidth.Width < label.AgeTransform.Width + label.AgeTransform.PixelMarginLeft)
            {
                buttonWidth.Width = (label.AgeTransform.Width + label.AgeTransform.PixelMarginLeft);
            }
        }
    }
}
