/*
 * Shows one reinforcement garrison in a battle report, with an expand toggle that shows or hides
 * its ship list. The expand state is kept per garrison GUID on the report window's
 * NotificationBattleReport, so it outlives this panel's binding. Bind restores that state,
 * defaulting to expanded, and the expand callback writes it back and tells the client. Refresh
 * dims ships that are not really included.
 */
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Gui;


public class ReinforcementGarrisonReportPanel : BattleGarrisonPanel
{
    public AgeControlToggle ExpandToggle;

    private NotificationBattleReport notificationBattleReport;


    #region IBattleGarrisonPanel Members

    public override void Bind(GuiBattleGarrison guiBattleGarrison, GameObject client, Empire otherEmpire)
    {
        base.Bind(guiBattleGarrison, client, otherEmpire);

        var battleReportNotificationWindow = Gui.GuiService.GetWindow<BattleReportNotificationWindow>(true);
        // The as cast yields null when the window's notification is not a battle report.
        this.notificationBattleReport = battleReportNotificationWindow.GuiNotification as NotificationBattleReport;

        bool expandState;
        // Keyed on the first bound garrison's GUID, so base.Bind must leave at least one entry in
        // privateGuiBattleGarrisons.
        if (this.notificationBattleReport.ExpandToggleStatesByReinforcements.TryGetValue(this.privateGuiBattleGarrisons[0].GUID, out expandState))
        {
            this.ExpandToggle.State = expandState;
        }
        else
        {
            this.ExpandToggle.State = true;
        }

        this.BattleShipItemsTable.Enable = false;
    }

    public override void Unbind()
    {
        this.notificationBattleReport = null;
        base.Unbind();
    }

    #endregion

    #region GuiBehaviour Members

    protected override void Refresh()
    {
        base.Refresh();

        this.BattleShipItemsTable.Visible = this.ExpandToggle.State;
        this.AgeTransform.FitToLastVisibleChildVertically();

        if (this.BattleShipItemsTable.Visible)
        {
            BattleShipItem[] battleShipItems = this.BattleShipItemsTable.GetChildren<BattleShipItem>(true).ToArray();
            foreach (BattleShipItem battleShipItem in battleShipItems)
            {
                // Full opacity for ships that are really included, half opacity for the rest.
                battleShipItem.AgeTransform.Alpha = battleShipItem.GuiBattleShip.IsReallyIncluded ? 1f : 0.5f;
            }
        }
    }
    #endregion

    #region Callbacks

    private void OnSwitchExpandCb(GameObject obj = null)
    {
        this.BattleShipItemsTable.Visible = this.ExpandToggle.State;
        this.AgeTransform.FitToLastVisibleChildVertically();

        // Updates the stored state or adds it on first toggle, so the next Bind for this garrison
        // restores it.
        if (this.notificationBattleReport.ExpandToggleStatesByReinforcements.ContainsKey(this.privateGuiBattleGarrisons[0].GUID))
        {
            this.notificationBattleReport.ExpandToggleStatesByReinforcements[this.privateGuiBattleGarrisons[0].GUID] = this.ExpandToggle.State;
        }
        else
        {
            this.notificationBattleReport.ExpandToggleStatesByReinforcements.Add(this.privateGuiBattleGarrisons[0].GUID, this.ExpandToggle.State);
        }

        if (this.client != null)
        {
            // Lets the client react to the size change after the panel height has been refitted.
            this.client.SendMessage("OnReinforcementGarrisonPanelExpanded", this);
        }
    }

    #endregion
}
