/*
 * Shows how many population units the player can see on the target, with a title chosen by the
 * provider's count context.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePopulation : GuiPanelFeature
{
  public AgePrimitiveLabel Label;
  public AgePrimitiveLabel PopulationCount;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPopulationCountProvider populationCountProvider = this.target as IPopulationCountProvider;
      if (populationCountProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPopulationCountProvider.", new object[1] { this.target });
        return;
      }
      int visiblePopulationCount = populationCountProvider.GetVisiblePopulationCount(Gui.PlayerEmpire);
      // A negative count hides the panel, while zero is still shown.
      if (visiblePopulationCount < 0)
      {
        this.AgeTransform.Visible = false;
      }
      else
      {
        // The key embeds the context, so a context X reads "%PanelFeaturePopulationCountXTitle".
        this.Label.Text = Gui.Localize("%PanelFeaturePopulationCount" + populationCountProvider.PopulationCountContext + "Title");
        this.PopulationCount.Text = visiblePopulationCount.ToString();
      }
    }
  }
}
