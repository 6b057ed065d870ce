/*
 * Shows the target's happiness value in one label. The provider's value is scaled by 0.01, so 250
 * becomes 2.5, then formatted by the ToString extension with the arguments 0, true and false, and
 * followed by the "[happinessColored]" tag. A null target or a target that is not a happiness
 * provider fails and hides the panel.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class PanelFeatureHappiness : GuiPanelFeature
{
  public AgePrimitiveLabel HappinessValue;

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
        this.HappinessValue.Text = (0.01f * happinessProvider.HappinessValue).ToString(0, true, false) + "[happinessColored]";
    }
  }
}
