using UnityEngine;

/// <summary>
/// What a mouse button event hands to a control: the button (0 left, 1 right, 2 middle) and the
/// cursor position in the control's screen space.
/// </summary>
public class AgeMouseEventData
{
    public int MouseButtonIndex;

    public Vector2 Cursor;
}
