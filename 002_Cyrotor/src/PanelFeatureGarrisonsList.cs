/*
 * Turns a garrison-list target into sub-panel entries for a container panel. Garrisons that are
 * fleets are collected and passed to DepartmentOfDefense.FilterDefenderFleets along with the
 * empire's maximum command points. Those fleets are shown first under a defenders title. Every
 * other garrison follows under a reinforcements title. One running counter caps the entries across
 * both passes at MaxDisplayedGarrisons. The total garrison count decides whether entries use the
 * full or the compact description.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureGarrisonsList : GuiPanelFeatureContainer
{
  /// <summary>
  /// Garrison count at or below which entries use the "GarrisonInfoEmbedded" description; above it
  /// they use the compact one. For example, 3 garrisons get full entries and 4 get compact ones.
  /// </summary>
  public const int CompactDisplayThreshold = 3;
  /// <summary>
  /// Cap on garrison entries across the defender and reinforcement loops together; the two title
  /// entries are not counted.
  /// </summary>
  public const int MaxDisplayedGarrisons = 5;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    // Cleared on every bind so that entries from an earlier target do not stay in the list.
    this.subPanelFeaturesParams.Clear();
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else if (context == null)
    {
      this.FailAndHide("Context is null.");
    }
    else
    {
      IGarrisonsListProvider garrisonsListProvider = target as IGarrisonsListProvider;
      if (garrisonsListProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IGarrisonsListProvider.", this.target);
      }
      else
      {
        // An empty list hides the panel; this also guards the later reads of Garrisons[0].
        if (garrisonsListProvider.Garrisons.Count == 0)
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          // Chosen from the unfiltered garrison count, so defenders and reinforcements share one
          // layout.
          string name = garrisonsListProvider.Garrisons.Count <= CompactDisplayThreshold ? "GarrisonInfoEmbedded" : "GarrisonCompactInfoEmbedded";
         List<Fleet> list = new List<Fleet>(garrisonsListProvider.Garrisons.Count);
          for (int index = 0; index < garrisonsListProvider.Garrisons.Count; ++index)
          {
            if (garrisonsListProvider.Garrisons[index] is Fleet)
              list.Add((Fleet) garrisonsListProvider.Garrisons[index]);
          }
          // From here on, list is what the code treats as defender fleets: the loop below shows
          // its entries, and the reinforcement loop skips any fleet it contains.
          DepartmentOfDefense.FilterDefenderFleets(null, list, garrisonsListProvider.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
          int displayedCount = 0;
          // Both section titles are added only when the first garrison has a game node.
          if (garrisonsListProvider.Garrisons[0].GetGameNode() != null)
            this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) "GarrisonListTitle"), "%DefenderFleetsTitle", null, this.context));
          foreach (Fleet defenderFleet in list)
          {
            if (displayedCount < MaxDisplayedGarrisons)
            {
              GuiGarrison guiGarrison = new GuiGarrison(defenderFleet);
              if (defenderFleet.IsAutomated)
                this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) "GarrisonInfoAutomatedFleet"), (string) guiGarrison.Name, guiGarrison, this.context));
              else
                this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) name), (string) guiGarrison.Name, guiGarrison, this.context));
              ++displayedCount;
            }
            else
              break;
          }
          // The reinforcements title needs room left under the cap and more garrisons than
          // defender fleets. For example, 5 garrisons with 3 defenders gives 3 < 5 and 5 > 3, so
          // the title is added and at most 2 more entries follow.
          if (garrisonsListProvider.Garrisons[0].GetGameNode() != null && displayedCount < MaxDisplayedGarrisons && garrisonsListProvider.Garrisons.Count > list.Count)
            this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) "GarrisonListTitle"), "%ReinforcementFleetsTitle", null, this.context));
          // Skips fleets already shown as defenders, while non-fleet garrisons always pass. displayedCount
          // carries over from the loop above, so both loops count against the same cap.
          foreach (Garrison garrison in garrisonsListProvider.Garrisons)
          {
            Fleet fleet = garrison as Fleet;
            if (!(fleet != null) || !list.Contains(fleet))
            {
              if (displayedCount < MaxDisplayedGarrisons)
              {
                GuiGarrison guiGarrison = new GuiGarrison(garrison);
                // Automated fleets get their own description, whatever the count-based layout is.
                if (fleet != null && fleet.IsAutomated)
                  this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) "GarrisonInfoAutomatedFleet"), (string) guiGarrison.Name, guiGarrison, this.context));
                else
                  this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue((StaticString) name), (string) guiGarrison.Name, guiGarrison, this.context));
                ++displayedCount;
              }
              else
                break;
            }
          }
        }
      }
    }
  }
}
