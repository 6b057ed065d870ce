/*
 * Sets one label to the title that Gui.GetTitle returns for the name of the provider's current
 * happiness status. A null target or a target that is not a happiness provider fails and hides the
 * panel.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHappinessStatus : GuiPanelFeature
{
  public AgePrimitiveLabel HappinessStatusTitle;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      IHappinessProvider happinessProvider = this.target as IHappinessProvider;
      if (happinessProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IHappinessProvider.", this.target);
      }
      else
        this.HappinessStatusTitle.Text = Gui.GetTitle(happinessProvider.CurrentHappinessStatus.Name);
    }
  }
}
