using UnityEngine;

public class GuiTableCellFactionTraitCost : GuiTableCellText
{
	public GuiTableCellFactionTraitCost()
	{
	}

	public override void Refresh()
	{
		base.Refresh();
		// The value must be a float. float.Epsilon is the smallest positive float, so only a zero
		// cost leaves the base text unchanged.
		float cost = (float)this.property.GetValue(this.data, null);
		if (Mathf.Abs(cost) > float.Epsilon)
		{
			this.Label.Text = GuiFactionTrait.FormatCost(cost);
		}
	}
}
