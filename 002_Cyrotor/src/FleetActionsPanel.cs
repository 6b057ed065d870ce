/*
 * Builds and manages the fleet action buttons on the fleets screen. Load reads the configured
 * button list, creates one item per entry and attaches a controller component found by type name.
 * Unload tears these down. Each refresh unbinds and hides every controller, then rebinds them to
 * the single selected fleet when the player may act on it. It then shrinks item heights so the
 * rows fit the table. While the panel is shown, it listens to end-turn client state changes and
 * marks itself dirty when the turn enters its main or finished-and-locked state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class FleetActionsPanel : GuiPanel
{
    public Transform FleetActionItemPrefab;

    public AgeTransform FleetActionsTable;

    private FleetsScreen fleetsScreen;

    /// <summary>
    /// Holds one controller per button whose type resolved in CreateFleetActionButtons, in
    /// configuration order. Items whose type failed to resolve stay in the table but have no entry
    /// here.
    /// </summary>
    private List<FleetActionControl> fleetActionInteractors = new List<FleetActionControl>();

    /// <summary>
    /// Base item size, taken from the first created item. OptimizeFleetActionItemsSize uses it as
    /// the full size, and the item width is never changed from it.
    /// </summary>
    private float itemBaseWidth;

    private float itemBaseHeight;

    // Height of an item that is not taken by its icon.
    private float iconBaseSpacing;

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Setting this unsubscribes the handler from the previous service before subscribing it to the
    /// new one. Assigning null in OnEndHide leaves no handler attached, and reassigning in
    /// OnBeginShow never subscribes twice to one service.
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

    public override void Load()
    {
        base.Load();

        // The screen must be fetched before any Refresh, because Refresh reads its selected
        // garrisons.
        this.fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(true);

        this.CreateFleetActionButtons();
    }

    public override void Unload()
    {
        // Controllers are unloaded before their items are destroyed along with the table's
        // children.
        for (int i = 0; i < this.fleetActionInteractors.Count; i++)
        {
            this.fleetActionInteractors[i].Unload();
        }

        this.fleetActionInteractors.Clear();
        this.FleetActionsTable.DestroyAllChildren();
        this.fleetsScreen = null;

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.EndTurnService = Services.GetService<IEndTurnService>();

        this.RefreshNow();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.EndTurnService = null;

        this.HideFleetActionButtons();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Every controller starts hidden and unbound, so only a valid single-fleet selection
        // brings buttons back.
        this.HideFleetActionButtons();

        // Garrisons that are not fleets are dropped. A selection with no fleets or with two or
        // more fleets leaves every button hidden.
        List<Fleet> selectedFleets = this.fleetsScreen.SelectedGarrisons.OfType<Fleet>().ToList<Fleet>();

        if (selectedFleets != null && selectedFleets.Count == 1)
        {
            Empire empire = Gui.PlayerEmpire;

            // Another empire's fleet gets no buttons unless the debug full-control flag is on.
            if (empire != selectedFleets[0].Empire && !Gui.GuiService.DebugFullControlEnabled)
            {
                this.HideFleetActionButtons();
            }
            else
            {
                for (int i = 0; i < this.fleetActionInteractors.Count; i++)
                {
                    // Each controller is bound to the fleet and to the fleet's own empire, which
                    // can differ from the player's under debug control. It is then refreshed and
                    // post-refreshed, in that order.
                    this.fleetActionInteractors[i].Bind(selectedFleets[0], selectedFleets[0].Empire);
                    this.fleetActionInteractors[i].Refresh();
                    this.fleetActionInteractors[i].PostRefresh();
                }
            }
        }

        // Sizing runs after binding, so it counts the items the controllers left visible. The
        // table is then disabled while the client state is not ready.
        this.OptimizeFleetActionItemsSize();
        this.FleetActionsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
    }

    private void CreateFleetActionButtons()
    {
        // Existing children are cleared first, so loading again does not stack a second set of
        // items.
        FleetActionsTable.DestroyAllChildren();

        var actionButtons = FleetsScreen.FleetsScreenGuiElement.FleetActionButtons;
        Gui.AssertNotNull(actionButtons);

        for (int i = 0; i < actionButtons.Length; i++)
        {
            string buttonControlTypeName = actionButtons[i].ButtonControlTypeName;
            StaticString buttonActionDefinitionName = actionButtons[i].ActionDefinitionName;
            FleetActionItem buttonControl = FleetActionsTable.InstantiateChild<FleetActionItem>(FleetActionItemPrefab, "FleetAction");
            buttonControl.name = (string)buttonActionDefinitionName;
            buttonControl.ActionPointGroup.AgeTooltip.Anchor = this.AgeTransform;
            buttonControl.ExecutionStockGroup.AgeTooltip.Anchor = this.AgeTransform;
            buttonControl.OnGoingGroup.AgeTooltip.Anchor = this.AgeTransform;
            buttonControl.DurationLabel.AgeTransform.AgeTooltip.Anchor = this.AgeTransform;
            // The configured name is resolved with Type.GetType. An unknown name logs an error,
            // and the item is kept with no controller, so it is never bound, hidden or resized.
            Type type = Type.GetType(buttonControlTypeName);
            if (type == null)
            {
                Gui.LogError("Invalid FleetActionButton type '{0}'", new object[] { buttonControlTypeName });
            }
            else
            {
                FleetActionControl buttonInteractor = buttonControl.gameObject.AddComponent(type) as FleetActionControl;
                // The controller is loaded with the action definition name, which also names its
                // game object.
                buttonInteractor.Load(buttonActionDefinitionName);
                this.fleetActionInteractors.Add(buttonInteractor);
            }
        }

        // Store initial button size information
        if (this.fleetActionInteractors.Count > 0)
        {
            // The first controller's item is the size reference. With no valid controllers, the
            // base sizes stay at zero.
            FleetActionItem referenceActionItem = this.fleetActionInteractors[0].GetComponent<FleetActionItem>();
            this.itemBaseWidth = referenceActionItem.AgeTransform.Width;
            this.itemBaseHeight = referenceActionItem.AgeTransform.Height;
            this.iconBaseSpacing = referenceActionItem.AgeTransform.Height - referenceActionItem.IconImage.AgeTransform.Height;
        }
    }

    private void HideFleetActionButtons()
    {
        for (int i = 0; i < this.fleetActionInteractors.Count; i++)
        {
            this.fleetActionInteractors[i].AgeTransform.Visible = false;
            this.fleetActionInteractors[i].Unbind();
        }
    }

    private void OptimizeFleetActionItemsSize()
    {   
        // Get number of visible buttons
        var count = 0;
        for (int i = 0; i < this.fleetActionInteractors.Count; i++)
        {
            if (this.fleetActionInteractors[i].AgeTransform.Visible) 
            {
                count ++;
            }
        }

        if(count > 0) {

            // Get numbers of items that can fit in table at current item size.
            var maxItemsPerLine = Mathf.FloorToInt(FleetActionsTable.Width / this.itemBaseWidth);
            var maxNumberOfLines = Mathf.FloorToInt(FleetActionsTable.Height / this.itemBaseHeight);

            // Get number of lines needed
            var itemsPerLine = count / maxItemsPerLine;
            if (count > (itemsPerLine * maxItemsPerLine))
            {
                itemsPerLine ++;
            }

            float newWidth;
            float newHeight;

            newWidth = this.itemBaseWidth;
            newHeight = this.itemBaseHeight;

            // Resize if there are to many lines
            if (itemsPerLine > maxNumberOfLines) 
            {
                newHeight = Mathf.Floor(FleetActionsTable.Height / itemsPerLine) - (itemsPerLine - 1);
            }

            // Every item is resized, hidden ones included, and each is passed the stored icon
            // spacing.
            for (int i = 0; i < this.fleetActionInteractors.Count; i++)
            {
                // Get reference to item
                FleetActionItem comp = this.fleetActionInteractors[i].GetComponent<FleetActionItem>();
                comp.Resize(newWidth, newHeight, this.iconBaseSpacing );
            }

        }
        // The margin is reset and the children rearranged on every call, even when no button is
        // visible.
        FleetActionsTable.VerticalMargin = 2;
        FleetActionsTable.ArrangeChildren(false);   
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Other client state changes are ignored. The dirty flag defers the rebuild to the panel's
        // next refresh.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }            
    }

    private void OnApplyHighDefinition(float scale)
    {
        // Base metrics are scaled and rounded to whole pixels, e.g. width 64 at scale 1.5 becomes
        // 96. Each further call scales the already scaled values again.
        this.itemBaseWidth = Mathf.Round(this.itemBaseWidth * scale);
        this.itemBaseHeight = Mathf.Round(this.itemBaseHeight * scale);
        this.iconBaseSpacing = Mathf.Round(this.iconBaseSpacing * scale);
    }
}
