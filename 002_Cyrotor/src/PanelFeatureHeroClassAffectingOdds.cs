/*
 * Shows the text describing what affects hero class odds. A null target or a target of the wrong
 * type fails and hides the panel. Empty text hides the panel without failing.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeroClassAffectingOdds : GuiPanelFeature
{
  public AgePrimitiveLabel ModifiersLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      IHeroClassAffectingOddsProvider oddsProvider = this.target as IHeroClassAffectingOddsProvider;
      if (oddsProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IPoliticsScoreModifiersProvider.", this.target);
      }
      else
      {
        if (string.IsNullOrEmpty(oddsProvider.AffectedBy))
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          this.ModifiersLabel.Text = oddsProvider.AffectedBy;
          // The height is the label plus its top and bottom margins, raised to at least
          // minimumHeight. For example, 4 + 40 + 4 = 48, and with a minimumHeight of 60 the result
          // is 60.
          this.AgeTransform.Height = this.ModifiersLabel.AgeTransform.PixelMarginTop + this.ModifiersLabel.AgeTransform.Height + this.ModifiersLabel.AgeTransform.PixelMarginBottom;
          this.AgeTransform.Height = Mathf.Max(this.AgeTransform.Height, this.minimumHeight);
        }
      }
    }
  }
}
