using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTableCellBuyablePrice : GuiTableCellBuyable
	{
		public AgePrimitiveImage CurrencyIcon;

		public AgeTransform AscendingIcon;

		public AgeTransform DescendingIcon;

		public override void Refresh()
		{
			base.Refresh();
			if (this.property != null)
			{
				object value = this.property.GetValue(this.data, null);
				// The price is shown only when the reflected value is a boxed float. A positive
				// Tendancy shows the up arrow, a negative one the down arrow, and zero shows
				// neither.
				if (value is float && this.guiBuyable != null)
				{
					this.Label.Text = Gui.FormatAmount((float)value, true, false, false);
					this.CurrencyIcon.Image = Gui.GetTexture(DepartmentOfTheTreasury.Resources.EmpireMoney, Gui.ImageSize.Small, null);
					this.CurrencyIcon.TintColor = Gui.GetColor(DepartmentOfTheTreasury.Resources.EmpireMoney, false);
					this.AscendingIcon.Visible = (this.guiBuyable.Tendancy > 0f);
					this.DescendingIcon.Visible = (this.guiBuyable.Tendancy < 0f);
				}
			}
		}

		/// <summary>
		/// Arrows are hidden on unbind so that a reused cell does not show a stale trend.
		/// </summary>
		public override void Unbind()
		{
			this.AscendingIcon.Visible = false;
			this.DescendingIcon.Visible = false;
			base.Unbind();
		}
	}
