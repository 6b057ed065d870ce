/*
 * Shows the systems view's render texture in a UI texture element and keeps the view's texture
 * size equal to the element's width and height, checked on start, on enable and every frame. Show
 * looks up the camera service and fills missing components from this GameObject before showing the
 * view. While enabled, it rebinds the texture whenever the view reports a new one.
 */
using UnityEngine;

public class ElectorOverviewDisplay : MonoBehaviour
{
    public Camera TargetCamera;

    public ElectorOverviewSystemsView View;

    public Material RenderMat;

    public AgePrimitiveTexture AgeTex;

    public AgeTransform AgeTransform;

    public void Start()
    {
        this.CheckRenderSize();
    }

    /// <summary>
    /// Writes the size only when it differs, so per-frame calls change nothing while the UI element
    /// keeps its size.
    /// </summary>
    public void CheckRenderSize()
    {
        if (this.AgeTransform != null)
        {
            if (this.AgeTransform.Width != this.View.RenderingParams.TextureSize.x || this.AgeTransform.Height != this.View.RenderingParams.TextureSize.y)
            {
                this.View.RenderingParams.TextureSize = new Vector2((float)this.AgeTransform.Width, (float)this.AgeTransform.Height);
            }
        }
    }

    public void Show()
    {
        Cyrotor.Unity.View.ICameraService cameraService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICameraService>();
        if (cameraService != null)
        {
            this.TargetCamera = cameraService.Camera;
        }
        if (this.AgeTransform == null)
        {
            this.AgeTransform = base.GetComponent<AgeTransform>();
        }
        if (this.AgeTex == null)
        {
            this.AgeTex = base.GetComponent<AgePrimitiveTexture>();
        }
        if (this.AgeTex != null)
        {
            this.AgeTex.Texture = this.View.RenderTexture;
        }
        this.CheckRenderSize();
        this.View.Show();
    }

    public void Hide()
    {
        this.View.Hide();
    }

    public virtual void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled display stops receiving texture
        // changes.
        this.View.OnRenderTextureChanged += this.OnRenderTextureChange;
        this.CheckRenderSize();
    }

    public virtual void OnDisable()
    {
        this.View.OnRenderTextureChanged -= this.OnRenderTextureChange;
    }

    private void Update()
    {
        this.CheckRenderSize();
    }

    private void OnRenderTextureChange(ElectorOverviewSystemsView view)
    {
        if (this.AgeTex != null)
        {
            this.AgeTex.Texture = this.View.RenderTexture;
        }
    }
}
