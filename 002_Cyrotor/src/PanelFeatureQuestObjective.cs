/*
 * Shows a quest's current objective with a title that follows its state. Bind picks the title from
 * the state and lets the provider fill the objective label. When the objective is in progress but
 * not available, it appends an extra line. It then computes the label's extents and text before
 * arranging the panel. Unbind empties the label so no objective text remains after unbinding.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureQuestObjective : GuiPanelFeature
{
  /// <summary>
  /// Localization keys for the objective title in each state and for the line shown when a deed is
  /// unavailable.
  /// </summary>
  public static readonly StaticString AchievedObjectiveTitle = (StaticString) "%NotificationQuestCompletedObjectiveTitle";
  public static readonly StaticString FailedObjectiveTitle = (StaticString) "%NotificationQuestFailedObjectiveTitle";
  public static readonly StaticString InProgressObjectiveTitle = (StaticString) "%NotificationQuestBegunNewObjectiveTitle";
  public static readonly StaticString DeedUnavailableDescription = (StaticString) "%PanelFeatureQuestObjectiveDeedUnavailable";
  public AgePrimitiveLabel ObjectiveLabel;
  public AgePrimitiveLabel ObjectiveTitle;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    IQuestObjectiveProvider questObjectiveProvider = target as IQuestObjectiveProvider;
    if (questObjectiveProvider == null)
    {
      FailAndHide("{0} expected {1} as Target. Got {2}.", new object[3]
      {
         this.GetType(),
         typeof (IQuestObjectiveProvider),
         target.GetType()
      });
    }
    else
    {
      StaticString staticString;
      // Completed and Failed have their own titles; every other state, not only InProgress, gets
      // the in-progress title.
      switch (questObjectiveProvider.GetCurrentObjectiveState())
      {
        case QuestState.Completed:
          staticString = PanelFeatureQuestObjective.AchievedObjectiveTitle;
          break;
        case QuestState.Failed:
          staticString = PanelFeatureQuestObjective.FailedObjectiveTitle;
          break;
        default:
          staticString = PanelFeatureQuestObjective.InProgressObjectiveTitle;
          break;
      }
      this.ObjectiveTitle.Text = Gui.Localize((string) staticString);
      questObjectiveProvider.SetupCurrentObjective(this.ObjectiveLabel);
      if (questObjectiveProvider.GetCurrentObjectiveState() == QuestState.InProgress && !questObjectiveProvider.IsObjectiveAvailable)
      {
        AgePrimitiveLabel objectiveLabel = this.ObjectiveLabel;
        // The extra line goes after the text the provider set, between a color markup prefix and
        // Gui.RevertString.
        objectiveLabel.Text = objectiveLabel.Text + "\n#E73C3C#" + Gui.Localize((string) PanelFeatureQuestObjective.DeedUnavailableDescription) + Gui.RevertString;
      }
      // Extents and text are recomputed after the label text changes, so ArrangeChildren works
      // from the new content.
      this.ObjectiveLabel.AgeTransform.ComputeExtents(0.0f, 0.0f);
      this.ObjectiveLabel.ComputeText();
      this.AgeTransform.ArrangeChildren(true);
    }
  }

  public override void Unbind()
  {
    this.ObjectiveLabel.Text = string.Empty;
    base.Unbind();
  }
}
