/*
 * Maps GUI pixel coordinates onto a plane in camera space, at the depth where the frustum is two
 * units tall, then moves and turns that plane by Offset3D and Rotation3D. ComputeGuiMatrix builds
 * the forward transform as centering times LocalToWorldMatrix times pixel scale.
 * LocalToCameraPoint runs it forward through the projection, and CameraToLocalPoint reverses it by
 * intersecting a screen ray with the same plane.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class AgeGuiTechnique3DCamera : AgeGuiTechnique
{
    private AgeGuiTechnique3DCamera.Settings settings;
    
    public AgeGuiTechnique3DCamera(AgeScreen screen, AgeGuiTechnique3DCamera.Settings settings) : base(screen, settings)
    {
        this.settings = settings;
    }
    
    public Vector3 Offset3D
    {
        get
        {
            return this.settings.Offset3D;
        }
        set
        {
            // Only a changed value sets DirtyMatrix; the other three setters follow the same rule.
            if (settings.Offset3D != value)
            {
                settings.Offset3D = value;
                DirtyMatrix = true;
            }
        }
    }

    public Quaternion Rotation3D
    {
        get
        {
            return this.settings.Rotation3D;
        }
        set
        {
            if (settings.Rotation3D != value)
            {
                settings.Rotation3D = value;
                DirtyMatrix = true;
            }
        }
    }

    public float PixelRatio
    {
        get
        {
            return this.settings.PixelRatio;
        }
        set
        {
            if (settings.PixelRatio != value)
            {
                settings.PixelRatio = value;
                DirtyMatrix = true;
            }
        }
    }

    public bool DontUseCenteringMatrix
    {
        get
        {
            return this.settings.DontUseCenteringMatrix;
        }
        set
        {
            if (settings.DontUseCenteringMatrix != value)
            {
                settings.DontUseCenteringMatrix = value;
                DirtyMatrix = true;
            }
        }
    }
    
    /// <summary>
    /// Uses unit scale, so Offset3D and Rotation3D place the plane but never resize it.
    /// </summary>
    public Matrix4x4 LocalToWorldMatrix
    {
        get
        {
            return Matrix4x4.TRS(this.Offset3D, this.Rotation3D, Vector3.one);
        }
    }

    public Matrix4x4 WorldToLocalMatrix
    {
        get
        {
            return this.LocalToWorldMatrix.inverse;
        }
    }
    
    /// <summary>
    /// Only the pixel-to-unit scale of ComputeGuiMatrix, without the centering translation or the
    /// offset and rotation.
    /// </summary>
    public override Matrix4x4 PixelToUniformMatrix
    {
        get
        {
            Rect pixelViewport = Screen.Camera.PixelViewport;
            float centeringDepth = 1f / Mathf.Tan(Screen.Camera.FieldOfView * Mathf.Deg2Rad * 0.5f);
            float pixelScaleX = 2f * centeringDepth / (pixelViewport.width * Screen.Camera.ProjectionMatrix[0, 0]);
            float pixelScaleY = (-2f) * centeringDepth / (pixelViewport.height * Screen.Camera.ProjectionMatrix[1, 1]);
            Matrix4x4 identity = Matrix4x4.identity;
            identity[0, 0] = pixelScaleX;
            identity[1, 1] = pixelScaleY;
            return identity;
        }
    }

    public override Matrix4x4 ComputeGuiMatrix()
    {
        Rect pixelViewport = this.Screen.Camera.PixelViewport;
        // centeringDepth is 1 / tan(fov / 2). For a 60 degree field of view it is about 1.732, and
        // at that distance the vertical half-extent of the frustum is one unit.
        float centeringDepth = 1f / Mathf.Tan(this.Screen.Camera.FieldOfView * Mathf.Deg2Rad * 0.5f);
        float width = pixelViewport.width;
        float height = pixelViewport.height;
        float projectionScaleX = this.Screen.Camera.ProjectionMatrix[0, 0];
        float projectionScaleY = this.Screen.Camera.ProjectionMatrix[1, 1];
        Matrix4x4 identity = Matrix4x4.identity;
        identity[0, 0] = 2f * centeringDepth / (width * projectionScaleX);
        identity[1, 1] = (-2f * centeringDepth) / (height * projectionScaleY);
     
        Matrix4x4 centeringMatrix = Matrix4x4.identity;
        centeringMatrix[0, 3] = (-centeringDepth) / projectionScaleX;
        centeringMatrix[1, 3] = centeringDepth / projectionScaleY;
        centeringMatrix[2, 3] = -centeringDepth;
        // Applied right to left: pixels are scaled first, then offset and rotated, then moved so
        // pixel 0,0 sits at the top-left frustum edge at depth -centeringDepth.
        return centeringMatrix * this.LocalToWorldMatrix * identity;
    }

    /// <summary>
    /// Flips y to bottom-up for ScreenPointToRay and brings the ray into the camera's local space,
    /// where the centering and local matrices define the plane. It then intersects the ray with
    /// that plane, using the plane's z axis as normal; a ray parallel to the plane makes the
    /// divisor zero. The hit goes back through the plane's inverse, and the pixel scale is undone:
    /// a.x * m00 / centeringDepth * width / 2 inverts 2 * centeringDepth / (width * m00).
    /// </summary>
    public override Vector2 CameraToLocalPoint(Vector2 cameraPoint)
    {
        Rect pixelViewport = Screen.Camera.PixelViewport;
        float centeringDepth = 1f / Mathf.Tan(this.Screen.Camera.FieldOfView * Mathf.Deg2Rad * 0.5f);
        float width = pixelViewport.width;
        float height = pixelViewport.height;
        float projectionScaleX = this.Screen.Camera.ProjectionMatrix[0, 0];
        float projectionScaleY = this.Screen.Camera.ProjectionMatrix[1, 1];
        Matrix4x4 worldToLocalMatrix = this.Screen.Camera.WorldToLocalMatrix;
        cameraPoint.y = height - cameraPoint.y;
        Ray ray = this.Screen.Camera.ScreenPointToRay(cameraPoint);
        Ray localRay = new Ray(worldToLocalMatrix.MultiplyPoint(ray.origin), worldToLocalMatrix.MultiplyVector(ray.direction));
        Matrix4x4 centeringMatrix = Matrix4x4.identity;
        centeringMatrix[0, 3] = (-centeringDepth) / projectionScaleX;
        centeringMatrix[1, 3] = centeringDepth / projectionScaleY;
        centeringMatrix[2, 3] = -centeringDepth;
        Matrix4x4 planeMatrix = centeringMatrix * this.LocalToWorldMatrix;
        Matrix4x4 inverse = planeMatrix.inverse;
        Vector3 planeNormal = planeMatrix.GetColumn(2);
        Vector3 planePoint = planeMatrix.GetColumn(3);
        planeNormal.Normalize();
        float d = Vector3.Dot(planePoint - localRay.origin, planeNormal) / Vector3.Dot(localRay.direction, planeNormal);
        Vector3 hitPoint = d * localRay.direction + localRay.origin;
        Vector3 a = inverse * hitPoint.XYZ1();
        a.x = 0.5f * width * (a.x * projectionScaleX / centeringDepth);
        a.y = 0.5f * height * (-a.y * projectionScaleY / centeringDepth);
        return a;
    }

    public override Vector2 LocalToCameraPoint(Vector2 localPoint)
    {
        Rect pixelViewport = Screen.Camera.PixelViewport;
        float width = pixelViewport.width;
        float height = pixelViewport.height;
        // GuiMatrix is applied before the projection, and the perspective divide gives -1..1
        // coordinates. These are mapped to pixels with y flipped to top-down, so clip 0,0 lands at
        // 960,540 in a 1920 by 1080 viewport.
        Vector4 clipPoint = this.GuiMatrix * new Vector4(localPoint.x, localPoint.y, 0f, 1f);
        clipPoint = Screen.Camera.ProjectionMatrix * clipPoint;
        clipPoint /= clipPoint.w;
        Vector2 a = 0.5f * new Vector2(clipPoint.x + 1f, clipPoint.y + 1f);
        a.y = 1f - a.y;
        return new Vector2(width * a.x, height * a.y);
    }

    [Serializable]
    public class Settings : AgeGuiTechnique.Settings
    {
        /// <summary>
        /// FormerlySerializedAs lets each field load values saved under its lower-case name.
        /// </summary>
        [FormerlySerializedAs("dontUseCenteringMatrix")]
        [SerializeField]
        public bool DontUseCenteringMatrix;

        [FormerlySerializedAs("offset3D")]
        [SerializeField]
        public Vector3 Offset3D;
        
        [FormerlySerializedAs("rotation3D")]
        [SerializeField]
        public Quaternion Rotation3D;

        [FormerlySerializedAs("pixelRatio")]
        [SerializeField]
        public float PixelRatio = 1f;
    }
}
