using System.Text;
using UnityEngine;

/// <summary>
/// Class that represents a single line text input.
/// </summary>
[ExecuteInEditMode]
public class AgeControlTextField : AgeControlTextArea {
	// Validation callback
	/// <summary>
	/// Send OnValidateMethod to OnValidateObject when Enter is pressed. Be careful: the Input.inputString is lost by the time OnValidateObject is called. Use OnChangeObject if you want to be kept informed during the input.
	/// </summary>
	public bool UseValidateCallback;
	public GameObject OnValidateObject;
	public string OnValidateMethod = string.Empty;
	public string OnValidateData = string.Empty;

    public bool UseKeyDownCallback;
    public GameObject OnKeyDownObject;
    public string OnKeyDownMethod = string.Empty;
    public string OnKeyDownData = string.Empty;

    private float initialAgePrimitiveLabelWidth;

    // Tmp cache for optimisation
    private StringBuilder tmpStringBuilder = new StringBuilder();
	
    public override bool IgnoreLineFeed {
		get {
			return true;
		}
		set {
			Age.LogWarning("AgeControlTextField.IgnoreLineFeed is forced to true. This mutator has no effect and should not be used.");
		}
    }
    public override bool IgnoreWordWrapping {
		get {
			return true;
		}
		set {
			Age.LogWarning("AgeControlTextField.IgnoreWordWrapping is forced to true. This mutator has no effect and should not be used.");
		}
    }
	
	public override void FocusGain() {
        // The width available inside the field's margins is the smallest width HandleTextIfLarger
        // will ever give the label.
        this.initialAgePrimitiveLabelWidth = this.AgeTransform.Width - this.Label.AgeTransform.PixelMarginRight - this.Label.AgeTransform.PixelMarginLeft;

		// Only the left part is visible on focus gain so we can keep a cursor at the end of the text
        this.Label.AgeTransform.AttachLeft = false;
        this.Label.AgeTransform.AttachRight = true;
        
        // Need to do that after AttachTop|AttachLeft default value setting
		HandleTextIfLarger();

        base.FocusGain();
	}

    public override void FocusLoss() {
        base.FocusLoss();

        this.Label.AgeTransform.AttachLeft = true;
        this.Label.AgeTransform.AttachRight = false;
    }
	
	public override void KeyDown() {
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
			if (this.UseValidateCallback == true && this.OnValidateObject != null && string.IsNullOrEmpty(this.OnValidateMethod) == false) {
				this.OnValidateObject.SendMessage(this.OnValidateMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}

        // A key-down receiver replaces the default key handling completely, so arrows and Delete
        // are not processed then.
        if (this.UseKeyDownCallback == true && this.OnKeyDownObject != null && string.IsNullOrEmpty(this.OnKeyDownMethod) == false) {
            this.OnKeyDownObject.SendMessage(this.OnKeyDownMethod, this.gameObject, SendMessageOptions.RequireReceiver);
        } else {
            base.KeyDown();
        }
	}

    public void ReplaceInputText(string newText) {
        this.Label.Text = newText;

        // Programmatic text replacement puts the cursor at the end of the new text.
        this.cursorPositionInText = this.Label.Text.Length; 
        this.ComputeCursor();
    }

	/// <summary>
	/// A single line is never cut: the label grows to the text width so it can scroll, never
	/// shrinking below its starting width.
	/// </summary>
	protected override void HandleTextIfLarger() {
        float width;
		if (this.Label.DontFormatSymbols == true) {
			width = this.Label.ComputeTextWidth(this.Label.Text, false);
		} else {
			AgeUtils.CleanLine(this.Label.Text, ref this.tmpStringBuilder);
			width = this.Label.ComputeTextWidth(this.tmpStringBuilder.ToString(), false);
		}

		this.Label.AgeTransform.Width = Mathf.Max(width, this.initialAgePrimitiveLabelWidth);
    }
	
    /// <summary>
    /// Every click maps to the one line.
    /// </summary>
    protected override int GetLineIndexAtCursorPosition(Vector2 position) {
        return 0;
    }
}
