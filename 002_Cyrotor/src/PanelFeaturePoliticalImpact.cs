/*
 * Shows which politics an item affects, as either the politics title or its symbol depending on
 * DisplayName. Only a null target fails; a wrong target type or an empty politics name just hides
 * the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeaturePoliticalImpact : GuiPanelFeature
{
  public bool DisplayName = true;
  public AgeTransform ImpactSymbol;
  public AgePrimitiveLabel PoliticsLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPoliticalImpactProvider politicalImpactProvider = this.target as IPoliticalImpactProvider;
      if (politicalImpactProvider == null)
      {
        this.AgeTransform.Visible = false;
      }
      else
      {
        StaticString impactedPoliticsName = politicalImpactProvider.ImpactedPoliticsName;
        if (StaticString.IsNullOrEmpty(impactedPoliticsName))
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          this.AgeTransform.Visible = true;
          if (this.DisplayName)
            this.PoliticsLabel.Text = Gui.GuiWrapperProviderService.GetGuiPolitics(impactedPoliticsName).Title;
          else
            this.PoliticsLabel.Text = Gui.GuiWrapperProviderService.GetGuiPolitics(impactedPoliticsName).SymbolString;
          // The symbol's right margin becomes the full space the label takes, e.g. a label width
          // of 50 and a right margin of 4 give 54.
          this.ImpactSymbol.PixelMarginRight = this.PoliticsLabel.AgeTransform.Width + this.PoliticsLabel.AgeTransform.PixelMarginRight;
        }
      }
    }
  }
}
