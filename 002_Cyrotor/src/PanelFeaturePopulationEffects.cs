/*
 * Adds a remaining-duration line to the base effects panel, shown only for a boosted target. The
 * label is emptied when it is hidden. LabelParent is rearranged after either branch so its layout
 * follows the label's visibility.
 */
using Cyrotor.Unity.Gui;

public class PanelFeaturePopulationEffects : PanelFeatureEffects
{
  public AgePrimitiveLabel Label;
  public AgeTransform LabelParent;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IBoostStatusProvider boostStatusProvider = target as IBoostStatusProvider;
      if (boostStatusProvider != null && boostStatusProvider.IsBoosted)
      {
        this.Label.Visible = true;
        this.Label.Text = Gui.Localize("%PanelFeaturePopulationEffectsDuration", boostStatusProvider.RemainingTurns);
      }
      else
      {
        this.Label.Visible = false;
        this.Label.Text = string.Empty;
      }
      this.LabelParent.ArrangeChildren(false);
    }
  }
}
