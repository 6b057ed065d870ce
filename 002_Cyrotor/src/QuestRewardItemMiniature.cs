/*
 * Compact reward item that shows either the droppable's category icon or, when there is no
 * category, its localized label. It sets its own width to match whichever is visible. For a step
 * in the Failed state, Bind only releases the tooltip data and leaves the widgets as they were.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

using Cyrotor.Unity.Audio;

public class QuestRewardItemMiniature : QuestRewardBaseItem
{
   public AgePrimitiveImage CategoryIcon;
   public AgePrimitiveLabel RewardLabel;

   public override void Bind(Quest quest, QuestStep step, IDroppable droppable)
   {
      if (step.State != QuestState.Failed)
      {
         BuildTooltip(AgeTransform.AgeTooltip, droppable);
         CategoryIcon.Visible = true;
         RewardLabel.Visible = false;
         RewardLabel.Text = string.Empty;
         // A non-empty Category means the icon stands for the reward, so the text label stays
         // hidden.
         if (!string.IsNullOrEmpty(droppable.Category))
         {
            CategoryIcon.Image = droppable.CategoryIcon;
         }
         else
         {
            CategoryIcon.Visible = false;
            RewardLabel.Visible = true;
            RewardLabel.Text = BuildRewardLabel(quest, droppable);
         }

         ExpandWidth();
      }
      else
      {
         Unbind();
      }
   }

   public override void Unbind()
   {
      AgeTransform.AgeTooltip.ReleaseData();
   }

   private void ExpandWidth()
   {
      // The item takes the width of the visible child alone.
      AgeTransform.Width = (CategoryIcon.Visible ? CategoryIcon.AgeTransform.Width : RewardLabel.AgeTransform.Width);
   }
}
