/*
 * SwitchBattleDisplayMode records the mode and turns it into a show or hide of exactly one panel,
 * with each mode and its end acting on the same panel. Several panels can therefore be visible at
 * once until their ends arrive. Showing the screen tells every flotilla and squadron card
 * controller found in the scene. Hiding tells them again, hides all three panels and forgets the
 * selected ship item. A null panel is skipped everywhere.
 */
using UnityEngine;

/// <summary>
/// The space battle screen that a replayed encounter shows over its arena. The encounter queues
/// display modes in time (introduction, main phase, outcome, each with its end) and switches them
/// here: a mode shows its panel, its end hides it. While the screen is shown the battle cards use
/// their holders' visibility distances; a click on a ship of the battle state selects it.
/// </summary>
public class BattleScreen : GuiWindow
{
    public enum BattleDisplayMode
    {
        Introduction,
        IntroductionEnd,
        Main,
        MainEnd,
        Outcome,
        OutcomeEnd
    }

    public GuiPanel IntroductionPanel;

    public GuiPanel MainPanel;

    public GuiPanel OutcomePanel;

    private BattleStateShipItem selectedShipItem;

    public GalaxyEncounter GalaxyEncounter { get; set; }

    public BattleDisplayMode CurrentBattleDisplayMode { get; private set; }

    public void SwitchBattleDisplayMode(BattleDisplayMode battleDisplayMode)
    {
        // The mode is recorded even when its panel is unassigned.
        this.CurrentBattleDisplayMode = battleDisplayMode;
        switch (battleDisplayMode)
        {
            case BattleDisplayMode.Introduction:
                BattleScreen.SetPanelVisible(this.IntroductionPanel, true);
                break;
            case BattleDisplayMode.IntroductionEnd:
                BattleScreen.SetPanelVisible(this.IntroductionPanel, false);
                break;
            case BattleDisplayMode.Main:
                BattleScreen.SetPanelVisible(this.MainPanel, true);
                break;
            case BattleDisplayMode.MainEnd:
                BattleScreen.SetPanelVisible(this.MainPanel, false);
                break;
            case BattleDisplayMode.Outcome:
                BattleScreen.SetPanelVisible(this.OutcomePanel, true);
                break;
            case BattleDisplayMode.OutcomeEnd:
                BattleScreen.SetPanelVisible(this.OutcomePanel, false);
                break;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Object.FindObjectsOfType returns only active objects, so card controllers on inactive
        // objects are not told; the scene is searched again on every show and hide.
        foreach (BattleFlotillaCardController controller in Object.FindObjectsOfType<BattleFlotillaCardController>())
        {
            controller.OnShowBattleScreen();
        }
        foreach (BattleSquadronCardController controller in Object.FindObjectsOfType<BattleSquadronCardController>())
        {
            controller.OnShowBattleScreen();
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        foreach (BattleFlotillaCardController controller in Object.FindObjectsOfType<BattleFlotillaCardController>())
        {
            controller.OnHideBattleScreen();
        }
        foreach (BattleSquadronCardController controller in Object.FindObjectsOfType<BattleSquadronCardController>())
        {
            controller.OnHideBattleScreen();
        }
        // Every panel is hidden whatever the current mode, so the next show starts with none
        // visible until a mode is switched again; CurrentBattleDisplayMode keeps its last value.
        BattleScreen.SetPanelVisible(this.IntroductionPanel, false);
        BattleScreen.SetPanelVisible(this.MainPanel, false);
        BattleScreen.SetPanelVisible(this.OutcomePanel, false);
        this.selectedShipItem = null;
    }

    private static void SetPanelVisible(GuiPanel panel, bool visible)
    {
        if (panel == null)
        {
            return;
        }
        if (visible)
        {
            panel.Show();
        }
        else
        {
            panel.Hide();
        }
    }

    private void OnBattleStateShipItemClicked(BattleStateShipItem shipItem)
    {
        // Only a different previous item is untoggled, so clicking the selected item again leaves
        // it on; through this path at most one item is kept on.
        if (this.selectedShipItem != null && this.selectedShipItem != shipItem)
        {
            this.selectedShipItem.SelectionToggle.State = false;
        }
        this.selectedShipItem = shipItem;
        shipItem.SelectionToggle.State = true;
    }
}
