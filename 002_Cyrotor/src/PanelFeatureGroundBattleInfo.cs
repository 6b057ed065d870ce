/*
 * Shows a ground battle as two opponent items, one bound as attacker and one as defender, both
 * seen from the player's empire. A null target or a target of the wrong type fails and hides the
 * panel. An invalid battle only hides it.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureGroundBattleInfo : GuiPanelFeatureContainer
{
  public GroundBattleOpponentItem AttackerItem;
  public GroundBattleOpponentItem DefenderItem;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    this.subPanelFeaturesParams.Clear();
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      IGroundBattleInfoProvider battleInfoProvider = target as IGroundBattleInfoProvider;
      if (battleInfoProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IGroundBattleInfoProvider.", this.target);
      }
      else
      {
        if (!battleInfoProvider.GuiGroundBattle.IsValid)
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          Empire playerEmpire = Gui.PlayerEmpire;
          // Both items are unbound before binding again, so any earlier binding is detached first.
          this.AttackerItem.Unbind();
          this.DefenderItem.Unbind();
          this.AttackerItem.Bind(battleInfoProvider.GuiGroundBattle, GroundBattleOpponent.Attacker, playerEmpire);
          this.DefenderItem.Bind(battleInfoProvider.GuiGroundBattle, GroundBattleOpponent.Defender, playerEmpire);
        }
      }
    }
  }
}
