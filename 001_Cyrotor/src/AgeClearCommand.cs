using UnityEngine;

/// <summary>
/// A clear of the render target recorded in a command buffer.
/// </summary>
public struct AgeClearCommand
{
    [System.Flags]
    public enum ClearType
    {
        None = 0,
        DepthOnly = 1,
        Color = 2,
        All = DepthOnly | Color,
    }

    public ClearType Type;
    public Color ClearColor;
}
