/*
 * Maps GUI pixels onto a rectangle carried by a scene Transform, with WorldSize giving its extent
 * in world units across the camera viewport. ComputeGuiMatrix scales pixels to world units, places
 * them with the Transform and takes them into the camera's local space. LocalToCameraPoint
 * projects that result to pixels, and CameraToLocalPoint reverses it with a ray-plane hit. Setting
 * Transform or WorldSize to a new value marks DirtyMatrix.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class AgeGuiTechnique3DWorld : AgeGuiTechnique
{
    private AgeGuiTechnique3DWorld.Settings settings;
    
    public AgeGuiTechnique3DWorld(AgeScreen screen, AgeGuiTechnique3DWorld.Settings settings) : base(screen, settings)
    {
        this.settings = settings;
    }

    /// <summary>
    /// ComputeGuiMatrix and CameraToLocalPoint read this without a null check, so it must be set
    /// before either is used; only DrawGizmos tolerates null.
    /// </summary>
    public Transform Transform
    {
        get
        {
            return this.settings.Transform;
        }
        set
        {
            if (settings.Transform != value)
            {
                settings.Transform = value;
                DirtyMatrix = true;
            }
        }
    }
    public Vector2 WorldSize
    {
        get
        {
            return this.settings.WorldSize;
        }
        set
        {
            if (settings.WorldSize != value)
            {
                settings.WorldSize = value;
                DirtyMatrix = true;
            }
        }
    }

    public override Matrix4x4 PixelToUniformMatrix
    {
        get
        {
            Matrix4x4 matrix = Matrix4x4.identity;
            Rect pixelViewport = Screen.Camera.PixelViewport;
            // Same scale that ComputeGuiMatrix applies, without the placement.
            if (settings.UniformPixelRatio)
            {
                float pixelRatio = this.WorldSize.x / pixelViewport.width;
                matrix.m00 = pixelRatio;
                matrix.m11 = -pixelRatio;
            }
            else
            {
                matrix.m00 = this.WorldSize.x / pixelViewport.width;
                matrix.m11 = -this.WorldSize.y / pixelViewport.height;
            }
            return matrix;
        }
    }

    public override Matrix4x4 ComputeGuiMatrix()
    {
        Matrix4x4 matrix = Matrix4x4.identity;
        Rect pixelViewport = Screen.Camera.PixelViewport;
        // With UniformPixelRatio, both axes use WorldSize.x / width, so pixels stay square.
        // WorldSize 2 by 1 on 1920 by 1080 gives about 0.00104 units per pixel, and the full
        // height then covers 1.125 units rather than 1. Otherwise y uses WorldSize.y / height,
        // about 0.00093. y is negated so pixel rows run against the Transform's up axis.
        if (settings.UniformPixelRatio)
        {
            float pixelRatio = this.WorldSize.x / pixelViewport.width;
            matrix.m00 = pixelRatio;
            matrix.m11 = -pixelRatio;
        }
        else
        {
            matrix.m00 = this.WorldSize.x / pixelViewport.width;
            matrix.m11 = -this.WorldSize.y / pixelViewport.height;
        }
        // Applied right to left: pixel scale, then the Transform's local-to-world, then the
        // camera's world-to-local.
        return Screen.Camera.WorldToLocalMatrix * this.Transform.localToWorldMatrix * matrix;
    }

    public override Vector2 CameraToLocalPoint(Vector2 cameraPoint)
    {
        Rect pixelViewport = Screen.Camera.PixelViewport;
        Matrix4x4 worldToLocalMatrix = Screen.Camera.WorldToLocalMatrix;
        cameraPoint.y = pixelViewport.height - cameraPoint.y;
        Ray ray = Screen.Camera.ScreenPointToRay(cameraPoint);
        Ray ray2 = ray;
        Matrix4x4 localToWorldMatrix = this.Transform.localToWorldMatrix;
        Matrix4x4 transformWorldToLocal = this.Transform.worldToLocalMatrix;
        Vector3 planeNormal = localToWorldMatrix.GetColumn(2);
        Vector3 planePoint = localToWorldMatrix.GetColumn(3);
        // The plane is the Transform's local xy plane. Its z column need not be unit length,
        // because it scales the numerator and denominator alike. A ray parallel to the plane makes
        // the divisor zero.
        float d = Vector3.Dot(planePoint - ray2.origin, planeNormal) / Vector3.Dot(ray2.direction, planeNormal);
        Vector3 hitPoint = d * ray2.direction + ray2.origin;
        // Back into the Transform's local space, where the x scale below undoes WorldSize.x /
        // width.
        Vector4 localHit = transformWorldToLocal * new Vector4(hitPoint.x, hitPoint.y, hitPoint.z, 1f);
        Vector2 result = localHit;
        result.x *= pixelViewport.width / this.WorldSize.x;
        // Negates y and uses the same scale as ComputeGuiMatrix, width alone when
        // UniformPixelRatio is set.
        result.y *= -(settings.UniformPixelRatio ? pixelViewport.width / this.WorldSize.x : pixelViewport.height / this.WorldSize.y);
        return result;
    }

    public override Vector2 LocalToCameraPoint(Vector2 localPoint)
    {
        // Same mapping to pixels as the camera technique: perspective divide, -1..1 to 0..1, y
        // flipped to top-down, then scaled by the viewport size.
        Vector4 vector = this.GuiMatrix * new Vector4(localPoint.x, localPoint.y, 0f, 1f);
        vector = this.Screen.Camera.ProjectionMatrix * vector;
        vector /= vector.w;
        Vector2 a = 0.5f * new Vector2(vector.x + 1f, vector.y + 1f);
        a.y = 1f - a.y;
        Rect pixelViewport = this.Screen.Camera.PixelViewport;
        return new Vector2(pixelViewport.width * a.x, pixelViewport.height * a.y);
    }

    /// <summary>
    /// Draws a 0.3 radius sphere at the Transform's position and the outline of a WorldSize.x by
    /// WorldSize.y rectangle along its right and up axes; draws nothing when Transform is null.
    /// </summary>
    public override void DrawGizmos()
    {
        if (this.Transform == null)
        {
            return;
        }
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(this.Transform.position, 0.3f);
        Vector3 position = this.Transform.position;
        Vector3 widthEdge = this.WorldSize.x * this.Transform.right;
        Vector3 heightEdge = this.WorldSize.y * this.Transform.up;
        Gizmos.DrawLine(position, position + widthEdge);
        Gizmos.DrawLine(position, position + heightEdge);
        Gizmos.DrawLine(position + widthEdge, position + widthEdge + heightEdge);
        Gizmos.DrawLine(position + widthEdge + heightEdge, position + heightEdge);
    }

    [Serializable]
    public class Settings : AgeGuiTechnique.Settings
    {
        [FormerlySerializedAs("transform")]
        [SerializeField]
        public Transform Transform;

        [FormerlySerializedAs("worldSize")]
        [SerializeField]
        public Vector2 WorldSize = new Vector2(1f, 1f);

        /// <summary>
        /// Defaults to square pixels driven by the viewport width.
        /// </summary>
        [SerializeField]
        public bool UniformPixelRatio = true;
    }
}
