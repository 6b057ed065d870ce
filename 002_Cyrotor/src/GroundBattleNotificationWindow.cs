/*
 * Base window for ground-battle notifications that puts the player on the left and the opposing
 * empire on the right. Subclasses supply the battle through GroundBattle and the line binding
 * through BindTroopLine. On show, this class binds the two info panels; on end of hide, it hides
 * them. Each Refresh sets the title, refreshes both panels and rebuilds both troop tables. The
 * side properties all branch on whether the player is the attacker.
 */
using UnityEngine;

public partial class GroundBattleNotificationWindow : NotificationWindow
{
    public Transform LeftTroopLinePrefab;
    public Transform RightTroopLinePrefab;

    public AgePrimitiveLabel BattleTitle;
    public BattleGroupInfoPanel LeftBattleGroupInfoPanel;
    public BattleGroupInfoPanel RightBattleGroupInfoPanel;
    public AgeTransform BattleDisk;
    public BattlePowerGauge BattlePowerGauge;

    public AgePrimitiveLabel LeftManpowerValueLabel;
    public AgeTransform LeftTroopsTable;
    public AgeTransform LeftFooter;
    public AgePrimitiveLabel LeftReinforcementValueLabel;

    public AgePrimitiveLabel RightManpowerValueLabel;
    public AgeTransform RightTroopsTable;
    public AgeTransform RightFooter;
    public AgePrimitiveLabel RightReinforcementValueLabel;

    /// <summary>
    /// Returns null here, and the side properties assert it is not null, so a subclass must
    /// override it before the window is shown.
    /// </summary>
    protected virtual GroundBattle GroundBattle
    {
        get { return null; }
    }

    protected Empire LeftEmpire
    {
        get { return Gui.PlayerEmpire; }
    }

    /// <summary>
    /// When the player attacks, this is the battle's DisplayedAttackerEmpire; otherwise it is the
    /// player.
    /// </summary>
    protected Empire DisplayedLeftEmpire
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            return (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire) ? this.GroundBattle.DisplayedAttackerEmpire : Gui.PlayerEmpire;
        }
    }

    /// <summary>
    /// When the player attacks, DisplayedRightEmpire and RightEmpire both give the defender. When
    /// the player defends, the first gives DisplayedAttackerEmpire and the second gives
    /// AttackerEmpire.
    /// </summary>
    protected Empire DisplayedRightEmpire
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            return (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire) ? this.GroundBattle.DefenderEmpire : this.GroundBattle.DisplayedAttackerEmpire;
        }
    }

    protected Empire RightEmpire
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            return (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire) ? this.GroundBattle.DefenderEmpire : this.GroundBattle.AttackerEmpire;
        }
    }

    /// <summary>
    /// Manpower slots follow battle roles, with the attacker at 0 and the defender at 1. The
    /// player's slot is therefore 0 when attacking and 1 when defending.
    /// </summary>
    protected int LeftEmpireManpowerIndex
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            return (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire) ? 0 : 1;
        }
    }

    protected int RightEmpireManpowerIndex
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);
            return (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire) ? 1 : 0;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Panels are bound after base.OnBeginShow. The left panel gets the player, and the right
        // panel gets the displayed right empire.
        this.LeftBattleGroupInfoPanel.Bind(this.GroundBattle, this.LeftEmpire);
        this.LeftBattleGroupInfoPanel.Show(true);

        this.RightBattleGroupInfoPanel.Bind(this.GroundBattle, this.DisplayedRightEmpire);
        this.RightBattleGroupInfoPanel.Show(true);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.LeftBattleGroupInfoPanel.Hide(true);
        this.RightBattleGroupInfoPanel.Hide(true);
    }

    protected override void Refresh()
    {
        base.Refresh();

        // BATTLE TITLE
        this.BattleTitle.Text = this.GuiNotification.GetTitle();

        // LEFT BATTLE GROUP INFO PANEL
        this.LeftBattleGroupInfoPanel.RefreshNow();

        // RIGHT BATTLE GROUP INFO PANEL
        this.RightBattleGroupInfoPanel.RefreshNow();

        this.RefreshTroops();
    }

    protected virtual void RefreshTroops()
    {
        var leftGuiTroops = new System.Collections.Generic.List<GuiTroop>();
        var rightGuiTroops = new System.Collections.Generic.List<GuiTroop>();

        // Each table gets exactly one line per GroundBattleTroopType value, in enum order. The
        // third GuiTroop argument is true when that side's empire is the attacker, and the fourth
        // is true only for the left side.
        foreach (GroundBattleTroopType type in System.Enum.GetValues(typeof(GroundBattleTroopType)))
        {
            leftGuiTroops.Add(new GuiTroop(this.GroundBattle.AttackerEmpire == this.LeftEmpire ? this.LeftEmpire : this.DisplayedLeftEmpire, type, this.LeftEmpire == this.GroundBattle.AttackerEmpire, true));
            rightGuiTroops.Add(new GuiTroop(this.DisplayedRightEmpire, type, this.RightEmpire == this.GroundBattle.AttackerEmpire, false));
        }

        // Each table reserves one child per troop from its own prefab, then binds the lines
        // through BindTroopLine and arranges them.
        this.LeftTroopsTable.ReserveChildren(leftGuiTroops.Count, this.LeftTroopLinePrefab, "TroopLine");
        this.LeftTroopsTable.RefreshChildrenIList(leftGuiTroops, this.BindTroopLine);
        this.LeftTroopsTable.ArrangeChildren();

        this.RightTroopsTable.ReserveChildren(rightGuiTroops.Count, this.RightTroopLinePrefab, "TroopLine");
        this.RightTroopsTable.RefreshChildrenIList(rightGuiTroops, this.BindTroopLine);
        this.RightTroopsTable.ArrangeChildren();
    }

    /// <summary>
    /// Binds one troop line of a side's table. Like GroundBattle, it is the subclasses' to fill: the
    /// setup shows the counts about to fight, the report those before and after the battle.
    /// </summary>
    protected virtual void BindTroopLine(AgeTransform tableItem, GuiTroop guiTroop, int index)
    {
    }

    protected override void OnShowLocationCb(GameObject obj = null)
    {
        var battle = this.GroundBattle;
        var starSystemNode = battle.DefenderNode;

        // Without a defender node there is no position to move to, so nothing happens and the
        // notification stays open. Otherwise the galaxy view moves to the node and the
        // notification is toggled.
        if (starSystemNode == null)
        {
            return;
        }

        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(starSystemNode.GalaxyPosition);
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
    }

    /// <summary>
    /// Sets Dirty regardless of the scale value passed in.
    /// </summary>
    private void OnApplyHighDefinition(float scale)
    {
        base.Dirty = true;
    }
}
