/*
 * Plain data for one render pass: the render mode, the camera and its rect, and the target screen.
 */
using UnityEngine;

public class AgeCommandBufferRenderInfo {
    public enum RenderMode {
        None,
        Standard,
        Editor,
    }

    public RenderMode CurrentRenderMode;

    public Rect CameraRect;
    public Camera Camera;
    public IAgeScreen Screen;
}
