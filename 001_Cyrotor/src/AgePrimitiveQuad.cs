using UnityEngine;

/// <summary>
/// Base of the primitives drawn as one quad: the quad takes the transform's place, the tint and
/// the registered texture and material; a subclass sets the rest of the quad in UpdateQuadInfo.
/// </summary>
public class AgePrimitiveQuad : AgePrimitive
{
    protected AgeQuadInfo quadInfo;
    protected AgeRenderDataId quadId;

    public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        AgeRenderData renderData = AgeRenderManager.RenderData;
        if (renderData != null && cleanFlags.HasCleanFlag(AgeCleanFlags.RenderData))
        {
            renderData.Release(ref quadId);
        }
        base.CleanGUI(cleanFlags);
    }

    protected virtual void UpdateQuadInfo()
    {
        quadInfo.Position = LastGlobalPosition;
        quadInfo.Size = LastSize;
        quadInfo.Color = TintColor;
        quadInfo.TextureId = textureId;
        quadInfo.MaterialId = materialId;
        quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.None;
    }

    protected override void UpdateRenderData()
    {
        UpdatePositionAndSizeIfNeeded();
        UpdateQuadInfo();
        AgeRenderData renderData = AgeRenderManager.RenderData;
        // The quad is reserved once and then reused; only its contents are updated each call.
        if (!quadId.IsValid)
        {
            quadId = renderData.ReserveQuad();
        }
        renderData.SetQuadInfo(quadId, quadInfo);
        base.UpdateRenderData();
    }

    protected override void DrawGUI()
    {
        if (quadId.IsValid)
        {
            AgeRenderManager.CommandBufferContainer.MainCommandBuffer.Draw(quadId, layerIndex.Index);
        }
    }
}
