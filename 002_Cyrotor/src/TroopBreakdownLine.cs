/*
 * Fills one breakdown row with the icon and title looked up from the troop type's extended GUI
 * element, plus the count.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TroopBreakdownLine : GuiBehaviour
{
	public void Refresh(GroundBattleTroopType type, int value)
	{
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(string.Format(GuiColonizedStarSystem.TroopLookupFormat, type.ToString()));
		this.TroopIcon.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
		this.TroopTitle.Text = extendedGuiElement.Title;
		this.TroopCount.Text = value.ToString();
	}

	public AgePrimitiveImage TroopIcon;

	public AgePrimitiveLabel TroopTitle;

	public AgePrimitiveLabel TroopCount;
}
