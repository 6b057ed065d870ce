/*
 * Drives one button for reclaiming a wrecked mothership. Bind stores the wreck, the fleet that
 * could act and the GameObject that receives the start request. Refresh checks whether the reclaim
 * action can run and looks among the player's entity actions for a reclaim already in progress on
 * this wreck. From that it sets the toggle, tooltip, enabled state and a staggered wave animation.
 * A click either asks the client to start a reclaim or, when one is in progress, asks the player
 * to confirm and then posts a cancel order.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xna.Simulation;

public class WreckedMothershipItem : GuiBehaviour
{
    public GuiShip GuiShip
    {
        get;
        private set;
    }

    public GameObject Client
    {
        get;
        private set;
    }

    public Fleet Fleet
    {
        get;
        private set;
    }

    public AgeControlToggle Toggle;

    public AgePrimitiveImage IconImage;

    public AgeTooltip Tooltip;

    public static int CuriosityIndex;

    public AgeTransform Wave;

    /// <summary>
    /// Reused for each Refresh: cleared first, then filled with the reasons the action cannot run.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    /// <summary>
    /// Goes through the WreckedMothership setter, which hooks the state-change event and builds
    /// GuiShip.
    /// </summary>
    public new void Bind(WreckedMothership wreckedMothership, GameObject client, Fleet fleet)
    {
        this.Fleet = fleet;
        this.WreckedMothership = wreckedMothership;
        this.Client = client;
    }

    public void Refresh()
    {
        Gui.AssertNotNull(WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition);
        this.failureInfos.Clear();
        EntityActionContext context = new EntityActionContext_WreckedMothership(this.WreckedMothership);
        bool enable = false;

        // With no fleet, the only failure reported is that no suitable fleet is in orbit. The item
        // stays disabled unless a reclaim is already in progress.
        if (this.Fleet == null)
        {
            FailureInfo.Add(FailureFlags.FleetNoneAppropriateInOrbit, this.failureInfos);
        }
        else
        {
            enable = WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition.CanBeExecuted(this.Fleet, context, this.failureInfos);
        }

        ReclaimMothershipFleetAction ongoingAction = this.GetOngoingAction();
        GuiWreckedMothership guiWreckedMothership;

        // A reclaim in progress keeps the item enabled and the toggle on, so clicking it leads to
        // the cancel prompt.
        if (ongoingAction != null)
        {
            guiWreckedMothership = new GuiWreckedMothership(ongoingAction, Gui.PlayerGuiEmpire);
            Fleet ongoingFleet = ongoingAction.Initiator as Fleet;
            this.Tooltip.Content = Gui.Localize("%WreckedMothershipOngoingDescription", ongoingFleet.LocalizedName, ongoingAction.RemainingTurns);
            this.Toggle.State = true;
            AgeTransform.Enable = true;
        }
        else
        {
            guiWreckedMothership = new GuiWreckedMothership(WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition, context, Gui.PlayerGuiEmpire);
            string tooltip = Gui.Localize("%WreckedMothershipButtonDescription", WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition.GetDuration(Gui.PlayerEmpire));
            this.Tooltip.Content = Gui.FormatFailureInfos(tooltip, this.failureInfos);
            this.Toggle.State = false;
            AgeTransform.Enable = enable;
        }

        this.Tooltip.Class = guiWreckedMothership.TooltipClass;
        this.Tooltip.Target = guiWreckedMothership;
        this.Tooltip.Context = Gui.PlayerEmpire;

        // The wave plays only when a reclaim can start and none is under way.
        this.Wave.Visible = enable && ongoingAction == null;

        if (this.Wave.Visible)
        {
            AgeModifierSet settingsSet = this.Wave.AgeFirstModifierSet;
            
            for (int i = 0; i < settingsSet.ModifierItems.Length; i++)
            {
                // Staggers the start through a shared counter, 0.2 s per step: a counter value of
                // 3 gives a 0.6 s delay.
                settingsSet.ModifierItems[i].StartDelay = 0.2f * PlanetCuriosityItem.CuriosityIndex;
            }

            // Incremented after use, so the next item to play a wave starts 0.2 s later.
            PlanetCuriosityItem.CuriosityIndex++;
            settingsSet.StartModifiers(true);
        }
    }

    public void Unbind()
    {
        // Setting WreckedMothership to null unhooks the state-change handler and clears GuiShip.
        this.WreckedMothership = null;
        this.Client = null;
        this.Fleet = null;
        this.Tooltip.ReleaseData();
    }

    /// <summary>
    /// Returns the first reclaim action in the player's DepartmentOfLabour whose context targets
    /// this wreck, or null.
    /// </summary>
    private ReclaimMothershipFleetAction GetOngoingAction()
    {
        DepartmentOfLabour departmentOfLabour = Gui.PlayerEmpire.GetAgency<DepartmentOfLabour>();
        Game.AssertNotNull(departmentOfLabour);

        foreach (EntityAction entityAction in departmentOfLabour.EntityActions)
        {
            ReclaimMothershipFleetAction reclaimMothershipFleetAction = entityAction as ReclaimMothershipFleetAction;
            // Only actions at or before the Main state count as in progress. Later states are
            // skipped.
            if (reclaimMothershipFleetAction == null || reclaimMothershipFleetAction.State > EntityActionState.Main)
            {
                continue;
            }

            if (reclaimMothershipFleetAction.Context_WreckedMothership.WreckedMothership == this.WreckedMothership)
            {
                return reclaimMothershipFleetAction;
            }
        }

        return null;
    }

    private void OnToggleCb()
    {
        // The toggle is flipped at once; the next Refresh sets it again from the actual action
        // state.
        this.Toggle.State = !this.Toggle.State;
        ReclaimMothershipFleetAction ongoingAction = GetOngoingAction();

        if (ongoingAction == null)
        {
            // SendMessage calls the method of that name on the client's components, passing the
            // wreck.
            Client.SendMessage("OnReclaimMothership", this.WreckedMothership);
            Wave.StartAllModifiers(true, false);
        }
        else
        {
            // Cancelling needs confirmation, and the cancel order is posted from
            // OnCancelReclaimConfirmation.
            Gui.GuiService.ShowMessage(Gui.Localize("%ConfirmCancelReclaimDescription"), MessageBoxType.IMPORTANT, OnCancelReclaimConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
    }

    private void OnCancelReclaimConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            // Looked up again when the player confirms rather than captured when the prompt
            // opened.
            ReclaimMothershipFleetAction action = GetOngoingAction();
            Gui.AssertNotNull(action);
            Order order = new OrderCancelEntityAction(Gui.PlayerEmpire.Index, action.Id, false);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    private void WreckedMothership_StateChanged(object sender, System.EventArgs e)
    {
        var wreckedMothership = sender as WreckedMothership;
        // A completed wreck is not refreshed.
        if (!wreckedMothership.IsCompleted)
        {
            this.Refresh();
        }
    }

    private WreckedMothership privateWreckedMothership;
    public WreckedMothership WreckedMothership
    {
        get
        {
            return this.privateWreckedMothership;
        }

        set
        {
            // The old wreck is unhooked before the new one is stored, so only the current wreck
            // can trigger Refresh.
            if (this.privateWreckedMothership != null)
            {
                this.privateWreckedMothership.StateChanged -= WreckedMothership_StateChanged;
                this.GuiShip = null;
            }

            this.privateWreckedMothership = value;
            if (this.privateWreckedMothership != null)
            {
                this.privateWreckedMothership.StateChanged += WreckedMothership_StateChanged;
                // GuiShip is rebuilt from the wreck's Mothership on each assignment and is null
                // while no wreck is set.
                this.GuiShip = new GuiShip(this.privateWreckedMothership.Mothership);
            }
        }
    }
}
