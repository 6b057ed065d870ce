/*
 * Shows a population score stock and its net change, picking one of three localized formats by the
 * sign of the change. A null or wrong target fails and hides the panel.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class PanelFeaturePopulationScore : GuiPanelFeature
{
  public AgePrimitiveLabel ScoreLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPopulationScoreProvider populationScoreProvider = this.target as IPopulationScoreProvider;
      if (populationScoreProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPopulationScoreProvider.", new object[1] { this.target });
      }
      else
      {
        float populationScoreStock = populationScoreProvider.PopulationScoreStock;
        float netPopulationScore = populationScoreProvider.NetPopulationScore;
        // A net of 3 uses the positive format with the stock and 3, and -3 uses the negative
        // format. Exactly 0 uses the neutral format, which receives only the stock.
        if ((double) netPopulationScore > 0.0)
          this.ScoreLabel.Text = Gui.Localize("%PanelFeaturePopulationScorePositiveFormat", populationScoreStock.ToString(0, false, true), netPopulationScore.ToString(0, false, true));
        else if ((double) netPopulationScore < 0.0)
          this.ScoreLabel.Text = Gui.Localize("%PanelFeaturePopulationScoreNegativeFormat", populationScoreStock.ToString(0, false, true), netPopulationScore.ToString(0, false, true));
        else
          this.ScoreLabel.Text = Gui.Localize("%PanelFeaturePopulationScoreNeutralFormat", populationScoreStock.ToString(0, false, true));
      }
    }
  }
}
