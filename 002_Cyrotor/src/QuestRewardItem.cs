/*
 * Shows one quest reward as a label with an optional category icon and subcategory circle beside
 * it. Bind lets the label grow to fit its text. Align then truncates the label if it would not
 * fit, centres it, and places the icon group to its left.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class QuestRewardItem : QuestRewardBaseItem
{
   private const float Offset = 4.0f;

   public AgeTransform CategoryGroup;
   public AgePrimitiveImage CategoryIcon;
   public AgePrimitiveArc SubcategoryCircle;
   public AgePrimitiveLabel RewardLabel;

   public override void Bind(Quest quest, QuestStep step, IDroppable droppable)
   {
      RewardLabel.AdjustWidthToContent = true;
      RewardLabel.AutoTruncate = false;
      RewardLabel.Text = BuildRewardLabel(quest, droppable);
      AgeTooltip ageTooltip = AgeTransform.AgeTooltip;
      if (ageTooltip != null)
      {
         BuildTooltip(ageTooltip, droppable);
      }

      CategoryIcon.Visible = !string.IsNullOrEmpty(droppable.Category);
      SubcategoryCircle.AgeTransform.Visible = CategoryIcon.Visible;
      if (CategoryIcon.Visible)
      {
         CategoryIcon.Image = droppable.CategoryIcon;
         CategoryIcon.TintColor = droppable.CategoryColor;
         SubcategoryCircle.TintColor = droppable.SubCategoryColor;
      }
   }

   public override void Unbind()
   {
      RewardLabel.Text = string.Empty;
      AgeTooltip ageTooltip = AgeTransform.AgeTooltip;
      if (ageTooltip != null)
      {
         ageTooltip.ReleaseData();
      }
   }

   public void Align()
   {
      // The label may use the row width minus the icon group and its upscaled gap on both sides,
      // so it can stay centred. For example, a row of 200, a group of 20 and a gap of 4 at factor
      // 1 leave 200 - 2*24 = 152.
      float maxAvailableWidth = AgeTransform.Width - (2.0f * (CategoryGroup.Width + (AgeUtils.CurrentUpscaleFactor() * Offset)));

      if (RewardLabel.AgeTransform.Width > maxAvailableWidth)
      {
         RewardLabel.AdjustWidthToContent = false;
         RewardLabel.AutoTruncate = true;
         RewardLabel.AgeTransform.Width = maxAvailableWidth;
      }

      // Half the width to the left centres the label on the row's anchor.
      RewardLabel.AgeTransform.PixelOffsetLeft = -0.5f * RewardLabel.AgeTransform.Width;
      // The icon group ends one upscaled gap to the left of the label's left edge.
      CategoryGroup.PixelOffsetLeft = RewardLabel.AgeTransform.PixelOffsetLeft - CategoryGroup.Width - (AgeUtils.CurrentUpscaleFactor() * Offset);
   }
}
