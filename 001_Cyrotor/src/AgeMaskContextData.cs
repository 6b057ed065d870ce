using UnityEngine;

/// <summary>
/// A mask window pushed on a command buffer: its place, its size (negative for the root window)
/// and the mask's coordinates in the mask atlas.
/// </summary>
public struct AgeMaskContextData
{
    public Vector2 Position;
    public Vector2 Size;
    public Vector4 MaskCoordinates;
}
