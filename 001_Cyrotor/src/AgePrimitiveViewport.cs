/*
 * Shows what a Camera renders by pointing the camera at a RenderTexture sized to the widget and
 * drawing that texture on the quad. Visibility drives the lifecycle: becoming visible enables the
 * camera and creates or updates the texture, becoming hidden disables the camera and destroys the
 * texture. A size change resizes the texture in place at the end of the frame, an antialiasing
 * change resizes it at once; both detach the camera, release and rebuild the texture, then
 * reattach it.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Draw a quad with a RenderTexture created from a Camera set on AgePrimitiveViewport.
/// The RenderTexture will be vertically flipped when drawn. Compensation is handled automatically by AgePrimitiveViewport.
/// </summary>
[RequireComponent(typeof(Camera))]
public class AgePrimitiveViewport : AgePrimitiveQuad
{
    public bool DisableAntialiasing;

    private static int createdRenderTextureIndex = 0;
    private RenderTexture renderTexture;
    private int usedAntialiasing;
    /// <summary>
    /// Last value given to OnVisible; position updates rebuild the texture only while it is true.
    /// </summary>
    private bool visible;


    public Camera ViewportCamera { get; private set; }

    public RenderTexture RenderTexture { get { return renderTexture; } }

    public override Texture MainTexture
    {
        get { return RenderTexture; }
    }

    public override void OnPositionRecomputed(bool forceUpdate = false)
    {
        // The texture is refreshed only when forced or when a camera exists and the widget is
        // visible.
        base.OnPositionRecomputed(false); // Always assume GUI should not be redrawn due to size 
        if (forceUpdate || ViewportCamera != null && visible)
        {
            UpdateOrCreateRenderTexture();
        }
    }

    public override void OnVisible(bool visible)
    {
        this.visible = visible;
        base.OnVisible(visible);
        if (ViewportCamera != null)
        {
            ViewportCamera.enabled = this.visible;
        }
        if (!this.visible)
        {   // This will be recreated on next OnPositionRecomputed
            CleanRenderTarget();
        }
        else
        {
            UpdateOrCreateRenderTexture();
            // Checks after the update that the texture matches the widget size, the wanted
            // antialiasing and the camera's target and aspect.
            Age.Assert(RenderTexture != null, "Null RenderTexture");
            Age.Assert(RenderTexture.width == this.AgeTransform.Width,
                string.Format("RenderTexture Width is incorrect ({0} != {1})", RenderTexture.width, this.AgeTransform.Width));
            Age.Assert(RenderTexture.height == this.AgeTransform.Height,
                string.Format("RenderTexture Height is incorrect ({0} != {1})", RenderTexture.height, this.AgeTransform.Height));
            Age.Assert(usedAntialiasing == GetWantedAntialiasing(), string.Format("UsedAntialiasing {0} is not what is wanted {1}", usedAntialiasing, GetWantedAntialiasing()));
            Age.Assert(ViewportCamera.targetTexture == RenderTexture, "ViewportCamera.targetTexture is not RenderTexture");
            Age.Assert(Math.Abs(ViewportCamera.aspect - RenderTexture.width / (float)RenderTexture.height) < 0.01f,
                string.Format("ViewportCamera.aspect = {0}, w({1})/h({2} = {3}", ViewportCamera.aspect, RenderTexture.width, RenderTexture.height, RenderTexture.width / (float)RenderTexture.height));

        }
    }

    public void SetCamera(Camera camera)
    {
        Age.Assert(!visible); //If it were to happen, we would need to call CleanRenderTarget before, and recreate the render texture on the new camera
        Age.Assert(renderTexture == null);
        // A replaced camera is disabled so it stops rendering; the new one stays as it is until
        // OnVisible.
        if ((ViewportCamera != camera)
            && (ViewportCamera != null))
        {
            ViewportCamera.enabled = false;
        }
        ViewportCamera = camera;
    }

    protected override void Awake()
    {
        base.Awake();
        // A camera given through SetCamera before Awake is kept; otherwise the required Camera
        // component is used, disabled until OnVisible enables it.
        if (ViewportCamera == null)
        {
            ViewportCamera = GetComponent<Camera>();
            ViewportCamera.enabled = false;
        }
        OnVisible(AgeTransform.Visible);
    }

    protected override void UpdateQuadInfo()
    {
        if (RenderTexture == null)
        {
            UpdateOrCreateRenderTexture();
        }

        base.UpdateQuadInfo();

        quadInfo.FlipMode = AgeQuadInfo.QuadFlipMode.None;
        // Flip and UV mode are fixed after the base fills the info, so the whole texture stretches
        // over the quad.
        quadInfo.UVMode = AgeQuadInfo.QuadUVMode.StretchBidirectional;
    }


    protected void UpdateOrCreateRenderTexture()
    {
        Age.Assert(ViewportCamera != null);
        if (RenderTexture == null)
        {
            CreateRenderTexture();
        }
        else if ((renderTexture.width != this.AgeTransform.Width) || (renderTexture.height != this.AgeTransform.Height))
        {
            StartCoroutine(ResizeRenderTextureAtEndOfFrame());
        }
        else if (usedAntialiasing != GetWantedAntialiasing())
        {
            ResizeRenderTexture();
        }
    }


    protected void CreateRenderTexture()
    {
        ViewportCamera.targetTexture = null;
        usedAntialiasing = GetWantedAntialiasing();
        // 24-bit depth buffer and ARGB32 colour; antialiasing is assigned only above 1, so 0 or 1
        // from the quality settings leave the texture's default.
        renderTexture = new RenderTexture((int)this.AgeTransform.Width, (int)this.AgeTransform.Height, 24, RenderTextureFormat.ARGB32);
        renderTexture.name = string.Format("AgePrimitiveViewPort_{0}", createdRenderTextureIndex);
        if (usedAntialiasing > 1)
        {
            renderTexture.antiAliasing = usedAntialiasing;
        }
        renderTexture.Create();
        ViewportCamera.targetTexture = renderTexture;
        // Camera aspect follows the new target's width over height, which OnVisible asserts within
        // 0.01.
        ViewportCamera.ResetAspect();
        DirtyTexture = true;
    }

    protected IEnumerator ResizeRenderTextureAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        // A hide during the wait may already have destroyed the texture, in which case nothing is
        // resized.
        if (renderTexture != null)
        {
            ResizeRenderTexture();
        }
    }

    protected void ResizeRenderTexture()
    {
        if (ViewportCamera != null && ViewportCamera.targetTexture == RenderTexture)
        {
            ViewportCamera.targetTexture = null;
        }
        // A created RenderTexture is released before its size or antialiasing change; the camera
        // is detached before and reattached after Create.
        renderTexture.Release();
        usedAntialiasing = GetWantedAntialiasing();
        if (usedAntialiasing > 1)
        {
            renderTexture.antiAliasing = usedAntialiasing;
        }
        renderTexture.width = (int)this.AgeTransform.Width; //Resize the texture in place (do not recreate it)
        renderTexture.height = (int)this.AgeTransform.Height;
        renderTexture.Create();
        if (ViewportCamera != null)
        {
            ViewportCamera.targetTexture = renderTexture;
        }
    }

    private int GetWantedAntialiasing()
    {
        // 1 means no multisampling; otherwise the project quality setting decides.
        return DisableAntialiasing ? 1 : QualitySettings.antiAliasing;
    }

    private void CleanRenderTarget()
    {
        if (renderTexture != null)
        {
            if (ViewportCamera != null && ViewportCamera.targetTexture == renderTexture)
            {
                ViewportCamera.targetTexture = null;
            }
            renderTexture.Release();
            // The texture is also unbound as the active render target before DestroyImmediate,
            // whose true argument allows destroying assets.
            if (renderTexture == RenderTexture.active)
            {
                RenderTexture.active = null;
            }
            renderTexture.name = "Cyrotor.LeakRenderTexture";
            DestroyImmediate(renderTexture, true);
            renderTexture = null;
        }
    }
}
