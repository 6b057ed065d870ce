/*
 * Lists the politics a population is aligned with, one line with a tooltip per politics. Bind
 * collects politics names from the provider into a reused list and hides the panel if the list is
 * empty. Otherwise it sizes the table, has RefreshPoliticalOpinionLine fill each line's title and
 * tooltip, and fits the panel to the lines. Unbind releases the tooltip data that the refresh
 * attached, and only then calls the base unbind.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeaturePoliticalOpinion : GuiPanelFeature
{
  public AgeTransform PoliticalOpinionTable;
  public Transform PoliticalOpinionPrefab;
  public AgeTransform TitleLabel;

  /// <summary>
  /// Reused across binds and cleared at the start of each one, so names from a previous target do
  /// not remain.
  /// </summary>
  private List<string> politicalImpacts = new List<string>();

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      FailAndHide("Target is null.", new object[0]);
    }
    else
    {
      IPoliticalOpinionProvider opinionProvider = this.target as IPoliticalOpinionProvider;
      if (opinionProvider == null)
      {
        FailAndHide("Target '{0}' is not a IPoliticalOpinionProvider.", new object[1] { this.target });
      }
      else
      {
        this.politicalImpacts.Clear();
        // Adds one entry per population politics definition, in the provider's order, taken from
        // the referenced politics name.
        for (int index = 0; index < opinionProvider.PopulationPoliticsDefinitions.Length; ++index)
          this.politicalImpacts.Add((string) opinionProvider.PopulationPoliticsDefinitions[index].PoliticsReference.Name);
        if (this.politicalImpacts.Count == 0)
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          this.PoliticalOpinionTable.ReserveChildren(this.politicalImpacts.Count, this.PoliticalOpinionPrefab, "Item");
          this.PoliticalOpinionTable.RefreshChildrenIList<string>(this.politicalImpacts, new AgeTransform.RefreshTableItem<string>(this.RefreshPoliticalOpinionLine));
          this.PoliticalOpinionTable.ArrangeChildren(false);
          this.AgeTransform.FitToLastVisibleChildVertically();
          // The clamp comes after fitting, so a single short line still leaves the panel at least
          // minimumHeight tall.
          this.AgeTransform.Height = Mathf.Max(this.AgeTransform.Height, this.minimumHeight);
        }
      }
    }
  }

  public override void Unbind()
  {
    // Each line's tooltip holds a GuiPolitics set in RefreshPoliticalOpinionLine, and that data is
    // released here when the panel is unbound.
    foreach (PoliticalOpinionLine child in this.PoliticalOpinionTable.GetChildren<PoliticalOpinionLine>(true))
      child.AgeTransform.AgeTooltip.ReleaseData();
    base.Unbind();
  }

  private void RefreshPoliticalOpinionLine(AgeTransform tableItem, string politicsName, int index)
  {
    PoliticalOpinionLine component = tableItem.GetComponent<PoliticalOpinionLine>();
    // Rows made from PoliticalOpinionPrefab must carry a PoliticalOpinionLine.
    Gui.AssertNotNull((object) component);
    GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics((StaticString) politicsName);
    component.Value.Text = guiPolitics.Title;
    AgeTooltip ageTooltip = component.AgeTransform.AgeTooltip;
    ageTooltip.Class = guiPolitics.TooltipClass;
    ageTooltip.Content = (string) guiPolitics.Name;
    ageTooltip.Target = guiPolitics;
  }

  private class PoliticalOpinion
  {
    public PoliticalOpinion(StaticString politicsName, float trend)
    {
      this.PoliticsName = politicsName;
      this.Trend = trend;
    }

    public StaticString PoliticsName { get; private set; }

    public float Trend { get; private set; }
  }
}
