/// <summary>
/// Exposes one read-only GuiGroundBattle.
/// </summary>
public interface IGroundBattleInfoProvider
{
    GuiGroundBattle GuiGroundBattle { get; }
}
