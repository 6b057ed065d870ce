/*
 * Shows a political modifier string and sizes the panel to its label. A missing provider or empty
 * text hides the panel. A non-empty value sets it visible again, because an earlier bind may have
 * hidden it.
 */
using Cyrotor.Unity.Gui;

public class PanelFeaturePoliticalModifier : GuiPanelFeature
{
  public AgePrimitiveLabel Value;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPoliticalModifierProvider politicalModifierProvider = this.target as IPoliticalModifierProvider;
      if (politicalModifierProvider == null)
      {
        this.AgeTransform.Visible = false;
      }
      else
      {
        string politicalModifier = politicalModifierProvider.PoliticalModifier;
        if (string.IsNullOrEmpty(politicalModifier))
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          this.AgeTransform.Visible = true;
          this.Value.Text = politicalModifier;
          // The height is the label plus both of its margins, e.g. 2 + 20 + 2 = 24.
          this.AgeTransform.Height = this.Value.AgeTransform.PixelMarginTop + this.Value.AgeTransform.Height + this.Value.AgeTransform.PixelMarginBottom;
        }
      }
    }
  }
}
