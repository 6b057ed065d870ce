/*
 * Exposes a Unity Camera through the IAgeCamera interface. Each member reads the wrapped camera
 * live on every call, so nothing is cached.
 */
using UnityEngine;

public class AgeUnityCameraWrapper : IAgeCamera
{
    /// <summary>
    /// Public so AgeScreen.CustomCamera can retarget an existing wrapper in place.
    /// </summary>
    public Camera Camera;

    public AgeUnityCameraWrapper(Camera camera)
    {
        Camera = camera;
    }

    public float FieldOfView
    {
        get { return Camera.fieldOfView; }
    }
    public float NearClipPlane
    {
        get { return Camera.nearClipPlane; }
    }
    public Matrix4x4 ProjectionMatrix
    {
        get { return Camera.projectionMatrix; }
    }
    public Matrix4x4 LocalToWorldMatrix
    {
        // The camera's local space is Unity's camera space, so the wrapper maps it to
        // cameraToWorldMatrix.
        get { return Camera.cameraToWorldMatrix; }
    }
    public Matrix4x4 WorldToLocalMatrix
    {
        get { return Camera.worldToCameraMatrix; }
    }
    public Rect Viewport
    {
        get { return Camera.rect; }
    }
    public Rect PixelViewport
    {
        get { return Camera.pixelRect; }
    }
    public Transform CameraTransform
    {
        get { return Camera.gameObject.transform; }
    }
    public Ray ScreenPointToRay(Vector3 screenPoint)
    {
        return Camera.ScreenPointToRay(screenPoint);
    }
}
