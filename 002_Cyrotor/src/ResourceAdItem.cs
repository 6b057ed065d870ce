/*
 * Extends ResourceItem with three static tooltip class keys: a default one, one for strategic
 * resources and one for luxury resources.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class ResourceAdItem : ResourceItem
{
   public static readonly StaticString DefaultTooltipClass = "Resource";
   public static readonly StaticString StrategicTooltipClass = "StrategicResourceBanner";
   public static readonly StaticString LuxuryTooltipClass = "LuxuryResourceEconomy";
}
