using UnityEngine;

/// <summary>
/// A text that the text renderer draws in the world. The renderer clears Used when a text added
/// with a duration has expired; a Frozen text keeps its age while the battle is paused.
/// </summary>
public class TextToRender
{
	public string Text { get; set; }

	public Vector3 Position { get; set; }

	public float StartTime { get; set; }

	public bool Visible { get; set; }

	public bool Used { get; set; }

	public bool Frozen { get; set; }
}
