/*
 * Base for reward widgets: subclasses implement Bind for a quest, step and droppable. Shared
 * helpers fill a tooltip from the droppable for the player's empire, anchored right-middle with no
 * anchor, and localize the droppable's gui string through the quest.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public abstract class QuestRewardBaseItem : GuiBehaviour
{
   public abstract void Bind(Quest quest, QuestStep step, IDroppable droppable);

   public virtual void Unbind()
   {
   }

   protected void BuildTooltip(AgeTooltip tooltip, IDroppable droppable)
   {
      droppable.ComputeToolTipContent(tooltip, Gui.PlayerEmpire);
      tooltip.AnchorMode = AgeTooltipAnchorMode.RightMiddle;
      tooltip.Anchor = null;
   }

   protected string BuildRewardLabel(Quest quest, IDroppable droppable)
   {
      string str = droppable.ToGuiString();
      return quest.Localize(str);
   }
}
