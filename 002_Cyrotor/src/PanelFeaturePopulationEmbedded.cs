/*
 * Shows a population's icon and title, and queues one sub-panel for that population's definition.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeaturePopulationEmbedded : GuiPanelFeatureContainer
{
  public AgePrimitiveImage PopulationIcon;
  public AgePrimitiveLabel PopulationTitle;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    // Cleared on every bind before any check, so a failing or hidden bind keeps no sub-panel from
    // the previous target.
    this.subPanelFeaturesParams.Clear();
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPopulationDefinitionProvider populationDefinitionProvider = target as IPopulationDefinitionProvider;
      if (populationDefinitionProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPopulationProvider.", new object[1] { this.target });
      }
      else
      {
        GuiPopulationDefinition populationDefinition = populationDefinitionProvider.GuiPopulationDefinition;
        // A provider without a definition hides the panel instead of failing.
        if (populationDefinitionProvider.GuiPopulationDefinition == null)
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          this.PopulationIcon.Image = populationDefinition.GetImage(Gui.ImageSize.Small);
          this.PopulationTitle.Text = populationDefinition.GetFullTitle(false, true);
          // The sub-panel uses the "PopulationEmbedded" tooltip description, the definition's
          // title, the definition itself as target and this panel's context.
          this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) "PopulationEmbedded"), populationDefinition.Title, populationDefinition, this.context));
        }
      }
    }
  }
}
