/*
 * A quad primitive that displays the blurred background of its own rect. While visible it
 * registers a blur zone, sets that zone to its last global position and size, and maps its UVs
 * onto the zone's texture coordinates with a vertical flip. Every draw requests the blur, but the
 * quad itself is drawn only in play mode and while dontDraw is false. When the zone's coordinates
 * change, updated quad info is pushed straight to the render data.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Application = UnityEngine.Application;

public class GuiBlurBackground : AgePrimitiveQuad
{
    private GuiBlurManager blurService;

    private GuiBlurZoneRef blurZone;

    [HideInInspector]
    [UnityEngine.SerializeField]
    private uint blurIndex;

    /// <summary>
    /// When set, the blur is still requested each draw but the quad is not drawn.
    /// </summary>
    [UnityEngine.SerializeField]
    private bool dontDraw;

    public uint BlurIndex
    {
        get
        {
            return this.blurIndex;
        }
        set
        {
            // Dropping the zone makes the next access create one with the new index; it is
            // registered at once when visible in play mode.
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
        base.OnVisible(visible);
        if (this.BlurService != null)
        {
            // Registration follows AgeTransform.Visible rather than the visible argument.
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

    protected override void UpdateQuadInfo()
    {
        base.UpdateQuadInfo();
        // The zone is taken from LastGlobalPosition and LastSize after the base update has run.
        // Its TextureCoordinates then set region UVs, flipped vertically.
        this.BlurZone.Zone = new Rect(base.LastGlobalPosition.x, base.LastGlobalPosition.y, base.LastSize.x, base.LastSize.y);
        this.quadInfo.SetUVModeFromMappingMode(AgePrimitive.TextureMappingMode.RegionNoRepeat, this.BlurZone.TextureCoordinates);
        this.quadInfo.FlipMode = AgeQuadInfo.QuadFlipMode.VertFlip;
    }

    protected override void DrawGUI()
    {
        if (this.BlurService != null)
        {
            this.BlurService.RequestBlurApplication(this.BlurZone, AgeRenderManager.CommandBufferContainer.MainCommandBuffer, layerIndex.Index);
        }
        if (Application.isPlaying && !this.dontDraw)
        {
            base.DrawGUI();
        }
    }

    protected void DestroyBlurZone()
    {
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
        // Besides dirtying render data, this rewrites the UVs and sends quadInfo to the render
        // data when the quad already has a valid id. Before that, only the local quadInfo and the
        // dirty flag change.
        this.DirtyRenderData = true;
        this.quadInfo.SetUVModeFromMappingMode(AgePrimitive.TextureMappingMode.RegionNoRepeat, this.BlurZone.TextureCoordinates);
        var guiRenderManager = AgeRenderManager.RenderData;
        if (this.quadId.IsValid)
        {
            guiRenderManager.SetQuadInfo(this.quadId, this.quadInfo);
        }
    }
}
