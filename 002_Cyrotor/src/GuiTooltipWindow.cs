/*
 * Shows a tooltip window made from a stack of pooled panel features, one per description entry,
 * laid out in a table whose height becomes the window height. Bind stores the tooltip, description
 * and client, places the anchor arrow, then DoBind sends every current feature back to its
 * per-prefab pool and adds fresh ones in description order, expanding nested sub-descriptions
 * depth first. Under the "Progressive" detail option, Bind first builds a compact version, and a
 * coroutine rebuilds the full version after the configured delay and then messages the client.
 * Load must run before Bind, because Bind and IsInCompactMode read the options service that Load
 * fetches. Hiding ends with Unbind, which pools everything.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class GuiTooltipWindow : GuiWindow, IGuiTooltipWindow
{
    /// <summary>
    /// Tooltip being shown. Its Content, Target and Context are passed to every feature, and its
    /// AnchorMode picks the anchor. Null after Unbind.
    /// </summary>
    public AgeTooltip AgeTooltip;

    /// <summary>
    /// Four anchor arrows, one per side. ShowAndPlaceAnchor shows only the side that matches the
    /// anchor mode, and the offset methods read the size of the visible one.
    /// </summary>
    public AgeTransform TopAnchor;

    public AgeTransform BottomAnchor;

    public AgeTransform LeftAnchor;

    public AgeTransform RightAnchor;

    /// <summary>
    /// Parent of every feature instance. Its height after Sort becomes the window height.
    /// </summary>
    public AgeTransform PanelFeaturesTable;

    /// <summary>
    /// Unscaled margin. It is multiplied by the current upscale factor and added only when more
    /// than one feature remains.
    /// </summary>
    public float TrailingMargin = 4f;

    private IGuiOptionsService guiOptionsService;

    /// <summary>
    /// Features in display order. DoBind gives the item at index i sibling index i.
    /// </summary>
    private List<GuiPanelFeature> visiblePanelFeatures = new List<GuiPanelFeature>();

    /// <summary>
    /// One stack per prefab path. GetPanelFeatureFromPool adds the key before any instance of that
    /// prefab can exist, so RemovePanelFeature can always push to it.
    /// </summary>
    private Dictionary<string, Stack<GuiPanelFeature>> panelFeaturePoolsByPrefabPaths = new Dictionary<string, Stack<GuiPanelFeature>>();

    /// <summary>
    /// True while a Progressive tooltip is waiting for its detailed rebuild.
    /// </summary>
    private bool temporaryCompactMode;

    /// <summary>
    /// Pending detailed rebuild, or null when none is scheduled.
    /// </summary>
    private UnityEngine.Coroutine defferedDetailCoroutine;

    private GuiTooltipDescription TooltipDescription { get; set; }

    /// <summary>
    /// "Compact" always hides HideInCompactMode entries, "Progressive" hides them only until the
    /// delayed rebuild, and any other option value never hides them.
    /// </summary>
    private bool IsInCompactMode
    {
        get
        {
            if (this.guiOptionsService.TooltipDetail == "Compact")
            {
                return true;
            }
            if (this.guiOptionsService.TooltipDetail == "Progressive")
            {
                return this.temporaryCompactMode;
            }
            return false;
        }
    }

    /// <summary>
    /// Receives the "OnTooltipWindowModifier" message through Unity's SendMessage after the
    /// detailed rebuild.
    /// </summary>
    private GameObject Client { get; set; }

    public void Bind(AgeTooltip tooltip, GuiTooltipDescription tooltipDescription, GameObject client)
    {
        Gui.AssertNotNull(tooltip);
        Gui.AssertNotNull(tooltipDescription);

        this.Client = client;
        this.AgeTooltip = tooltip;
        this.TooltipDescription = tooltipDescription;

        // Cancels a rebuild scheduled by an earlier Bind, so the delay restarts from this bind.
        if (this.defferedDetailCoroutine != null)
        {
            StopCoroutine(this.defferedDetailCoroutine);
            this.defferedDetailCoroutine = null;
        }

        // Forces the first build to be compact. The coroutine clears the flag and rebuilds in full
        // once the delay has passed.
        if (this.guiOptionsService.TooltipDetail == "Progressive")
        {
            this.temporaryCompactMode = true;
            this.defferedDetailCoroutine = StartCoroutine(DefferedDetailedTooltip());
        }

        // Anchors are placed before the features are built. DoBind does not touch them.
        this.ShowAndPlaceAnchor(this.AgeTooltip);
        this.DoBind();
    }

    /// <summary>
    /// The handle is cleared before the rebuild, so a later Bind or hide does not try to stop a
    /// coroutine that has already finished.
    /// </summary>
    private IEnumerator DefferedDetailedTooltip()
    {
        yield return new WaitForSeconds(guiOptionsService.ProgressiveTooltipDelay);
        this.defferedDetailCoroutine = null;
        this.temporaryCompactMode = false;
        this.DoBind();
        this.Client.SendMessage("OnTooltipWindowModifier");
    }

    /// <summary>
    /// Rebuilds the features from scratch, so it can run again after the delay without leaving
    /// duplicates. For example, [Title, Separator, Body, Separator] loses its last separator, three
    /// features remain, and with an upscale factor of 1.5 the height is the table height plus 6.
    /// </summary>
    private void DoBind()
    {
        this.RemovePanelFeatures();
        this.AddPanelFeatures(this.TooltipDescription, this.AgeTooltip.Content, this.AgeTooltip.Target, this.AgeTooltip.Context);
        for (int i = 0; i < this.visiblePanelFeatures.Count; i++)
        {
            this.visiblePanelFeatures[i].transform.SetSiblingIndex(i);
        }
        int featureCount = visiblePanelFeatures.Count;
        // A trailing separator is pooled and dropped, so the list never ends on one.
        if (featureCount > 0 && this.visiblePanelFeatures[featureCount - 1].IsSeparator)
        {
            this.RemovePanelFeature(this.visiblePanelFeatures[featureCount - 1]);
            this.visiblePanelFeatures.RemoveAt(featureCount - 1);
        }
        // Sibling indices already follow visiblePanelFeatures, and the trailing separator is
        // already hidden, when the table is sorted and its height is read.
        this.PanelFeaturesTable.Sort();

        this.AgeTransform.Height = this.PanelFeaturesTable.Height;

        if (this.visiblePanelFeatures.Count > 1)
        {
            this.AgeTransform.Height += this.TrailingMargin * AgeUtils.CurrentUpscaleFactor();
        }
    }

    /// <summary>
    /// Skips entries hidden in compact mode. After each add, if the two newest features are both
    /// separators or both spacings, the newest one is pooled. For example, Separator then Separator
    /// keeps only the first. Sub-features appended by the recursive call have already been
    /// collapsed the same way.
    /// </summary>
    private void AddPanelFeatures(GuiTooltipDescription tooltipDescription, string content, object target, object context)
    {
        for (int i = 0; i < tooltipDescription.PanelFeaturesDescriptions.Length; i++)
        {
            if (!this.IsInCompactMode || !tooltipDescription.PanelFeaturesDescriptions[i].HideInCompactMode)
            {
                this.AddPanelFeature(tooltipDescription.PanelFeaturesDescriptions[i], content, target, context);
                int featureCount = this.visiblePanelFeatures.Count;
                if (featureCount > 1 && this.visiblePanelFeatures[featureCount - 1].IsSeparator && this.visiblePanelFeatures[featureCount - 2].IsSeparator)
                {
                    this.RemovePanelFeature(this.visiblePanelFeatures[featureCount - 1]);
                    this.visiblePanelFeatures.RemoveAt(featureCount - 1);
                }
                featureCount = this.visiblePanelFeatures.Count;
                if (featureCount > 1 && this.visiblePanelFeatures[featureCount - 1].IsSpacing && this.visiblePanelFeatures[featureCount - 2].IsSpacing)
                {
                    this.RemovePanelFeature(this.visiblePanelFeatures[featureCount - 1]);
                    this.visiblePanelFeatures.RemoveAt(featureCount - 1);
                }
            }
        }
    }

    /// <summary>
    /// Reuses a pooled instance, or creates one. If the prefab cannot be loaded, the entry and its
    /// sub-features are skipped. Settings are applied before Bind because the feature's Bind may
    /// hide it. A hidden feature goes straight back to its pool. Sub-feature descriptions are still
    /// expanded and appended after it.
    /// </summary>
    private void AddPanelFeature(GuiPanelFeatureDescription panelFeatureDescription, string content, object target, object context)
    {
        string prefab = panelFeatureDescription.Prefab;
        GuiPanelFeature guiPanelFeature = this.GetPanelFeatureFromPool(prefab);
        if (guiPanelFeature == null)
        {
            guiPanelFeature = this.InstantiatePanelFeature(prefab);
        }
        if (guiPanelFeature != null)
        {
            guiPanelFeature.IsInCompactMode = this.IsInCompactMode;
            guiPanelFeature.DoNotHandleCompactMode = panelFeatureDescription.DoNotHandleCompactMode;
            guiPanelFeature.ShowImage = panelFeatureDescription.ShowImage;
            guiPanelFeature.AgeTransform.Visible = true;
            // Each feature takes the window's width.
            guiPanelFeature.AgeTransform.Width = this.AgeTransform.Width;
            guiPanelFeature.PropertyFilters = panelFeatureDescription.PropertyFilters;
            guiPanelFeature.Bind(content, target, context);
            if (guiPanelFeature.AgeTransform.Visible)
            {
                this.visiblePanelFeatures.Add(guiPanelFeature);
            }
            else
            {
                this.RemovePanelFeature(guiPanelFeature);
            }
            foreach (GuiPanelFeature.SubPanelFeatureInfo subPanelFeatureInfo in guiPanelFeature.GetSubPanelFeaturesParams())
            {
                this.AddPanelFeatures(subPanelFeatureInfo.TooltipDescription, subPanelFeatureInfo.Content, subPanelFeatureInfo.Target, subPanelFeatureInfo.Context);
            }
        }
    }

    /// <summary>
    /// Pools every listed feature, then hides any table child that is still visible, including
    /// children that are not in the list.
    /// </summary>
    private void RemovePanelFeatures()
    {
        for (int i = 0; i < this.visiblePanelFeatures.Count; i++)
        {
            this.RemovePanelFeature(this.visiblePanelFeatures[i]);
        }
        this.visiblePanelFeatures.Clear();
        for (int i = 0; i < this.PanelFeaturesTable.Children.Count; i++)
        {
            if (this.PanelFeaturesTable.Children[i].Visible)
            {
                this.PanelFeaturesTable.Children[i].Visible = false;
            }
        }
    }

    /// <summary>
    /// The pool for PrefabPath must exist. It does for every instance made by
    /// InstantiatePanelFeature.
    /// </summary>
    private void RemovePanelFeature(GuiPanelFeature panelFeature)
    {
        panelFeature.Unbind();
        panelFeature.AgeTransform.Visible = false;
        this.panelFeaturePoolsByPrefabPaths[panelFeature.PrefabPath].Push(panelFeature);
    }

    /// <summary>
    /// Gives the left anchor's width as a positive offset, the right anchor's width as a negative
    /// one, or 0 when neither is shown. If both are visible, left wins. For example, a right anchor
    /// 12 wide gives -12.
    /// </summary>
    public float ComputeHorizontalOffset()
    {
        float result = 0f;
        if (this.LeftAnchor.Visible)
        {
            result = this.LeftAnchor.Width;
        }
        else if (this.RightAnchor.Visible)
        {
            result = -this.RightAnchor.Width;
        }
        return result;
    }

    /// <summary>
    /// Top anchor height is positive and bottom anchor height is negative. Top wins if both are
    /// visible, and 0 means no vertical anchor.
    /// </summary>
    public float ComputeVerticalOffset()
    {
        float result = 0f;
        if (this.TopAnchor.Visible)
        {
            result = this.TopAnchor.Height;
        }
        else if (this.BottomAnchor.Visible)
        {
            result = -this.BottomAnchor.Height;
        }
        return result;
    }

    /// <summary>
    /// Each anchor is visible only when the description enables anchors and the mode names its
    /// side. Only the first visible side, checked in the order bottom, top, right, left, is then
    /// positioned.
    /// </summary>
    private void ShowAndPlaceAnchor(AgeTooltip tooltip)
    {
        this.BottomAnchor.Visible = (this.TooltipDescription.ShowAnchors && (tooltip.AnchorMode == AgeTooltipAnchorMode.BottomLeft || tooltip.AnchorMode == AgeTooltipAnchorMode.BottomMiddle || tooltip.AnchorMode == AgeTooltipAnchorMode.BottomRight || tooltip.AnchorMode == AgeTooltipAnchorMode.BottomCorner));
        this.TopAnchor.Visible = (this.TooltipDescription.ShowAnchors && (tooltip.AnchorMode == AgeTooltipAnchorMode.TopLeft || tooltip.AnchorMode == AgeTooltipAnchorMode.TopMiddle || tooltip.AnchorMode == AgeTooltipAnchorMode.TopRight || tooltip.AnchorMode == AgeTooltipAnchorMode.TopCorner));
        this.RightAnchor.Visible = (this.TooltipDescription.ShowAnchors && (tooltip.AnchorMode == AgeTooltipAnchorMode.RightTop || tooltip.AnchorMode == AgeTooltipAnchorMode.RightMiddle || tooltip.AnchorMode == AgeTooltipAnchorMode.RightBottom || tooltip.AnchorMode == AgeTooltipAnchorMode.RightCorner));
        this.LeftAnchor.Visible = (this.TooltipDescription.ShowAnchors && (tooltip.AnchorMode == AgeTooltipAnchorMode.LeftTop || tooltip.AnchorMode == AgeTooltipAnchorMode.LeftMiddle || tooltip.AnchorMode == AgeTooltipAnchorMode.LeftBottom || tooltip.AnchorMode == AgeTooltipAnchorMode.LeftCorner));
        if (this.BottomAnchor.Visible)
        {
            // The Left and Middle variants center the arrow. Attaching at 50% and shifting by half
            // its width puts, for example, a 20-wide arrow at offset -10. The Right variant pins
            // it to the left edge, and the Corner variant to the right edge.
            if (tooltip.AnchorMode == AgeTooltipAnchorMode.BottomLeft || tooltip.AnchorMode == AgeTooltipAnchorMode.BottomMiddle)
            {
                this.BottomAnchor.AttachLeft = true;
                this.BottomAnchor.AttachRight = false;
                this.BottomAnchor.PercentLeft = 50f;
                this.BottomAnchor.PixelOffsetLeft = -0.5f * this.BottomAnchor.Width;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.BottomRight)
            {
                this.BottomAnchor.AttachLeft = true;
                this.BottomAnchor.AttachRight = false;
                this.BottomAnchor.PercentLeft = 0f;
                this.BottomAnchor.PixelOffsetLeft = 0f;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.BottomCorner)
            {
                this.BottomAnchor.AttachLeft = false;
                this.BottomAnchor.AttachRight = true;
                this.BottomAnchor.PercentRight = 100f;
                this.BottomAnchor.PixelOffsetRight = 0f;
            }
        }
        else if (this.TopAnchor.Visible)
        {
            if (tooltip.AnchorMode == AgeTooltipAnchorMode.TopLeft || tooltip.AnchorMode == AgeTooltipAnchorMode.TopMiddle)
            {
                this.TopAnchor.AttachLeft = true;
                this.TopAnchor.AttachRight = false;
                this.TopAnchor.PercentLeft = 50f;
                this.TopAnchor.PixelOffsetLeft = -0.5f * this.TopAnchor.Width;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.TopRight)
            {
                this.TopAnchor.AttachLeft = true;
                this.TopAnchor.AttachRight = false;
                this.TopAnchor.PercentLeft = 0f;
                this.TopAnchor.PixelOffsetLeft = 0f;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.TopCorner)
            {
                this.TopAnchor.AttachLeft = false;
                this.TopAnchor.AttachRight = true;
                this.TopAnchor.PercentRight = 100f;
                this.TopAnchor.PixelOffsetRight = 0f;
            }
        }
        else if (this.RightAnchor.Visible)
        {
            // The side anchors use the same scheme on the vertical axis: centered for Top and
            // Middle, top edge for Bottom, and bottom edge for Corner.
            if (tooltip.AnchorMode == AgeTooltipAnchorMode.RightTop || tooltip.AnchorMode == AgeTooltipAnchorMode.RightMiddle)
            {
                this.RightAnchor.AttachTop = true;
                this.RightAnchor.AttachBottom = false;
                this.RightAnchor.PercentTop = 50f;
                this.RightAnchor.PixelOffsetTop = -0.5f * this.RightAnchor.Height;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.RightBottom)
            {
                this.RightAnchor.AttachTop = true;
                this.RightAnchor.AttachBottom = false;
                this.RightAnchor.PercentTop = 0f;
                this.RightAnchor.PixelOffsetTop = 0f;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.RightCorner)
            {
                this.RightAnchor.AttachTop = false;
                this.RightAnchor.AttachBottom = true;
                this.RightAnchor.PercentBottom = 100f;
                this.RightAnchor.PixelOffsetBottom = 0f;
            }
        }
        else if (this.LeftAnchor.Visible)
        {
            if (tooltip.AnchorMode == AgeTooltipAnchorMode.LeftTop || tooltip.AnchorMode == AgeTooltipAnchorMode.LeftMiddle)
            {
                this.LeftAnchor.AttachTop = true;
                this.LeftAnchor.AttachBottom = false;
                this.LeftAnchor.PercentTop = 50f;
                this.LeftAnchor.PixelOffsetTop = -0.5f * this.LeftAnchor.Height;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.LeftBottom)
            {
                this.LeftAnchor.AttachTop = true;
                this.LeftAnchor.AttachBottom = false;
                this.LeftAnchor.PercentTop = 0f;
                this.LeftAnchor.PixelOffsetTop = 0f;
            }
            else if (tooltip.AnchorMode == AgeTooltipAnchorMode.LeftCorner)
            {
                this.LeftAnchor.AttachTop = false;
                this.LeftAnchor.AttachBottom = true;
                this.LeftAnchor.PercentBottom = 100f;
                this.LeftAnchor.PixelOffsetBottom = 0f;
            }
        }
    }

    /// <summary>
    /// Creates an empty pool the first time a path is requested. Returns null when the pool is
    /// empty.
    /// </summary>
    private GuiPanelFeature GetPanelFeatureFromPool(string prefabPath)
    {
        if (!this.panelFeaturePoolsByPrefabPaths.ContainsKey(prefabPath))
        {
            this.panelFeaturePoolsByPrefabPaths.Add(prefabPath, new Stack<GuiPanelFeature>());
        }
        Stack<GuiPanelFeature> stack = this.panelFeaturePoolsByPrefabPaths[prefabPath];
        if (stack.Count > 0)
        {
            return stack.Pop();
        }
        return null;
    }

    /// <summary>
    /// Logs and returns null when the resource is missing or is not a GameObject. The new instance
    /// is a child of the table, and it records its path so RemovePanelFeature can find its pool.
    /// </summary>
    private GuiPanelFeature InstantiatePanelFeature(string prefabPath)
    {
        GameObject gameObject = Resources.Load(prefabPath) as GameObject;
        if (gameObject == null)
        {
            Gui.LogError("Could not find GuiPanelFeature prefab at '{0}'.", new object[]
            {
                prefabPath
            });
            return null;
        }
        GuiPanelFeature guiPanelFeature = this.PanelFeaturesTable.InstantiateChild<GuiPanelFeature>(gameObject.transform, gameObject.name);
        guiPanelFeature.PrefabPath = prefabPath;
        return guiPanelFeature;
    }

    /// <summary>
    /// The options service is fetched only after the base load finishes.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.guiOptionsService = Services.GetService<IGuiOptionsService>();
        yield break;
    }

    protected override void Unload()
    {
        this.guiOptionsService = null;
        base.Unload();
    }

    /// <summary>
    /// Stops a pending detailed rebuild so it does not rebuild a window that is being hidden.
    /// </summary>
    protected override void OnBeginHide(bool instant)
    {
        if (this.defferedDetailCoroutine != null)
        {
            StopCoroutine(this.defferedDetailCoroutine);
        }
        base.OnBeginHide(instant);
    }

    /// <summary>
    /// Unbinding waits for the end of the hide, so the features stay visible while the window
    /// hides.
    /// </summary>
    protected override void OnEndHide()
    {
        this.Unbind();
        base.OnEndHide();
    }

    /// <summary>
    /// Pools all features and drops the tooltip, description and client references.
    /// </summary>
    public void Unbind()
    {
        this.RemovePanelFeatures();
        this.Client = null;
        this.AgeTooltip = null;
        this.TooltipDescription = null;
    }

    public void OnPositionChanged()
    {
    }
}
