/*
 * Displays one rebellion suppression action and posts it as an order when left-clicked. Bind wraps
 * the action and must come before Refresh, which reads that wrapper.
 */
using Cyrotor;
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class RebellionSuppressionActionItem : GuiBehaviour
{
   public AgePrimitiveLabel NameLabel;
   public AgeTooltip Tooltip;
   public AgePrimitiveImage Icon;
   public GuiHighlightBaseTarget Highlight;

   private GuiRebellionSuppressionAction guiAction;

   public void Bind(RebellionSuppressionAction action)
   {
      guiAction = new GuiRebellionSuppressionAction(action);
   }

   public void Refresh()
   {
      // The assignment sets visibility and tests it at once. An action with no resource name is
      // hidden and keeps its previous contents. Otherwise the item is enabled only when the action
      // can trigger.
      if (AgeTransform.Visible = !StaticString.IsNullOrEmpty(guiAction.Action.ResourceName))
      {
         AgeTransform.Enable = guiAction.Action.CanTriggerAction();
         NameLabel.Text = guiAction.Title;
         Icon.Image = guiAction.GetImage(Gui.ImageSize.Small);

         Tooltip.Class = guiAction.TooltipClass;
         Tooltip.Target = guiAction;
         Tooltip.Content = Gui.Localize(guiAction.Description);
         Tooltip.Context = Gui.PlayerEmpire;

         // When the cost cannot be afforded, a coloured failure line listing the final costs is
         // appended to the tooltip, and RevertString closes the colour.
         if (!guiAction.Action.CanAffordCost())
         {
            Tooltip.Content += "\n" + "#E73C3C#" + Gui.Localize("%FailureCannotAffordDescription", guiAction.GetFinalCostsString(Gui.PlayerEmpire)) + Gui.RevertString;
         }
      }
   }

   private void OnLeftClickCb(GameObject obj = null)
   {
      IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
      // The order carries the star system's empire index, the action name and the system GUID, and
      // is posted to the active player controller.
      OrderApplyRebellionSuppressionAction order = new OrderApplyRebellionSuppressionAction(guiAction.Action.StarSystem.Empire.Index, guiAction.Name, guiAction.Action.StarSystem.GUID);
      playerControllerService.ActivePlayerController.PostOrder(order);
   }
}
