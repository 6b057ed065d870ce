using UnityEngine;

using System;
using System.Text;

public class AgeModifierTypewriter : AgeModifier
{
	/// <summary>
	/// At this speed a 100-character string takes 2 seconds.
	/// </summary>
	public const float DefaultCharDisplaySpeed = 50f; // Characters per second
	private const int NumFadedChars = 5;

	private int totalChars = 0;
	private int currentGlobalChar = 0;
	private int currentCharInLine = 0;
	private int currentLine = 0;

	private StringBuilder cleanText = new StringBuilder();

	private AgePrimitiveLabel controlLabel;

	//Variables related with the ability to start typing at any character of the full string
	public int StartingCharPosition{ get; set;}
	private int startingCharPosition = 0;
	private bool needToSkipFirstChars = false; // Continue typing from a specific char

	/// <summary>
	/// Whether the typing has completed the full string
	/// </summary>
	public bool Completed {get; private set;}

	/// <summary>
	/// The current global char.
	/// </summary>
	public int CurrentGlobalChar
	{
		get
		{
			return currentGlobalChar;
		}
	}

	/// <summary>
	/// The current char in line.
	/// </summary>
	public int CurrentCharInLine
	{
		get
		{
			return currentCharInLine;
		}
	}

	/// <summary>
	/// The current line.
	/// </summary>
	public int CurrentLine
	{
		get
		{
			return currentLine;
		}
	}

	public AgePrimitiveLabel ControlLabel
	{
		get
		{
			return controlLabel;
		}
	}

	/// <summary>
	/// Setups the modifier with the proper display speed and string to be animated onto the label
	/// </summary>
	/// <param name="content">The string to display as an animation.</param>
	/// <param name="startingCharPosition">The starting position in the content for the modifier animation.</param>
	/// <param name="charDisplaySpeed">The speed of the typer.</param>
	public void SetupModifier(string content, int startingCharPosition = 0, float charDisplaySpeed = DefaultCharDisplaySpeed)
	{
		// This writes the private field. The public StartingCharPosition auto-property is a
		// separate store and is never read.
		this.startingCharPosition = startingCharPosition;

		cleanText.Length = 0;
		AgeUtils.CleanLine(content, ref cleanText);
		// Duration covers the full cleaned text, so a later start position keeps the display speed.
		int totalNumberOfChars = cleanText.Length;

		// A charDisplaySpeed of 0 makes Duration infinite, or NaN when no characters remain.
		Duration = totalNumberOfChars / charDisplaySpeed; // At display speed chars/sec

		ResetAndUpdate();
	}

	/// <summary>
	/// Starts or resumes the animation.
	/// </summary>
	public override void StartAnimation()
	{
		if (!initialized)
		{
			Init();
		}

		if (controlLabel != null)
		{
			// Reset char counter
			this.totalChars = controlLabel.Text.Length;
			this.currentGlobalChar = 0;
			this.currentCharInLine = 0;
			this.currentLine = 0;
			this.controlLabel.CurrentCharInLine = 0;
			this.controlLabel.CurrentLine = 0;
			this.controlLabel.NumFadedChars = NumFadedChars;

			// only for "continuation" of the typewriterEffect
			this.needToSkipFirstChars = (startingCharPosition > 0);

			// Update internal state 
			this.Completed = false;
		}

		base.StartAnimation();
	}
	/// <summary>
	/// Main update function.
	/// </summary>
	protected override void SpecificUpdate()
	{
		// Control label has been removed or is being destroyed and animation has not yet been removed from run-time manager, abort.
		if (started && !completed && controlLabel != null) {
			UpdateTiming();

			// Only for animations that will advance from the start (typewriter animation)
			if ( needToSkipFirstChars && IsForward ) {
				needToSkipFirstChars = false;
				// Jumps time to the start fraction. With startingCharPosition 20, totalChars 100
				// and Duration 2, CurrentTime becomes 0.4.
				this.CurrentTime = (this.startingCharPosition / (float) this.totalChars ) * this.Duration;
			}


			// Safety check: a label with no text or put in parent mode will have empty lines
			if (this.controlLabel.TextLines.Count > 0 && currentLine < controlLabel.TextLines.Count)
			{

				// This is the target character from overall progress minus the characters already
				// shown; it can exceed 1 per frame or be negative when running in reverse.
				int charsToAdvance = Mathf.RoundToInt(EvaluateValue(0, 1) * totalChars) - currentGlobalChar;

				// Previous position, to detect changes
				int previousLine = currentLine;
				int previousChar = currentCharInLine;

				// Adjust global and relative counters
				currentGlobalChar += charsToAdvance;
				currentCharInLine += charsToAdvance;

				// Number of chars in the current line
				int charsInLine = this.controlLabel.TextLines[currentLine].Length;

				// Check if we need to switch to next line
				while (currentLine < controlLabel.TextLines.Count && currentCharInLine > charsInLine)
				{
					currentCharInLine -= charsInLine + 1;
					currentLine++;
					if (currentLine < controlLabel.TextLines.Count)
					{
						charsInLine = this.controlLabel.TextLines[currentLine].Length;
					}
				}

				// Make label skip chars that are still invisible
				this.controlLabel.CurrentLine = currentLine;
				this.controlLabel.CurrentCharInLine = currentCharInLine;

				if (previousLine != currentLine || previousChar != currentCharInLine)
				{
					// Only when position changes, dirty the parent primitive
					if (AgePrimitive != null)
					{
						AgePrimitive.DirtyRenderData = true;
						AgePrimitive.DirtyStructure = true;
					}
				}
			}
			else
			{
				// Empty label or max size reached: show invalid typo to avoid to interfere with snapshot
				this.controlLabel.CurrentLine = -1;
				this.controlLabel.CurrentCharInLine = -1;
			}
		}

		// After completion the label is released from typing mode every frame and the primitive is
		// dirtied again.
		if (completed)
		{
			if (controlLabel != null)
			{
				this.controlLabel.CurrentLine = -1;
				this.controlLabel.CurrentCharInLine = -1;
			}

			// For clients
			this.Completed = true;

			// Dirty the parent primitive
			if (AgePrimitive != null)
			{
				AgePrimitive.DirtyRenderData = true;
				AgePrimitive.DirtyStructure = true;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		controlLabel = GetComponent<AgePrimitiveLabel>();
	}
}
