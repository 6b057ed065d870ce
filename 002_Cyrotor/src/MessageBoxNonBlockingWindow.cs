/*
 * Shows a message box that does not block the caller. It reports the choice through
 * ActiveEventHandler, as Ok or Cancel, and then hides itself. Title, message, button labels, type
 * and timeout must be set before showing. When TimeoutDuration is non-zero, a gauge counts down,
 * the message is reformatted each frame with the remaining time, and when the gauge stops the box
 * acts as if cancelled.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using UnityEngine;

public class MessageBoxNonBlockingWindow : GuiWindow, IInputHandler
{
	public bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			this.OnCancelCb();
		}
		else if (inputAction == InputAction.Validate)
		{
			this.OnValidateCb();
		}
		// Returns true for every action, so no input passes through to other handlers while this
		// box handles input.
		return true;
	}


	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.TitleLabel.Text = this.Title;
		this.MessageLabel.Alignement = AgeTextAnchor.TOP_CENTER;
		this.MessageLabel.Text = this.Message;
		// Alignment is chosen after the text is set. Messages that fit on one line are centred
		// vertically. Longer ones stay top-aligned for scrolling.
		if (this.MessageLabel.TextLines.Count < 2)
		{
			this.MessageLabel.Alignement = AgeTextAnchor.MIDDLE_CENTER;
		}
		this.MessageScrollView.OnPositionRecomputed();
		if (this.TimeoutDuration != 0)
		{
			this.TimeoutGroup.Visible = true;
			this.TimeoutGaugeModifier.ModifierItems[0].Duration = this.TimeoutDuration;
			this.TimeoutGaugeModifier.StartModifiers(true);
			// Started by name so that StopCoroutine with the same name in the button callbacks can
			// stop it.
			base.StartCoroutine("RefreshTimeout");
		}
		else
		{
			this.TimeoutGroup.Visible = false;
		}
		this.ValidateLabel.Text = this.ValidateTitle;
		this.CancelLabel.Text = this.CancelTitle;
		// An empty or null title hides its button, which allows single-button boxes.
		this.ValidateButton.AgeTransform.Visible = !string.IsNullOrEmpty(this.ValidateTitle);
		this.CancelButton.AgeTransform.Visible = !string.IsNullOrEmpty(this.CancelTitle);
		// Other types leave the background tint as it was.
		switch (this.Type)
		{
			case MessageBoxType.WARNING:
				this.Background.TintColor = this.WarningColor;
				break;
			case MessageBoxType.IMPORTANT:
				this.Background.TintColor = this.ImportantColor;
				break;
			case MessageBoxType.INFORMATIVE:
				this.Background.TintColor = this.InformativeColor;
				break;
		}
		this.MainContainer.ArrangeChildren(false);
		// Moving up by half the arranged height centres the container vertically.
		this.MainContainer.PixelOffsetTop = -0.5f * this.MainContainer.Height;
	}


	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
	}


	private IEnumerator RefreshTimeout()
	{
		while (this.TimeoutGaugeModifier.ModifiersRunning)
		{
			float remainingDuration = this.TimeoutGaugeModifier.ModifierItems[0].Duration - this.TimeoutGaugeModifier.ModifierItems[0].CurrentTime;
			// Message is used as a localization format whose first argument is the remaining
			// duration.
			this.MessageLabel.Text = Gui.Localize(this.Message, new object[]
			{
				remainingDuration.ToString(0, false, false)
			});
			yield return null;
		}
		// The gauge ran out with no choice made, so the timeout is reported as a cancel.
		this.OnCancelCb();
		yield break;
	}


	private void OnValidateCb()
	{
		if (this.ActiveEventHandler != null)
		{
			this.ActiveEventHandler(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
		}
		// The countdown is stopped so a later gauge end cannot report a second result.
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

	public AgeTransform BackgroundGroup;
	public AgePrimitiveImage Background;
	public AgeTransform MainContainer;
	public AgePrimitiveLabel TitleLabel;
	public AgePrimitiveLabel MessageLabel;
	public AgeControlScrollView MessageScrollView;
	public AgeControlButton ValidateButton;
	public AgeControlButton CancelButton;
	public AgePrimitiveLabel ValidateLabel;
	public AgePrimitiveLabel CancelLabel;
	public AgeTransform TimeoutGroup;
	public AgeModifierSet TimeoutGaugeModifier;
	public Color WarningColor = Color.red;
	public Color ImportantColor = Color.blue;
	public Color InformativeColor = Color.gray;

	public string Message { get; set; }

	public MessageBoxType Type { get; set; }

	public string ValidateMethod { get; set; }

	public GameObject ValidateTarget { get; set; }

	public string Title { get; set; }

	public string ValidateTitle { get; set; }

	public string CancelTitle { get; set; }

	public MessageBoxResultEventArgs.EventHandler ActiveEventHandler { get; set; }

	public int TimeoutDuration { get; set; }
}
