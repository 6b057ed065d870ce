using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.Serialization;
using Cyrotor.Extensions;

/// <summary>
/// Places interface pixels flat in front of the camera, so camera points and local points are the
/// same pixels.
/// </summary>
public class AgeGuiTechnique2D : AgeGuiTechnique
{
    private AgeGuiTechnique2D.Settings settings;
    
    public AgeGuiTechnique2D(AgeScreen screen, AgeGuiTechnique2D.Settings settings) : base(screen, settings)
    {
        this.settings = settings;
    }
    
    public override Matrix4x4 PixelToUniformMatrix
    {
        get
        {
            Rect pixelViewport = Screen.Camera.PixelViewport;
            // Cotangent of half the vertical field of view; 0.017453292 converts degrees to
            // radians.
            float centeringDepth = 1f / Mathf.Tan(Screen.Camera.FieldOfView * Mathf.Deg2Rad * 0.5f);
            float pixelScaleX = 2f * centeringDepth / (pixelViewport.width * Screen.Camera.ProjectionMatrix[0, 0]);
            // Negative because interface y grows downward while camera y grows upward.
            float pixelScaleY = (-2f) * centeringDepth / (pixelViewport.height * Screen.Camera.ProjectionMatrix[1, 1]);
            Matrix4x4 identity = Matrix4x4.identity;
            identity[0, 0] = pixelScaleX;
            identity[1, 1] = pixelScaleY;
            return identity;
        }
    }
    
    public override Matrix4x4 ComputeGuiMatrix()
    {
        Rect pixelViewport = Screen.Camera.PixelViewport;
        float centeringDepth = 1f / Mathf.Tan(Screen.Camera.FieldOfView * Mathf.Deg2Rad * 0.5f);
        float width = pixelViewport.width;
        float height = pixelViewport.height;
        float projectionScaleX = Screen.Camera.ProjectionMatrix[0, 0];
        float projectionScaleY = Screen.Camera.ProjectionMatrix[1, 1];
        Matrix4x4 identity = Matrix4x4.identity;
        // Scales pixels so the full viewport width spans the frustum at depth -centeringDepth; dividing by
        // the projection term undoes its aspect scaling.
        identity[0, 0] = 2f * centeringDepth / (width * projectionScaleX);
        // Moves pixel 0 to the left frustum edge at that depth; for example, with centeringDepth 2 and m00 1
        // the edge is x = -2.
        identity[0, 3] = (-centeringDepth) / projectionScaleX;
        identity[1, 1] = (-2f * centeringDepth) / (height * projectionScaleY);
        identity[1, 3] = centeringDepth / projectionScaleY;
        // At distance centeringDepth the frustum height is 2 units, so one uniform unit maps to half the
        // viewport.
        identity[2, 3] = -centeringDepth;
        return identity;
    }
    
    public override Vector2 CameraToLocalPoint(Vector2 cameraPoint)
    {
        return cameraPoint;
    }
    
    public override Vector2 LocalToCameraPoint(Vector2 localPoint)
    {
        return localPoint;
    }
    
    public class Settings : AgeGuiTechnique.Settings
    {
        public Settings()
        {
        }
    }
}
