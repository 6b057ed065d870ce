using UnityEngine;

/// <summary>
/// A line drawn across the transform's rectangle, of the given thickness in pixels.
/// </summary>
public class AgePrimitiveLine : AgePrimitiveQuad
{
    [SerializeField] private float thickness = 1f;

    protected AgeSmallPropertyBlock propertyBlock;

    [AgeScaleDependant]
    [AgeModifierTarget]
    public float Thickness
    {
        get { return thickness; }
        set
        {
            if (thickness != value)
            {
                thickness = value;
                DirtyRenderData = true;
            }
        }
    }

    public override Texture MainTexture
    {
        get { return null; }
    }

    protected override void UpdateQuadInfo()
    {
        base.UpdateQuadInfo();
        quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Line;
        quadInfo.UVMode = AgeQuadInfo.QuadUVMode.StretchBidirectional;
    }

    /// <summary>
    /// The shader reads the line's parameters from the property block: the size, then the
    /// thickness and what a subclass adds.
    /// </summary>
    protected virtual void FillPropertyBlock()
    {
        propertyBlock.SetFloat(0, LastSize.x);
        propertyBlock.SetFloat(1, LastSize.y);
        propertyBlock.SetFloat(2, Thickness);
    }

    protected override void DrawGUI()
    {
        FillPropertyBlock();
        AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
        AgeRenderDataId propertyId = commandBuffer.PushPropertyContext(propertyBlock, null, 0);
        base.DrawGUI();
        commandBuffer.PopPropertyContext(propertyId);
    }

    private void OnApplyHighDefinition(float scale)
    {
        if (!AgeTransform.FixedSize)
        {
            thickness = Mathf.Round(scale * thickness);
        }
    }
}
