/*
 * Moves a GUI element's alpha, position and anchors between named layers. A layer is an index
 * shared by LayerDescriptorNames and the parallel Target lists. AnimateToLayer hands current and
 * target values to the AgeModifierAlpha, AgeModifierPosition and AgeModifierAnchor components on
 * the same object, AnimateToLayerInstant writes targets straight to the AgeTransform, and
 * ResetToFirstLayer applies layer 0. Awake records which properties each modifier animates, and
 * every later call uses those flags to choose what to touch; it also scales pixel targets when the
 * interface is upscaled. With VisibilityFilter on, a coroutine hides the element once a fade to
 * zero has had time to finish.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class LabelMetaModifier : GuiBehaviour
{
    public int LayersCount = 0;
    /// <summary>
    /// When true, alpha targets also drive AgeTransform.Visible: a positive target shows the
    /// element at once, and a zero target hides it after the alpha modifier's Duration.
    /// </summary>
    public bool VisibilityFilter = false;

    /// <summary>
    /// A name's index here selects the entry in every Target list. With names "Hidden" and "Shown",
    /// AnimateToLayer("Shown") reads index 1, for example TargetAlphas[1]. Each list used by a
    /// flagged property therefore needs an entry for every layer it is asked to reach.
    /// </summary>
    public List<string> LayerDescriptorNames;
    public List<float> TargetAlphas;
    /// <summary>
    /// Position targets are pixels, rescaled in Awake under an upscale factor, and read only when
    /// the matching AgeModifierPosition switch was on at Awake.
    /// </summary>
    public List<float> TargetPositionsX;
    public List<float> TargetPositionsY;
    public List<float> TargetPositionsWidth;
    public List<float> TargetPositionsHeight;
    /// <summary>
    /// Each side has three anchor targets. Percent values keep their authored values, while Margin
    /// and Offset values are pixels and are rescaled like the position lists.
    /// </summary>
    public List<float> TargetAnchorsLeftPercent;
    public List<float> TargetAnchorsLeftMargin;
    public List<float> TargetAnchorsLeftOffset;
    public List<float> TargetAnchorsRightPercent;
    public List<float> TargetAnchorsRightMargin;
    public List<float> TargetAnchorsRightOffset;
    public List<float> TargetAnchorsTopPercent;
    public List<float> TargetAnchorsTopMargin;
    public List<float> TargetAnchorsTopOffset;
    public List<float> TargetAnchorsBottomPercent;
    public List<float> TargetAnchorsBottomMargin;
    public List<float> TargetAnchorsBottomOffset;

    /// <summary>
    /// Fetched once in Awake from the same GameObject; a modifier component added later is not
    /// picked up.
    /// </summary>
    private AgeModifierAlpha alphaModifier = null;
    private AgeModifierPosition positionModifier = null;
    private AgeModifierAnchor anchorModifier = null;
    /// <summary>
    /// hasChangingAlpha only records that an alpha modifier is present. Each position and anchor
    /// flag records that the modifier exists and had that switch on at Awake. The layer methods
    /// write these flags back to the modifiers' switches, so the authored set is restored on each
    /// call. Lists for unflagged properties are never indexed.
    /// </summary>
    private bool hasChangingAlpha = false;
    private bool hasChangingX = false;
    private bool hasChangingY = false;
    private bool hasChangingWidth = false;
    private bool hasChangingHeight = false;
    private bool hasChangingLeftPercent = false;
    private bool hasChangingLeftMargin = false;
    private bool hasChangingLeftOffset = false;
    private bool hasChangingRightPercent = false;
    private bool hasChangingRightMargin = false;
    private bool hasChangingRightOffset = false;
    private bool hasChangingTopPercent = false;
    private bool hasChangingTopMargin = false;
    private bool hasChangingTopOffset = false;
    private bool hasChangingBottomPercent = false;
    private bool hasChangingBottomMargin = false;
    private bool hasChangingBottomOffset = false;
    
    /// <summary>
    /// deferredHideInProgress is true from the first step of DeferredHide until it ends or is
    /// cancelled. deferredHideCoroutine keeps the handle StopDeferredHide needs.
    /// </summary>
    private bool deferredHideInProgress = false;
    private Coroutine deferredHideCoroutine = null;

    /// <summary>
    /// IndexOf gives -1 for an unknown name, and the call then does nothing. No modifier animation
    /// is started; values land on the AgeTransform at once.
    /// </summary>
    public void AnimateToLayerInstant(string targetLayerDescriptor)
    {
        int targetIndex = this.LayerDescriptorNames.IndexOf(targetLayerDescriptor);
        if (targetIndex >= 0)
        {
            if (this.hasChangingAlpha)
            {
                this.AgeTransform.Alpha = this.TargetAlphas[targetIndex];
                
                // A positive alpha cancels any pending hide and shows the element. A zero alpha on
                // a visible element replaces any pending hide with a new one after
                // alphaModifier.Duration. An element that is already hidden is left alone.
                if (this.VisibilityFilter)
                {
                    if (this.TargetAlphas[targetIndex] > 0.0f)
                    {
                        this.StopDeferredHide();
                        this.AgeTransform.Visible = true;
                    }
                    else if (this.AgeTransform.Visible)
                    {
                        this.StopDeferredHide();
                        this.deferredHideCoroutine = this.StartCoroutine(this.DeferredHide(this.alphaModifier.Duration));
                    }
                }
            }

            // Only properties flagged in Awake are written, and each Animate switch is reset from
            // its flag first, so a switch turned off elsewhere comes back on.
            if (this.positionModifier != null)
            {
                this.positionModifier.AnimateX = this.hasChangingX;
                if (this.hasChangingX)
                {
                    this.AgeTransform.X = this.TargetPositionsX[targetIndex];
                }
                this.positionModifier.AnimateY = this.hasChangingY;
                if (this.hasChangingY)
                {
                    this.AgeTransform.Y = this.TargetPositionsY[targetIndex];
                }
                this.positionModifier.AnimateWidth = this.hasChangingWidth;
                if (this.hasChangingWidth)
                {
                    this.AgeTransform.Width = this.TargetPositionsWidth[targetIndex];
                }
                this.positionModifier.AnimateHeight = this.hasChangingHeight;
                if (this.hasChangingHeight)
                {
                    this.AgeTransform.Height = this.TargetPositionsHeight[targetIndex];
                }
            }
            
            if (this.anchorModifier != null)
            {
                this.anchorModifier.AnimateLeft = this.hasChangingLeftPercent;
                if (this.hasChangingLeftPercent)
                {
                    this.AgeTransform.PercentLeft = this.TargetAnchorsLeftPercent[targetIndex];
                }
                this.anchorModifier.AnimateLeftMargin = this.hasChangingLeftMargin;
                if (this.hasChangingLeftMargin)
                {
                    this.AgeTransform.PixelMarginLeft = this.TargetAnchorsLeftMargin[targetIndex];
                }
                this.anchorModifier.AnimateLeftOffset = this.hasChangingLeftOffset;
                if (this.hasChangingLeftOffset)
                {
                    this.AgeTransform.PixelOffsetLeft = this.TargetAnchorsLeftOffset[targetIndex];
                }
                this.anchorModifier.AnimateRight = this.hasChangingRightPercent;
                if (this.hasChangingRightPercent)
                {
                    this.AgeTransform.PercentRight = this.TargetAnchorsRightPercent[targetIndex];
                }
                this.anchorModifier.AnimateRightMargin  = this.hasChangingRightMargin;
                if (this.hasChangingRightMargin )
                {
                    this.AgeTransform.PixelMarginRight = this.TargetAnchorsRightMargin[targetIndex];
                }
                this.anchorModifier.AnimateRightOffset = this.hasChangingRightOffset;
                if (this.hasChangingRightOffset)
                {
                    this.AgeTransform.PixelOffsetRight = this.TargetAnchorsRightOffset[targetIndex];
                }
                this.anchorModifier.AnimateTop = this.hasChangingTopPercent;
                if (this.hasChangingTopPercent)
                {
                    this.AgeTransform.PercentTop = this.TargetAnchorsTopPercent[targetIndex];
                }
                this.anchorModifier.AnimateTopMargin = this.hasChangingTopMargin;
                if (this.hasChangingTopMargin)
                {
                    this.AgeTransform.PixelMarginTop = this.TargetAnchorsTopMargin[targetIndex];
                }
                this.anchorModifier.AnimateTopOffset = this.hasChangingTopOffset;
                if (this.hasChangingTopOffset)
                {
                    this.AgeTransform.PixelOffsetTop = this.TargetAnchorsTopOffset[targetIndex];
                }
                this.anchorModifier.AnimateBottom = this.hasChangingBottomPercent;
                if (this.hasChangingBottomPercent)
                {
                    this.AgeTransform.PercentBottom = this.TargetAnchorsBottomPercent[targetIndex];
                }
                this.anchorModifier.AnimateBottomMargin = this.hasChangingBottomMargin;
                if (this.hasChangingBottomMargin)
                {
                    this.AgeTransform.PixelMarginBottom = this.TargetAnchorsBottomMargin[targetIndex];
                }
                this.anchorModifier.AnimateBottomOffset = this.hasChangingBottomOffset;
                if (this.hasChangingBottomOffset)
                {
                    this.AgeTransform.PixelOffsetBottom = this.TargetAnchorsBottomOffset[targetIndex];
                }
            }
        }
    }

    /// <summary>
    /// Each modifier's start values are read from the AgeTransform at call time. Calling again
    /// mid-animation therefore begins the new transition from wherever the element is now, not from
    /// the previous layer's values. An unknown name does nothing.
    /// </summary>
    public void AnimateToLayer(string targetLayerDescriptor)
    {
        int targetIndex = this.LayerDescriptorNames.IndexOf(targetLayerDescriptor);
        if (targetIndex >= 0)
        {
            if (this.hasChangingAlpha)
            {
                // A fade caught at alpha 0.4 toward a target of 1 continues over the remaining 0.6
                // rather than jumping back to the previous layer's alpha.
                this.alphaModifier.StartAlpha = this.AgeTransform.Alpha;
                this.alphaModifier.EndAlpha = this.TargetAlphas[targetIndex];
                
                if (this.VisibilityFilter)
                {
                    // Visibility is settled from EndAlpha before the fade starts. Showing first
                    // lets a fade-in be seen, and deferring the hide by Duration lets a fade-out
                    // finish before Visible goes false. With a Duration of 0.3, the element hides
                    // 0.3 seconds after this call.
                    if (this.alphaModifier.EndAlpha > 0.0f)
                    {
                        this.StopDeferredHide();
                        this.AgeTransform.Visible = true;
                    }
                    else if (this.AgeTransform.Visible)
                    {
                        this.StopDeferredHide();
                        this.deferredHideCoroutine = this.StartCoroutine(this.DeferredHide(this.alphaModifier.Duration));
                    }
                }
                
                // The fade starts only after start, end and visibility are all set.
                this.alphaModifier.StartAnimation();
            }

            if (this.positionModifier != null)
            {
                this.positionModifier.AnimateX = this.hasChangingX;
                if (this.hasChangingX)
                {
                    this.positionModifier.StartX = this.AgeTransform.Position.x;
                    this.positionModifier.EndX = this.TargetPositionsX[targetIndex];
                }
                this.positionModifier.AnimateY = this.hasChangingY;
                if (this.hasChangingY)
                {
                    this.positionModifier.StartY = this.AgeTransform.Position.y;
                    this.positionModifier.EndY = this.TargetPositionsY[targetIndex];
                }
                this.positionModifier.AnimateWidth = this.hasChangingWidth;
                if (this.hasChangingWidth)
                {
                    this.positionModifier.StartWidth = this.AgeTransform.Position.width;
                    this.positionModifier.EndWidth = this.TargetPositionsWidth[targetIndex];
                }
                this.positionModifier.AnimateHeight = this.hasChangingHeight;
                if (this.hasChangingHeight)
                {
                    this.positionModifier.StartHeight = this.AgeTransform.Position.height;
                    this.positionModifier.EndHeight = this.TargetPositionsHeight[targetIndex];
                }

                // StartAnimation runs whenever the position modifier exists, even if none of its
                // four switches is flagged.
                this.positionModifier.StartAnimation();
            }
            
            if (this.anchorModifier != null)
            {
                // Anchors follow the same pattern as position: for percent, pixel margin and pixel
                // offset on every side, the current AgeTransform value is the start, the layer
                // value the end, each behind its own switch.
                this.anchorModifier.AnimateLeft = this.hasChangingLeftPercent;
                if (this.hasChangingLeftPercent)
                {
                    this.anchorModifier.StartLeft = this.AgeTransform.PercentLeft;
                    this.anchorModifier.EndLeft = this.TargetAnchorsLeftPercent[targetIndex];
                }
                this.anchorModifier.AnimateLeftMargin = this.hasChangingLeftMargin;
                if (this.hasChangingLeftMargin)
                {
                    this.anchorModifier.StartLeftMargin = this.AgeTransform.PixelMarginLeft;
                    this.anchorModifier.EndLeftMargin = this.TargetAnchorsLeftMargin[targetIndex];
                }
                this.anchorModifier.AnimateLeftOffset = this.hasChangingLeftOffset;
                if (this.hasChangingLeftOffset)
                {
                    this.anchorModifier.StartLeftOffset = this.AgeTransform.PixelOffsetLeft;
                    this.anchorModifier.EndLeftOffset = this.TargetAnchorsLeftOffset[targetIndex];
                }
                this.anchorModifier.AnimateRight = this.hasChangingRightPercent;
                if (this.hasChangingRightPercent)
                {
                    this.anchorModifier.StartRight = this.AgeTransform.PercentRight;
                    this.anchorModifier.EndRight = this.TargetAnchorsRightPercent[targetIndex];
                }
                this.anchorModifier.AnimateRightMargin  = this.hasChangingRightMargin;
                if (this.hasChangingRightMargin )
                {
                    this.anchorModifier.StartRightMargin = this.AgeTransform.PixelMarginRight;
                    this.anchorModifier.EndRightMargin = this.TargetAnchorsRightMargin[targetIndex];
                }
                this.anchorModifier.AnimateRightOffset = this.hasChangingRightOffset;
                if (this.hasChangingRightOffset)
                {
                    this.anchorModifier.StartRightOffset = this.AgeTransform.PixelOffsetRight;
                    this.anchorModifier.EndRightOffset = this.TargetAnchorsRightOffset[targetIndex];
                }
                this.anchorModifier.AnimateTop = this.hasChangingTopPercent;
                if (this.hasChangingTopPercent)
                {
                    this.anchorModifier.StartTop = this.AgeTransform.PercentTop;
                    this.anchorModifier.EndTop = this.TargetAnchorsTopPercent[targetIndex];
                }
                this.anchorModifier.AnimateTopMargin = this.hasChangingTopMargin;
                if (this.hasChangingTopMargin)
                {
                    this.anchorModifier.StartTopMargin = this.AgeTransform.PixelMarginTop;
                    this.anchorModifier.EndTopMargin = this.TargetAnchorsTopMargin[targetIndex];
                }
                this.anchorModifier.AnimateTopOffset = this.hasChangingTopOffset;
                if (this.hasChangingTopOffset)
                {
                    this.anchorModifier.StartTopOffset = this.AgeTransform.PixelOffsetTop;
                    this.anchorModifier.EndTopOffset = this.TargetAnchorsTopOffset[targetIndex];
                }
                this.anchorModifier.AnimateBottom = this.hasChangingBottomPercent;
                if (this.hasChangingBottomPercent)
                {
                    this.anchorModifier.StartBottom = this.AgeTransform.PercentBottom;
                    this.anchorModifier.EndBottom = this.TargetAnchorsBottomPercent[targetIndex];
                }
                this.anchorModifier.AnimateBottomMargin = this.hasChangingBottomMargin;
                if (this.hasChangingBottomMargin)
                {
                    this.anchorModifier.StartBottomMargin = this.AgeTransform.PixelMarginBottom;
                    this.anchorModifier.EndBottomMargin = this.TargetAnchorsBottomMargin[targetIndex];
                }
                this.anchorModifier.AnimateBottomOffset = this.hasChangingBottomOffset;
                if (this.hasChangingBottomOffset)
                {
                    this.anchorModifier.StartBottomOffset = this.AgeTransform.PixelOffsetBottom;
                    this.anchorModifier.EndBottomOffset = this.TargetAnchorsBottomOffset[targetIndex];
                }

                // As with position, the anchor modifier is started whenever it exists, whatever
                // its switches.
                this.anchorModifier.StartAnimation();
            }
        }
    }
    
    /// <summary>
    /// Applies layer 0 by position in the lists, whatever its name, and leaves the modifiers'
    /// Animate switches untouched. Each flagged list needs at least one entry, or indexing 0 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void ResetToFirstLayer()
    {
        if (this.hasChangingAlpha)
        {
            this.AgeTransform.Alpha = this.TargetAlphas[0];
            if (this.VisibilityFilter)
            {
                // Any pending hide is cancelled, and visibility follows the alpha immediately. A
                // zero alpha hides the element at once rather than after a fade.
                this.StopDeferredHide();
                this.AgeTransform.Visible = this.AgeTransform.Alpha > 0.0f;
            }
        }
        
        if (this.hasChangingX)
        {
            this.AgeTransform.X = this.TargetPositionsX[0];
        }
        if (this.hasChangingY)
        {
            this.AgeTransform.Y = this.TargetPositionsY[0];
        }
        if (this.hasChangingWidth)
        {
            this.AgeTransform.Width = this.TargetPositionsWidth[0];
        }
        if (this.hasChangingHeight)
        {
            this.AgeTransform.Height = this.TargetPositionsHeight[0];
        }
                
        if (this.hasChangingLeftPercent)
        {
            this.AgeTransform.PercentLeft = this.TargetAnchorsLeftPercent[0];
        }
        if (this.hasChangingLeftMargin)
        {
            this.AgeTransform.PixelMarginLeft = this.TargetAnchorsLeftMargin[0];
        }
        if (this.hasChangingLeftOffset)
        {
            this.AgeTransform.PixelOffsetLeft = this.TargetAnchorsLeftOffset[0];
        }
        if (this.hasChangingRightPercent)
        {
            this.AgeTransform.PercentRight = this.TargetAnchorsRightPercent[0];
        }
        if (this.hasChangingRightMargin)
        {
            this.AgeTransform.PixelMarginRight = this.TargetAnchorsRightMargin[0];
        }
        if (this.hasChangingRightOffset)
        {
            this.AgeTransform.PixelOffsetRight = this.TargetAnchorsRightOffset[0];
        }
        if (this.hasChangingTopPercent)
        {
            this.AgeTransform.PercentTop = this.TargetAnchorsTopPercent[0];
        }
        if (this.hasChangingTopMargin)
        {
            this.AgeTransform.PixelMarginTop = this.TargetAnchorsTopMargin[0];
        }
        if (this.hasChangingTopOffset)
        {
            this.AgeTransform.PixelOffsetTop = this.TargetAnchorsTopOffset[0];
        }
        if (this.hasChangingBottomPercent)
        {
            this.AgeTransform.PercentBottom = this.TargetAnchorsBottomPercent[0];
        }
        if (this.hasChangingBottomMargin)
        {
            this.AgeTransform.PixelMarginBottom = this.TargetAnchorsBottomMargin[0];
        }
        if (this.hasChangingBottomOffset)
        {
            this.AgeTransform.PixelOffsetBottom = this.TargetAnchorsBottomOffset[0];
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Null lists become empty so IndexOf and the scaling loops can run. A flagged property
        // whose list is empty still throws when it is indexed.
        this.LayerDescriptorNames = this.LayerDescriptorNames ?? new List<string>();
        this.TargetAlphas = this.TargetAlphas ?? new List<float>();
        this.TargetPositionsX = this.TargetPositionsX ?? new List<float>();
        this.TargetPositionsY = this.TargetPositionsY ?? new List<float>();
        this.TargetPositionsWidth = this.TargetPositionsWidth ?? new List<float>();
        this.TargetPositionsHeight = this.TargetPositionsHeight ?? new List<float>();
        this.TargetAnchorsLeftPercent = this.TargetAnchorsLeftPercent ?? new List<float>();
        this.TargetAnchorsLeftMargin = this.TargetAnchorsLeftMargin ?? new List<float>();
        this.TargetAnchorsLeftOffset = this.TargetAnchorsLeftOffset ?? new List<float>();
        this.TargetAnchorsRightPercent = this.TargetAnchorsRightPercent ?? new List<float>();
        this.TargetAnchorsRightMargin = this.TargetAnchorsRightMargin ?? new List<float>();
        this.TargetAnchorsRightOffset = this.TargetAnchorsRightOffset ?? new List<float>();
        this.TargetAnchorsTopPercent = this.TargetAnchorsTopPercent ?? new List<float>();
        this.TargetAnchorsTopMargin = this.TargetAnchorsTopMargin ?? new List<float>();
        this.TargetAnchorsTopOffset = this.TargetAnchorsTopOffset ?? new List<float>();
        this.TargetAnchorsBottomPercent = this.TargetAnchorsBottomPercent ?? new List<float>();
        this.TargetAnchorsBottomMargin = this.TargetAnchorsBottomMargin ?? new List<float>();
        this.TargetAnchorsBottomOffset = this.TargetAnchorsBottomOffset ?? new List<float>();
        
        // These lookups and flags must be set before OnApplyHighDefinition, which decides from the
        // flags which lists to scale.
        this.alphaModifier = this.GetComponent<AgeModifierAlpha>();
        this.hasChangingAlpha = this.alphaModifier != null;
        
        this.positionModifier = this.GetComponent<AgeModifierPosition>();
        this.hasChangingX = this.positionModifier != null && this.positionModifier.AnimateX;
        this.hasChangingY = this.positionModifier != null && this.positionModifier.AnimateY;
        this.hasChangingWidth = this.positionModifier != null && this.positionModifier.AnimateWidth;
        this.hasChangingHeight = this.positionModifier != null && this.positionModifier.AnimateHeight;

        this.anchorModifier = this.GetComponent<AgeModifierAnchor>();
        this.hasChangingLeftPercent = this.anchorModifier != null && this.anchorModifier.AnimateLeft;
        this.hasChangingLeftMargin = this.anchorModifier != null && this.anchorModifier.AnimateLeftMargin;
        this.hasChangingLeftOffset = this.anchorModifier != null && this.anchorModifier.AnimateLeftOffset;
        this.hasChangingRightPercent = this.anchorModifier != null && this.anchorModifier.AnimateRight;
        this.hasChangingRightMargin = this.anchorModifier != null && this.anchorModifier.AnimateRightMargin;
        this.hasChangingRightOffset = this.anchorModifier != null && this.anchorModifier.AnimateRightOffset;
        this.hasChangingTopPercent = this.anchorModifier != null && this.anchorModifier.AnimateTop;
        this.hasChangingTopMargin = this.anchorModifier != null && this.anchorModifier.AnimateTopMargin;
        this.hasChangingTopOffset = this.anchorModifier != null && this.anchorModifier.AnimateTopOffset;
        this.hasChangingBottomPercent = this.anchorModifier != null && this.anchorModifier.AnimateBottom;
        this.hasChangingBottomMargin = this.anchorModifier != null && this.anchorModifier.AnimateBottomMargin;
        this.hasChangingBottomOffset = this.anchorModifier != null && this.anchorModifier.AnimateBottomOffset;

        // Pixel targets are scaled once, here, and rounded in place. Later changes to the upscale
        // factor are not applied to them.
        if (AgeUtils.CurrentUpscaleFactor() != 1.0f)
        {
            this.OnApplyHighDefinition(AgeUtils.CurrentUpscaleFactor());
        }
    }
    
    private void OnApplyHighDefinition(float scale)
    {
        // A transform marked FixedSize keeps every target at its authored value.
        if (this.GetComponent<AgeTransform>().FixedSize)
        {
            return;
        }
        
        // Only pixel lists of properties flagged in Awake are scaled; lists for unflagged
        // properties, and percent anchors, which do not depend on resolution, keep their authored
        // values. Every entry in a flagged list is scaled, one entry per layer.
        if (this.hasChangingX)
        {
            for (int i = 0; i < this.TargetPositionsX.Count; i++)
            {
                // Mathf.Round gives the even neighbour on halves. At scale 1.5, a target of 14
                // becomes 21 and 15 becomes 22, since 22.5 rounds to even.
                this.TargetPositionsX[i] = Mathf.Round(scale * this.TargetPositionsX[i]);
            }
        }
        if (this.hasChangingY)
        {
            for (int i = 0; i < this.TargetPositionsY.Count; i++)
            {
                this.TargetPositionsY[i] = Mathf.Round(scale * this.TargetPositionsY[i]);
            }
        }
        if (this.hasChangingWidth)
        {
            for (int i = 0; i < this.TargetPositionsWidth.Count; i++)
            {
                this.TargetPositionsWidth[i] = Mathf.Round(scale * this.TargetPositionsWidth[i]);
            }
        }
        if (this.hasChangingHeight)
        {
            for (int i = 0; i < this.TargetPositionsHeight.Count; i++)
            {
                this.TargetPositionsHeight[i] = Mathf.Round(scale * this.TargetPositionsHeight[i]);
            }
        }

        if (this.hasChangingLeftMargin)
        {
            for (int i = 0; i < this.TargetAnchorsLeftMargin.Count; i++)
            {
                this.TargetAnchorsLeftMargin[i] = Mathf.Round(scale * this.TargetAnchorsLeftMargin[i]);
            }
        }
        if (this.hasChangingLeftOffset)
        {
            for (int i = 0; i < this.TargetAnchorsLeftOffset.Count; i++)
            {
                this.TargetAnchorsLeftOffset[i] = Mathf.Round(scale * this.TargetAnchorsLeftOffset[i]);
            }
        }
        if (this.hasChangingRightMargin)
        {
            for (int i = 0; i < this.TargetAnchorsRightMargin.Count; i++)
            {
                this.TargetAnchorsRightMargin[i] = Mathf.Round(scale * this.TargetAnchorsRightMargin[i]);
            }
        }
        if (this.hasChangingRightOffset)
        {
            for (int i = 0; i < this.TargetAnchorsRightOffset.Count; i++)
            {
                this.TargetAnchorsRightOffset[i] = Mathf.Round(scale * this.TargetAnchorsRightOffset[i]);
            }
        }
        if (this.hasChangingTopMargin)
        {
            for (int i = 0; i < this.TargetAnchorsTopMargin.Count; i++)
            {
                this.TargetAnchorsTopMargin[i] = Mathf.Round(scale * this.TargetAnchorsTopMargin[i]);
            }
        }
        if (this.hasChangingTopOffset)
        {
            for (int i = 0; i < this.TargetAnchorsTopOffset.Count; i++)
            {
                this.TargetAnchorsTopOffset[i] = Mathf.Round(scale * this.TargetAnchorsTopOffset[i]);
            }
        }
        if (this.hasChangingBottomMargin)
        {
            for (int i = 0; i < this.TargetAnchorsBottomMargin.Count; i++)
            {
                this.TargetAnchorsBottomMargin[i] = Mathf.Round(scale * this.TargetAnchorsBottomMargin[i]);
            }
        }
        if (this.hasChangingBottomOffset)
        {
            for (int i = 0; i < this.TargetAnchorsBottomOffset.Count; i++)
            {
                this.TargetAnchorsBottomOffset[i] = Mathf.Round(scale * this.TargetAnchorsBottomOffset[i]);
            }
        }
    }

    /// <summary>
    /// Stops the pending hide, if any.
    /// </summary>
    private void StopDeferredHide()
    {
        // The flag, not the handle, guards the stop, so the call does nothing when no hide is
        // pending or after one has finished. Both fields are cleared so the next hide can be
        // scheduled.
        if (this.deferredHideInProgress)
        {
            this.StopCoroutine(this.deferredHideCoroutine);
            this.deferredHideCoroutine = null;
            this.deferredHideInProgress = false;
        }
    }

    /// <summary>
    /// Unity runs a started coroutine up to its first yield before StartCoroutine returns, so the
    /// flag is true by the time the caller stores the handle. WaitForSeconds counts scaled game
    /// time. Afterwards the element is hidden and both fields are cleared, so StopDeferredHide sees
    /// nothing pending.
    /// </summary>
    private IEnumerator DeferredHide(float duration)
    {
        this.deferredHideInProgress = true;
        yield return new WaitForSeconds(duration);
        this.AgeTransform.Visible = false;
        this.deferredHideInProgress = false;
        this.deferredHideCoroutine = null;
    }
}
