/*
 * A GUI primitive that registers a blur zone with the GuiBlurManager service while visible. It
 * keeps the zone's rect equal to ZoneTransform's global position. On each draw it requests that
 * blur, then blits the blur texture for its index onto the camera's target texture through
 * BlitBlurMaterial. The zone object is created lazily on first access. A blur index change or a
 * light clean drops it, unregistering it from the service.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.Rendering;

public class GuiBlur3D : AgePrimitive
{
    private GuiBlurManager blurService;

    private GuiBlurZoneRef blurZone;

    [UnityEngine.SerializeField]
    private uint blurIndex;

    public AgeTransform ZoneTransform;

    public Material BlitBlurMaterial;

    private CommandBuffer unityCommandBuffer;

    public uint BlurIndex
    {
        get
        {
            return this.blurIndex;
        }
        set
        {
            // Dropping the zone makes the next access create one with the new index, which is
            // registered at once while visible.
            if (this.blurIndex != value)
            {
                this.blurIndex = value;
                this.DestroyBlurZone();
                if (base.AgeTransform.Visible && Application.isPlaying && this.BlurService != null)
                {
                    this.BlurService.RegisterZone(this.BlurZone);
                }
            }
        }
    }

    /// <summary>
    /// Lazily created for the current index and hooked to coordinate changes; DestroyBlurZone is
    /// the only place that unhooks it.
    /// </summary>
    private GuiBlurZoneRef BlurZone
    {
        get
        {
            if (this.blurZone == null)
            {
                this.blurZone = new GuiBlurZoneRef(this.blurIndex, base.gameObject);
                this.blurZone.OnTextureCoordinatesChanged += OnBlurZoneTextureCoordinatesChanged;
            }
            return this.blurZone;
        }
    }

    /// <summary>
    /// Caches the service once found; while it is missing, each access repeats the lookup.
    /// </summary>
    private GuiBlurManager BlurService
    {
        get
        {
            if (this.blurService == null)
            {
                this.blurService = Services.GetService<GuiBlurManager>();
            }
            return this.blurService;
        }
    }

    public override void InitGUI()
    {
        base.InitGUI();
        // Registration here happens only in play mode.
        if (base.AgeTransform.Visible && Application.isPlaying && this.BlurService != null)
        {
            this.BlurService.RegisterZone(this.BlurZone);
        }
    }

    public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.All)
    {
        base.CleanGUI(cleanFlags);
        if (cleanFlags.HasCleanFlag(AgeCleanFlags.Light))
        {
            this.DestroyBlurZone();
        }
    }

    public override void OnVisible(bool visible)
    {
        // Registration follows AgeTransform.Visible rather than the visible argument, and unlike
        // InitGUI it is not limited to play mode.
        base.OnVisible(visible);
        if (this.BlurService != null)
        {
            if (base.AgeTransform.Visible)
            {
                this.BlurService.RegisterZone(this.BlurZone);
            }
            else
            {
                this.BlurService.UnregisterZone(this.BlurZone);
            }
        }
    }

    protected virtual void UpdateZone()
    {
        Rect globalPosition = this.ZoneTransform.GetGlobalPosition();
        this.BlurZone.Zone = globalPosition;
    }

    protected override void DrawGUI()
    {
        if (this.BlurService != null)
        {
            // The blur request is made before UpdateZone refreshes the zone's rect for this draw.
            this.BlurService.RequestBlurApplication(this.BlurZone, AgeRenderManager.CommandBufferContainer.MainCommandBuffer, layerIndex.Index);
        }

        if (this.unityCommandBuffer == null)
        {
            this.unityCommandBuffer = new CommandBuffer();
            this.unityCommandBuffer.name = "GuiBlur3D-" + this.name;
        }

        this.UpdateZone();
        AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
        Camera camera = commandBuffer.RenderInfo.Camera;

        if (this.BlurService != null)
        {
            GuiBlur blurAt = this.BlurService.GetBlurAt((int)this.BlurZone.BlurIndex);
            Gui.AssertNotNull(blurAt);

            Gui.AssertNotNull(camera);
            this.unityCommandBuffer.Clear();
            // Copies the texture GuiBlur last wrote, as recorded by SwitchRT, onto the camera's
            // target texture; the copy runs on this primitive's layer of the main buffer.
            this.unityCommandBuffer.Blit(blurAt.BlurTextureId, camera.targetTexture, this.BlitBlurMaterial);
            commandBuffer.ExecuteCommandBuffer(this.unityCommandBuffer, layerIndex.Index);
        }
    }

    protected void DestroyBlurZone()
    {
        // Reads the service field instead of the property, so no lookup happens here and
        // unregistering occurs only if the service was resolved before. The handler is removed so
        // the dropped zone can no longer dirty this primitive.
        if (this.blurZone != null)
        {
            if (this.blurService != null)
            {
                this.blurService.UnregisterZone(this.BlurZone);
            }

            this.blurZone.OnTextureCoordinatesChanged -= OnBlurZoneTextureCoordinatesChanged;
            this.blurZone = null;
        }
    }

    private void OnBlurZoneTextureCoordinatesChanged(GuiBlurZoneRef blurZone)
    {
        this.DirtyRenderData = true;
    }
}
