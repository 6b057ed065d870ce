/*
 * Shows one ingredient with its icon, tint, stock at a location and tooltip. Clicks are sent to
 * the client as OnClickIngredientItem, with this item as the argument.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class IngredientItem : GuiBehaviour
{
	public AgePrimitiveImage IconImage;
	public AgePrimitiveLabel StockLabel;
	public AgeControlButton Button;
	public AgeTooltip Tooltip;
	private GameObject client;

	public GuiIngredient GuiIngredient { get; private set; }

	public void Bind(GuiIngredient guiIngredient, DepartmentOfTheTreasury departmentOfTheTreasury, SimulationObject location, GameObject client = null)
	{
		this.GuiIngredient = guiIngredient;
		this.client = client;
		this.IconImage.Image = this.GuiIngredient.GetImage(Gui.PlayerEmpire, Gui.ImageSize.Small);
		this.IconImage.TintColor = this.GuiIngredient.GetColor(Gui.PlayerEmpire);
		// The stock value goes through FloorTowardZero before being shown as text.
		this.StockLabel.Text = this.GuiIngredient.GetStockValue(departmentOfTheTreasury, location).FloorTowardZero().ToString();
		this.Tooltip.Target = this.GuiIngredient.GetAdaptedGuiIngredient(Gui.PlayerEmpire);
		this.Tooltip.Context = location;
		// Ingredients that do not exist for the player's empire are made fully transparent rather
		// than removed.
		base.AgeTransform.Alpha = (this.GuiIngredient.Exists(Gui.PlayerEmpire) ? 1f : 0f);
		// The client defaults to null, which leaves the item display-only; a click also needs the
		// ingredient to be known.
		this.Button.Enable = (this.client != null && this.GuiIngredient.IsKnown(Gui.PlayerEmpire));
	}

	public void Unbind()
	{
		this.client = null;
		this.GuiIngredient = null;
		this.Tooltip.ReleaseData();
	}

	private void OnClickCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnClickIngredientItem", this);
		}
	}
}
