/*
 * Base for screen labels that follow a world anchor. Bind stores the owning panel and the anchor
 * transform. RefreshPositionAndSize projects the anchor through the GUI camera to size and place
 * the label. Unbind clears both and raises LabelUnbound. Showing refreshes placement and content,
 * and hiding rewinds every child LabelMetaModifier, which OnLayerDescriptorChanged otherwise
 * animates toward the given layer.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public abstract class BaseLabel : GuiPanel
{
    protected abstract string GetBoundGameObjectName();

    protected ILabelsPanel client;

    protected Transform anchor;

    private LabelMetaModifier[] metaModifiers;

    public event System.Action<BaseLabel> PositionAndSizeRefreshed;

    public event System.Action<BaseLabel> LabelUnbound;

    /// <summary>
    /// A label counts as bound only while both a client and an anchor are set;
    /// RefreshPositionAndSize logs a warning and does nothing otherwise.
    /// </summary>
    public virtual bool IsBound
    {
        get
        {
            return this.client != null && this.anchor != null;
        }
    }

    public Vector3 AnchorWorldPosition
    {
        get
        {
            return this.anchor.position;
        }
    }

    public virtual void Unbind()
    {
        this.client = null;
        this.anchor = null;
        if (this.LabelUnbound != null)
        {
            this.LabelUnbound(this);
        }
    }

    public virtual void RefreshPositionAndSize()
    {
        if (!this.IsBound)
        {
            Gui.LogWarning("Trying to refresh the Position and Size of {0} even though it's not bound.", this.gameObject.name);
            return;
        }
        this.RefreshPositionAndSize(this.anchor.position);
    }

    public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
    {
        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
        }
    }

    /// <summary>
    /// Height shrinks with the square root of the anchor's depth along the camera's forward axis: a
    /// factor of 20 at depth 100 gives a height of 2. The rect is centred horizontally on the
    /// projected point with its bottom edge on it. The y value is flipped because the projected y
    /// counts up from the bottom of the screen.
    /// </summary>
    protected virtual void RefreshPositionAndSize(Vector3 worldPosition)
    {
        Camera camera = Gui.GetCamera();
        float dotProduct = Vector3.Dot(camera.transform.forward, worldPosition - camera.transform.position);
        this.AgeTransform.Height = this.client.RealLabelHeightFactor / Mathf.Sqrt(dotProduct);
        Vector3 screenPosition = camera.WorldToScreenPoint(worldPosition);
        this.AgeTransform.Position = new Rect(screenPosition.x - this.AgeTransform.Width * 0.5f, Screen.height - screenPosition.y - this.AgeTransform.Height, this.AgeTransform.Position.width, this.AgeTransform.Position.height);
        if (this.PositionAndSizeRefreshed != null)
        {
            this.PositionAndSizeRefreshed(this);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Collected once here and then reused by the layer-change and hide handlers.
        this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.RefreshPositionAndSize();
        this.RefreshNow();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            this.metaModifiers[i].ResetToFirstLayer();
        }
    }

    /// <summary>
    /// Asserts that the label is free, so a label must be unbound before it is bound again.
    /// </summary>
    protected void Bind(ILabelsPanel client, Transform anchor)
    {
        Gui.Assert(!this.IsBound);
        this.client = client;
        this.anchor = anchor;
    }
}
