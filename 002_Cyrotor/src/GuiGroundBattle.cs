/*
 * Holds the data of a ground battle for the GUI, either taken from a resolved GroundBattle or
 * assembled from a fleet and a defender as a preview. It answers manpower and troop counts for
 * each opponent: final values from the battle report when there is one, otherwise initial values
 * from the spawn report. GuiGroundBattleStarSystemAction ties an entity action to one of these
 * battles, so both can be queried through IGroundBattleInfoProvider.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiGroundBattle : IGroundBattleInfoProvider
{
    /// <summary>
    /// Builds the view from an existing battle, so it is never a preview and the attacker's fleet
    /// GUID is known.
    /// </summary>
    public GuiGroundBattle(GroundBattle groundBattle)
    {
        this.Attacker = groundBattle.AttackerEmpire;
        this.DisplayedAttacker = groundBattle.DisplayedAttackerEmpire;
        this.AttackerFleetGUID = groundBattle.AttackerFleetGUID;
        this.Defender = groundBattle.DefenderColonizedStarSystem;
        this.SpawnReport = groundBattle.SpawnReport;
        this.BattleReport = groundBattle.BattleReport;
        this.IsPreview = false;
    }

    /// <summary>
    /// Builds a preview from a fleet and a defender. AttackerFleetGUID keeps its default value, and
    /// BattleReport may be null when no simulation result exists.
    /// </summary>
    public GuiGroundBattle(Fleet fleet, ColonizedStarSystem defender, GroundBattleSpawnReport spawnReport,
        GroundBattleBattleReport battleReport = null, bool preview = true)
    {
        this.Attacker = fleet.Empire;
        this.DisplayedAttacker = fleet.DisplayedEmpire;
        this.Defender = defender;
        this.SpawnReport = spawnReport;
        this.BattleReport = battleReport;
        this.IsPreview = preview;
    }

    public GameEntityGUID AttackerFleetGUID { get; private set; }

    public Empire Attacker { get; private set; }

    public Empire DisplayedAttacker { get; private set; }

    public ColonizedStarSystem Defender { get; private set; }

    public GroundBattleSpawnReport SpawnReport { get; private set; }

    public GroundBattleBattleReport BattleReport { get; private set; }

    public bool IsValid
    {
        // BattleReport is not required, because the query methods fall back to the spawn report
        // when it is null.
        get { return this.Attacker != null && this.DisplayedAttacker != null && this.Defender != null && this.SpawnReport != null; }
    }

    GuiGroundBattle IGroundBattleInfoProvider.GuiGroundBattle
    {
        get { return this; }
    }

    private bool IsPreview { get; set; }

    /// <summary>
    /// The opponent enum value is cast to an int and used as an array index. Values are floored
    /// before formatting, for example 12.7 manpower shows as "12".
    /// </summary>
    public string GetManpowerAmountToShow(GroundBattleOpponent opponent)
    {
        if (this.BattleReport != null)
        {
            return System.Math.Floor(BattleReport.OpponentFinalManPowers[(int)opponent]).ToString();
        }
        else
        {
            var opponentManpower = SpawnReport.OpponentInitManPowers[(int)opponent];
            return System.Math.Floor(opponentManpower).ToString();
        }
    }

    public string GetTroopTypeAmountToShow(GroundBattleOpponent opponent, GroundBattleTroopType troopType)
    {
        Empire empire;
        bool isAttacker;
        bool isPlayer;
        if (opponent == GroundBattleOpponent.Attacker)
        {
            empire = this.DisplayedAttacker;
            // The troop is built from the displayed attacker empire, while the player check uses
            // the real attacker empire.
            isPlayer = this.Attacker == Gui.PlayerEmpire;
            isAttacker = true;
        }
        else
        {
            empire = this.Defender.Empire;
            isPlayer = this.Defender.Empire == Gui.PlayerEmpire;
            isAttacker = false;
        }

        var groundCombatTroop = new GuiTroop(empire, troopType, isAttacker, isPlayer);
        // Troop types the empire has not unlocked show "-" instead of a count.
        if (!groundCombatTroop.IsUnlocked())
            return "-";

        if (BattleReport != null)
        {
            // Final counts are taken from the last recorded round of the battle report.
            return BattleReport.Rounds[BattleReport.RoundsCount - 1].OpponentTroopTypeFinalCounts[(int)opponent].Array[(int)troopType].ToString();
        }
        else
        {
            return SpawnReport.OpponentTroopTypeInitCounts[(int)opponent][(int)troopType].ToString();
        }
    }
}

/// <summary>
/// Entity action that carries the ground battle it was created for. The constructor asserts that
/// the battle is not null.
/// </summary>
public class GuiGroundBattleStarSystemAction : GuiEntityAction, IGroundBattleInfoProvider
{
    public GuiGroundBattleStarSystemAction(EntityActionDefinition entityActionDefinition, ActionCategory category, GuiGroundBattle guiGroundBattle, string description = null)
        : base(entityActionDefinition, category, description)
    {
        Gui.AssertNotNull(guiGroundBattle);

        this.GuiGroundBattle = guiGroundBattle;
    }

    public GuiGroundBattle GuiGroundBattle { get; private set; }
}
