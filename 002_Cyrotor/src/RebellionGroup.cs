/*
 * Shows rebellion status for a provider: a gauge, a turn countdown and an optional table of
 * suppression actions. Refresh hides the status group and the table unless the provider exists,
 * its rebellion value is positive and the trigger is still a positive number of turns away.
 * Otherwise it fills the gauge and timer and reserves one table item per suppression action. Each
 * item is bound, refreshed, highlighted by action name, and has its tooltip anchored to this
 * group.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class RebellionGroup : GuiBehaviour
{
   public AgeTransform RebellionStatusGroup;
   public ProgressCircularGauge RebellionGauge;
   public AgePrimitiveLabel RebellionTimerLabel;
   public AgeTransform RebellionSuppressionActionsTable;
   public RebellionSuppressionActionItem RebellionSuppressionActionItemPrefab;

   public void Refresh(IRebellionProvider rebellionProvider)
   {
      bool hasRebellion = rebellionProvider != null && rebellionProvider.RebellionValue > 0.0f;
      int turnBeforeRebellionTriggerIsReached = DepartmentOfTheInterior.GetTurnBeforeRebellionTriggerIsReached(rebellionProvider);
      // A provider with value 30 but 0 turns left counts as no rebellion, so the widgets are
      // hidden.
      hasRebellion &= turnBeforeRebellionTriggerIsReached > 0;
      RebellionStatusGroup.Visible = hasRebellion;

      if (RebellionSuppressionActionsTable != null)
      {
         RebellionSuppressionActionsTable.Visible = hasRebellion;
      }

      if (!hasRebellion)
      {
         return;
      }

      // The rebellion value is passed with a fixed maximum of 100.
      this.RebellionGauge.Refresh(rebellionProvider.RebellionValue, 100f);
      this.RebellionTimerLabel.Text = turnBeforeRebellionTriggerIsReached.ToString() + "[turnColored]";

      // The table field may be unset, and a provider with no actions array leaves the table's
      // existing children as they are.
      if (RebellionSuppressionActionsTable != null && rebellionProvider.RebellionSuppressionActions != null)
      {
         RebellionSuppressionActionsTable.ReserveChildren(rebellionProvider.RebellionSuppressionActions.Length, RebellionSuppressionActionItemPrefab.transform, "RebellionSuppressionActionItem");
         RebellionSuppressionActionsTable.RefreshChildrenArray<RebellionSuppressionAction>(rebellionProvider.RebellionSuppressionActions, this.RefreshRebellionSuppressionAction);
         RebellionSuppressionActionsTable.ArrangeChildren();
      }

   }

   private void RefreshRebellionSuppressionAction(AgeTransform tableItem, RebellionSuppressionAction action, int index)
   {
      RebellionSuppressionActionItem rebellionSuppressionActionItem = tableItem.GetComponent<RebellionSuppressionActionItem>();
      if (rebellionSuppressionActionItem != null)
      {
         rebellionSuppressionActionItem.Bind(action);
         rebellionSuppressionActionItem.Refresh();
         rebellionSuppressionActionItem.Highlight.Specify(action.Name);
         rebellionSuppressionActionItem.Tooltip.Anchor = this.AgeTransform;
      }
   }
}
