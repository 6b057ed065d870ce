/*
 * Shows one reinforcement garrison during battle setup, with select, expand and include toggles.
 * Bind records whether the player controls the garrison; if not, it disables selection and the
 * ship table and hides the include toggle. The expand state is kept per garrison GUID on the setup
 * window's NotificationBattleSetup. Refresh derives the toggle states from that notification and
 * the garrison data, and sets opacities. The select and include callbacks only forward a message
 * to the client and change no state here.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;
using Cyrotor.Unity.Gui;


public class ReinforcementGarrisonSetupPanel : BattleGarrisonPanel
{
    public AgeControlToggle SelectToggle;
    public AgeControlToggle ExpandToggle;
    public AgeControlToggle IncludeToggle;

    private NotificationBattleSetup notificationBattleSetup;
    private bool isPlayerControlled;


    /// <summary>
    /// An overload with an extra flag rather than an override. Refresh dereferences
    /// notificationBattleSetup, so this overload must be the one used.
    /// </summary>
    public void Bind(GuiBattleGarrison guiBattleGarrison, GameObject client, Empire otherEmpire, bool isPlayerControlled)
    {
        base.Bind(guiBattleGarrison, client, otherEmpire);

        this.isPlayerControlled = isPlayerControlled;
        var battleSetupNotificationWindow = Gui.GuiService.GetWindow<BattleSetupNotificationWindow>(true);
        this.notificationBattleSetup = battleSetupNotificationWindow.GuiNotification as NotificationBattleSetup;

        bool expandState;
        if (this.notificationBattleSetup.ExpandToggleStatesByReinforcements.TryGetValue(this.privateGuiBattleGarrisons[0].GUID, out expandState))
        {
            this.ExpandToggle.State = expandState;
        }
        else
        {
            // Garrisons with no stored state start expanded.
            this.ExpandToggle.State = true;
        }

        this.SelectToggle.Enable = isPlayerControlled;
        this.IncludeToggle.Visible = isPlayerControlled;
        this.BattleShipItemsTable.Enable = isPlayerControlled;
    }

    public override void Unbind()
    {
        this.notificationBattleSetup = null;
        base.Unbind();
    }

    #region GuiBehaviour Members

    protected override void Refresh()
    {
        base.Refresh();

        this.BattleShipItemsTable.Visible = this.ExpandToggle.State;
        this.AgeTransform.FitToLastVisibleChildVertically();
        // On only when the notification's selected setup refers to this garrison's GUID; a null
        // selection turns it off.
        this.SelectToggle.State = (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup != null && this.notificationBattleSetup.SelectedReinforcementGarrisonSetup.GarrisonGUID == this.privateGuiBattleGarrisons[0].GUID);
        this.IncludeToggle.State = this.privateGuiBattleGarrisons[0].GarrisonData.FullyInvolvedInEncounter;

        // Player-controlled: the title is full opacity when the garrison is fully involved in the
        // encounter, otherwise half, and each ship follows IsReallyIncluded. Not
        // player-controlled: the title, table and ships are all at half opacity.
        if (this.isPlayerControlled)
        {
            this.GarrisonTitle.AgeTransform.Alpha = this.privateGuiBattleGarrisons[0].GarrisonData.FullyInvolvedInEncounter ? 1f : 0.5f;

            if (this.BattleShipItemsTable.Visible)
            {
                this.BattleShipItemsTable.Alpha = 1f;

                BattleShipItem[] battleShipItems = this.BattleShipItemsTable.GetChildren<BattleShipItem>(true).ToArray();
                foreach (BattleShipItem battleShipItem in battleShipItems)
                {
                    battleShipItem.AgeTransform.Alpha = battleShipItem.GuiBattleShip.IsReallyIncluded ? 1f : 0.5f;
                }
            }
        }
        else
        {
            this.GarrisonTitle.AgeTransform.Alpha = 0.5f;

            if (this.BattleShipItemsTable.Visible)
            {
                this.BattleShipItemsTable.Alpha = 0.5f;

                BattleShipItem[] battleShipItems = this.BattleShipItemsTable.GetChildren<BattleShipItem>(true).ToArray();
                foreach (BattleShipItem battleShipItem in battleShipItems)
                {
                    battleShipItem.AgeTransform.Alpha = 0.5f;
                }
            }
        }
    }
    #endregion

    #region Callbacks

    private void OnSwitchSelectCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessageNullable("OnReinforcementGarrisonSelected", this);
        }
    }

    private void OnSwitchExpandCb(GameObject obj = null)
    {
        this.BattleShipItemsTable.Visible = this.ExpandToggle.State;
        this.AgeTransform.FitToLastVisibleChildVertically();

        // Updates the stored state or adds it on first toggle, so the next Bind for this garrison
        // restores it.
        if (this.notificationBattleSetup.ExpandToggleStatesByReinforcements.ContainsKey(this.privateGuiBattleGarrisons[0].GUID))
        {
            this.notificationBattleSetup.ExpandToggleStatesByReinforcements[this.privateGuiBattleGarrisons[0].GUID] = this.ExpandToggle.State;
        }
        else
        {
            this.notificationBattleSetup.ExpandToggleStatesByReinforcements.Add(this.privateGuiBattleGarrisons[0].GUID, this.ExpandToggle.State);
        }

        if (this.client != null)
        {
            this.client.SendMessage("OnReinforcementGarrisonPanelExpanded", this);
        }
    }

    private void OnSwitchIncludeCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            // Passes the include toggle's new state along with the panel.
            this.client.SendMessageNullable("OnReinforcementGarrisonIncluded", this, this.IncludeToggle.State);
        }
    }
    #endregion
}
