/*
 * Shows the hero assigned to the single fleet selected on the fleets screen: a portrait, a
 * tooltip, assign/unassign buttons and a slide-out item for the hero's ship. Refresh picks the
 * selected fleet and sets every visual through UpdateButtonAndImage, which depends on ownership,
 * mothership attachment and hero availability. Clicks either post assign/unassign orders through
 * the active player controller or open the hero selection and inspection windows. The hero ship
 * item is created lazily, rebound on each update, and slid in or out by animating its container's
 * top offset. Its selection is reported through OnHeroShipToggled. While shown, the panel follows
 * end-turn state changes and keeps a tutorial key registered for the player's fleets that have a
 * hero.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;


public class FleetHeroPanel : GuiPanel
{
    public AgeTransform[] AssignUnassignButtons;

    public AgePrimitiveImage AssignIcon;

    public AgePrimitiveImage UnassignIcon;

    public AgeTooltip AssignUnassignButtonTooltip;

    public GuiTutorialDisablerTarget AssignButtonDisabler;

    public AgeTransform HeroImageContainer;

    public AgeTransform HeroShipContainer;

    public Transform HeroShipItemPrefab;

    public AgePrimitiveImage HeroPortraitIcon;

    public Texture2D NoHeroImage;

    public Texture2D AttachedMothershipImage;

    public AgeTooltip HeroTooltip;

    private FleetsScreen fleetsScreen;

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// True while this panel holds the tutorial key. It prevents adding the key twice and lets
    /// OnEndHide remove it.
    /// </summary>
    private bool registeredToTutorial;

    private ShipItem heroShip;

    /// <summary>
    /// Tracks whether the hero ship container is slid out. SetHeroShipVisible does nothing when
    /// asked for the state it already has.
    /// </summary>
    private bool heroShipVisible;

    /// <summary>
    /// Full-height slide duration, read in Load from the container's first modifier item. It stays
    /// -1 until Load runs.
    /// </summary>
    private float heroShipTransitionDuration = -1f;

    /// <summary>
    /// OnToggleShipItem forwards selection only while this is true. SelectHeroShip clears it around
    /// its own toggle changes so they are not reported back.
    /// </summary>
    private bool forwardToggle = true;

    public event Action<ShipItem> OnHeroShipToggled;

    public event Action OnHeroShipRefreshed;

    public IGuiGarrisonsHandler GuiGarrisonsHandler { get; set; }

    public GuiHero GuiHero { get; private set; }

    private Fleet SelectedFleet { get; set; }

    /// <summary>
    /// Null unless the hero ship item exists and is bound to a ship.
    /// </summary>
    public GuiShip HeroGuiShip
    {
        get
        {
            if (this.HasHeroShip)
            {
                return this.heroShip.GuiShip;
            }

            return null;
        }
    }

    public bool HasHeroShip
    {
        get
        {
            return this.heroShip != null && this.heroShip.GuiShip != null;
        }
    }

    public bool IsHeroShipSelected
    {
        get
        {
            if (this.HasHeroShip)
            {
                return this.heroShip.SelectionToggle.State;
            }

            return false;
        }
    }

    /// <summary>
    /// Setting this unsubscribes the handler from the previous service before subscribing it to the
    /// new one. The handler is therefore attached only between OnBeginShow and OnEndHide.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }

        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }

            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
        }
    }

    /// <summary>
    /// Must run before the panel is shown, because Refresh reads fleetsScreen and the slide timing
    /// uses the stored duration.
    /// </summary>
    public void Load(GameObject parent)
    {
        this.fleetsScreen = parent.GetComponent<FleetsScreen>();
        this.heroShipTransitionDuration = this.HeroShipContainer.AgeFirstModifierSet.ModifierItems[0].Duration;
    }

    public override void Unload()
    {
        base.Unload();
        
        this.GuiHero = null;
        this.HeroTooltip.ReleaseData();
    }

    /// <summary>
    /// Selecting slides the ship out first, while deselecting only clears the toggle and leaves the
    /// ship shown. Both do nothing without a bound hero ship.
    /// </summary>
    public void SelectHeroShip(bool select)
    {
        this.forwardToggle = false;
        if (this.HasHeroShip)
        {
            if (select)
            {
                this.SetHeroShipVisible(true);
                this.heroShip.SelectionToggle.State = true;
            }
            else if (this.heroShip != null)
            {
                this.heroShip.SelectionToggle.State = false;
            }
        }

        this.forwardToggle = true;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.EndTurnService = Services.GetService<IEndTurnService>();
        // The disabler is wired once: its manual refresh callback is set, and it registers only
        // while it is not yet initialized.
        if (this.AssignButtonDisabler != null && !this.AssignButtonDisabler.Initialized)
        {
            this.AssignButtonDisabler.OnRefreshManual = new Action<IGuiTutorialDisablerTarget>(this.AssignButtonDisabler_OnRefresh);
            this.AssignButtonDisabler.Register();
        }

        this.RefreshNow();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.SetHeroShipVisible(false);
        if (this.registeredToTutorial)
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            if (tutorialManagementService != null)
            {
                tutorialManagementService.RemoveKey("FleetHeroPanel_AssignedHero");
                this.registeredToTutorial = false;
            }
        }

        this.EndTurnService = null;
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Zero or several selected garrisons hide the panel and skip the rest of the refresh.
        if (this.fleetsScreen.SelectedGarrisons.Count != 1)
        {
            base.Hide();
            return;
        }

        // A selected garrison that is not a Fleet leaves SelectedFleet null, which
        // UpdateButtonAndImage shows as the empty assign state.
        this.SelectedFleet = this.fleetsScreen.SelectedGarrisons[0] as Fleet;
        
        // With a disabler present, the update is left to its Refresh; its manual callback, set in
        // OnBeginShow, runs UpdateButtonAndImage. Without a disabler, the update runs directly.
        if (this.AssignButtonDisabler != null)
        {
            this.AssignButtonDisabler.Refresh();
        }
        else
        {
            this.UpdateButtonAndImage();
        }

        // The key is held only while the player's own fleet has a hero, and the flag makes each
        // add or remove happen once. If the tutorial service is missing, the flag is left
        // unchanged, so the step is tried again on the next refresh.
        if (this.SelectedFleet != null && this.SelectedFleet.Empire == Gui.PlayerEmpire && this.SelectedFleet.AssignedHero != null)
        {
            if (!this.registeredToTutorial)
            {
                ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
                if (tutorialManagementService != null)
                {
                    tutorialManagementService.AddKey("FleetHeroPanel_AssignedHero");
                    this.registeredToTutorial = true;
                }
            }
        }
        else if (this.registeredToTutorial)
        {
            ITutorialManagementService removingTutorialService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            if (removingTutorialService != null)
            {
                removingTutorialService.RemoveKey("FleetHeroPanel_AssignedHero");
                this.registeredToTutorial = false;
            }
        }

        // The panel is disabled while the client state is not ready.
        this.AgeTransform.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
    }

    /// <summary>
    /// Sets the portrait, tooltip, ship item and both buttons for one of seven cases. These are: no
    /// fleet, a foreign fleet, a fleet attached to a mothership, an assigned hero, and no hero with
    /// none active, none assignable or some assignable.
    /// </summary>
    private void UpdateButtonAndImage()
    {
        // No Fleet selected
        if (SelectedFleet == null)
        {
            // Hero image
            this.HeroPortraitIcon.Visible = false;
            this.HeroImageContainer.Visible = false;

            // Assign unassign button
            this.AssignIcon.Visible = true;
            this.UnassignIcon.Visible = !this.AssignIcon.Visible;
            this.AssignUnassignButtonTooltip.Content = Gui.Localize("%HeroAssignFleetDescription");
            
            return;
        }

        this.HeroPortraitIcon.Visible = true;
        this.HeroImageContainer.Visible = true;

        // Check if fleet empire is not the player's empire.
        if (SelectedFleet.Empire != Gui.PlayerEmpire)
        {
            // For a foreign fleet, the first button is hidden and the second is shown but
            // disabled. The ship item is unbound whether or not a hero is assigned.
            this.AssignUnassignButtons[0].Visible = false;
            this.AssignUnassignButtons[1].Visible = true;
            this.AssignUnassignButtons[1].Enable = false;

            // Hero image and tooltip
            if (SelectedFleet.AssignedHero != null)
            {
                this.GuiHero = new GuiHero(SelectedFleet.AssignedHero);

                this.HeroPortraitIcon.Image = this.GuiHero.GetImage(Gui.ImageSize.Medium);
                this.HeroImageContainer.Alpha = 1f;

                this.HeroTooltip.Class = this.GuiHero.TooltipClass;
                this.HeroTooltip.Content = (string)this.GuiHero.Name;
                this.HeroTooltip.Target = this.GuiHero;
                this.HeroTooltip.AnchorMode = AgeTooltipAnchorMode.ScreenPointLocation;
                this.HeroTooltip.Anchor = null;

            }
            else
            {
                this.HeroImageContainer.Alpha = 0.5f;
                this.ShowNoHero();
            }

            this.UnbindHeroShipItem();
        }
        else
        {
            for (int i = 0; i < this.AssignUnassignButtons.Length; i++)
            {
                this.AssignUnassignButtons[i].Visible = true;
            }

            // Attachment to a mothership is checked before an assigned hero. It shows the
            // mothership image, disables both buttons and unbinds the ship item.
            if (AttachMothershipFleetAction.IsFleetAttached(SelectedFleet))
            {
                // Hero portrait
                this.GuiHero = null;

                // Attached mothership portrait and heroTooltip
                this.HeroImageContainer.Alpha = 0.5f;
                this.HeroPortraitIcon.Image = this.AttachedMothershipImage;

                this.HeroTooltip.Class = string.Empty;
                this.HeroTooltip.Target = null;
                this.HeroTooltip.Context = null;
                this.HeroTooltip.Content = Gui.Localize("%HeroFleetIsAttachedDescription");
                this.HeroTooltip.AnchorMode = AgeTooltipAnchorMode.UseAsContainer;
                this.HeroTooltip.Anchor = this.AgeTransform;

                // Hero ship item
                this.UnbindHeroShipItem();

                // Assign/Unassign button
                this.AssignIcon.Visible = true;
                this.UnassignIcon.Visible = !this.AssignIcon.Visible;
                for (int i = 0; i < this.AssignUnassignButtons.Length; i++)
                {
                    this.AssignUnassignButtons[i].Enable = false;
                }

                this.AssignUnassignButtonTooltip.Content = Gui.Localize("%HeroFleetIsAttachedDescription");
            }
            else if (SelectedFleet.AssignedHero != null)
            {   
                // hero portrait
                this.GuiHero = new GuiHero(SelectedFleet.AssignedHero);
                this.HeroPortraitIcon.Image = this.GuiHero.GetImage(Gui.ImageSize.Medium);

                // Heroportrait and heroTooltip
                this.HeroImageContainer.Alpha = 1f;

                this.HeroTooltip.Class = this.GuiHero.TooltipClass;
                this.HeroTooltip.Content = (string)this.GuiHero.Name;
                this.HeroTooltip.Target = this.GuiHero;
                this.HeroTooltip.AnchorMode = AgeTooltipAnchorMode.ScreenPointLocation;
                this.HeroTooltip.Anchor = null;

                // Hero ship item
                this.BindHeroShipItem();

                // Assign/Unassign button
                this.AssignIcon.Visible = false;
                this.UnassignIcon.Visible = !this.AssignIcon.Visible;

                FailureInfo failureInfo = null;
                // The first button follows whether the hero can be unassigned, and the second
                // stays enabled. The refusal reason goes into the tooltip only when unassignment
                // is refused.
                bool canBeUnassignedFrom = SelectedFleet.CanBeUnassignedFrom(out failureInfo);
                this.AssignUnassignButtons[0].Enable = canBeUnassignedFrom;
                this.AssignUnassignButtons[1].Enable = true;

                if (canBeUnassignedFrom)
                {
                    this.AssignUnassignButtonTooltip.Content = Gui.Localize("%HeroUnassignFleetDescription");
                }
                else
                {
                    this.AssignUnassignButtonTooltip.Content = Gui.FormatFailureInfo("%HeroUnassignFleetDescription", failureInfo);
                }
            }
            else
            {
                // Hero portrait and tooltip
                this.ShowNoHero();

                // Hero ship item
                this.UnbindHeroShipItem();

                // Assign/Unassign button
                DepartmentOfEducation departmentOfEducation = this.SelectedFleet.Empire.GetAgency<DepartmentOfEducation>();
                this.AssignIcon.Visible = true;
                this.UnassignIcon.Visible = !this.AssignIcon.Visible;

                FailureInfo failureInfo;
                // An empire with no active heroes reports the fixed NoHeroesInDepartment failure
                // without checking this fleet.
                if (departmentOfEducation.ActiveHeroes.Count == 0)
                {
                    this.HeroImageContainer.Alpha = 0.5f;

                    for (int i = 0; i < this.AssignUnassignButtons.Length; i++)
                    {
                        this.AssignUnassignButtons[i].Enable = false;
                    }

                    failureInfo = new FailureInfo(FailureFlags.NoHeroesInDepartment);
                    this.AssignUnassignButtonTooltip.Content = Gui.FormatFailureInfo("%HeroAssignFleetDescription", failureInfo);
                }
                else if (!this.CanAtLeastOneHeroBeAssignedToSelectedFleet(out failureInfo))
                {
                    // This case is reached when heroes exist but the fleet accepts none of them.
                    // The tooltip then carries the reason returned for the last hero checked.
                    this.HeroImageContainer.Alpha = 0.5f;

                    for (int i = 0; i < this.AssignUnassignButtons.Length; i++)
                    {
                        this.AssignUnassignButtons[i].Enable = false;
                    }

                    this.AssignUnassignButtonTooltip.Content = Gui.FormatFailureInfo("%HeroAssignFleetDescription", failureInfo);
                }
                else
                {
                    this.HeroImageContainer.Alpha = 1f;

                    for (int i = 0; i < this.AssignUnassignButtons.Length; i++)
                    {
                        this.AssignUnassignButtons[i].Enable = true;
                    }

                    this.AssignUnassignButtonTooltip.Content = Gui.Localize("%HeroAssignFleetDescription");
                }
            }
        }
    }

    /// <summary>
    /// Returns true with null failure info at the first active hero the fleet accepts. Otherwise
    /// the info comes from the last hero checked; e.g. three heroes that all fail yield the third
    /// one's reason. A null fleet or empire returns false with null info.
    /// </summary>
    private bool CanAtLeastOneHeroBeAssignedToSelectedFleet(out FailureInfo failureInfo)
    {
        if (this.SelectedFleet == null || this.SelectedFleet.Empire == null)
        {
            failureInfo = null;
            return false;
        }

        DepartmentOfEducation departmentOfEducation = this.SelectedFleet.Empire.GetAgency<DepartmentOfEducation>();
        FailureInfo localFailureInfo = null;

        for (int i = 0; i < departmentOfEducation.ActiveHeroes.Count; i++)
        {
            if (this.SelectedFleet.CanHeroBeAssignedTo(departmentOfEducation.ActiveHeroes[i], out localFailureInfo))
            {
                failureInfo = null;
                return true;
            }
        }

        failureInfo = localFailureInfo;
        return false;
    }

    private void ShowNoHero()
    {
        // Clears GuiHero and sets an empty tooltip anchored to this panel, in place of a hero's
        // own screen-point tooltip.
        this.GuiHero = null;
        this.HeroPortraitIcon.Image = this.NoHeroImage;

        this.HeroTooltip.Class = string.Empty;
        this.HeroTooltip.Target = null;
        this.HeroTooltip.Context = null;
        this.HeroTooltip.Content = string.Empty;
        this.HeroTooltip.AnchorMode = AgeTooltipAnchorMode.UseAsContainer;
        this.HeroTooltip.Anchor = this.AgeTransform;
    }

    /// <summary>
    /// Creates the ship item only once, then on every call rebinds it to a new GuiShip for the
    /// assigned hero's ship and leaves it deselected. Unbinding first slides any shown ship back
    /// instantly.
    /// </summary>
    private void BindHeroShipItem()
    {
        if (SelectedFleet.AssignedHero != null)
        {
            this.UnbindHeroShipItem();

            if (this.heroShip == null)
            {
                this.heroShip = this.HeroShipContainer.InstantiateChild<ShipItem>(this.HeroShipItemPrefab, "HeroShip");

                this.heroShip.AgeTransform.Anchored = true;
                this.heroShip.AgeTransform.AttachTop = true;
                this.heroShip.AgeTransform.AttachLeft = true;

                // The toggle calls HeroShip_OnMouseEnterHack by name on this object.
                this.heroShip.SelectionToggle.OnMouseEnterObject = base.gameObject;
                this.heroShip.SelectionToggle.OnMouseEnterMethod = "HeroShip_OnMouseEnterHack";

                // The handler is added only when the item is created, so it is attached once.
                this.heroShip.OnDoubleClickAlt += new Func<bool>(this.HeroShipItem_OnDoubleClickAlt);

                // Interaction on the item's drag area is set not to propagate.
                this.heroShip.GetComponent<AgeControlDragArea>().PropagateInteraction = false;
            }

            this.heroShip.Bind(new GuiShip(this.SelectedFleet.AssignedHero.Ship), base.gameObject);
            this.heroShip.SelectionToggle.State = false;
        }
        else
        {
            this.UnbindHeroShipItem();
        }
    }

    /// <summary>
    /// Slides the ship back instantly before unbinding it. It does nothing if the item was never
    /// created.
    /// </summary>
    private void UnbindHeroShipItem()
    {
        if (this.heroShip != null)
        {
            this.SetHeroShipVisible(false, true);
            this.heroShip.Unbind();
        }
    }

    /// <summary>
    /// Animates the container's top offset between 0 when hidden and minus the ship height when
    /// shown. The range is set in unscaled units and played in reverse to show and forward to hide.
    /// Only a real state change acts; it reads the ship item's height, so the item must already
    /// exist.
    /// </summary>
    private void SetHeroShipVisible(bool visible, bool instant = false)
    {
        if (this.heroShipVisible != visible)
        {
            AgeModifierSet set = this.HeroShipContainer.AgeFirstModifierSet;
            AgeModifierItem item = set.ModifierItems[0];

            float shipOffset = visible ? -1f * this.heroShip.AgeTransform.Height : 0f;
            float offsetTop = this.HeroShipContainer.PixelOffsetTop / AgeUtils.CurrentUpscaleFactor();
            float finalOffsetTop = shipOffset / AgeUtils.CurrentUpscaleFactor();

            // Visual bug (fix: offset by 1 pixel)
            if (visible)
            {
                finalOffsetTop = finalOffsetTop - 1;
            }

            // Example at upscale factor 1 with ship height 60, going from 0 to visible: the target
            // is -61, so the range is [-61, 0].
            item.SetValue(0, Mathf.Min(offsetTop, finalOffsetTop));
            item.SetValue(1, Mathf.Max(offsetTop, finalOffsetTop));

            if (!instant)
            {   
                // The duration scales with the distance left. With a full duration of 0.3 and
                // height 60, a container already at -30 covers the remaining 30 pixels in 0.15.
                // Instant moves use the smallest positive float.
                float distInPixel = Mathf.Abs(HeroShipContainer.PixelOffsetTop - shipOffset);
                float shipHeight = this.heroShip.AgeTransform.Height;

                item.Duration = distInPixel * this.heroShipTransitionDuration / shipHeight;
            }
            else
            {
                item.Duration = float.Epsilon;
            }
            
            if (visible)
            {
                item.StartAnimationReverse();
            }
            else
            {
                item.StartAnimation();
            }
            
            // Any slide clears the ship's selection and reports the change through
            // OnHeroShipToggled.
            if (this.heroShip.SelectionToggle.State)
            {
                this.heroShip.SelectionToggle.State = false;
                if (this.OnHeroShipToggled != null)
                {
                    this.OnHeroShipToggled(this.heroShip);
                }
            }

            this.heroShipVisible = visible;
        }
    }

    private void GoToHeroSelection()
    {
        // The delegate and target fleet are set before the window is shown. Confirming a hero
        // leads to OnConfirmHeroAssignment.
        HeroSelectionModalWindow window = Gui.GuiService.GetWindow<HeroSelectionModalWindow>(true);
        window.Delegate = new HeroSelectionModalWindow.SelectionDelegate(this.OnConfirmHeroAssignment);
        window.Assignation = this.SelectedFleet;
        Gui.GuiService.ShowWindow(window, false);
    }

    private void GoToHeroInspection(HeroInspectionModalWindow.HeroHubMode mode = HeroInspectionModalWindow.HeroHubMode.Overview)
    {
        // The window is bound before it is shown, and the hub mode is switched only after it is
        // shown.
        HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
        window.Bind(this.SelectedFleet.AssignedHero);
        Gui.GuiService.ShowWindow(window, false);
        window.SwitchHubMode(mode, true);
    }

    /// <summary>
    /// With a hero assigned, a cooldown above zero asks for confirmation and shows the value, e.g.
    /// 2. With no cooldown left, it proceeds as if Ok were pressed. Without a hero, it opens hero
    /// selection.
    /// </summary>
    private void OnAssignUnassignCb()
    {
        if (this.SelectedFleet != null)
        {
            if (this.SelectedFleet.AssignedHero != null)
            {
                float assignmentCooldownTurnsRemaining = this.SelectedFleet.AssignedHero.GetAssignmentCooldownTurnsRemaining();
                if (assignmentCooldownTurnsRemaining > 0f)
                {
                    Gui.GuiService.ShowMessage(
                        Gui.Localize("%HeroUnassignConfirmation", assignmentCooldownTurnsRemaining.ToString()), 
                        MessageBoxType.IMPORTANT, 
                        new MessageBoxResultEventArgs.EventHandler(this.OnUnassignConfirmation), 
                        "%MessageBoxConfirmationTitle", 
                        "%MessageBoxValidateTitle", 
                        "%MessageBoxCancelTitle", 
                        null);
                }
                else
                {
                    this.OnUnassignConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
                }
            }
            else
            {
                this.GoToHeroSelection();
            }
        }
    }

    private void OnUnassignConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        // The fleet and hero are read when the answer arrives. Any result other than Ok, or a
        // missing hero, posts nothing, and the order carries the hero's own empire index.
        if (this.SelectedFleet != null)
        {
            Hero assignedHero = this.SelectedFleet.AssignedHero;

            if (e.Result == MessageBoxResult.Ok && assignedHero != null)
            {
                OrderUnassignHero order = new OrderUnassignHero(this.SelectedFleet.AssignedHero.Empire.Index, this.SelectedFleet.AssignedHero, false);
                Gui.GetActivePlayerController().PostOrder(order);
            }
        }
    }

    /// <summary>
    /// When a hero is assigned, a single click toggles the ship slide if a ship item is bound and
    /// always plays a sound. Otherwise it opens hero selection.
    /// </summary>
    private void OnHeroClickCb()
    {
        if (this.SelectedFleet != null)
        {
            if (this.SelectedFleet.AssignedHero != null)
            {
                if (this.HasHeroShip)
                {
                    SetHeroShipVisible(!this.heroShipVisible);
                }

                Gui.PlaySound(1022530662u);
            }
            else
            {
                GoToHeroSelection();
            }
        }
    }

    /// <summary>
    /// A double click opens inspection in its default overview mode when a hero is assigned, and
    /// hero selection otherwise.
    /// </summary>
    private void OnHeroDoubleClickCb()
    {
        if (this.SelectedFleet != null)
        {
            if (this.SelectedFleet.AssignedHero != null)
            {
                this.GoToHeroInspection();
            }
            else
            {
                this.GoToHeroSelection();
            }
        }
    }

    /// <summary>
    /// Reports user toggles by forcing the toggle on if it reads off, then raising
    /// OnHeroShipToggled. Nothing happens while forwardToggle is false.
    /// </summary>
    private void OnToggleShipItem()
    {
        if (forwardToggle)
        {
            if (this.heroShip != null && !this.heroShip.SelectionToggle.State)
            {
                this.heroShip.SelectionToggle.State = true;
            }

            if (this.OnHeroShipToggled != null)
            {
                this.OnHeroShipToggled(this.heroShip);
            }
        }
    }

    private void OnConfirmHeroAssignment(Hero hero)
    {
        Game.Assert(this.SelectedFleet != null);
        // The order targets the fleet selected when the hero is confirmed and uses the hero's
        // empire index.
        OrderAssignHero order = new OrderAssignHero(hero.Empire.Index, hero, this.SelectedFleet, false);
        Gui.GetActivePlayerController().PostOrder(order);
    }

    /// <summary>
    /// Opens inspection directly on the ship design hub mode and returns true.
    /// </summary>
    private bool HeroShipItem_OnDoubleClickAlt()
    {
        this.GoToHeroInspection(HeroInspectionModalWindow.HeroHubMode.ShipDesign);
        return true;
    }

    private void OnDragStarted(ShipItem shipItem)
    {
        // The hero ship is dimmed while dragged and handed to GuiGarrisonsHandler, which must be
        // set by then. OnDragCompleted restores full opacity.
        this.heroShip.AgeTransform.Alpha = 0.5f;
        this.GuiGarrisonsHandler.OnDragStarted(this.heroShip);
    }

    private void OnDragCompleted(ShipItem shipItem)
    {
        this.GuiGarrisonsHandler.OnDragCompleted();
        this.heroShip.AgeTransform.Alpha = 1f;
    }

    /// <summary>
    /// Sends a mouse leave with the current cursor to the second assign/unassign button.
    /// </summary>
    private void HeroShip_OnMouseEnterHack()
    {
        this.AssignUnassignButtons[1].GetComponent<AgeControlButton>().MouseLeave(AgeManager.Instance.Cursor);
    }

    private void Ship_Refreshed(object sender)
    {
        if (OnHeroShipRefreshed != null)
        {
            OnHeroShipRefreshed();
        }
    }

    /// <summary>
    /// The buttons are updated first, so the disabler's processing is applied to their fresh state,
    /// one button and its tooltip at a time.
    /// </summary>
    private void AssignButtonDisabler_OnRefresh(IGuiTutorialDisablerTarget target)
    {
        this.UpdateButtonAndImage();

        for (int i = 0; i < this.AssignUnassignButtons.Length; i++)
        {
            target.ApplyTargetProcess(this.AssignUnassignButtons[i], this.AssignUnassignButtons[i].AgeTooltip);
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the turn's main or finished-and-locked states mark the panel dirty for its next
        // refresh.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
}
