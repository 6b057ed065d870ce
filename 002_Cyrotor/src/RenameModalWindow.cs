/*
 * A rename prompt that shows Message as its title and OriginalName in the text field. It re-runs
 * the OnInputChanged check on every text change and on relevant turn state changes, which tints
 * the text and enables the validate button. Validating passes the trimmed text to OnInputValidated
 * and closes the window, so both delegates must be set before showing.
 */
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Basic modal window with a title and a text area.
/// </summary>
public class RenameModalWindow : GuiModalWindow
{
	/// <summary>
	/// Callback for when we validate.
	/// </summary>
	public delegate bool RenameInputChanged(string previousName, string newName, ref string failureDescription);

	/// <summary>
	/// Callback for when we validate a new name.
	/// </summary>
	public delegate void RenameInputValidated(string newName);

	public AgePrimitiveLabel Title;
	public AgeControlTextField TextField;
	public AgeControlButton ValidateButton;
	public string Message { get; set; }
	public string OriginalName { get; set; }
	public RenameInputChanged OnInputChanged { get; set; }
	public RenameInputValidated OnInputValidated { get; set; }
	public int MaxChars { get { return this.TextField.TextMaxLength; } set { this.TextField.TextMaxLength = value; } }

	/// <summary>
	/// Captured from the label at load so that valid names get back the field's own tint; invalid
	/// names use the fixed color below.
	/// </summary>
	private Color validColor;
	private Color invalidColor = new Color(0.7529412f, 0.2509804f, 0.2509804f);
	private IEndTurnService privateEndTurnService;

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.validColor = this.TextField.Label.TintColor;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		this.EndTurnService = Services.GetService<IEndTurnService>();

		// Populate the window
		this.Title.Text = this.Message;
		this.TextField.Label.Text = this.OriginalName;
		// Validates at once, so the button state and tint match the original name before any
		// typing.
		this.OnTextFieldChangeCb(this.TextField.gameObject);

		// Focus the text field
		AgeManager.Instance.FocusedControl = this.TextField;
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
	}

	/// <summary>
	/// The button needs both a valid name and a ready client state. The tooltip stays empty unless
	/// the callback fills failureDescription.
	/// </summary>
	private void OnTextFieldChangeCb(GameObject obj)
	{
		Gui.AssertNotNull(this.OnInputChanged);
		string failureDescription = string.Empty;
		bool valid = this.OnInputChanged(this.OriginalName, this.TextField.Label.Text.Trim(), ref failureDescription);
		this.ValidateButton.Enable = valid && Gui.GuiGameWindowService.IsCurrentClientStateReady();
		this.TextField.Label.TintColor = valid ? this.validColor : this.invalidColor;
		this.ValidateButton.AgeTransform.AgeTooltip.Content = string.IsNullOrEmpty(failureDescription) ? string.Empty : Gui.FormatFailure(string.Empty, failureDescription);
	}

	/// <summary>
	/// Acts only when the button is enabled, so validating an invalid name from the text field
	/// leaves the window open.
	/// </summary>
	private void OnValidateCb()
	{
		Gui.AssertNotNull(this.OnInputValidated);
		if (this.ValidateButton.Enable)
		{
			this.OnInputValidated(this.TextField.Label.Text.Trim());
			Gui.GuiService.HideWindow(this, false);
		}
	}

	private void OnTextFieldValidateCb(GameObject obj)
	{
		// Focus is cleared before validating.
		AgeManager.Instance.FocusedControl = null;
		this.OnValidateCb();
	}

	/// <summary>
	/// Client readiness affects the validate button, so these turn states re-run the check.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (object.Equals(e.GameClientStateType, typeof(GameClientState_Turn_FinishedAndLocked))
			|| object.Equals(e.GameClientStateType, typeof(GameClientState_Turn_Main)))
		{
			this.OnTextFieldChangeCb(base.gameObject);
		}
	}
}
