/*
 * Holds a named camera setup for portrait rendering: projection type, viewport size, field of
 * view, orthographic size, and near and far clip distances.
 */
using UnityEngine;

[System.Serializable]
public class AnimatedPortraitPreset
{
    public enum Projection { Perspective, Orthographic }
    public AnimatedPortraitPreset() {}
    public AnimatedPortraitPreset(string name) { this.Name = name; }
    public string Name;

    public Projection CameraProjection;
    public Vector2 ViewportSize;
    public float CameraFOV = 50.0f;
    public float CameraOrthographicSize = 4.0f;
    public float CameraNear = 0.3f;
    public float CameraFar = 1000.0f;
}
