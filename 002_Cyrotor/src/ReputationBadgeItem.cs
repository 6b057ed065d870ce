/*
 * Exposes an Icon image field; its Bind and Unbind bodies are empty, so calling them changes
 * nothing.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class ReputationBadgeItem : GuiBehaviour
{
   public AgePrimitiveImage Icon;

   public void Bind(GameObject client = null)
   {
   }

   public void Unbind()
   {
   }
}
