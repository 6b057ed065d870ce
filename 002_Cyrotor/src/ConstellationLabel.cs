/*
 * Shows one constellation's name label on the galaxy map, with an optional ownership bonus group,
 * and keeps it in step with game events. Binding stores the constellation and, optionally, its
 * ownership status, and subscribes to their exploration, owner and disposal events. Each of those
 * events only sets Dirty, so the recoloring, tooltip and width work happens later in Refresh. The
 * owning window decides visibility through CulledIn and ShowOrHideIfVisibleByEmpire and places the
 * label on screen through RefreshPositionAndSize. Awake must run before any bind or layer change,
 * because those calls loop over metaModifiers.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

using UnityEngine;


public class ConstellationLabel : GuiPanel
{
    /// <summary>
    /// MaxWidth is multiplied by the current upscale factor inside ComputeWidth before it is
    /// compared with the text width.
    /// </summary>
    public float MinWidth = 100, MaxWidth = 128;
    public AgePrimitiveLabel ConstellationNameLabel;
    public AgeTooltip ConstellationTooltip;
    public AgeTransform OwnershipBonusGroup;
    public GuiEffectMapper OwnershipBonus;

    /// <summary>
    /// Every LabelMetaModifier under this label is collected in Awake. A bind resets them to their
    /// first layer, and a layer change animates them.
    /// </summary>
    private LabelMetaModifier[] metaModifiers;

    private IConstellationOwnershipStatus privateConstellationOwnershipStatus;
    private Constellation privateConstellation;
    /// <summary>
    /// wasVisible keeps last frame's visibility so that SpecificUpdate marks the label dirty only
    /// on the frame it turns visible.
    /// </summary>
    private bool isMouseOver, wasVisible;
    
    /// <summary>
    /// Raised only when the hover state actually flips and a status is bound. It carries that
    /// status and the new hover value.
    /// </summary>
    public event Action<IConstellationOwnershipStatus, bool> OnConstellationHovered;


    #region Public properties

    public Constellation Constellation
    {
        get
        {
            return this.privateConstellation;
        }

        // Moves the exploration subscription from the old constellation to the new one, so a
        // reused label stops reacting to its previous constellation. Assigning null only
        // unsubscribes.
        private set
        {
            if (this.privateConstellation != null && this.privateConstellation.Exploration != null)
            {
                this.privateConstellation.Exploration.OnStateChanged -= this.Constellation_Exploration;
            }

            this.privateConstellation = value;

            if (this.privateConstellation != null && this.privateConstellation.Exploration != null)
            {
                this.privateConstellation.Exploration.OnStateChanged += this.Constellation_Exploration;
            }
        }
    }

    /// <summary>
    /// The window's culling pass sets this flag. While it is false, the window hides the label
    /// whatever the exploration state.
    /// </summary>
    public bool CulledIn { get; set; }

    public ConstellationLabelsWindow Parent { get; set; }

    /// <summary>
    /// When set, RefreshPositionAndSize anchors the label here instead of at the constellation's
    /// own galaxy position. The window fills it in while spreading out crowded labels.
    /// </summary>
    public GalaxyPosition? PositionOverride { get; set; }

    public IConstellationOwnershipStatus ConstellationOwnershipStatus
    {
        get
        {
            return this.privateConstellationOwnershipStatus;
        }

        // Same swap pattern as Constellation. Disposal of the bound status unbinds the whole
        // label, and an owner change only dirties it.
        set
        {
            if (this.privateConstellationOwnershipStatus != null)
            {
                this.privateConstellationOwnershipStatus.OnDisposed -= this.ConstellationOwnershipStatus_OnDisposed;
                this.privateConstellationOwnershipStatus.OnOwnerChanged -= this.ConstellationOwnershipStatus_OnOwnerChanged;
            }

            this.privateConstellationOwnershipStatus = value;

            if (this.privateConstellationOwnershipStatus != null)
            {
                this.privateConstellationOwnershipStatus.OnDisposed += this.ConstellationOwnershipStatus_OnDisposed;
                this.privateConstellationOwnershipStatus.OnOwnerChanged += this.ConstellationOwnershipStatus_OnOwnerChanged;
            }
        }
    }

    public GuiConstellation GuiConstellation { get; private set; }

    private EntityExploration.State ExplorationState { get; set; }

    private bool IsMouseOver
    {
        get
        {
            return isMouseOver;
        }
        set
        {
            // The equality guard means that repeated hide or leave calls raise no duplicate hover
            // events.
            if (isMouseOver != value)
            {
                isMouseOver = value;
                if (this.ConstellationOwnershipStatus != null && OnConstellationHovered != null)
                {
                    OnConstellationHovered(this.ConstellationOwnershipStatus, this.isMouseOver);
                }
            }
        }
    }

    #endregion


    /// <summary>
    /// The constellation must be non-null, since its Name is read at once. The GuiConstellation
    /// built here has no status attached until the overload below replaces it.
    /// </summary>
    public void BindConstellation(Constellation constellation)
    {
        this.Constellation = constellation;
        this.GuiConstellation = new GuiConstellation(this.Constellation, null);
        this.ConstellationNameLabel.Text = Gui.Localize(this.Constellation.Name);
        this.ComputeWidth();
        for (int index = 0; index < this.metaModifiers.Length; index++)
        {
            this.metaModifiers[index].ResetToFirstLayer();
        }
    }

    /// <summary>
    /// Binds the base constellation first, then attaches the status and rebuilds GuiConstellation
    /// so that it can see ownership data.
    /// </summary>
    public void BindConstellation(IConstellationOwnershipStatus constellationStatus)
    {
        this.BindConstellation(constellationStatus.Constellation);

        // Store the reference to the status
        this.ConstellationOwnershipStatus = constellationStatus;

        // Recompute the GuiConstellation cause now the status has been binded
        this.GuiConstellation = new GuiConstellation(this.ConstellationOwnershipStatus.Constellation, this.ConstellationOwnershipStatus);

        var effectsDescriptions = this.ConstellationOwnershipStatus.ColonyBonusSimulationDescriptors;

        int bonusCount = effectsDescriptions.Length;

        // Effects load only when at least one colony bonus descriptor exists. With zero
        // descriptors, OwnershipBonus is left as it is.
        if (bonusCount > 0)
        {
            this.OwnershipBonus.LoadEffects(this.ConstellationOwnershipStatus.GetEffectsDescription(), true, false, true);
        }

        this.OwnershipBonusGroup.ArrangeChildren(false);
    }

    public void UnbindConstellation()
    {
        // Hover is cleared while the status is still bound, because the IsMouseOver setter raises
        // its event only when a status is present. This lets listeners receive hovered=false
        // before the status is dropped.
        this.DalnoLixArea_OnMouseLeave();

        this.OwnershipBonus.UnloadEffects();
        if (this.ConstellationOwnershipStatus != null)
        {
            // Assigning null through the property also removes the disposal and owner-change
            // handlers.
            this.ConstellationOwnershipStatus = null;
        }
        this.Constellation = null;
        this.Hide();
    }
    
    public void ShowOrHideIfVisibleByEmpire(MajorEmpire lookingEmpire)
    {
        // Any exploration state above None for the given empire counts as known. This method needs
        // a bound constellation and indexes exploration by the passed empire.
        Gui.AssertNotNull(this.Constellation);

        this.ExplorationState = this.Constellation.Exploration[lookingEmpire];

        if (this.ExplorationState > EntityExploration.State.None)
        {
            // The parent's current layer is reapplied only when the label turns from hidden to
            // shown. The window forwards layer changes to shown labels only, so a hidden label
            // would otherwise keep an old layer.
            if (this.Visible == false)
            {
                this.Show();

                this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
            }
        }
        else if (this.Visible)
        {
            this.Hide();
        }
    }

    public void RefreshPositionAndSize(Camera camera)
    {
        // Unity screen points count y from the bottom, while this rect counts from the top, hence
        // Screen.height - pos.y. Half the size is subtracted to centre the label. For example,
        // with Screen.height 1080, pos (500, 300) and a 100x20 label, the corner lands at (450,
        // 770).
        var pos = camera.WorldToScreenPoint((Vector3)(this.PositionOverride ?? this.Constellation.GalaxyPosition));

        this.AgeTransform.Position = new Rect(pos.x - this.AgeTransform.Width * 0.5f, Screen.height - pos.y - this.AgeTransform.Height * 0.5f, this.AgeTransform.Position.width, this.AgeTransform.Position.height);
    }

    public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
    {
        for (int index = 0; index < this.metaModifiers.Length; index++)
        {
            this.metaModifiers[index].AnimateToLayer(targetLayerDescriptor);
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Setting Dirty makes the content refresh on the next update after the label is shown.
        this.Dirty = true;
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        // A label counts as visible only once it is shown and its alpha rises above epsilon, which
        // is about when a fade-in starts.
        bool visible = (this.AgeTransform.Alpha > float.Epsilon && this.Shown);
        if (!this.wasVisible && visible)
        {
            // dirty the label if we have just been shown
            this.Dirty = true;
        }
        this.wasVisible = visible;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        // Hiding clears hover, so any listener highlighting this constellation receives
        // hovered=false.
        this.IsMouseOver = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

        // An unbound label is not refreshed, which happens for example right after
        // UnbindConstellation.
        if (this.Constellation == null)
        {
            return;
        }

        // This reads the state for Gui.PlayerEmpire, not for the looking empire passed to
        // ShowOrHideIfVisibleByEmpire.
        this.ExplorationState = this.Constellation.Exploration.GetState(Gui.PlayerEmpire);

        bool discovered = (this.Constellation.DiscoverEmpire != null);

        if (this.ConstellationOwnershipStatus != null)
        {
            bool hasOwner = this.ConstellationOwnershipStatus.HasOwner();

            bool hasBonus = this.ConstellationOwnershipStatus.ColonyBonusSimulationDescriptors.Length > 0;

            // The bonus group shows only when the status has at least one colony bonus descriptor.
            this.OwnershipBonusGroup.Visible = hasBonus;

            //system colony count ex: 6/8
            Empire empire = Gui.PlayerEmpire;
            string starsystemHomeIndicator = Gui.ColorizeText(this.ConstellationOwnershipStatus.GetColoniesCount(empire).ToString(), Gui.VariableColorString);

            // An owned constellation takes the owner color returned through GetLocalizedOwner, and
            // its effect lines use the variable label color. An unowned one uses the variable
            // label color for its name and the non-interactive color for its effect lines.
            if (hasOwner)
            {
                // when owned we tint the name as the empire color
                Color ownerColor = Color.white;
                string ownerName = this.ConstellationOwnershipStatus.GetLocalizedOwner(out ownerColor);

                //gui text
                this.ConstellationNameLabel.TintColor = ownerColor;
                this.GuiConstellation.ChangeEffectsLinesColor(this.OwnershipBonus.AgeTransform, this.GuiConstellation.ColorLabelVariable);
            }
            else
            {
                //gui text
                this.ConstellationNameLabel.TintColor = Gui.GetColor(this.GuiConstellation.ColorLabelVariable, false);
                this.GuiConstellation.ChangeEffectsLinesColor(this.OwnershipBonus.AgeTransform, this.GuiConstellation.ColorNonInteractiveText);
            }
        }
        else
        {
            // Without a status there are no bonuses to show, so the group stays hidden.
            this.OwnershipBonusGroup.Visible = false;
        }

        this.ConstellationTooltip.Content = this.Constellation.LocalizedName;
        this.ConstellationTooltip.Target = this.GuiConstellation;
        this.ConstellationTooltip.Class = this.GuiConstellation.TooltipClass;
        this.ConstellationTooltip.AnchorMode = AgeTooltipAnchorMode.BottomMiddle | AgeTooltipAnchorMode.TopMiddle;

        // The width is recomputed on every refresh, so a changed text or upscale factor takes
        // effect.
        this.ComputeWidth();
    }

    protected override void Awake()
    {
        base.Awake();

        this.metaModifiers = this.GetComponentsInChildren<LabelMetaModifier>();
    }

    private void ComputeWidth()
    {
        float width = 0;
        float thresholdWidth = this.MinWidth;
        // For example, margins of 5 and 5 with a 90 pixel text give a width of 100. maxWidth then
        // becomes max(128 × factor, 100), and min(100, maxWidth) sets the label width to 100.
        float maxWidth = this.MaxWidth * AgeUtils.CurrentUpscaleFactor();

        width = this.ConstellationNameLabel.AgeTransform.PixelMarginLeft + this.ConstellationNameLabel.ComputeTextWidth(this.ConstellationNameLabel.Text, false) + this.ConstellationNameLabel.AgeTransform.PixelMarginRight;

        thresholdWidth = Mathf.Max(thresholdWidth, width);
        maxWidth = Mathf.Max(maxWidth, width);

        this.AgeTransform.Width = Mathf.Min(width, maxWidth);
    }

    private void Constellation_Exploration(object sender, EntityExplorationStateChangedEventArgs e)
    {
        // Exploration changes only mark the label dirty. The next Refresh rereads the state.
        this.Dirty = true;
    }

    private void ConstellationOwnershipStatus_OnOwnerChanged()
    {
        this.Dirty = true;
    }

    private void ConstellationOwnershipStatus_OnDisposed()
    {
        // The label is hidden instantly first, and then unbind drops every subscription and the
        // effects.
        this.Hide(true);
        this.UnbindConstellation();
    }

    /// <summary>
    /// sender is optional so that UnbindConstellation can call the leave handler without arguments.
    /// </summary>
    private void DalnoLixArea_OnMouseEnter(GameObject sender = null)
    {
        this.IsMouseOver = true;
    }

    private void DalnoLixArea_OnMouseLeave(GameObject sender = null)
    {
        this.IsMouseOver = false;
    }
}
