using UnityEngine;

/// <summary>
/// An extension of the AgeObject class for a scrollable viewport.
/// </summary>
[ExecuteInEditMode]
public class AgeControlScrollView : AgeControl
{
    /// <summary>
    /// Amount (in pixels) to scroll the virtual area when using the mouse wheel.
    /// </summary>
    public const float ScrollWheelIncrement = 300.0f;

    /// <summary>
    /// Object receiving the sent message.
    /// </summary>
    public GameObject OnScrollObject;

    /// <summary>
    /// Method to call on the onScrollObject component when this scrollview is updated
    /// (drag or mouse wheel).
    /// </summary>
    public string OnScrollMethod = string.Empty;

    /// <summary>
    /// Additional data that can be passed when the scollview is updated (need a callback on this scrollview),
    /// and can be used through the scrollview object.
    /// </summary>
    public string OnScrollData = string.Empty;

    /// <summary>
    /// Additional data that can be passed when the scollview is scrolled (need a callback on this scrollview),
    /// and can be used through the scrollview object
    /// </summary>
    public System.Object OnScrollDataObject;

    /// <summary>
    /// Allows the viewport to be adjusted to fit around the scroll bars to prevent overlapping.
    /// </summary>
    [SerializeField]
    private bool adjustViewport = true;

    /// <summary>
    /// Determines whether objects align with the bottom or top of the viewport.
    /// </summary>
    [SerializeField]
    private bool bottomToTop = false;

    /// <summary>
    /// Determines whether objects align with the right or left of the viewport.
    /// </summary>
    [SerializeField]
    private bool rightToLeft = false;

    /// <summary>
    /// Multiplier for horizontal scrolling.
    /// </summary>
    public float ScrollFactorHorizontal = 1.0f;

    /// <summary>
    /// Multiplier for vertical scrolling.
    /// </summary>
    public float ScrollFactorVertical = 1.0f;

    /// <summary>
    /// Automatically resize the width of this scrollview to the width of its contents.
    /// </summary>
    [SerializeField]
    private bool autoReduceWidth = false;

    /// <summary>
    /// Automatically resize the height of this scrollview to the height of its contents.
    /// </summary>
    [SerializeField]
    private bool autoReduceHeight = false;

    /// <summary>
    /// Controls the display of the horizontal ScrollBar component.
    /// </summary>
    [SerializeField]
    private AgeScrollbarDisplay displayHorizontal = AgeScrollbarDisplay.AS_NEEDED;

    /// <summary>
    /// Controls the display of the vertical ScrollBar component.
    /// </summary>
    [SerializeField]
    private AgeScrollbarDisplay displayVertical = AgeScrollbarDisplay.AS_NEEDED;

    /// <summary>
    /// Gets or sets a value indicating whether [adjust viewport].
    /// </summary>
    public bool AdjustViewport
    {
        // The setters of AdjustViewport, BottomToTop, RightToLeft, AutoReduceWidth,
        // AutoReduceHeight, DisplayHorizontal and DisplayVertical call Configure only when the
        // value actually changes, so assigning the same value again does not re-lay out the view.
        get { return adjustViewport; }
        set
        {
            if (adjustViewport != value)
            {
                adjustViewport = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [bottom to top].
    /// </summary>
    public bool BottomToTop
    {
        get { return bottomToTop; }
        set
        {
            if (bottomToTop != value)
            {
                bottomToTop = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [right to left].
    /// </summary>
    public bool RightToLeft
    {
        get { return rightToLeft; }
        set
        {
            if (rightToLeft != value)
            {
                rightToLeft = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [automatically reduce width].
    /// </summary>
    public bool AutoReduceWidth
    {
        get { return autoReduceWidth; }
        set
        {
            if (autoReduceWidth != value)
            {
                autoReduceWidth = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [automatically reduce height].
    /// </summary>
    public bool AutoReduceHeight
    {
        get { return autoReduceHeight; }
        set
        {
            if (autoReduceHeight != value)
            {
                autoReduceHeight = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// Gets or sets the display horizontal.
    /// </summary>
    public AgeScrollbarDisplay DisplayHorizontal
    {
        get { return displayHorizontal; }
        set
        {
            if (displayHorizontal != value)
            {
                displayHorizontal = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// Gets or sets the display vertical.
    /// </summary>
    public AgeScrollbarDisplay DisplayVertical
    {
        get { return displayVertical; }
        set
        {
            if (displayVertical != value)
            {
                displayVertical = value;
                Configure();
            }
        }
    }

    /// <summary>
    /// The viewport component of the scroll view.
    /// </summary>
    [SerializeField]
    private AgeTransform viewport;

    /// <summary>
    /// Gets or sets the viewport.
    /// </summary>
    public AgeTransform Viewport
    {
        get { return viewport; }
        set { viewport = value; }
    }

    /// <summary>
    /// The virtual area component of the scroll view.
    /// </summary>
    [SerializeField]
    private AgeTransform virtualArea;

    /// <summary>
    /// Gets or sets the virtual area.
    /// </summary>
    public AgeTransform VirtualArea
    {
        get { return virtualArea; }
        set { virtualArea = value; }
    }

    /// <summary>
    /// The vertical scroll bar component of the scroll view.
    /// </summary>
    [SerializeField]
    private AgeControlScrollBar verticalScrollBar;

    /// <summary>
    /// Gets or sets the vertical scroll bar.
    /// </summary>
    public AgeControlScrollBar VerticalScrollBar
    {
        get { return verticalScrollBar; }
        set { verticalScrollBar = value; }
    }

    /// <summary>
    /// The horizontal scroll bar component of the scroll view.
    /// </summary>
    [SerializeField]
    private AgeControlScrollBar horizontalScrollBar;

    /// <summary>
    /// Gets or sets the horizontal scroll bar.
    /// </summary>
    public AgeControlScrollBar HorizontalScrollBar
    {
        get { return horizontalScrollBar; }
        set { horizontalScrollBar = value; }
    }

    /// <summary>
    /// Reset the scroll view to the top.
    /// </summary>
    public void ResetUp()
    {
        if (VirtualArea != null)
        {
            this.Configure();

            // When BottomToTop is set and the content is shorter than the viewport, the content is
            // pinned to the bottom edge instead of Y = 0.
            if (this.BottomToTop && this.VirtualArea.Height < this.Viewport.Height)
            {
                this.VirtualArea.Y = this.Viewport.Height - this.VirtualArea.Height;
            }
            else
            {
                this.VirtualArea.Y = 0;
            }

            this.ConstraintAndPlace();
        }
    }

    /// <summary>
    /// Reset the scroll view to the left.
    /// </summary>
    public void ResetLeft()
    {
        if (VirtualArea != null)
        {
            this.Configure();

            if (this.RightToLeft && this.VirtualArea.Width < this.Viewport.Width)
            {
                this.VirtualArea.X = this.Viewport.Width - this.VirtualArea.Width;
            }
            else
            {
                this.VirtualArea.X = 0;
            }

            this.ConstraintAndPlace();
        }
    }

    /// <summary>
    /// Reset the scroll view to the bottom.
    /// </summary>
    public void ResetDown()
    {
        if (VirtualArea != null)
        {
            this.Configure();

            // Scrolling to the bottom puts the content's bottom edge on the viewport's bottom
            // edge. For example, a 200 high viewport with 500 high content gives Y = -300. Shorter
            // content only moves there when BottomToTop is set.
            if (this.VirtualArea.Height > this.Viewport.Height || this.BottomToTop)
            {
                this.VirtualArea.Y = this.Viewport.Height - this.VirtualArea.Height;
            }
            else
            {
                this.VirtualArea.Y = 0;
            }

            this.ConstraintAndPlace();
        }
    }

    /// <summary>
    /// Reset the scroll view to the right.
    /// </summary>
    public void ResetRight()
    {
        if (VirtualArea != null)
        {
            this.Configure();

            // This mirrors ResetDown on the X axis. Scrolling right gives a negative X when the
            // content is wider than the viewport.
            if (this.VirtualArea.Width > this.Viewport.Width || this.RightToLeft)
            {
                this.VirtualArea.X = this.Viewport.Width - this.VirtualArea.Width;
            }
            else
            {
                this.VirtualArea.X = 0;
            }

            this.ConstraintAndPlace();
        }
    }

    /// <summary>
    /// Mouse wheel function for the AgeInteraction class.
    /// </summary>
    /// <param name="increment">Scroll amount.</param>
    public override void MouseWheel(float increment)
    {
        if (VerticalScrollBar != null)
        {
            // The vertical bar takes priority, so a view with both bars only scrolls vertically on
            // the wheel. One wheel step of 1 with factor 1 moves the content 300 pixels before
            // ConstraintAndPlace clamps it.
            this.VirtualArea.Y += increment * ScrollWheelIncrement * this.ScrollFactorVertical;
            this.ConstraintAndPlace();
        }
        else if (HorizontalScrollBar != null)
        {
            this.VirtualArea.X += increment * ScrollWheelIncrement * this.ScrollFactorHorizontal;
            this.ConstraintAndPlace();
        }

        // Listeners are notified even when there is no scroll bar and nothing moved.
        if (this.OnScrollObject && !string.IsNullOrEmpty(this.OnScrollMethod))
        {
            this.OnScrollObject.SendMessage(this.OnScrollMethod, this.gameObject);
        }
    }

    /// <summary>
    /// Function to call if object is recomputed.
    /// </summary>
    public override void OnPositionRecomputed()
    {
        base.OnPositionRecomputed();

        // Mark all our children as dirty.
        if (this.Viewport != null)
        {
            // The viewport and the bars are flagged dirty so they are recomputed against this
            // view's new size before Configure reads their sizes.
            this.Viewport.DirtyPosition = true;
        }

        if (this.VerticalScrollBar != null)
        {
            this.VerticalScrollBar.AgeTransform.DirtyPosition = true;
        }

        if (this.HorizontalScrollBar != null)
        {
            this.HorizontalScrollBar.AgeTransform.DirtyPosition = true;
        }

        this.Configure();
    }

    /// <summary>
    /// Called when a child of the scroll view's position is recomputed
    /// </summary>
    /// <remarks>
    /// Allows us to catch children getting recomputed and reconfigure to account for their size
    /// </remarks>
    public void OnChildPositionRecomputed()
    {
        Configure();
    }

    /// <summary>
    /// Executed when all interactions are reset.
    /// </summary>
    public override void OnResetInteraction()
    {
        if (this.VirtualArea != null)
        {
            // This aligns the content to its start edge without clamping, then Configure places it
            // and clamps it.
            if (!(this.RightToLeft))
            {
                this.VirtualArea.X = 0;
            }
            else
            {
                this.VirtualArea.X = this.Viewport.Width - this.VirtualArea.Width;
            }

            if (!(this.BottomToTop))
            {
                this.VirtualArea.Y = 0;
            }
            else
            {
                this.VirtualArea.Y = this.Viewport.Height - this.VirtualArea.Height;
            }
        }

        this.Configure();
    }

    /// <summary>
    /// Called when [awake].
    /// </summary>
    protected override void Awake()
    {
        // Missing or misparented parts are only logged here. Later code may still dereference
        // VirtualArea or Viewport when they are null.
        base.Awake();

        if (this.Viewport == null)
        {
            Age.LogWarning("Undefined viewport in scrollview " + this.name);
        }
        else if (this.Viewport.transform.parent != this.transform)
        {
            Age.LogWarning("The viewport <" + this.Viewport.name + "> assigned to scrollview " + this.name + " is not its child");
        }

        if (this.VirtualArea == null)
        {
            Age.LogWarning("Undefined virtualArea in scrollview " + this.name);
        }
        else if (this.viewport != null && this.VirtualArea.transform.parent != this.Viewport.transform)
        {
            Age.LogWarning("The virtualArea <" + this.VirtualArea.name + "> assigned to scrollview " + this.name + " is not the child of its viewport " + this.Viewport.name);
        }

        if (this.HorizontalScrollBar != null && this.HorizontalScrollBar.transform.parent != this.transform)
        {
            Age.LogWarning("The HorizontalScrollBar <" + this.HorizontalScrollBar.name + "> assigned to scrollview " + this.name + " is not its child");
        }

        if (this.VerticalScrollBar != null && this.VerticalScrollBar.transform.parent != this.transform)
        {
            Age.LogWarning("The VerticalScrollBar <" + this.VerticalScrollBar.name + "> assigned to scrollview " + this.name + " is not its child");
        }

        // The size at Awake becomes the upper bound for AutoReduceWidth and AutoReduceHeight. The
        // auto-reduce code only ever shrinks the view below this bound.
        this.maximumWidth = this.AgeTransform.Width;
        this.maximumHeight = this.AgeTransform.Height;

        // Changes to this view's size do not dirty its children automatically.
        // OnPositionRecomputed flags the needed children itself.
        this.AgeTransform.PropagateDirty = false;
    }

    /// <summary>
    /// Maximum width of this scrollview.
    /// </summary>
    private float maximumWidth;

    /// <summary>
    /// Maximum height of this scrollview.
    /// </summary>
    private float maximumHeight;

    /// <summary>
    /// Setup the scrollview with the needed settings.
    /// </summary>
    private void Configure()
    {
        // Auto reduce only runs in play mode, so the size authored in the editor is never
        // overwritten.
        if (Application.isPlaying)
        {
            if (this.AutoReduceWidth)
            {
                this.AgeTransform.Width = Mathf.Min(this.VirtualArea.Width, this.maximumWidth);
            }

            if (this.AutoReduceHeight)
            {
                this.AgeTransform.Height = Mathf.Min(this.VirtualArea.Height, this.maximumHeight);
            }
        }

        bool hasHorizontalScrollBar = false;
        if (this.HorizontalScrollBar != null)
        {
            if (this.displayHorizontal == AgeScrollbarDisplay.ON)
            {
                hasHorizontalScrollBar = true;
            }
            else if (this.displayHorizontal == AgeScrollbarDisplay.AS_NEEDED &&
                this.VirtualArea != null && this.Viewport != null && this.VirtualArea.Width > this.AgeTransform.Width)
            {
                hasHorizontalScrollBar = true;
            }

            // A hidden bar is made invisible through alpha 0 but still exists and is still
            // configured and positioned below.
            this.HorizontalScrollBar.AgeTransform.Alpha = (hasHorizontalScrollBar ? 1.0f : 0.0f);
        }

        // The horizontal bar takes height away from the space the vertical bar can use.
        float viewportHeight = this.AgeTransform.Height;
        if (hasHorizontalScrollBar && this.HorizontalScrollBar != null)
        {
            viewportHeight -= this.HorizontalScrollBar.AgeTransform.Height;
        }

        bool hasVerticalScrollBar = false;
        if (this.VerticalScrollBar != null)
        {
            if (this.displayVertical == AgeScrollbarDisplay.ON)
            {
                hasVerticalScrollBar = true;
            }
            else if (this.displayVertical == AgeScrollbarDisplay.AS_NEEDED
                  && this.VirtualArea != null && this.Viewport != null
                  && this.VirtualArea.Height > this.AgeTransform.Height)
            {
                hasVerticalScrollBar = true;
            }

            this.VerticalScrollBar.AgeTransform.Alpha = (hasVerticalScrollBar ? 1.0f : 0.0f);
        }

        // The vertical bar takes width away from the space the horizontal bar can use.
        float viewportWidth = this.AgeTransform.Width;
        if (hasVerticalScrollBar && this.VerticalScrollBar != null)
        {
            viewportWidth -= this.VerticalScrollBar.AgeTransform.Width;
        }

        if (this.Viewport != null && this.AdjustViewport)
        {
            // The margins keep the viewport from overlapping visible bars. They are reset to 0
            // when a bar is hidden.
            if (hasHorizontalScrollBar && this.HorizontalScrollBar != null)
            {
                this.Viewport.PixelMarginBottom = this.HorizontalScrollBar.AgeTransform.Height;
            }
            else
            {
                this.Viewport.PixelMarginBottom = 0.0f;
            }

            if (hasVerticalScrollBar && this.VerticalScrollBar != null)
            {
                this.Viewport.PixelMarginRight = this.VerticalScrollBar.AgeTransform.Width;
            }
            else
            {
                this.Viewport.PixelMarginRight = 0.0f;
            }
        }

        // The thumb length is the visible fraction of the track. For example, a 200 wide viewport
        // over 800 wide content on a 200 track gives Round(200 * 0.25) = 50.
        float barWidth = viewportWidth;
        if (hasHorizontalScrollBar && this.HorizontalScrollBar != null && this.VirtualArea.Width > this.Viewport.Width)
        {
            barWidth = Mathf.Round(barWidth * (this.Viewport.Width / this.VirtualArea.Width));
        }

        float barHeight = viewportHeight;
        if (hasVerticalScrollBar && this.VerticalScrollBar != null && this.VirtualArea.Height > this.Viewport.Height)
        {
            barHeight = Mathf.Round(barHeight * (this.Viewport.Height / this.VirtualArea.Height));
        }

        if (this.HorizontalScrollBar != null)
        {
            this.HorizontalScrollBar.ConfigureWidth(viewportWidth, barWidth);
        }

        if (this.VerticalScrollBar != null)
        {
            this.VerticalScrollBar.ConfigureHeight(viewportHeight, barHeight);
        }

        // Every reconfiguration ends by clamping the content and syncing the bar thumbs.
        this.ConstraintAndPlace();
    }

    /// <summary>
    /// Move the scroll bars to their position within the scrollview.
    /// </summary>
    private void ConstraintAndPlace()
    {
        if (this.VirtualArea != null && this.Viewport != null)
        {
            if (this.VirtualArea.Width > this.Viewport.Width)
            {
                // X is kept in [viewport width - content width, 0], for example [-600, 0] for 800
                // content in a 200 viewport. It is then rounded to whole pixels.
                this.VirtualArea.X = Mathf.Round(Mathf.Clamp(this.VirtualArea.X, this.Viewport.Width - this.VirtualArea.Width, 0));
            }
            else if (this.RightToLeft)
            {
                this.VirtualArea.X = this.Viewport.Width - this.VirtualArea.Width;
            }
            else
            {
                this.VirtualArea.X = 0;
            }

            if (this.HorizontalScrollBar != null)
            {
                // The bar receives the scrolled distance as a positive number together with the
                // total content size.
                this.HorizontalScrollBar.SetXPosition(Mathf.Max(-this.VirtualArea.X, 0), this.VirtualArea.Width);
            }

            if (this.VirtualArea.Height > this.Viewport.Height)
            {
                // Y uses the same range as X, [viewport height - content height, 0], but it is not
                // rounded here.
                this.VirtualArea.Y = Mathf.Clamp(this.VirtualArea.Y, this.Viewport.Height - this.VirtualArea.Height, 0);
            }
            else if (this.BottomToTop)
            {
                this.VirtualArea.Y = this.Viewport.Height - this.VirtualArea.Height;
            }
            else
            {
                this.VirtualArea.Y = 0;
            }

            if (this.VerticalScrollBar != null)
            {
                this.VerticalScrollBar.SetYPosition(Mathf.Max(-this.VirtualArea.Y, 0), this.VirtualArea.Height);
            }
        }
    }

    /// <summary>
    /// Called when [scroll offset].
    /// </summary>
    /// <param name="offset">The offset.</param>
    private void OnScrollOffset(Vector2 offset)
    {
        // This handles a drag of a bar thumb. Thumb movement is converted to content movement
        // below.
        if (this.virtualArea != null && this.viewport != null)
        {
            if (this.VirtualArea != null && this.Viewport != null)
            {
                if (offset.x != 0 && this.VirtualArea.Width > this.Viewport.Width)
                {
                    // The thumb moves over a track scaled down by viewport/content, so the offset
                    // is scaled back up. For example, 10 pixels of thumb with 800 content in a 200
                    // viewport scrolls the content by 40 pixels.
                    offset.x *= (this.VirtualArea.Width / this.Viewport.Width);
                }

                if (offset.y != 0 && this.VirtualArea.Height > this.Viewport.Height)
                {
                    offset.y *= (this.VirtualArea.Height / this.Viewport.Height);
                }
            }

            // The offset is subtracted because moving the thumb right or down reveals content
            // further right or down, which means moving the content the opposite way.
            this.virtualArea.X -= Mathf.Round(offset.x);
            this.virtualArea.Y -= Mathf.Round(offset.y);

            // A zero drag neither re-clamps the content nor notifies listeners.
            if (offset.x != 0 || offset.y != 0)
            {
                this.ConstraintAndPlace();

                if (this.OnScrollObject && !string.IsNullOrEmpty(this.OnScrollMethod))
                {
                    this.OnScrollObject.SendMessage(this.OnScrollMethod, this.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Called when [apply high definition].
    /// </summary>
    /// <param name="scale">The scale.</param>
    private void OnApplyHighDefinition(float scale)
    {
        // The stored bounds follow the display scale unless the transform has a fixed size.
        if (!this.AgeTransform.FixedSize)
        {
            this.maximumWidth = Mathf.Round(scale * this.maximumWidth);
            this.maximumHeight = Mathf.Round(scale * this.maximumHeight);
        }
    }
}
