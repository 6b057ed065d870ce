/*
 * Shows a quest objective's lore and gameplay hint, each hidden when empty, with the hint title
 * group following the hint. After arranging, the panel takes the content table's height. It is
 * hidden only when both texts are empty.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureQuestObjectiveHint : GuiPanelFeature
{
  public AgeTransform ContentTable;
  public AgePrimitiveLabel HintLabel;
  public AgeTransform HintTitleGroup;
  public AgePrimitiveLabel LoreLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    IQuestObjectiveHintProvider objectiveHintProvider = target as IQuestObjectiveHintProvider;
    if (objectiveHintProvider == null)
    {
      FailAndHide("{0} was expecting {1}. Got {2} instead.", new object[3]
      {
         this.GetType(),
         typeof (IQuestObjectiveHintProvider),
         target.GetType()
      });
    }
    else
    {
      this.LoreLabel.Text = objectiveHintProvider.ObjectiveLore;
      this.LoreLabel.Visible = !string.IsNullOrEmpty(this.LoreLabel.Text);
      this.HintLabel.Text = objectiveHintProvider.ObjectiveGameplay;
      this.HintTitleGroup.Visible = !string.IsNullOrEmpty(this.HintLabel.Text);
      // The hint label shares the title group's visibility, so the title never appears without a
      // hint.
      this.HintLabel.Visible = this.HintTitleGroup.Visible;
      this.ContentTable.ArrangeChildren(false);
      this.AgeTransform.Height = this.ContentTable.Height;
      // Returns while either text is set, so the panel is hidden only when both are empty.
      if (!string.IsNullOrEmpty(this.LoreLabel.Text) || !string.IsNullOrEmpty(this.HintLabel.Text))
        return;
      this.AgeTransform.Visible = false;
    }
  }
}
