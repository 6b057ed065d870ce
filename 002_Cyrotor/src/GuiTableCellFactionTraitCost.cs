using UnityEngine;

public class GuiTableCellFactionTraitCost : GuiTableCellText
{
	public GuiTableCellFactionTraitCost()
	{
	}

	public override void Refresh()
	{
		base.Refresh();
		// The value must be a float. 1.401298E-45 is float.Epsilon, so only a zero cost leaves the
		// base text unchanged.
		float num = (float)this.property.GetValue(this.data, null);
		if (Mathf.Abs(num) > 1.401298E-45f)
		{
			this.Label.Text = GuiFactionTrait.FormatCost(num);
		}
	}
}
