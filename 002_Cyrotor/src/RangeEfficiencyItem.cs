/*
 * Holds references to an icon, a title label and an efficiency label for other code to fill; it
 * has no behaviour of its own.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

public class RangeEfficiencyItem : GuiBehaviour
{
   public AgePrimitiveImage Icon;
   public AgePrimitiveLabel Title;
   public AgePrimitiveLabel Efficiency;
}
