/*
 * Multi-line text input that edits its Label's text and keeps a caret index, cursorPositionInText,
 * into that text. KeyInput splices Input.inputString in at the caret, applies backspace and
 * control-backspace codes, line-feed removal, the ValidChars filter, the '%' rule and
 * TextMaxLength, then writes the label and sends the change message. KeyDown turns navigation keys
 * into caret moves, and a coroutine repeats a held key after a delay. ComputeCursor maps the caret
 * index to a line and column through FindCursorLineIndex, then to pixel coordinates for the Cursor
 * transform. Mouse clicks and the up and down arrows go the other way through
 * ComputeCursorFromPosition and FindCursorTextIndex.
 */
#define ENABLE_DIAGNOSTICS

using System.Collections;
using System.Linq;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Class that represents a multi lines text input.
/// </summary>
[ExecuteInEditMode]
public class AgeControlTextArea : AgeControl {
	
	/// <summary>
	/// Seconds a navigation key must stay held before NavigationKeyPressedCoroutine starts
	/// repeating it.
	/// </summary>
	public const float DelayBeforeInputRepeat = 0.5f;
	/// <summary>
	/// Seconds between repeats once repeating has started, so 0.03 gives roughly 33 repeats per
	/// second.
	/// </summary>
	public const float	InputRepeatFrequency = 0.03f;
	
	/// <summary>
	/// Label where input text will be displayed. Cannot be null for a fully setuped text input.
	/// </summary>
	public AgePrimitiveLabel Label;

    /// <summary>
    /// The AgeTransform for the cursor.
    /// Could be null (in this case, AgeTextInput is defined as a block). If the cursor exist, place it to your Label line 0, not yet implemented for other lines.
    /// The cursor is not displayed by AgeTextInput itself so you must animate him by yourself.
    /// </summary>
    public AgeTransform Cursor;

    // Navigation
    protected int cursorLineIndex;
    /// <summary>
    /// Line and column of the caret within Label.TextLines. FindCursorLineIndex fills them during
    /// ComputeCursor, and NavigateUp and NavigateDown read the line to decide whether a move is
    /// possible.
    /// </summary>
    protected int cursorPositionInLine;
	
	/// <summary>
	/// When true, Enter clears the focused control in KeyDown, and KeyInput strips every '\n' and
	/// '\r' from the edited text.
	/// </summary>
	[SerializeField]
    private bool ignoreLineFeed;
    /// <summary>
    /// When true, HandleTextIfLarger drops trailing characters until the text fits the label width.
    /// </summary>
    [SerializeField]
    private bool ignoreWordWrapping;
    /// <summary>
    /// When true, KeyInput removes a single leading '%' from the text.
    /// </summary>
    [SerializeField]
    private bool forbidLocalizationKey;

    // Change management
    public bool UseChangeCallback;
	/// <summary>
	/// OnChangeMethod is sent to this object, with this control's gameObject as argument, after
	/// each KeyInput pass when UseChangeCallback is set and the method name is not empty.
	/// </summary>
	public GameObject OnChangeObject;
    public string OnChangeMethod = string.Empty;
    public string OnChangeData = string.Empty;

    // Focus management
    public bool UseGainFocusCallback;
    /// <summary>
    /// Gain-focus message, sent at the end of FocusGain under the same conditions as the change
    /// message.
    /// </summary>
    public GameObject OnGainFocusObject;
    public string OnGainFocusMethod = string.Empty;
    public string OnGainFocusData = string.Empty;
    public bool UseLoseFocusCallback;
    /// <summary>
    /// Lose-focus message, sent by FocusLoss only while AgeManager.Instance reports Initialized.
    /// </summary>
    public GameObject OnLoseFocusObject;
    public string OnLoseFocusMethod = string.Empty;
    public string OnLoseFocusData = string.Empty;

    // Cursor Position
    // 2147483647 = +infinity
    protected int cursorPositionInText = int.MaxValue;
    /// <summary>
    /// Caret position in pixels, built by ComputeCursor from the label's left and top pixel margins
    /// and copied to Cursor.X and Cursor.Y by NotifyCursorChanged.
    /// </summary>
    protected Vector2 cursorPosition = Vector2.zero;
    /// <summary>
    /// KeyInput enforces the limit only when it is above zero, so -1 and 0 both leave the length
    /// unbounded.
    /// </summary>
    [SerializeField]
    // (-1 to bypass the max length) 
    private int textMaxLength = -1;
    /// <summary>
    /// Empty means no filtering; otherwise KeyInput removes every character of the part before the
    /// caret that does not appear in this string.
    /// </summary>
    [SerializeField]
    private string validChars = string.Empty;
	
	// Interaction
    private AgeControlInteractionState interactionState;

    // Output
	private string newText;

    // Coroutine
    private UnityEngine.Coroutine navigationCoroutine;
    /// <summary>
    /// Space and '\r' mark word boundaries for control-arrow moves, control-delete and
    /// control-backspace.
    /// </summary>
    private char[] worldSeparators = new char[] { ' ', '\r' };
    
    public int TextMaxLength {
		get {
			return this.textMaxLength;
		}
        set {
            if (this.textMaxLength != value) {
                this.textMaxLength = value;
            }
        }
    }

    public string ValidChars {
		get {
			return this.validChars;
		}
        set {
            if (this.validChars != value) {
                this.validChars = value;
            }
        }
    }

    public virtual bool IgnoreLineFeed {
		get {
			return this.ignoreLineFeed;
		}
        set {
            if (this.ignoreLineFeed != value) {
                this.ignoreLineFeed = value;
            }
        }
    }
    public virtual bool IgnoreWordWrapping {
		get {
			return this.ignoreWordWrapping;
		}
        set {
            if (this.ignoreWordWrapping != value) {
                this.ignoreWordWrapping = value;
            }
        }
    }
    public virtual bool ForbidLocalizationKey {
		get {
			return this.forbidLocalizationKey;
		}
        set {
            if (this.forbidLocalizationKey != value) {
                this.forbidLocalizationKey = value;
            }
        }
    }

    /// <summary>
    /// Focus and hover live in interactionState, which is what NotifyChange receives. Callers
    /// therefore follow a change of either flag with a NotifyChange call.
    /// </summary>
    public bool Focused {
		get {
            return this.interactionState.On;
		}
        private set {
            if (this.interactionState.On != value) {
                this.interactionState.On = value;
            }
        }
    }

	public bool Hovered {
		get {
            return this.interactionState.Hover;
		}
		private set {  
            if (this.interactionState.Hover != value) {
                this.interactionState.Hover = value;
            }
		}
	}

    public override bool IsKeyExclusive {
        get {
            return true;
        }
    }

    public override void FocusGain() {
        base.FocusGain();

        this.Focused = true;
        
        this.NotifyChange(this.interactionState);

        // int.MaxValue is clamped by ComputeCursor to the cleaned text length, so gaining focus
        // always puts the caret at the end.
        this.cursorPositionInText = int.MaxValue;
        this.ComputeCursor();
        
        this.ShowCursor(true);

        // SendMessage uses RequireReceiver, so the target object must have a component with that
        // method.
        if (this.UseGainFocusCallback == true && this.OnGainFocusObject != null && string.IsNullOrEmpty(this.OnGainFocusMethod) == false) {
            this.OnGainFocusObject.SendMessage(this.OnGainFocusMethod, this.gameObject, SendMessageOptions.RequireReceiver);
        }
    }

    public override void FocusLoss() {
        base.FocusLoss();

        this.Focused = false;
        
        this.ShowCursor(false);
        
        this.NotifyChange(this.interactionState);

        // The lose-focus message is skipped while the manager is not initialized, so
        // OnLoseFocusObject gets no message in that state.
        if (AgeManager.Instance.Initialized == true) {
            if (this.UseLoseFocusCallback == true && this.OnLoseFocusObject != null && string.IsNullOrEmpty(this.OnLoseFocusMethod) == false) {
                this.OnLoseFocusObject.SendMessage(this.OnLoseFocusMethod, this.gameObject, SendMessageOptions.RequireReceiver);
            }
        }
    }

    public override void KeyDown() {
        KeyCode navigationKey = KeyCode.None;

        // Check navigation first
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            // Without IgnoreLineFeed, Enter does nothing here, and the line break reaches the text
            // through Input.inputString in KeyInput.
            if (this.IgnoreLineFeed == true) {
                AgeManager.Instance.FocusedControl = null;
            }
        } else if (Input.GetKeyDown(KeyCode.Delete)) {
            // Removes the character after the caret, or the word with Control held, then re-runs
            // KeyInput.
            this.DeleteLastCharacter();
            navigationKey = KeyCode.Delete;
        } else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            this.NavigateLeft();
            navigationKey = KeyCode.LeftArrow;
        } else if (Input.GetKeyDown(KeyCode.RightArrow)) {
            this.NavigateRight();
            navigationKey = KeyCode.RightArrow;
        } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
            this.NavigateDown();
            navigationKey = KeyCode.DownArrow;
        } else if (Input.GetKeyDown(KeyCode.UpArrow)) {
            this.NavigateUp();
            navigationKey = KeyCode.UpArrow;
        } else if (Input.GetKeyDown(KeyCode.Home)) {
            // Home and End are not repeated while held, since navigationKey stays None for them.
            this.cursorPositionInText = 0;
            this.ComputeCursor();
        } else if (Input.GetKeyDown(KeyCode.End)) {
            this.cursorPositionInText = Label.Text.Length;
            this.ComputeCursor();
        }

        // Only one repeat coroutine runs at a time: pressing a new navigation key stops the
        // previous one before starting its own.
        if (navigationKey != KeyCode.None) {
            if (this.navigationCoroutine != null) {
                this.StopCoroutine(this.navigationCoroutine);
                this.navigationCoroutine = null;
            }

            this.navigationCoroutine = this.StartCoroutine(this.NavigationKeyPressedCoroutine(navigationKey));
        }
    }

    public override void KeyInput() {
        if (this.Label != null) {
            // Compose the said text
            this.newText = this.Label.Text;
			// Holds the text after the caret so that backspace handling and the filters below only
			// touch the part before the caret.
			string endOfText = string.Empty;
			
            // Append the Input.inputString at the cursor position:
            // in most cases, the inputString is where the cursor is at the end of the current text
            // but not when you can navigate with arrow keys in the text.
            if (this.cursorPositionInText >= this.newText.Length) {
                this.newText += Input.inputString;
            } else {
                // Example: for text "abcd", caret 2 and input "X", newText becomes "abX" and
                // endOfText becomes "cd".
                this.newText = this.Label.Text.Substring(0, this.cursorPositionInText) + Input.inputString;
				endOfText = this.Label.Text.Substring(this.cursorPositionInText);
            }

            // Each pass handles only the last occurrence of each control code, so passes repeat
            // until one removes nothing.
            bool loop = true;
            while (loop == true) {
                loop = false;

                // Backspace: delete the previous character
                int cutIndex = this.newText.LastIndexOf('\b');
                // A backspace code at index k removes itself and the character before it, so
                // "ab\b" becomes "a". At index 0 there is nothing before it, so only the code is
                // removed.
                if (cutIndex > 0) {
                    this.newText = this.newText.Remove(cutIndex - 1, 2);
                    loop = true;
                } else if (cutIndex == 0) {
                    this.newText = this.newText.Remove(0, 1);
                    loop = true;
                }

                // Ctrl Backspace: delete the previous word
                cutIndex = this.newText.LastIndexOf('\u007F');
                // Remove(cutIndex) drops the code and everything after it, then the text is cut
                // back to where its last word starts. For example, "foo bar" followed by the code
                // becomes "foo ".
                if (cutIndex > 0) {
                    this.newText = this.newText.Remove(cutIndex);
                    int lastWordEngIndex = this.IndexOfLastWord(this.newText.Substring(0, cutIndex));
                    if (lastWordEngIndex >= 0) {
                        this.newText = this.newText.Substring(0, lastWordEngIndex) + this.newText.Substring(cutIndex);
                    }
                
                    loop = true;
                } else if (cutIndex == 0) {
                    this.newText = this.newText.Remove(0, 1);
                    loop = true;
                }

                // Each pass removes one '\n' and one '\r', so the loop keeps going until none are
                // left.
                if (this.IgnoreLineFeed == true) {
                    cutIndex = this.newText.LastIndexOf('\n');
                    if (cutIndex >= 0) {
                        this.newText = this.newText.Remove(cutIndex, 1);
                        loop = true;
                    }
                    
                    cutIndex = this.newText.LastIndexOf('\r');
                    if (cutIndex >= 0) {
                        this.newText = this.newText.Remove(cutIndex, 1);
                        loop = true;
                    }
                }
            }

            // We filter the characters the user is allowed to type
            if (!string.IsNullOrEmpty(ValidChars) && this.newText.Length > 0) {
                loop = true;
                while (loop == true) {
                    loop = false;
                    for (int i = 0; i < this.newText.Length; ++i) {
                        bool valid = false;
                        for (int j = 0; j < this.ValidChars.Length; ++j) {
                            if (this.newText[i] == this.ValidChars[j]) {
                                valid = true; 
                            }
                        }

                        if (!valid) {
                            this.newText = this.newText.Remove(i, 1);
                            loop = true;
                            break;
                        }
                    }
                }
            }

            // Only one '%' is removed, so "%%x" becomes "%x".
            if (this.forbidLocalizationKey == true && this.newText.Length > 0) {
                if (this.newText[0] == '%') {
                    this.newText = this.newText.Remove(0, 1);
                }
            }
			
			// Shortens newText so that newText plus endOfText fits the limit. With a limit of 10,
			// 4 characters after the caret and 8 before it, newText is cut to 6. Mathf.Max keeps
			// the length at 0 when endOfText alone exceeds the limit.
			if (this.TextMaxLength > 0 && this.newText.Length + endOfText.Length > this.TextMaxLength) {
                this.newText = this.newText.Substring(0, Mathf.Max((this.TextMaxLength - endOfText.Length), 0));
			}
			
			// String.Replace collapses non-overlapping pairs of '\r', so three in a row become
			// two.
			string resultingText = (this.newText + endOfText).Replace("\r\r", "\r");
			
			this.Label.Text = resultingText;

			// Handle news Chars first to compute cursor with the news chars
			this.HandleTextIfLarger();
			
			// It's important to put this line AFTER HandleTextIfLarger(); or the cursor will start lagging behind
			this.cursorPositionInText = this.newText.Length;
			
            // Call back the selection
			if (this.Label.Text != null) {
	            // The change message goes out after the new text has been written to the label, so
	            // the receiver reads the updated Label.Text.
	            if (this.UseChangeCallback == true && this.OnChangeObject != null && string.IsNullOrEmpty(this.OnChangeMethod) == false) {
	                this.OnChangeObject.SendMessage(this.OnChangeMethod, this.gameObject, SendMessageOptions.RequireReceiver);
	            }
			}

            // Update label text for the cursor
			this.Label.ComputeText();

            // Runs after Label.ComputeText so that the TextLines it reads match the new text.
            this.ComputeCursor();
        }
    }

    /// <summary>
    /// NotifyChange runs only on an actual transition into hover, not on every enter event.
    /// </summary>
    public override void MouseEnter(Vector2 cursor) {
		if (this.Hovered == false) {
			this.Hovered = true;

			this.NotifyChange(this.interactionState);
		}
		
		base.MouseEnter(cursor);
	}
	
	public override void MouseLeave(Vector2 cursor) {
		if (this.Hovered == true) {
			this.Hovered = false;

			this.NotifyChange(this.interactionState);
        }

		base.MouseLeave(cursor);
	}

    /// <summary>
    /// A click moves the caret to the character nearest the click position.
    /// </summary>
    public override void MouseDown(AgeMouseEventData mouseEventData) {
        base.MouseDown(mouseEventData);

        this.ComputeCursorFromPosition(mouseEventData.Cursor);
    }

    /// <summary>
    /// The caret is repositioned only while focused, because it is shown only then.
    /// </summary>
    public override void OnPositionRecomputed() {
        base.OnPositionRecomputed();

        if (this.Focused == true) {
            this.ComputeCursor();
        }
    }

    /// <summary>
    /// FocusLoss is called even when the control is not focused, so its lose-focus message can
    /// still be sent.
    /// </summary>
    public override void OnResetInteraction() {
        this.FocusLoss();

        this.Hovered = false;
		
		this.NotifyChange(this.interactionState);
    }

    /// <summary>
    /// Returns the index where the last word of text starts, ignoring trailing separators. It
    /// returns 0 for empty text or when no separator precedes the word. For "ab cd  " the text
    /// trims to "ab cd", and the scan stops at i=3 because text[2] is a space.
    /// </summary>
    protected int IndexOfLastWord(string text) {
        if (string.IsNullOrEmpty(text) == true) {
            return 0;
        }

        text = text.TrimEnd(this.worldSeparators);
        int i;
        for (i = text.Length > 0 ? text.Length - 1 : 0; i > 0; --i) {
            if (this.worldSeparators.Contains(text[i - 1])) {
                break;
            }
        }

        return i;
    }

    /// <summary>
    /// Returns how many characters to skip to pass the leading separators, the first word and the
    /// separator after it, at most the text's length.
    /// </summary>
    protected int IndexOfNextWord(string text) {
        if (string.IsNullOrEmpty(text) == true) {
            return 0;
        }

        string word = text.TrimStart(this.worldSeparators);
        int i;
        for (i = 1; i < word.Length; ++i) {
            if (this.worldSeparators.Contains(word[i - 1])) {
                break;
            }
        }

        // For "  ab cd", word is "ab cd" and the loop stops at i=3 because word[2] is a space, so
        // the result is 3+2=5, the index of 'c'. For "abc" the result is 3.
        return Mathf.Min(i + text.Length - word.Length, text.Length);
    }

    protected virtual void ComputeCursor() {
        if (this.Label == null) {
            this.NotifyCursorChanged();
            return;
        }

        // With no lines or no text, the caret sits at the label's top-left margin.
        if (this.Label.TextLines.Count == 0 || string.IsNullOrEmpty(this.Label.Text)) {
            this.cursorPosition.x = this.Label.AgeTransform.PixelMarginLeft;
            this.cursorPosition.y = this.Label.AgeTransform.PixelMarginTop;
        } else {
			string cleanText;
			// When symbols are formatted, the text is run through AgeUtils.CleanLine into the
			// shared AgePrimitiveLabel.CleanLine builder, and the caret is clamped to that cleaned
			// length.
			if (this.Label.DontFormatSymbols == false) {
				AgeUtils.CleanLine(this.Label.Text, ref AgePrimitiveLabel.CleanLine);
				cleanText = AgePrimitiveLabel.CleanLine.ToString();
			} else {
				cleanText = this.Label.Text;
			}

            if (this.cursorPositionInText > cleanText.Length) {
                this.cursorPositionInText = cleanText.Length;
            }

            this.FindCursorLineIndex(this.cursorPositionInText, out this.cursorLineIndex, out this.cursorPositionInLine);

            // The base y offset is the line index times LineHeight; spacing is added below only
            // for lines after the first.
            this.cursorPosition.y = this.Label.AgeTransform.PixelMarginTop + this.cursorLineIndex * this.Label.LineHeight();
			if (this.cursorLineIndex > 0) {
				if (this.IgnoreLineFeed == true) {
					// Single-paragraph mode adds one LineSpacing per line above the caret, scaled
					// by the current upscale factor.
					this.cursorPosition.y += this.cursorLineIndex * this.Label.LineSpacing * AgeUtils.CurrentUpscaleFactor();
				} else {
					// Split the text in lines here for better performance as repeatidly calling Label.TextLines is a bad idea
					int newParagraphCount = 0;
					string labelText = this.Label.Text;
					for (int i = 0; i < this.cursorPositionInText; ++i) {
						if (labelText[i] == '\r') {
							++newParagraphCount;
						}
					}

                    float lineSpacing = this.Label.LineSpacing * AgeUtils.CurrentUpscaleFactor();
                    float newParagraphSpacing = this.Label.NewParagraphSpacing * AgeUtils.CurrentUpscaleFactor();
					this.cursorPosition.y += this.cursorLineIndex * lineSpacing + newParagraphCount * newParagraphSpacing;
				}
			}

            // The x offset is measured on the caret's own line after cleaning, so symbol markup
            // does not add width.
            AgeUtils.CleanLine(this.Label.TextLines[this.cursorLineIndex], ref AgePrimitiveLabel.CleanLine);
            cleanText = AgePrimitiveLabel.CleanLine.ToString();

            string beforeCursor = string.Empty;
            // A column past the end of the cleaned line uses the whole line.
            if (this.cursorPositionInLine > cleanText.Length) {
				beforeCursor = cleanText.Substring(0, (int)Mathf.Clamp(cleanText.Length, 0, Mathf.Infinity));
            } else {
				beforeCursor = cleanText.Substring(0, this.cursorPositionInLine);
            }

            // The text before the caret is raised to caps so its measured width matches the
            // capitalised text.
            if (this.Label.ForceCaps == true) {
                beforeCursor = this.Label.RaiseCaps(beforeCursor);
            }

            this.cursorPosition.x = this.Label.AgeTransform.PixelMarginLeft + this.Label.ComputeTextWidth(beforeCursor, false);
        }

        this.NotifyCursorChanged();
    }

    /// <summary>
    /// Label is only asserted at play time, so it can stay unset while editing in the editor.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        if (Application.isPlaying == true) {
            Age.AssertNotNull(this.Label);
        }
    }

    /// <summary>
    /// ComputeCursor calls this on every path, including when there is no Label, so Cursor always
    /// gets the last computed position.
    /// </summary>
    protected void NotifyCursorChanged() {
        if (this.Cursor != null) {
            this.Cursor.X = this.cursorPosition.x;
            this.Cursor.Y = this.cursorPosition.y;
        }
    }

    /// <summary>
    /// Measures the whole text and removes its last character, one at a time, until the width fits
    /// the label's transform width. Removal happens at the end of the text, not at the caret.
    /// </summary>
    protected virtual void HandleTextIfLarger() {
        if (this.IgnoreWordWrapping == true && this.Label.Font != null) {
			float width;
			if (this.Label.DontFormatSymbols == false) {
	            AgeUtils.CleanLine(this.Label.Text, ref AgePrimitiveLabel.CleanLine);
	            width = this.Label.ComputeTextWidth(AgePrimitiveLabel.CleanLine.ToString(), false);
			} else {
				width = this.Label.Font.ComputeTextWidth(this.Label.Text, this.Label.UsedSize, false, false);
			}

            float labelControlWidth = this.Label.AgeTransform.Width;
            while (width > labelControlWidth && this.Label.Text.Length > 0) {
                this.Label.Text = this.Label.Text.Substring(0, this.Label.Text.Length - 1);
				if (this.Label.DontFormatSymbols == false) {
		            AgeUtils.CleanLine(this.Label.Text, ref AgePrimitiveLabel.CleanLine);
		            width = this.Label.Font.ComputeTextWidth(AgePrimitiveLabel.CleanLine.ToString(), this.Label.UsedSize, false, false);
				} else {
					width = this.Label.Font.ComputeTextWidth(this.Label.Text, this.Label.UsedSize, false, false);
				}
            }
        }
    }

    /// <summary>
    /// Line pitch is LineHeight plus scaled LineSpacing. With a height of 20, a spacing of 4 and an
    /// upscale of 1, a point 50 pixels below the label top gives floor(50/24)=2.
    /// </summary>
    protected virtual int GetLineIndexAtCursorPosition(Vector2 position) {
        Rect controlRect = this.Label.AgeTransform.GetGlobalPosition();
        return Mathf.FloorToInt((position.y - controlRect.y) / (this.Label.LineHeight() + this.Label.LineSpacing * AgeUtils.CurrentUpscaleFactor()));
    }

    private IEnumerator NavigationKeyPressedCoroutine(KeyCode keyCode) {
        // The first repeat waits DelayBeforeInputRepeat; after that the action repeats every
        // InputRepeatFrequency seconds until the key is released.
        yield return new WaitForSeconds(DelayBeforeInputRepeat);

        while (Input.GetKey(keyCode) == true) {
            switch (keyCode) {
                case KeyCode.Delete:
                    this.DeleteLastCharacter();
                    break;
                case KeyCode.LeftArrow:
                    this.NavigateLeft();
                    break;
                case KeyCode.RightArrow:
                    this.NavigateRight();
                    break;
                case KeyCode.UpArrow:
                    this.NavigateUp();
                    break;
                case KeyCode.DownArrow:
                    this.NavigateDown();
                    break;
            }

            yield return new WaitForSeconds(InputRepeatFrequency);
        }
    }

    private void DeleteLastCharacter() {
        // At the end of the text nothing is removed, but KeyInput still runs.
        if (this.cursorPositionInText < this.Label.Text.Length) {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                int strLength = this.Label.Text.Length;
                // With Control held, removes everything from the caret to the start of the next
                // word, as measured by IndexOfNextWord.
                int wordLength = this.IndexOfNextWord(this.Label.Text.Substring(this.cursorPositionInText, strLength - this.cursorPositionInText));
                if (wordLength > 0) {
                    this.Label.Text = this.Label.Text.Remove(this.cursorPositionInText, wordLength);
                }
            } else {
                this.Label.Text = this.Label.Text.Remove(this.cursorPositionInText, 1);
            }
        }

        // KeyInput rebuilds the label, sends the change message and sets the caret to the length
        // of the text before it. When nothing was typed this frame, that keeps the caret where it
        // was.
        this.KeyInput();
    }

    private void NavigateLeft() {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            // With Control held, the caret jumps to the start of the word it is in, or of the
            // previous word when it already sits at a word start.
            this.cursorPositionInText = this.IndexOfLastWord(this.Label.Text.Substring(0, this.cursorPositionInText));
            this.ComputeCursor();
        } else if (this.cursorPositionInText > 0) {
            this.cursorPositionInText--;
            this.ComputeCursor();
        }
    }

    private void NavigateRight() {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            // Adds the distance to the next word start to the current index, leading separators
            // included.
            this.cursorPositionInText += this.IndexOfNextWord(this.Label.Text.Substring(this.cursorPositionInText));
        } else if (this.cursorPositionInText < this.Label.Text.Length) {
            // Plain right arrow stops at the text end; left arrow stops at 0.
            this.cursorPositionInText++;
        }

        this.ComputeCursor();
    }

    private void ShowCursor(bool visible) {
        if (this.Cursor == null) {
            return;
        }

        // Showing starts the Cursor's modifiers, which lets them drive its animation; hiding
        // resets them.
        this.Cursor.Visible = visible;

        if (visible == true) {
            this.Cursor.StartAllModifiers(true, false);
        } else {
            this.Cursor.ResetAllModifiers(true, false, false);
        }
    }

    private void ComputeCursorFromPosition(Vector2 position) {
        int lineIndex = this.GetLineIndexAtCursorPosition(position);

        // A line inside the label maps x to a character index through the font. A point above the
        // first line gives 0, and one below the last line gives the text end.
        if (lineIndex >= 0 && lineIndex < Label.TextLines.Count) {
            Rect controlRect = this.Label.AgeTransform.GetGlobalPosition();
            int charIndex = this.Label.Font.GetCharIndexInLineAtPosition(this.Label.TextLines[lineIndex], this.Label.UsedSize, position.x - controlRect.x);
            this.cursorPositionInText = this.FindCursorTextIndex(lineIndex, charIndex);
        } else {
            if (lineIndex < 0) {
                this.cursorPositionInText = 0;
            } else {
                this.cursorPositionInText = this.Label.Text.Length;
            }
        }

        this.ComputeCursor();
    }

	private int FindCursorTextIndex(int lineIndex, int indexInLine) {
		string remainingText = Label.Text;
		int count = Label.TextLines.Count;
		int index = 0;
		for (int i = 0; i < lineIndex; ++i) {
			int length = Label.TextLines[i].Length;
			int newIndex = remainingText.IndexOf(Label.TextLines[i + 1][0], length);
			index += newIndex;
			remainingText = remainingText.Substring(newIndex);
		}
		// Text that matchs current cursor
		index += indexInLine;
		
		return index;
	}
	
	private void FindCursorLineIndex(int textIndex, out int lineIndex, out int indexInLine) {
		lineIndex = 0;
		indexInLine = 0;

        if (this.Label == null) {
            Diagnostics.Log(Diagnostics.Flags.GUI, "Trying to find the CursorLineIndex of a TextArea with no Label.");
            return;
        }

        // A caret at the very end goes to the end of the last line.
        if (textIndex == Label.Text.Length) {
            lineIndex = Label.TextLines.Count - 1;
            indexInLine = Label.TextLines[lineIndex].Length;
            return;
        }


		string remainingText = Label.Text;
		int count = Label.TextLines.Count;
		int index = 0;
		lineIndex = 0;
		while (lineIndex < count) {
			int length = Label.TextLines[lineIndex].Length;
			bool hasNewLine = false;			
			if (lineIndex < count - 1) {
				// Same advance as FindCursorTextIndex: a line's span runs up to where the next
				// line's first character appears.
				length = remainingText.IndexOf(Label.TextLines[lineIndex + 1][0], length);
				remainingText = remainingText.Substring(length);
				hasNewLine = true;
			}
			if (textIndex <= index + length) {
				// We are at the end of the line and there is a new line after, move the cursor to the next line
				if (hasNewLine == true && textIndex == index + length) {
					++lineIndex;
					indexInLine = 0;
				} else {
					// The cursor is in the current line
					indexInLine = textIndex - index;
				}
				
				return;
			}

			index += length;
			++lineIndex;
		}
	}


    private void NavigateUp() {
        if (this.cursorLineIndex > 0 && this.Cursor != null) {
            Rect cursorRect = this.Cursor.GetGlobalPosition();
            // Aims one LineHeight above the cursor's centre and reuses the mouse mapping, so the
            // column follows the cursor's x. This needs a Cursor transform.
            Vector2 position = new Vector2(cursorRect.x + cursorRect.width / 2, cursorRect.y + cursorRect.height / 2 - this.Label.LineHeight());
            this.ComputeCursorFromPosition(position); 
        }
    }

    private void NavigateDown() {
        // Mirror of NavigateUp: does nothing on the last line or without a Cursor.
        if (this.cursorLineIndex < this.Label.TextLines.Count - 1 && this.Cursor != null) {
            Rect cursorRect = this.Cursor.GetGlobalPosition();
            Vector2 position = new Vector2(cursorRect.x + cursorRect.width / 2, cursorRect.y + cursorRect.height / 2 + this.Label.LineHeight());
            this.ComputeCursorFromPosition(position); 
        }
    }
}
