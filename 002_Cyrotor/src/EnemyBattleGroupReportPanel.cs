/*
 * Adds the opposing empire's garrison to the battle group report: on every refresh, the garrison
 * panel is unbound, hidden, bound to mainGuiBattleGarrisons and OtherEmpire, then shown and
 * refreshed right away.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EnemyBattleGroupReportPanel : BattleGroupReportPanel
{
    #region Public Variables
    public BattleGarrisonPanel BattleGarrisonPanel;
    public AgePrimitiveLabel CamouflageRevealedLabel;
    #endregion

    #region Protected / Override Methods
    protected override void Refresh()
    {
        base.Refresh();
       
        // Refresh the enemy garrison panel
        BattleGarrisonPanel.Unbind();
        BattleGarrisonPanel.Hide(true);
        BattleGarrisonPanel.Bind(this.mainGuiBattleGarrisons, this.gameObject, OtherEmpire);
        BattleGarrisonPanel.Show(true);
        BattleGarrisonPanel.RefreshNow();
    }
    #endregion
}
