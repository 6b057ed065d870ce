/*
 * After the base refresh, this rebinds the garrison sub-panel on every refresh. It unbinds and
 * hides it, binds it to the other empire's battle garrisons with this panel's game object, then
 * shows and refreshes it at once.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class EnemyBattleGroupSetupPanel : BattleGroupSetupPanel
{
    public BattleGarrisonPanel BattleGarrisonPanel;

    protected override void Refresh()
    {
        base.Refresh();

        // Bind the battle garrison to the battle panel.       
        this.BattleGarrisonPanel.Unbind();
        this.BattleGarrisonPanel.Hide(true);
        this.BattleGarrisonPanel.Bind(this.mainGuiBattleGarrisons, this.gameObject, this.OtherEmpire);
        this.BattleGarrisonPanel.Show(true);
        this.BattleGarrisonPanel.RefreshNow();
    }
}
