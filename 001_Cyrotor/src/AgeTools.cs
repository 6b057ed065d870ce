/// <summary>
/// Names shared by the GUI tools.
/// </summary>
public static class AgeTools
{
    /// <summary>
    /// The mouse buttons by their index in AgeMouseEventData.MouseButtonIndex.
    /// </summary>
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
    }
}
