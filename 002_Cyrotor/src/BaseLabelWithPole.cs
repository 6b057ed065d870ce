/*
 * Adds a pole to a label. The pole's bottom offset is recomputed on each placement from the depth
 * and the scaled factors of an ILabelsWithPolePanel client, which Bind stores alongside the base
 * binding.
 */
using Cyrotor;
using UnityEngine;

public abstract class BaseLabelWithPole : BaseLabel
{
    protected ILabelsWithPolePanel clientWithPole;

    public AgeTransform LabelPole;

    public override void Unbind()
    {
        this.clientWithPole = null;
        base.Unbind();
    }

    protected override void RefreshPositionAndSize(Vector3 worldPosition)
    {
        base.RefreshPositionAndSize(worldPosition);
        Camera camera = Gui.GetCamera();
        float dotProduct = Vector3.Dot(camera.transform.forward, worldPosition - camera.transform.position);
        // The offset is the larger of two values: the factor divided by the depth, and
        // RealMaximumPoleHeight. That height therefore acts as a lower bound.
        this.LabelPole.PixelOffsetBottom = Mathf.Max(this.clientWithPole.RealDockPoleBottomOffsetFactor / dotProduct, this.clientWithPole.RealMaximumPoleHeight);
    }

    protected void Bind(ILabelsWithPolePanel client, Transform anchor)
    {
        base.Bind(client, anchor);
        this.clientWithPole = client;
    }
}
