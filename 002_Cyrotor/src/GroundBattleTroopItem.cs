/*
 * Shows one troop type's image and count. The amount "-" marks an absent troop and disables the
 * item, and Unbind returns the item to that same "-", disabled state with a transparent image.
 */
using Cyrotor.Unity.Gui;

public class GroundBattleTroopItem : GuiBehaviour
{
	public GuiTroop GuiTroop { get; private set; }

	public void Bind(GuiTroop guiTroop, string amount)
	{
		this.GuiTroop = guiTroop;
		this.TroopImage.Image = guiTroop.GetCommonImage(Gui.ImageSize.Small);
		this.TroopCount.Text = amount;
		base.AgeTransform.Enable = (amount != "-");
	}

	public void Unbind()
	{
		this.GuiTroop = null;
		this.TroopImage.Image = Gui.GetTransparentTexture();
		this.TroopCount.Text = "-";
		base.AgeTransform.Enable = false;
	}

	public AgePrimitiveLabel TroopCount;

	public AgePrimitiveImage TroopImage;
}
