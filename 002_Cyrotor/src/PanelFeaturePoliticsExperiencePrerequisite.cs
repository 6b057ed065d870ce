/*
 * Shows a politics experience requirement as a rank title plus a gauge comparing required and
 * current experience. Bind needs a prerequisite provider as target and a simulation object wrapper
 * as context. It scans the prerequisites for the first politics experience prerequisite, colors
 * its title when the context fails it, and sets the gauge and marker from it. With no such
 * prerequisite it shows a minimal neutral rank and empties the gauge; with a null prerequisite
 * array it hides the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeaturePoliticsExperiencePrerequisite : GuiPanelFeature
{
  public Transform ExperienceMarkerPrefab;
  public AgeTransform ExperienceMarkersGroup;
  public AgeTransform PoliticsCurrentExperienceMarker;
  public AgeTransform PoliticsExperienceGauge;
  public AgePrimitiveLabel PoliticsExperienceValue;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPrerequisiteProvider prerequisiteProvider = this.target as IPrerequisiteProvider;
      if (prerequisiteProvider == null)
      {
        FailAndHide("Target '{0}' is not a Cyrotor.Unity.Framework.IPrerequisiteProvider.", new object[1] { this.target });
      }
      else
      {
        SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
        if (simulationObjectWrapper == null)
        {
          FailAndHide("Context '{0}' is not a Cyrotor.Unity.Simulation.SimulationObjectWrapper.", new object[1] { this.content });
        }
        else
        {
          if (prerequisiteProvider.Prerequisites == null)
          {
            // Clearing the label here makes the final visibility check hide the panel.
            this.PoliticsExperienceValue.Text = string.Empty;
            this.AgeTransform.Visible = false;
          }
          else
          {
            string prerequisitesText = string.Empty;
            for (int index = 0; index < prerequisiteProvider.Prerequisites.Length; ++index)
            {
              PoliticsExperiencePrerequisite prerequisite = prerequisiteProvider.Prerequisites[index] as PoliticsExperiencePrerequisite;
              // Prerequisites of other kinds are skipped. The first politics experience
              // prerequisite ends the loop on both branches below, so any later ones are never
              // shown.
              if (prerequisite != null)
              {
                GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(prerequisite.PoliticsName);
                float points = 0.0f;
                float experienceNeededForNextRank = 0.0f;
                string title = string.Empty;
                guiPolitics.FindExperienceInformation(out points, out experienceNeededForNextRank, out title);
                // The rank title comes from the required experience as a fraction of the next-rank
                // threshold, e.g. 300 out of 600 looks up the title for 0.5, followed by the
                // politics symbol.
                string rankTitle = Gui.Localize(GuiPolitics.FindExperienceTitle(prerequisite.PoliticsExperienceRequired / experienceNeededForNextRank)) + " " + guiPolitics.SymbolString;
                // The check runs against the context object. A failing prerequisite is added in
                // the "FailedPrerequisite" color, and a passing one is added as is.
                prerequisitesText = !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite((SimulationObject) simulationObjectWrapper, prerequisite) ? prerequisitesText + Gui.ColorizeText(rankTitle, Gui.GetColor((StaticString) "FailedPrerequisite", false)) : prerequisitesText + rankTitle;
                Gui.Assert(experienceNeededForNextRank > 0.0f);
                if ((double) experienceNeededForNextRank > 0.0)
                {
                  SenatorBaseCard.FormatExperienceMarkers(guiPolitics, this.ExperienceMarkersGroup, this.ExperienceMarkerPrefab);
                  float percentPoliticsExperienceRequired = prerequisite.PoliticsExperienceRequired / experienceNeededForNextRank * 100f;
                  float percentCurrentExperience = points / experienceNeededForNextRank * 100f;
                  this.PoliticsExperienceGauge.PercentRight = percentPoliticsExperienceRequired;
                  this.PoliticsCurrentExperienceMarker.PercentRight = percentCurrentExperience;
                  // With 300 required, 150 current and 600 needed for the next rank, the gauge
                  // ends at 50 percent and the marker at 25. The marker shows only while current
                  // experience is below the requirement.
                  this.PoliticsCurrentExperienceMarker.Visible = (double) percentPoliticsExperienceRequired > (double) percentCurrentExperience;
                  break;
                }
                break;
              }
            }
            // Empty text here means no politics experience prerequisite was found.
            if (string.IsNullOrEmpty(prerequisitesText))
            {
              prerequisitesText = Gui.Localize(Gui.GetTitle(PoliticsExperienceStatusDefinition.MinimalExperienceName)) + " " + Gui.GetSymbolString(PoliticsDefinition.NeutralPolitics, true, false);
              this.PoliticsExperienceGauge.PercentRight = 0.0f;
              this.PoliticsCurrentExperienceMarker.Visible = false;
            }
            this.PoliticsExperienceValue.Text = prerequisitesText;
          }
          this.AgeTransform.Visible = !string.IsNullOrEmpty(this.PoliticsExperienceValue.Text);
        }
      }
    }
  }
}
