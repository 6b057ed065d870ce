using UnityEngine;

/// <summary>
/// Simple Cursor that provides the minimum required interface.
/// </summary>
public class AgeSimpleCursor : IAgeCursor
{
    /// <summary>
    /// The mouse cursor screen position.
    /// </summary>
    private Vector2 screenPoint;

    /// <summary>
    /// Virtual so derived cursors can intercept reads and writes. Copy and the other code here go
    /// through this property.
    /// </summary>
    public virtual Vector2 ScreenPoint
    {
        get
        {
            return screenPoint;
        }
        set
        {
            screenPoint = value;
        }
    }

    /// <summary>
    /// Copies the content from another cursor to this one.
    /// </summary>
    public void Copy(IAgeCursor ageCursor)
    {
        // Copies only the position, which is the whole state of this class.
        ScreenPoint = ageCursor.ScreenPoint;
    }

    public virtual Vector2 AgeScreenLocalPosition(IAgeScreen screen)
    {
        // Reads the backing field directly, so an override of ScreenPoint does not affect this
        // conversion.
        return screen.CameraToLocalPoint(screenPoint);
    }
}
