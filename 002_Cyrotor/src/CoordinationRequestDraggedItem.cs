/*
 * Semi-transparent copy of a CoordinationRequestLabel that follows the cursor while the label is
 * dragged. The label must be assigned before OnDragStarted, which copies its images and text and
 * subscribes to layer changes through the LayerService setter; OnDragCancelled shows the label
 * again, unsubscribes and restores alpha.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class CoordinationRequestDraggedItem : GuiBehaviour, IDraggedItem
{
    public AgePrimitiveImage SenderEmpireImage;
    public AgePrimitiveImage SenderBackgroundImage;
    public AgePrimitiveImage RequestTypeImage;
    public AgePrimitiveLabel MessageLabel;
    private ILayerService layerService;
    private LabelMetaModifier[] metaModifiers;
    /// <summary>
    /// Alpha used while dragging; previousAlpha is restored when the drag is cancelled.
    /// </summary>
    private float draggingAlpha = 0.5f;
    private float previousAlpha = 1f;

    public CoordinationRequestDraggedItem() { }

    public CoordinationRequestLabel CoordinationRequestLabel { get; set; }

    private ILayerService LayerService
    {
        get
        {
            return this.layerService;
        }
        // Unsubscribes from the old service before subscribing to the new one, so assigning null
        // removes the handler.
        set
        {
            if (this.layerService != null)
            {
                this.layerService.LayerDescriptorChanged -= LayerService_LayerDescriptorChanged;
            }
            this.layerService = value;
            if (this.layerService != null)
            {
                this.layerService.LayerDescriptorChanged += LayerService_LayerDescriptorChanged;
            }
        }
    }

    public void OnDragStarted()
    {
        Gui.AssertNotNull(this.CoordinationRequestLabel);
        LayerService = Services.GetService<ILayerService>();
        SenderEmpireImage.Image = this.CoordinationRequestLabel.SenderEmpireImage.Image;
        SenderBackgroundImage.Image = this.CoordinationRequestLabel.SenderBackgroundImage.Image;
        SenderBackgroundImage.TintColor = this.CoordinationRequestLabel.SenderBackgroundImage.TintColor;
        RequestTypeImage.Image = this.CoordinationRequestLabel.RequestTypeImage.Image;
        MessageLabel.Text = this.CoordinationRequestLabel.TextField.Label.Text;
        base.AgeTransform.Alpha = this.draggingAlpha;
        this.ChangeMetaModifiersAlpha(this.draggingAlpha);
        // Starts the meta modifiers on the label's current layer so the copy matches it.
        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            this.metaModifiers[i].AnimateToLayer(this.CoordinationRequestLabel.CurrentLayerDescriptor);
        }
    }

    public void OnDragCancelled()
    {
        if (this.CoordinationRequestLabel.CanShowRequestLabel())
        {
            this.CoordinationRequestLabel.Show(true);
        }
        this.CoordinationRequestLabel = null;
        LayerService = null;
        this.ChangeMetaModifiersAlpha(this.previousAlpha);
    }

    public void OnDragUpdated()
    {
        // Centres the item horizontally on the cursor and drops it by the anchor height, e.g.
        // cursor (400, 300) with width 80 and height 20 gives X 360, Y 320.
        base.AgeTransform.X = AgeManager.Instance.Cursor.x - this.CoordinationRequestLabel.BottomAnchor.Width / 2f;
        base.AgeTransform.Y = AgeManager.Instance.Cursor.y + this.CoordinationRequestLabel.BottomAnchor.Height;
    }

    protected override void Awake()
    {
        base.Awake();
        // Cached once; every drag method loops over this array.
        metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
    }

    void ChangeMetaModifiersAlpha(float alpha)
    {
        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            LabelMetaModifier metaModifier = this.metaModifiers[i];
            for (int j = 0; j < metaModifier.TargetAlphas.Count; j++)
            {
                // Only non-zero targets are changed, so layers where the item is hidden stay
                // hidden.
                if (metaModifier.TargetAlphas[j] > 0f)
                {
                    metaModifier.TargetAlphas[j] = alpha;
                }
            }
        }
    }

    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        // Layer changes are ignored once the label has been cleared.
        if (this.CoordinationRequestLabel != null)
        {
            for (int i = 0; i < this.metaModifiers.Length; i++)
            {
                this.metaModifiers[i].AnimateToLayer(e.TargetLayerDescriptor);
            }
        }
    }

    #region IDraggedItem Members
    AgeTransform IDraggedItem.AgeTransform
    {
        get { return base.AgeTransform; }
    }
    #endregion
}
