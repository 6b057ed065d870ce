/*
 * Shows one ship design: its stat labels, a 3D preview drawn by the ship design renderer service
 * into a texture, and slot items laid over the preview. OnGameCreated waits for the service and
 * creates a view whose index is kept in currentViewIndex; OnGameReleasing releases it.
 * BindShipDesign stores the design, and Refresh fills the labels, shows the view and rebuilds the
 * slot items. Slot positions come from renderer dummies; when those are not ready,
 * containsInvalidSlotPosition is set and SpecificUpdate polls each frame until they are, then
 * rebuilds the slots. Subclasses fill each slot item by overriding RefreshSlotItem.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Rect = UnityEngine.Rect;
using RenderTexture = UnityEngine.RenderTexture;
using Component = UnityEngine.Component;

public class ShipDesignBasePanel : GuiPanel
{
    // -----------------------------------------------------------------------------------------------------------
    #region Fields

    public Transform ShipDesignSlotItemPrefab;
    /// <summary>
    /// Hidden when the design is invalid or slot dummies are not ready; its Enable follows
    /// allowChanges from BindShipDesign.
    /// </summary>
    public AgeTransform ShipDesignSlotItemsContainer;
    /// <summary>
    /// Its size and global position are passed to the renderer when the view is created and on
    /// every resize.
    /// </summary>
    public AgeTransform ShipViewport;
    /// <summary>
    /// Receives the render texture from CreateView and is cleared when the view is released.
    /// </summary>
    public AgePrimitiveTexture ShipViewportTexture;
    public AgeTransform TooltipAnchor;

    /// <summary>
    /// Its width sets the threshold for the wide-mode check in Refresh.
    /// </summary>
    public AgeTransform SimpleStatsGroup;
    public AgePrimitiveLabel HealthLabel;
    public AgePrimitiveLabel ManPowerLabel;
    public AgePrimitiveLabel OffensivePowerLabel;
    public AgePrimitiveLabel DefensivePowerLabel;
    public AgePrimitiveLabel MovementPointsLabel;
    public AgePrimitiveLabel CommandPointsLabel;
    public bool ArrangeSimpleStats;

    /// <summary>
    /// Taken from the design on bind and cleared on unbind and on game release.
    /// </summary>
    protected PrerequisiteContext modulePrerequisiteContext;
    /// <summary>
    /// Stays null until the wait in OnGameCreated finishes; its Target is checked for null before
    /// most uses.
    /// </summary>
    protected Cyrotor.WeakReference<IShipDesignRendererService> shipDesignRendererService;

    /// <summary>
    /// -1 means no renderer view exists; otherwise it is the index returned by CreateView.
    /// </summary>
    protected int currentViewIndex = -1;
    /// <summary>
    /// Set when slot dummies were not ready; SpecificUpdate keeps polling while it is true.
    /// </summary>
    protected bool containsInvalidSlotPosition;
    /// <summary>
    /// The last wide-mode result, kept so the other rows are rearranged only when the mode flips.
    /// </summary>
    private bool simpleStatsInWideMode;
    #endregion

    // -----------------------------------------------------------------------------------------------------------
    #region Properties

    public GuiShipDesign GuiShipDesign { get; protected set; }

    #endregion

    // -----------------------------------------------------------------------------------------------------------
    #region Methods

    public IEnumerator OnGameCreated()
    {
        // Control stays here until the service exists, so InitializeShipView always has a service
        // to use.
        yield return Gui.WaitForServiceThenAssignWeakRef<IShipDesignRendererService>(serviceWeakRef => this.shipDesignRendererService = serviceWeakRef);

        InitializeShipView();
    }

    public void OnGameReleasing()
    {
        // The view is released before the service reference is dropped, because releasing needs
        // the service.
        ReleaseShipView();

        this.shipDesignRendererService = null;

        this.modulePrerequisiteContext = null;
        this.GuiShipDesign = null;
    }

    public virtual void BindShipDesign(GuiShipDesign guiShipDesign, bool allowChanges = true)
    {
        this.GuiShipDesign = guiShipDesign;
        // guiShipDesign must not be null, since its ShipDesign is read at once; nothing is
        // refreshed here.
        this.modulePrerequisiteContext = this.GuiShipDesign.ShipDesign.ModulePrerequisitesContext;

        this.ShipDesignSlotItemsContainer.Enable = allowChanges;

        return;
    }

    public virtual void Unbind()
    {
        // Every slot item, hidden ones included, is unbound.
        foreach (ShipDesignBaseSlotItem shipDesignBaseSlotItem in this.ShipDesignSlotItemsContainer.GetChildren<ShipDesignBaseSlotItem>(true))
        {
            shipDesignBaseSlotItem.Unbind();
        }

        this.modulePrerequisiteContext = null;
        this.GuiShipDesign = null;
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();

        if (this.containsInvalidSlotPosition)
        {
            // Without a view there is nothing to wait for, so the flag is simply cleared.
            if (currentViewIndex >= 0)
            {
                if (this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null && this.shipDesignRendererService.Target.SlotDummyInfoReady(currentViewIndex))
                {
                    this.containsInvalidSlotPosition = false;
                    RefreshShipSlots();
                }
            }
            else
            {
                this.containsInvalidSlotPosition = false;
            }
        }
    }

    protected override void Refresh()
    {
        base.Refresh();

        if (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign != null)
        {
            // An invalid design hides the stats, the preview content and the slots instead.
            if (this.GuiShipDesign.ShipDesign.IsValid)
            {
                // simple stats
                this.SimpleStatsGroup.Visible = true;
                this.HealthLabel.Text = this.GuiShipDesign.ShipStatMaximumHealthProperty;
                this.ManPowerLabel.Text = this.GuiShipDesign.ShipStatMaximumManpowerProperty;
                this.OffensivePowerLabel.Text = this.GuiShipDesign.ShipStatOffensiveMilitaryPowerProperty;
                this.DefensivePowerLabel.Text = this.GuiShipDesign.ShipStatDefensiveMilitaryPowerProperty;
                this.MovementPointsLabel.Text = this.GuiShipDesign.ShipStatMaximumMovementProperty;
                this.CommandPointsLabel.Text = this.GuiShipDesign.ShipStatCommandPointsProperty;

                // descriptions
                this.HealthLabel.GetComponentInParent<AgeTooltip>().Content = Gui.Localize("%ShipStatHealthDescription");
                this.ManPowerLabel.GetComponentInParent<AgeTooltip>().Content = Gui.Localize("%ShipStatManpowerDescription");
                this.OffensivePowerLabel.GetComponentInParent<AgeTooltip>().Content = Gui.Localize("%ShipStatOffensiveMilitaryPowerDescription");
                this.DefensivePowerLabel.GetComponentInParent<AgeTooltip>().Content = Gui.Localize("%ShipStatDefensiveMilitaryPowerDescription");

                // For a mothership, each of the four stats shows a range: the value at the ship's
                // current level, then "-", then the value read after the level is raised to the
                // maximum, e.g. 120 and 300 give "120-300".
                if (this.GuiShipDesign.ShipDesign.IsMothershipDesign)
                {
                    Ship ship = this.GuiShipDesign.ShipDesign.Ship;

                    float maximumMothershipLevel = ship.GetPropertyValue(SimulationProperties.Mothership.MaximumMothershipLevel);

                    if (maximumMothershipLevel > 0f)
                    {
                        // max
                        ship.SetPropertyBaseValue(SimulationProperties.Mothership.MothershipLevel, maximumMothershipLevel);
                        ship.Refresh(true);

                        this.HealthLabel.Text += "-" + this.GuiShipDesign.ShipStatMaximumHealthProperty;
                        this.ManPowerLabel.Text += "-" + this.GuiShipDesign.ShipStatMaximumManpowerProperty;
                        this.OffensivePowerLabel.Text += "-" + this.GuiShipDesign.ShipStatOffensiveMilitaryPowerProperty;
                        this.DefensivePowerLabel.Text += "-" + this.GuiShipDesign.ShipStatDefensiveMilitaryPowerProperty;

                        // reset
                        ship.SetPropertyBaseValue(SimulationProperties.Mothership.MothershipLevel, 0f);
                        ship.Refresh(true);

                        string increasingStatDescription = "\n\n" + Gui.Localize("%ShipStatMothershipIncreasingStatDescription");
                        this.HealthLabel.GetComponentInParent<AgeTooltip>().Content += increasingStatDescription;
                        this.ManPowerLabel.GetComponentInParent<AgeTooltip>().Content += increasingStatDescription;
                        this.OffensivePowerLabel.GetComponentInParent<AgeTooltip>().Content += increasingStatDescription;
                        this.DefensivePowerLabel.GetComponentInParent<AgeTooltip>().Content += increasingStatDescription;
                    }
                }

                if (this.ArrangeSimpleStats)
                {
                    // line wrapping logic
                    this.HealthLabel.AgeTransform.Parent.ArrangeChildren();
                    // Wide mode means the health row is wider than a quarter of the group, e.g.
                    // 120 against a group 400 wide gives true, since 120 > 100.
                    bool localSimpleStatsInWideMode = this.HealthLabel.AgeTransform.Parent.Width > (this.SimpleStatsGroup.Width * 0.25f);
                    if (localSimpleStatsInWideMode != this.simpleStatsInWideMode)
                    {
                        this.simpleStatsInWideMode = localSimpleStatsInWideMode;

                        this.ManPowerLabel.AgeTransform.Parent.ArrangeChildren();
                        this.MovementPointsLabel.AgeTransform.Parent.ArrangeChildren();
                        this.CommandPointsLabel.AgeTransform.Parent.ArrangeChildren();
                        this.SimpleStatsGroup.ArrangeChildren();
                    }
                }

                // The view is shown before the slots are rebuilt, so the renderer holds this
                // design when dummy positions are checked.
                this.ShowShipView(this.GuiShipDesign.ShipDesign);

                RefreshShipSlots();
            }
            else
            {
                this.SimpleStatsGroup.Visible = false;

                this.ShowShipView(null);

                // hide the slot content too
                this.ShipDesignSlotItemsContainer.Visible = false;
            }
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        Gui.AssertNotNull(this.GuiShipDesign);
        Gui.Assert(this.currentViewIndex >= 0);

        // Hide is requested immediately, and the show does not go on.
        if (this.GuiShipDesign == null || this.currentViewIndex < 0)
        {
            this.Hide(true);
            return;
        }

        base.OnBeginShow(instant);

        // The view size is matched to the viewport's current layout before the panel appears.
        this.ResizeShipDesignViewport();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        this.HideShipView();
    }

    /// <summary>
    /// Refresh all ship design slot container
    /// </summary>
    protected virtual void RefreshShipSlots()
    {
        Gui.Log("RefreshShipSlots:  currentViewIndex == {0}  shipDesignRendererService {1} null  GuiShipDesign {2} null",
                this.currentViewIndex,
                this.shipDesignRendererService == null ? "==" : "!=",
                this.GuiShipDesign == null ? "==" : "!=");

        // Items are unbound first, so an early return leaves no item bound to old slots.
        foreach (ShipDesignBaseSlotItem shipDesignBaseSlotItem in this.ShipDesignSlotItemsContainer.GetChildren<ShipDesignBaseSlotItem>(true))
        {
            shipDesignBaseSlotItem.Unbind();
        }

        if (this.GuiShipDesign == null || this.GuiShipDesign.ShipDesign == null || !this.GuiShipDesign.ShipDesign.IsValid)
        {
            return;
        }

        // When the service is missing, this check is skipped and the slots are built anyway; when
        // dummies are not ready, the slots are hidden and SpecificUpdate retries.
        if (this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null && !this.shipDesignRendererService.Target.SlotDummyInfoReady(currentViewIndex))
        {
            this.containsInvalidSlotPosition = true;
            this.ShipDesignSlotItemsContainer.Visible = false;
            return;
        }

        List<GuiSlot> visibleSlots = new List<GuiSlot>(this.GuiShipDesign.GuiSlots.Count);
        for (int i = 0; i < this.GuiShipDesign.GuiSlots.Count; ++i)
        {
            GuiSlot guiSlot = this.GuiShipDesign.GuiSlots[i];
            // A slot is shown when its definition is not hidden and its prerequisites pass in the
            // design's slot prerequisite context.
            if (!guiSlot.Slot.Definition.IsHidden && Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.GuiShipDesign.ShipDesign.SlotPrerequisitesContext, guiSlot.Slot.Definition, SlotDefinition.Tags.Discard))
            {
                visibleSlots.Add(guiSlot);
            }
        }

        this.ShipDesignSlotItemsContainer.Visible = true;
        this.ShipDesignSlotItemsContainer.ReserveChildren(visibleSlots.Count, this.ShipDesignSlotItemPrefab, "Item");
        this.ShipDesignSlotItemsContainer.RefreshChildrenIList(visibleSlots, RefreshSlotItem);
    }

    /// <summary>
    /// Refresh an instance of ship design slot container
    /// </summary>
    /// <param name="item"></param>
    /// <param name="guiSlot"></param>
    /// <param name="index"></param>
    protected virtual void RefreshSlotItem(AgeTransform item, GuiSlot guiSlot, int index)
    {
    }

    /// <summary>
    /// The dummy indicates the position of the slot on the spaceship
    /// </summary>
    /// <param name="item"></param>
    /// <param name="shipSlot"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    protected Vector2 ComputeModuleSlotPosition2D(AgeTransform item, Slot shipSlot, int index)
    {
        // The view must exist and the service be alive before dummy positions can be asked for.
        if (currentViewIndex >= 0
        && this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null)
        {
            if (this.shipDesignRendererService.Target.SlotDummyInfoReady(currentViewIndex))
            {
                // The renderer looks up the dummy by the slot definition's UISlotName.
                var dummyName = shipSlot.Definition.UISlotName;

                bool isDummyFound;
                Vector3 dummyPosition3d;
                Vector2 dummyPosition2d;
                this.shipDesignRendererService.Target.GetSlotDummyInfo(currentViewIndex, dummyName, out isDummyFound, out dummyPosition3d, out dummyPosition2d);
                if (isDummyFound)
                {
                    return dummyPosition2d;
                }

                Diagnostics.LogWarning("[ShipDesignBasePanel] Missing dummy Slot [{0}].", dummyName);
            }
            else
            {
                // Not ready yet, so SpecificUpdate will rebuild the slots once the dummies are
                // available.
                this.containsInvalidSlotPosition = true;
            }
        }
        else
        {
            Diagnostics.LogWarning("[ShipDesignBasePanel] initialisation order issue. You ask for the position before you instantiate the visual ship.");
        }

        // Fallback position inside the viewport when the dummy position could not be computed.
        Vector2 res;
        // The fallback spreads items in a zigzag: with item width 40, index 2 gives (120, 0) and
        // index 3 gives (180, container height).
        res.x = item.Width * 1.5f * index;
        res.y = index % 2 == 0 ? 0.0f : this.ShipDesignSlotItemsContainer.Height;
        return res;
    }

    protected void RefreshShipView(ShipDesign shipDesign)
    {
        Gui.AssertNotNull(this.shipDesignRendererService);
        Gui.AssertNotNull(this.shipDesignRendererService.Target);
        Gui.Assert(currentViewIndex >= 0);

        Gui.Log("[ShipDesignRenderer] UpdateShipDesignRendererContent: this={0} currentViewIndex={1} shipDesign={2}",
                this.gameObject.name,
                currentViewIndex,
                shipDesign != null ? shipDesign.Name.ToString() : "null");

        // Only the content of the view changes here, without the show flag and animated-view
        // change that ShowShipView applies.
        this.shipDesignRendererService.Target.UpdateViewContent(currentViewIndex, shipDesign);
    }

    private void InitializeShipView()
    {
        // A view is created only once per game; a second call just logs a warning.
        if (currentViewIndex < 0)
        {
            // Recompute extents because it is only done at the end of an Age frame and 
            //  we may have reorganized the GUI and added new AgeTransforms in the same frame
            this.ShipViewport.ComputeExtents();
            Rect rect = this.ShipViewport.GetGlobalPosition();

            RenderTexture viewTexture = null;

            Gui.AssertNotNull(this.shipDesignRendererService);
            Gui.AssertNotNull(this.shipDesignRendererService.Target);
            // The viewport size is truncated to whole pixels; the returned index identifies the
            // view in all later renderer calls.
            this.currentViewIndex = this.shipDesignRendererService.Target.CreateView((int)this.ShipViewport.Width, (int)this.ShipViewport.Height, out viewTexture, rect.x, rect.y);
            if (viewTexture != null)
            {
                this.ShipViewportTexture.Texture = viewTexture;
            }

            Gui.Log("[ShipDesignRenderer] InitializeShipView: this={0} currentViewIndex={1}",
                    this.gameObject.GetPath("[Gui]"),
                    currentViewIndex);
        }
        else
        {
            Gui.LogWarning("[ShipDesignRenderer] ShipView was already initialized: this={0} currentViewIndex={1}",
                            this.gameObject.GetPath("[Gui]"),
                            currentViewIndex);
        }
    }

    private void ReleaseShipView()
    {
        // The view is released only while the service is alive, but the texture and index are
        // reset either way.
        if (this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null)
        {
            Gui.Assert(currentViewIndex >= 0);
            if (this.currentViewIndex >= 0)
            {
                if (this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null)
                {
                    this.shipDesignRendererService.Target.ReleaseView(currentViewIndex);
                }
            }
        }

        this.ShipViewportTexture.Texture = null;
        this.currentViewIndex = -1;

        Gui.Log("[ShipDesignRenderer] ReleaseShipView: this={0} currentViewIndex={1}",
                this.gameObject.GetPath("[Gui]"),
                currentViewIndex);
    }

    private void ShowShipView(ShipDesign shipDesign)
    {
        Gui.AssertNotNull(this.shipDesignRendererService);
        Gui.AssertNotNull(this.shipDesignRendererService.Target);
        Gui.Assert(currentViewIndex >= 0);

        // Resizing first makes the view match the current viewport layout before its content is
        // shown.
        this.ResizeShipDesignViewport();

        this.shipDesignRendererService.Target.ChangeViewContent(this.currentViewIndex, shipDesign, true);
        // Marks this panel's view as the renderer's animated view.
        this.shipDesignRendererService.Target.AnimatedViewIndex = this.currentViewIndex;

        Gui.Log("[ShipDesignRenderer] ShowShipView: this={0} currentViewIndex={1} shipDesign={2}",
                this.gameObject.name,
                currentViewIndex,
                shipDesign != null ? shipDesign.Name.ToString() : "null");
    }

    private void HideShipView()
    {
        if (this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null)
        {
            this.shipDesignRendererService.Target.ChangeViewContent(this.currentViewIndex, null, false);
            // Clears the renderer's animated view index, whichever view held it.
            this.shipDesignRendererService.Target.AnimatedViewIndex = -1;
        }

        Gui.Log("[ShipDesignRenderer] HideShipView: this={0} currentViewIndex={1}", this.gameObject.name, currentViewIndex);
    }

    private void ResizeShipDesignViewport()
    {
        Gui.AssertNotNull(this.shipDesignRendererService);
        Gui.AssertNotNull(this.shipDesignRendererService.Target);

        // Recompute extents because it is only done at the end of an Age frame and 
        //  we may have reorganized the GUI and added new AgeTransforms in the same frame
        this.ShipViewport.ComputeExtents();
        Rect rect = this.ShipViewport.GetGlobalPosition();
        // The renderer view follows the viewport's recomputed size and global position.
        this.shipDesignRendererService.Target.ChangeViewSize(this.currentViewIndex, (int)this.ShipViewport.Width, (int)this.ShipViewport.Height, rect.x, rect.y);
    }

    #endregion
}
