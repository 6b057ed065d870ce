/*
 * Refresh shows the bound property's value as one of two widgets. A float goes into Label,
 * formatted with the column's digit count. Any other value becomes a string that is looked up as
 * an extended Gui element. An element without a symbol string shows its small texture in Icon, an
 * element with one shows that symbol in Label, and an unknown string is shown as plain text.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiTableCellBuyableStat : GuiTableCellBuyable
{
	public GuiTableCellBuyableStat()
	{
	}

	public AgePrimitiveImage Icon;

	public override void Refresh()
	{
		base.Refresh();

		if (this.property != null)
		{
			object value = this.property.GetValue(this.data, null);
			
			// Both widgets start hidden, and each branch below turns exactly one of them back on.
			this.Label.Visible = false;
			this.Icon.Visible = false;
			if (value is float)
			{
				this.Label.Visible = true;
				this.Label.Text = ((float)value).ToString(this.ColumnInfo.DigitsNumber, false, false);
			}
			else
			{
				string text = this.property.GetValue(this.data, null).ToString();

				// The string is used as the key for this lookup, so only strings that name a Gui
				// element get an icon or symbol.
				ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement((StaticString)text);
				if (extendedGuiElement != null)
				{
					if (string.IsNullOrEmpty(extendedGuiElement.SymbolString))
					{
						this.Icon.Visible = true;
						this.Icon.Image = Gui.GetTexture((StaticString)text, Gui.ImageSize.Small, null);
					}
					else
					{
						this.Label.Visible = true;
						this.Label.Text = Gui.GetSymbolString((StaticString)text, true, false);
					}
				}
				else
				{
					this.Label.Visible = true;
					this.Label.Text = text;
				}
			}
		}
	}
}
