/*
 * Draws a rectangular frame as a single render quad whose look comes from a small shader property
 * block. UpdateRenderData copies tint, texture, material, position and size into an AgeQuadInfo in
 * frame mode and reserves the quad on first use. DrawGUI then pushes the property block with size,
 * thickness and dash settings, draws the quad on the primitive's layer and pops the block.
 * CleanGUI releases the reserved quad when render data is cleaned, so the next update reserves a
 * new one. The four dash properties read and write the components of one packed Vector4.
 */
using System;
using UnityEngine;
using Cyrotor;

/// <summary>
/// AgePrimitiveFrame.
/// </summary>
public class AgePrimitiveFrame : AgePrimitive
{
    [SerializeField]
    private float privateThickness = 1f; // Frame thickness
    [SerializeField]
    private Vector4 privateDashSettings = Vector4.zero; // x = isDash (0 = false, 1 = true), y = dashSize, z = dashSpace, w = dashSpeed    

    /// <summary>
    /// Id of the reserved quad; invalid until UpdateRenderData reserves it, and handed back through
    /// Release in CleanGUI.
    /// </summary>
    private AgeRenderDataId quad;
    private AgeQuadInfo quadInfo;
    private AgeSmallPropertyBlock propertyBlock;

    [AgeScaleDependant]
    [AgeModifierTarget]
    public float Thickness
    {
        get { return privateThickness; }
        set
        {
            if (privateThickness != value)
            {
                privateThickness = value;
            }
        }
    }

    [AgeModifierTarget]
    public bool UseDash
    {
        get { return privateDashSettings.x != 0; }
        // Stored as 1 or 0 in the x component; any nonzero x reads as true.
        set { privateDashSettings.x = value == true ? 1 : 0; }
    }

    [AgeModifierTarget]
    public float DashSize
    {
        get { return privateDashSettings.y; }
        set { privateDashSettings.y = value; }
    }

    [AgeModifierTarget]
    public float DashSpace
    {
        get { return privateDashSettings.z; }
        set { privateDashSettings.z = value; }
    }


    [AgeModifierTarget]
    public float DashSpeed
    {
        get { return privateDashSettings.w; }
        set { privateDashSettings.w = value; }
    }

    public override Texture MainTexture 
    {
        get
        {
            return null;
        }
    }

    public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        var renderData = AgeRenderManager.RenderData;
        if (renderData != null && cleanFlags.HasCleanFlag(AgeCleanFlags.RenderData))
            renderData.Release(ref quad);

        base.CleanGUI(cleanFlags);
    }

    protected override void UpdateRenderData()
    {
        UpdatePositionAndSizeIfNeeded();
        quadInfo.Color = TintColor;
        quadInfo.TextureId = textureId;
        quadInfo.MaterialId = materialId;
        quadInfo.SetUVModeFromStretchMode(AgeImageStretchMode.STRETCH_BORDER, new RectOffset(1, 1, 1, 1));
        quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Frame;

        quadInfo.Position = LastGlobalPosition;
        quadInfo.Size = LastSize;

        AgeRenderData renderData = AgeRenderManager.RenderData;
        // Reserved lazily on the first update and reused afterwards; the assert catches a failed
        // reservation.
        if (!quad.IsValid)
        {
            quad = renderData.ReserveQuad();
            Age.Assert(quad.IsValid);
        }
        renderData.SetQuadInfo(quad, quadInfo);

        base.UpdateRenderData();
    }
    protected override void DrawGUI()
    {
        // Size and thickness fill float slots 0 to 2, and the packed dash settings fill vector
        // slot 1, on every draw, so current Thickness and dash values apply without rebuilding
        // render data.
        propertyBlock.SetFloat(0, LastSize.x); // RadiusX
        propertyBlock.SetFloat(1, LastSize.y); // RadiusY
        propertyBlock.SetFloat(2, Thickness); // Thickness
        propertyBlock.SetVector4(1, privateDashSettings); // DashSettings

        // The push returns the id that PopPropertyContext takes, so the block is scoped to the
        // draw between them.
        AgeRenderDataId pb = AgeRenderManager.CommandBufferContainer.MainCommandBuffer.PushPropertyContext(propertyBlock, null, 0);

        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.Draw(quad, layerIndex.Index);

        AgeRenderManager.CommandBufferContainer.MainCommandBuffer.PopPropertyContext(pb);       
    }
}
