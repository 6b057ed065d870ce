/*
 * Hooks a 2D polyline renderer into a camera's command buffers and updates it each frame from this
 * object's transform. Load fetches the camera from a pre-render hook service, initializes the
 * renderer with its current points and attaches its command buffer. Unload detaches the buffer and
 * clears the renderer. Start, OnEnable and Update all call Load while not loaded, so a missing
 * service only delays setup until a later frame.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class PolyLineRenderer : HxFxBehaviour
{
    public Vector2[] Points { get { return this.polylineRenderer.Points; } }
    public Float2PolyLineRenderer PolylineRenderer
    {
        get
        {
            return this.polylineRenderer;
        }
    }

    public void Resize(int size)
    {
        this.polylineRenderer.EnsureMinCapacity(size);
    }

    public void ApplyPoints(int pointCount, float duration)
    {
        this.polylineRenderer.ApplyPoints(pointCount, duration);
    }

    protected virtual void Start()
    {
        if (!this.loaded)
        {
            this.Load();
        }
    }

    protected virtual void Update()
    {
        if (!this.loaded)
        {
            this.Load();
        }

        if (!this.loaded)
        {
            return;
        }

        // Passes the object's local-to-world matrix and the current game time each frame, but only
        // after loading has succeeded.
        this.polylineRenderer.Update(this.transform.localToWorldMatrix, UnityEngine.Time.time);
    }

    protected void OnEnable()
    {
        if (!this.loaded)
        {
            this.Load();
        }
    }

    protected void OnDisable()
    {
        if (this.loaded)
        {
            this.Unload();
        }
    }

    protected virtual void OnDestroy()
    {
        if (this.loaded)
        {
            this.Unload();
        }
    }

    private void Load()
    {
        if (!this.loaded)
        {
            if (this.verbose)
            {
                Diagnostics.Log("{0}.Load", this.GetType());
            }

            var callback = Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
            // With no service registered for this index, the method returns before setting loaded.
            // The next Start, OnEnable or Update then tries again.
            if (callback == null)
            {
                return;
            }

            this.outputCamera = callback.WorldCamera;

            int pointCount = this.polylineRenderer.Points != null ? this.polylineRenderer.Points.Length : 0;

            this.polylineRenderer.Init(this.name);
            // Applies the points the renderer already holds, with zero duration.
            this.polylineRenderer.ApplyPoints(pointCount, 0.0f);

            // The event is recorded so that Unload removes the buffer from the same event, even if
            // cameraEvent is changed in the inspector in the meantime.
            this.usedCameraEvent = this.cameraEvent;
            this.outputCamera.AddCommandBuffer(this.usedCameraEvent, polylineRenderer.CommandBuffer);
        }

        this.loaded = true;
    }

    private void Unload()
    {
        if (this.verbose)
        {
            Diagnostics.Log("{0}.Unload", this.GetType());
        }

        // The command buffer is removed only when a camera was obtained. Clear and the reset of
        // loaded happen in either case.
        if (polylineRenderer != null && polylineRenderer.CommandBuffer != null && this.outputCamera != null)
        {
            if (this.verbose)
            {
                Diagnostics.Log("{0}.RemoveCommandBuffer", this.GetType());
            }

            this.outputCamera.RemoveCommandBuffer(this.usedCameraEvent, polylineRenderer.CommandBuffer);
        }

        this.polylineRenderer.Clear();

        this.loaded = false;
    }

    [SerializeField]
    [RendererContext.RendererContext]
    private int rendererContextIndex = 1;

    [SerializeField]
    private UnityEngine.Rendering.CameraEvent cameraEvent = UnityEngine.Rendering.CameraEvent.AfterForwardAlpha;
    [SerializeField]
    private Float2PolyLineRenderer polylineRenderer;

    [SerializeField]
    private bool verbose;

    private bool wasCompiling;

    private UnityEngine.Camera outputCamera;

    private UnityEngine.Rendering.CameraEvent usedCameraEvent;
}
